/// <summary>
/// Face set selector options are cast straight to this, so the value is the face set index and
/// None (0) is never a real character.
/// </summary>
public enum CharacterName
{
    None = 0,
}
