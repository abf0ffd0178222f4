/// <summary>
/// The value is the index into the current shape's eyes data.
/// </summary>
public enum PlayerEyes
{
    None = 0,
}
