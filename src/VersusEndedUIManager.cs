/*
 * Runs the end-of-versus menu, a single menu that stays hidden until TriggerOpening pushes it. It
 * has play-again and return-to-menu buttons, plus a wishlist button in demo builds. The button
 * handlers announce the choice through the static OnVersusEndedSelectionMade event and then clear
 * the menu stack. Navigation is driven each frame from the first player's input through the base
 * class.
 */
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using Navigation = UnityEngine.UI.Navigation;

public class VersusEndedUIManager : UIMenusManager
{
    [SerializeField] private MenuController _initialSelectionMenu;

    [Header("Buttons")] 
    [SerializeField] private Button _playAgainButton;
    [SerializeField] private Button _wishlistButton;
    [SerializeField] private Button _returnToMainMenuButton;
    
    public delegate void VersusEndedSelectionMade(VersusEndedSelection selection);
    public static event VersusEndedSelectionMade OnVersusEndedSelectionMade;

    protected override void Start()
    {
        base.Start();

        // Passing null keeps the base event system without a warning; the menu is told its manager
        // and then hidden until TriggerOpening.
        InitializeMenus(null);
        _initialSelectionMenu.gameObject.SetActive(false);
        
        ConfigureButtonsForBuildType();
    }
    
    private void ConfigureButtonsForBuildType()
    {
        bool isDemo = DebugGlobals.IsDemo;
        
        // Show/hide wishlist button based on build type
        if (_wishlistButton != null)
        {
            _wishlistButton.gameObject.SetActive(isDemo);
        }

        // Reconfigure navigation based on build type
        if (isDemo)
        {
            // Demo layout: Play Again -> Wishlist -> Return to Menu
            if (_playAgainButton != null && _wishlistButton != null && _returnToMainMenuButton != null)
            {
                // Play Again button
                Navigation playAgainNav = _playAgainButton.navigation;
                playAgainNav.mode = Navigation.Mode.Explicit;
                playAgainNav.selectOnDown = _wishlistButton;
                playAgainNav.selectOnUp = _returnToMainMenuButton;
                _playAgainButton.navigation = playAgainNav;

                // Wishlist button
                Navigation wishlistNav = _wishlistButton.navigation;
                wishlistNav.mode = Navigation.Mode.Explicit;
                wishlistNav.selectOnDown = _returnToMainMenuButton;
                wishlistNav.selectOnUp = _playAgainButton;
                _wishlistButton.navigation = wishlistNav;

                // Return to Menu button
                Navigation returnNav = _returnToMainMenuButton.navigation;
                returnNav.mode = Navigation.Mode.Explicit;
                returnNav.selectOnDown = _playAgainButton;
                returnNav.selectOnUp = _wishlistButton;
                _returnToMainMenuButton.navigation = returnNav;
            }
        }
        else
        {
            // Full game layout: Play Again <-> Return to Menu (wishlist hidden)
            if (_playAgainButton != null && _returnToMainMenuButton != null)
            {
                // Play Again button
                Navigation playAgainNav = _playAgainButton.navigation;
                playAgainNav.mode = Navigation.Mode.Explicit;
                playAgainNav.selectOnDown = _returnToMainMenuButton;
                playAgainNav.selectOnUp = _returnToMainMenuButton;
                _playAgainButton.navigation = playAgainNav;

                // Return to Menu button
                Navigation returnNav = _returnToMainMenuButton.navigation;
                returnNav.mode = Navigation.Mode.Explicit;
                returnNav.selectOnDown = _playAgainButton;
                returnNav.selectOnUp = _playAgainButton;
                _returnToMainMenuButton.navigation = returnNav;
            }
        }
    }

    private void Update()
    {
        // Navigation is read from the player at index 0 only.
        UpdateFrameForDetectingNavigation(PlayerManager.Instance.GetPlayerInputAtIndex(0));
    }

    public void TriggerOpening()
    {
        ReopenMenus();
    }
    
    protected override void InitializeMenus(MultiplayerEventSystem eventSystem)
    {
        base.InitializeMenus(eventSystem);
        
        _initialSelectionMenu.AssignParentUIMenusManager(this);
    }
    
    protected override void ReopenMenus()
    {
        OpenMenu(_initialSelectionMenu);
    }

    public void ReturnToMainMenuButtonClicked()
    {
        // Listeners are invoked before the stack is cleared and the menu hidden.
        OnVersusEndedSelectionMade?.Invoke(VersusEndedSelection.returnToMainMenu);
        
        CloseAllMenus();
    }
    
    public void PlayAgainButtonClicked()
    {
        OnVersusEndedSelectionMade?.Invoke(VersusEndedSelection.playAgain);
        
        CloseAllMenus();
    }
    
    public void WishlistOnSteamButtonClicked()
    {
        // Opens the store page through Application.OpenURL and leaves the menu stack as it is.
        Application.OpenURL("https://store.steampowered.com/app/YOUR_STEAM_APP_ID/");
    }
}
