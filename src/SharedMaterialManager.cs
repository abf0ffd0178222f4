/*
 * Gives this object and its child sprites one shared material instance, cloned from a base
 * material, so a single material change shows on all of them.
 */
using UnityEngine;

public class SharedMaterialManager : MonoBehaviour
{
  [SerializeField] private Material _baseMaterial;

  public Material SharedMaterial { get; private set; }
  public SpriteRenderer ParentSpriteRend { get; private set; }

  private void Awake()
  {
    // Cloning keeps effects off the base asset and off other objects using it.
    SharedMaterial = new(_baseMaterial);

    ParentSpriteRend = GetComponent<SpriteRenderer>();
    if (ParentSpriteRend != null)
      ParentSpriteRend.material = SharedMaterial;

    SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
    foreach (SpriteRenderer childSprite in sprites)
      childSprite.material = SharedMaterial;
  }
}
