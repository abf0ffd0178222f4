/// <summary>
/// The value is the index into the player colour data; index 0 means no colour chosen yet.
/// </summary>
public enum PlayerColor
{
    NotSelected = 0,
}
