/*
 * Turns a player's input and a ControlAction into a prompt sprite by building a lowercase name
 * from a device family and an action name and looking it up in a sprite atlas. The family comes
 * from the active control scheme when it mentions a keyboard, otherwise from the first paired
 * device's display name.
 */
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.U2D;
using UnityEngine;

public class ControlIconDatabase : MonoBehaviour
{
    [SerializeField] private SpriteAtlas spriteAtlas;

    public Sprite GetIcon(PlayerInput playerInput, ControlAction action)
    {
        var scheme = GetControlScheme(playerInput);
        var actionName = GetActionName(action);

        // A device named with "xbox" and Submit give "xbox_submit"; an action without a case in
        // GetActionName gives a name ending in an underscore.
        var key = $"{scheme}_{actionName}".ToLower(); // atlas sprite name
        var icon = spriteAtlas.GetSprite(key);

        if (icon == null)
        {
            Debug.LogWarning($"Icon not found for key: {key}");
        }

        return icon;
    }

    private string GetControlScheme(PlayerInput playerInput)
    {
        if (playerInput.currentControlScheme.ToLower().Contains("keyboard"))
            return "keyboard";

        var firstDevice = playerInput.devices.FirstOrDefault();
        if (firstDevice != null)
        {
            string deviceName = firstDevice.displayName.ToLower();
            if (deviceName.Contains("xbox"))
                return "xbox";
            if (deviceName.Contains("dual") || deviceName.Contains("playstation"))
                return "ps";
            if (deviceName.Contains("switch"))
                return "switch";
        }

        // Also reached when the player has no paired device.
        return "switch"; // fallback
    }

    private string GetActionName(ControlAction action)
    {
        return action switch
        {
            ControlAction.Submit => "submit",
            ControlAction.Cancel => "cancel",
            ControlAction.Pause => "pause",
            ControlAction.RightBumper => "right_bumper",
            ControlAction.LeftStick => "left_stick",

            _ => ""
        };
    }
}
