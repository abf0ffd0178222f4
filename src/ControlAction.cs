/// <summary>
/// Named input controls, buttons and one stick, that the game refers to.
/// </summary>
public enum ControlAction
{
    Submit,
    Cancel,
    Pause,
    RightBumper,
    LeftStick,
}
