/// <summary>
/// Something an OnOffDashSwitch can turn on and off.
/// </summary>
public interface IToggleable
{
    void ToggleOn();
    void ToggleOff();
}
