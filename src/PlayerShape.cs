/// <summary>
/// None is 0, so a shape's sprite index is its value minus one and its prefab index is its value.
/// </summary>
public enum PlayerShape
{
    None = 0,
    Circle,
    Triangle,
    Oval,
    Square,
    Rectangle,
    Pentagon,
    Crescent,
    Diamond,
}
