/// <summary>
/// The value is the index into the current shape's hats data; 0 means no hat.
/// </summary>
public enum PlayerHats
{
    None = 0,
}
