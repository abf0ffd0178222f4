/*
 * Inspector-edited asset holding a shape's base speed, braking drag, mass, dash charge time and
 * dash cooldown, each paired with a 1 to 5 ranking. All values are exposed read-only through
 * properties.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ShapeStats", menuName = "Player Customization/Shape Stats")]
public class ShapeStats : ScriptableObject
{
  [Header("Movement Speed (affected by linear damping 'braking' stat)")]
  [SerializeField] private float _baseSpeed = 40;
  public float BaseSpeed => _baseSpeed;
  /// <summary>
  /// The ranking is stored apart from the value it sits next to; Range limits the inspector to 1–5,
  /// but the default leaves it at 0 until edited.
  /// </summary>
  [SerializeField, Range(1, 5)] private int _baseSpeedRanking = default;
  public int BaseSpeedRanking => _baseSpeedRanking;

  [Header("Braking")]
  [SerializeField] private float _baseLinearDrag = 3;
  public float BaseLinearDrag => _baseLinearDrag;
  [SerializeField, Range(1, 5)] private int _baseLinearDragRanking = default;
  public int BaseLinearDragRanking => _baseLinearDragRanking;

  [Header("Mass")]
  [SerializeField] private float _baseMass = 2;
  public float BaseMass => _baseMass;
  [SerializeField, Range(1, 5)] private int _baseMassRanking = default;
  public int BaseMassRanking => _baseMassRanking;

  [Header("Dash Charge Time")]
  [SerializeField] private float _baseMaxDashTimer = 0.5f;
  public float BaseMaxDashTimer => _baseMaxDashTimer;
  [SerializeField, Range(1, 5)] private int _baseMaxDashRanking = default;
  public int BaseMaxDashRanking => _baseMaxDashRanking;

  [Header("Dash Cooldown Time")]
  [SerializeField] private float _baseDashCooldown = 0.5f;
  public float BaseDashCooldown => _baseDashCooldown;
  [SerializeField, Range(1, 5)] private int _baseDashCooldownRanking = default;
  public int BaseDashCooldownRanking => _baseDashCooldownRanking;
}
