using UnityEngine;

/// <summary>
/// Tracks player customization. Current accessories are sprites.
/// </summary>
public class PlayerCustomizationData
{
    // non-converted customization data
    public PlayerShape Shape;
    public PlayerColor ColorEnum;
    /// <summary>
    /// Color is filled only when a colour is confirmed or randomised. It is not recomputed from
    /// ColorEnum.
    /// </summary>
    public Color Color;
    public PlayerEyes Eyes;
    public Sprite EyesSprite;
    public PlayerHats Hat;
    public Sprite HatSprite;
    public CharacterFaceSet FaceSet;
}
