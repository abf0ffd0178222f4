/*
 * Asset describing a power-up's type, target, duration and stack limit. The spawn sprite is looked
 * up by type from the power-up manager, and subclasses override ApplyDefaultSettings to fix their
 * own values.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewPowerUp", menuName = "PowerUps/Base-PowerUpData")]
public class PowerUpData : ScriptableObject
{
    [SerializeField]
    protected PowerUpType type;

    public PowerUpType Type => type;

    public Sprite SpawnSprite => GameManager.Instance.PowerUpManager.GetPowerUpSprite(type);

    [SerializeField]
    protected PowerUpTarget target;

    public PowerUpTarget Target => target;

    [SerializeField]
    protected float duration;

    public float Duration => duration;
    
    [SerializeField]
    [Range(1, 10)]
    protected int maxStacks;

    public int MaxStacks => maxStacks;

    private void OnValidate()
    {
        // Runs whenever the asset is validated, so subclass defaults overwrite values edited in
        // the inspector.
        ApplyDefaultSettings();
    }

    protected virtual void ApplyDefaultSettings() { }
}
