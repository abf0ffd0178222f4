using UnityEngine;

/// <summary>
/// tracks player customization. current accessories are sprites.
/// </summary>
public class PlayerCustomizationDataConverted
{
    public Sprite Shape;
    public PlayerColor Color;
    public PlayerEyes Eyes;
    public PlayerHats Hat;
    public CharacterFaceSet FaceSet;
}
