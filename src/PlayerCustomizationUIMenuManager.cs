using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

/// <summary>
/// Runs one player's shape, colour and accessories menus in that order. After each step it pushes
/// the partial selection to PlayerManager.
/// </summary>
public class PlayerCustomizationUIMenuManager : UIMenusManager
{
    [Header("Menu Controllers")]
    [SerializeField] private MenuController _shapeMenuController;
    [SerializeField] private ControlPromptElement _randomizeButtonPrompt;
    [SerializeField] private MenuController _colorMenuController;
    [SerializeField] private MenuController _accessoriesMenuController;

    [Header("Customization Elements")]
    [SerializeField] private PlayerPreviewCustomManager _playerPreviewManager;
    private int _playerIndex;

    private PlayerCustomizationData _selectedData = new PlayerCustomizationData();

    public static event System.Action<int, Color> PlayerColorChanged;
    public static event System.Action<int, CharacterFaceSet> PlayerFaceSetChanged;

    public event System.Action<PlayerCustomizationData> OnCustomizationComplete;

    private void Awake()
    {
        // All three menus start inactive. AssignButtonPrompts waits until the shape menu becomes
        // active before it sets its prompt icon.
        _shapeMenuController.gameObject.SetActive(false);
        _colorMenuController.gameObject.SetActive(false);
        _accessoriesMenuController.gameObject.SetActive(false);
    }

    public void Initialize(MultiplayerEventSystem eventSystem, int playerIndex, PlayerInput playerInput)
    {
        _playerIndex = playerIndex;
        // Started before InitializeMenus so the coroutine is already waiting when the delayed
        // OpenMenu activates the shape menu.
        StartCoroutine(AssignButtonPrompts(playerInput));
        InitializeMenus(eventSystem);
    }

    public IEnumerator AssignButtonPrompts(PlayerInput playerInput)
    {
        yield return new WaitUntil(() => _shapeMenuController.gameObject.activeSelf);
        if(playerInput)
            _randomizeButtonPrompt.SetPromptIcon(PlayerManager.Instance.GetControlIcon(playerInput, ControlAction.RightBumper));
        else
            Debug.LogError($"no player input for player found when trying to assign button prompts in player customization ui menu....");
    }

    protected override void InitializeMenus(MultiplayerEventSystem eventSystem)
    {
        base.InitializeMenus(eventSystem);

        // assign this customization manager as the ui manager for this player's menu controllers
        _shapeMenuController.AssignParentUIMenusManager(this);
        _colorMenuController.AssignParentUIMenusManager(this);
        _accessoriesMenuController.AssignParentUIMenusManager(this);

        //set default menu to shape menu.
        StartCoroutine(DelayOpenMenus());
    }

    IEnumerator DelayOpenMenus()
    {
        // Opening is deferred one frame, after the menus have been assigned to this manager.
        yield return null;
        ReopenMenus();
    }

    protected override void ReopenMenus()
    {
        OpenMenu(_shapeMenuController);
    }
    protected override void PreOpenMenu(MenuController newMenu)
    {
        // Check if the new menu is one of our customization menus and enable/disable upon close.
        if (newMenu == _shapeMenuController)
        {
            _playerPreviewManager.ShapeSelectMenuOpened((int)_selectedData.Shape);
            // Opening the shape menu again clears the colour choice and pushes that to
            // PlayerManager, so the colour has to be picked again.
            _selectedData.ColorEnum = PlayerColor.NotSelected; //set to reassign color upon shape change.
            PlayerManager.Instance.UpdatePlayerCustomizationData(_playerIndex, _selectedData); // update playermanager customization for this index (used for gameplay)
        }
        else if (newMenu == _colorMenuController)
        {
            _playerPreviewManager.ColorSelectMenuOpened((int)_selectedData.ColorEnum);
            // The preview gets the previous colour before it is cleared. While the player is
            // choosing, PlayerManager sees no colour, which releases it for others.
            _selectedData.ColorEnum = PlayerColor.NotSelected; //set to reassign color upon shape change.
            PlayerManager.Instance.UpdatePlayerCustomizationData(_playerIndex, _selectedData); // update playermanager customization for this index (used for gameplay)
        }
        else if (newMenu == _accessoriesMenuController)
        {
            // FaceSet is set only by a randomise or an accessories confirm; before that it is the
            // default face set.
            _playerPreviewManager.AccessoriesSelectMenuOpened((int)_selectedData.Eyes, (int)_selectedData.Hat, (int)_selectedData.FaceSet.characterName); // it would actually just start at position 0 for this anyway...
        }
    }

    /// <summary>
    /// Randomise fills every field at once and finishes customisation, skipping the remaining
    /// menus.
    /// </summary>
    protected override void OnSecondaryActionButtonPressed(InputAction.CallbackContext context)
    {
        _selectedData.Shape = (PlayerShape)_playerPreviewManager.GetRandomShape;
        PlayerColor randomColor = _playerPreviewManager.GetRandomAvailablePlayerColor(); // Get a random available player color
        _selectedData.ColorEnum = randomColor;
        _selectedData.Color = _playerPreviewManager.GetPlayerColor(randomColor);
        _selectedData.Eyes = (PlayerEyes)_playerPreviewManager.GetRandomEyes;
        _selectedData.EyesSprite = _playerPreviewManager.GetPlayerEyesSprite(_selectedData.Eyes);
        _selectedData.Hat = (PlayerHats)_playerPreviewManager.GetRandomHat;
        _selectedData.HatSprite = _playerPreviewManager.GetPlayerHatsSprite(_selectedData.Hat);
        _selectedData.FaceSet = _playerPreviewManager.GetRandomFaceSet;

        PlayerManager.Instance.UpdatePlayerCustomizationData(_playerIndex, _selectedData); // update playermanager customization for this index (used for gameplay)

        FinalizeCustomization(_selectedData.Color);
    }

    public void OnShapeConfirmed()
    {
        _selectedData.Shape = (PlayerShape)_playerPreviewManager.MainShapeCurrentScrollSelectionOption;
        PlayerManager.Instance.UpdatePlayerCustomizationData(_playerIndex, _selectedData); // update playermanager customization for this index (used for gameplay)
        OpenMenu(_colorMenuController);
    }

    public void OnColorConfirmed()
    {
        PlayerColor selectedColor = (PlayerColor)_playerPreviewManager.ColorCurrentScrollSelectionOption;
        // When duplicates are disallowed, a taken colour keeps the player on the colour menu with
        // nothing changed.
        if (!GameManager.Instance.GameSettingsManager.OverallGameSettings.allowDuplicatePlayerColors) // Check if duplicate colors are not allowed
        {
            if (!PlayerManager.Instance.IsColorAvailable(selectedColor))
            {
                Debug.Log("Color already taken. Choose a different one.");
                return;
            }
        }

        _selectedData.ColorEnum = selectedColor;
        _selectedData.Color = _playerPreviewManager.GetPlayerColor(selectedColor);

        PlayerManager.Instance.UpdatePlayerCustomizationData(_playerIndex, _selectedData); // update playermanager customization for this index (used for gameplay); update playermanager with selected color
        OpenMenu(_accessoriesMenuController);
    }

    public void OnAccessoriesConfirmed()
    {
        _selectedData.Eyes = (PlayerEyes)_playerPreviewManager.EyesCurrentScrollSelectionOption;
        _selectedData.EyesSprite = _playerPreviewManager.GetPlayerEyesSprite(_selectedData.Eyes);
        _selectedData.Hat = (PlayerHats)_playerPreviewManager.HatsCurrentScrollSelectionOption;
        _selectedData.HatSprite = _playerPreviewManager.GetPlayerHatsSprite(_selectedData.Hat);
        _selectedData.FaceSet = _playerPreviewManager.CharacterFaceSetInstanceCurrentlySelected;
        PlayerManager.Instance.UpdatePlayerCustomizationData(_playerIndex, _selectedData); // update playermanager customization for this index (used for gameplay)

        // The colour is looked up again from ColorEnum instead of taken from the stored Color.
        FinalizeCustomization(_playerPreviewManager.GetPlayerColor(_selectedData.ColorEnum));
    }

    private void FinalizeCustomization(Color chosenColor)
    {
        // Listeners are notified before the menus close. OnCustomizationComplete receives the same
        // object this manager keeps editing, not a copy.
        PlayerColorChanged?.Invoke(_playerIndex, chosenColor);
        PlayerFaceSetChanged?.Invoke(_playerIndex, _selectedData.FaceSet);

        // notify player manager that customization is complete
        OnCustomizationComplete?.Invoke(_selectedData);

        CloseAllMenus();
    }
}
