/*
 * Keeps a stack of menu controllers for one screen and shows the top one. Overlays are the
 * exception: they leave the menu beneath them visible. It remembers which element was selected on
 * each menu so that going back restores it, and it fades menus in and out over transitionDuration.
 * OpenMenu, OpenOverlayMenu and CloseMenu push and pop the stack and pass menus to the open and
 * close helpers, which either switch at once or run fade coroutines. Once an event system with an
 * InputSystemUIInputModule is known, its UI/Cancel action drives Back through a short lockout.
 * Subclasses call UpdateFrameForDetectingNavigation each frame for rate-limited stick navigation,
 * and they supply ReopenMenus and the hook methods.
 */
using System.Collections;
using System.Collections.Generic;
using Mole.AudioManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

public abstract class UIMenusManager : MonoBehaviour
{
    /// <summary>
    /// Zero or negative makes every open and close switch instantly instead of starting a fade
    /// coroutine.
    /// </summary>
    [SerializeField] private float transitionDuration = 0.1f; // Time in seconds for the fade effect
    
    /// <summary>
    /// Set by UpdateEventSystem or by the global toggle; while it is null, EventSystemToUse falls
    /// back to EventSystem.current.
    /// </summary>
    private MultiplayerEventSystem _eventSystem;
    [SerializeField]
    private bool _useCustomEventSystem;
    private InputSystemUIInputModule _inputModule;
    
    /// <summary>
    /// The top entry is the menu being shown; CloseMenu pops it and reopens the one beneath.
    /// </summary>
    protected Stack<MenuController>                    _menuStack           = new Stack<MenuController>();
    /// <summary>
    /// Selection to restore for each menu when it reopens; entries are overwritten but only removed
    /// when CloseAllMenus clears them all.
    /// </summary>
    protected Dictionary<MenuController, GameObject> _lastSelectedButtons = new Dictionary<MenuController, GameObject>();

    private InputAction _backAction;
    private InputAction _secondaryAction;

    /// <summary>
    /// While true, Back presses are ignored; it is set for _backInputCooldown seconds after each
    /// Back that closes a menu.
    /// </summary>
    protected bool  _backInputLocked = false;
    protected float _currentBackInputCooldownTimer = 0f;
    
    private static readonly float _backInputCooldown = 0.25f;
    
    /// <summary>
    /// Yields null if neither the assigned system nor EventSystem.current is a
    /// MultiplayerEventSystem.
    /// </summary>
    public MultiplayerEventSystem EventSystemToUse => _eventSystem != null ? _eventSystem : EventSystem.current as MultiplayerEventSystem;
    
    protected InputSystemUIInputModule InputModuleToUse => _inputModule;
    
    /// <summary>
    /// The stick must exceed 0.5 in magnitude on the axis that is kept before it counts as a move.
    /// </summary>
    private static readonly float _inputDeadzone = 0.5f;
    /// <summary>
    /// Counts unscaled seconds since the last navigation move; the 0.2 second gate lets a held
    /// stick repeat at most about five moves per second.
    /// </summary>
    private                 float navTimer       = 0f;

    protected virtual void Start()
    {
        if (!_useCustomEventSystem)
        {
            // Setup of the Back and secondary actions runs one frame later rather than inside
            // Start.
            StartCoroutine(DelaySetupExtraButtons());
            
            GameManager.OnGlobalEventSystemToggled += GlobalEventSystemToggled;
        }
    }
    
    protected virtual void OnDisable()
    {
        // Coroutines stop when the object is deactivated, so HandleBackButtonPress may never reach
        // its unlock; resetting here keeps Back usable after the object is re-enabled.
        _backInputLocked = false;
        _currentBackInputCooldownTimer = 0;
    }

    protected virtual void OnDestroy()
    {
        UnregisterInputActions();
        
        if (!_useCustomEventSystem)
        {
            // Only unsubscribes in the case where Start subscribed.
            GameManager.OnGlobalEventSystemToggled -= GlobalEventSystemToggled;
        }
    }
    
    private void UnregisterInputActions()
    {
        if (_backAction != null)
        {
            _backAction.performed -= OnBackButtonPressed;
            _backAction.Disable();
        }
        if (_secondaryAction != null)
        {
            _secondaryAction.performed -= OnSecondaryActionButtonPressed;
            _secondaryAction.Disable();
        }
    }
    
    private void GlobalEventSystemToggled(bool enabled, EventSystem eventSystem)
    {
        if (enabled)
        {
            // The cast yields null for a plain EventSystem, which leaves EventSystemToUse on
            // EventSystem.current.
            this._eventSystem = eventSystem as MultiplayerEventSystem;
            
            StartCoroutine(DelaySetupExtraButtons());
        }
        else
        {
            // Disabling removes the action handlers so Back no longer reaches this manager;
            // re-enabling runs setup again.
            UnregisterInputActions();
        }
    }
    
    private IEnumerator DelaySetupExtraButtons()
    {
        yield return null;
        SetupExtraButtons();
    }
    
    protected virtual void InitializeMenus(MultiplayerEventSystem eventSystem)
    {
        UpdateEventSystem(eventSystem);
    }
    
    protected void UpdateEventSystem(MultiplayerEventSystem eventSystem)
    {
        if (_useCustomEventSystem)
        {
            this._eventSystem = eventSystem;
            
            StartCoroutine(DelaySetupExtraButtons());
        }
        else
        {
            // A null event system is accepted without a warning, so subclasses can call
            // InitializeMenus(null) when they do not use a custom system.
            if (eventSystem != null)
            {
                Debug.LogWarning($"Attempted to init menu with a new event system even though menu set to not use custom event system: {this}");
            }
        }
    }

    protected virtual void PreOpenMenu(MenuController newMenu) { }

    /// <summary>
    /// The selection on the covered menu is recorded before it closes, so that Back returns to that
    /// selection; a menu stacked without opening keeps the selection it was stacked with. If the
    /// stack is empty, this just opens the new menu without playing a sound.
    /// </summary>
    public virtual void OpenMenu(MenuController newMenu)
    {
        if (_menuStack.Count > 0)
        {
            SoundManager.PlaySound(SoundType.UIValidSelection);
            
            MenuController currentMenu = _menuStack.Peek();
            
            GameObject currentlySelectedButton = EventSystemToUse.currentSelectedGameObject;
            
            // An inactive menu here was stacked without being opened, so the selection stored for
            // it is kept.
            if (currentlySelectedButton != null && currentMenu.gameObject.activeSelf)
            {
                _lastSelectedButtons[currentMenu] = currentlySelectedButton;
            }
            
            if (transitionDuration <= 0)
            {
                CloseMenuWithoutTransition(currentMenu);
            }
            else
            {
                // This fade-out runs alongside the fade-in started below, so both menus change
                // during the same transitionDuration.
                StartCoroutine(CloseMenuWithTransition(currentMenu));
            }
        }
        
        _menuStack.Push(newMenu);
        
        if (transitionDuration <= 0)
        {
            OpenMenuWithoutTransition(newMenu);
        }
        else
        {
            StartCoroutine(OpenMenuWithTransition(newMenu));
        }
    }
    
    public virtual void OpenOverlayMenu(MenuController overlayMenu)
    {
        // Unlike OpenMenu, the covered menu is not closed and stays visible beneath the overlay.
        // When the overlay is closed, the covered menu is still active, so reopening it skips the
        // fade and only restores its selection.
        SoundManager.PlaySound(SoundType.UIValidSelection);
        
        if (_menuStack.Count > 0 && EventSystemToUse.currentSelectedGameObject != null)
        {
            _lastSelectedButtons[_menuStack.Peek()] = EventSystemToUse.currentSelectedGameObject;
        }
        
        _menuStack.Push(overlayMenu);
        
        if (transitionDuration <= 0)
        {
            OpenMenuWithoutTransition(overlayMenu);
        }
        else
        {
            StartCoroutine(OpenMenuWithTransition(overlayMenu));
        }
    }
    
    protected void AddMenuToPreviousStackWithoutOpening(MenuController menuToStack, GameObject gameObjectToBeSelectedWhenGoingBack)
    {
        // The menu is not activated; a later CloseMenu of the menu above it opens this one and
        // selects the given object.
        _menuStack.Push(menuToStack);
        if (gameObjectToBeSelectedWhenGoingBack != null)
        {
            _lastSelectedButtons[menuToStack] = gameObjectToBeSelectedWhenGoingBack;
        }
    }
    
    public virtual void CloseMenu()
    {
        if (_menuStack.Count > 0)
        {
            MenuController menuToClose = _menuStack.Pop();
            
            if (transitionDuration <= 0)
            {
                CloseMenuWithoutTransition(menuToClose);
            }
            else
            {
                StartCoroutine(CloseMenuWithTransition(menuToClose));
            }
            
            // Popping the last menu leaves nothing to reopen and plays no back sound.
            if (_menuStack.Count > 0)
            {
                MenuController menuToOpen = _menuStack.Peek();
                
                if (transitionDuration <= 0)
                {
                    OpenMenuWithoutTransition(menuToOpen);
                }
                else
                {
                    StartCoroutine(OpenMenuWithTransition(menuToOpen));
                }
                
                SoundManager.PlaySound(SoundType.UIBackButton);
            }
        }
    }
    
    protected void CloseAllMenus()
    {
        if (_menuStack.Count > 0)
        {
            // Only the top menu is deactivated; the remaining entries are dropped from the stack
            // without touching their objects.
            MenuController menuToClose = _menuStack.Pop();
            menuToClose.gameObject.SetActive(false);
        }
        
        _lastSelectedButtons.Clear();
        _menuStack.Clear();
    }
    
    protected abstract void ReopenMenus();
    
    private IEnumerator OpenMenuWithTransition(MenuController menu)
    {
        PreOpenMenu(menu);
        
        // Only open the menu visually if it is not already open
        if (!menu.gameObject.activeSelf)
        {
            menu.gameObject.SetActive(true);
            // Selection is assigned only after the fade ends, so buttons are not selected while
            // the menu is still transparent.
            yield return FadeCanvas(menu.CanvasGroup, 0f, 1f, transitionDuration);
        }

        // An override returning true takes over selection. Otherwise the remembered object is used
        // if it still exists and is active in the hierarchy, and the menu's default button is used
        // if not.
        if (!OpenMenuAssignSelectedGameObjectSpecialCase(menu))
        {
            if (_lastSelectedButtons.TryGetValue(menu, out GameObject lastSelectedButton) && lastSelectedButton != null && lastSelectedButton.activeInHierarchy)
            {
                EventSystemToUse.SetSelectedGameObject(lastSelectedButton);
            }
            else
            {
                menu.SelectDefaultButton();
            }
        }
    }
    
    private void OpenMenuWithoutTransition(MenuController menu)
    {
        PreOpenMenu(menu);
        
        // Only open the menu visually if it is not already open
        if (!menu.gameObject.activeSelf)
        {
            menu.gameObject.SetActive(true);
            
            // A menu without a CanvasGroup is simply activated.
            if (menu.CanvasGroup != null)
            {
                menu.CanvasGroup.alpha = 1;
            }
        }
        
        if (!OpenMenuAssignSelectedGameObjectSpecialCase(menu))
        {
            if (_lastSelectedButtons.TryGetValue(menu, out GameObject lastSelectedButton) && lastSelectedButton != null && lastSelectedButton.activeInHierarchy)
            {
                EventSystemToUse.SetSelectedGameObject(lastSelectedButton);
            }
            else
            {
                menu.SelectDefaultButton();
            }
        }
    }

    protected virtual bool OpenMenuAssignSelectedGameObjectSpecialCase(MenuController menu)
    {
        return false;
    }

    private IEnumerator CloseMenuWithTransition(MenuController menu)
    {
        yield return FadeCanvas(menu.CanvasGroup, 1f, 0f, transitionDuration);
        menu.gameObject.SetActive(false);
    }
    
    private void CloseMenuWithoutTransition(MenuController menu)
    {
        if (menu.CanvasGroup != null)
        {
            menu.CanvasGroup.alpha = 0;
        }
        
        menu.gameObject.SetActive(false);
    }
    
    private IEnumerator FadeCanvas(CanvasGroup canvasGroup, float startAlpha, float endAlpha, float duration)
    {
        // With no CanvasGroup the fade ends at once, so a close deactivates immediately and an
        // open selects immediately.
        if (canvasGroup == null)
            yield break;

        float elapsedTime = 0f;
        
        // Example: a duration of 0.1 at 60 fps gives alpha 1, 0.83, 0.67 and so on for about six
        // frames when fading out.
        while (elapsedTime < duration)
        {
            canvasGroup.alpha = Mathf.Lerp(startAlpha, endAlpha, elapsedTime / duration);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        // Frame steps rarely land exactly on the duration, so the end alpha is set explicitly.
        canvasGroup.alpha = endAlpha;
    }
    
    private void SetupExtraButtons()
    {
        // Needs a non-null EventSystemToUse; the Cancel and secondary actions are looked up in
        // this module's actions asset.
        _inputModule = EventSystemToUse.GetComponent<InputSystemUIInputModule>();
        
        if (_inputModule != null)
        {
            SetupBackButton();
            SetupSecondaryActionButton();
        }
        else
        {
            Debug.LogError("InputSystemUIInputModule is not attached to the EventSystem. Cannot setup Back, secondary, etc buttons.");
        }
    }
    
    private void SetupBackButton()
    {
        _backAction = _inputModule.actionsAsset.FindAction("UI/Cancel"); 
        // Unlike the secondary action below, a missing "UI/Cancel" action is not checked before
        // subscribing.
        _backAction.performed += OnBackButtonPressed;
        _backAction.Enable();
    }
    
    private void OnBackButtonPressed(InputAction.CallbackContext context)
    {
        if (_backInputLocked)
        {
            return;
        }
        
        // A count above one means there is a menu to return to. With one menu or none, Back goes
        // to the subclass hook instead of closing the root menu.
        if (_menuStack.Count > 1)
        {
            StartCoroutine(HandleBackButtonPress());
        }
        else
        {
            HandleBackButtonPressedWhenStackEmpty();
        }
    }
    
    private IEnumerator HandleBackButtonPress()
    {
        _backInputLocked = true;
        // The lock is released by whichever finishes first: WaitForSeconds in scaled time, or the
        // unscaled countdown in UpdateFrameForDetectingNavigation when a subclass calls it. With
        // Time.timeScale at zero, only the countdown progresses.
        _currentBackInputCooldownTimer = _backInputCooldown;
        
        CloseMenu();
        
        yield return new WaitForSeconds(_backInputCooldown);

        _backInputLocked = false;
        _currentBackInputCooldownTimer = 0;
    }
    
    protected virtual void HandleBackButtonPressedWhenStackEmpty() { }
    
    private void SetupSecondaryActionButton()
    {
        _secondaryAction = _inputModule.actionsAsset.FindAction("UI/SecondaryAction");
        if (_secondaryAction != null)
        {
            _secondaryAction.performed += OnSecondaryActionButtonPressed;
            _secondaryAction.Enable();
        }
        else
        {
            // A missing secondary action is logged and skipped, leaving Back working.
            Debug.LogError("Secondary action button not found in Input Actions!");
        }
    }
    
    protected virtual void OnSecondaryActionButtonPressed(InputAction.CallbackContext context) { }

    /// <summary>
    /// Must be called once per frame by the subclass; it also runs down the Back lockout.
    /// </summary>
    protected void UpdateFrameForDetectingNavigation(PlayerInput playerInput)
    {
        if (_backInputLocked)
        {
            _currentBackInputCooldownTimer -= Time.unscaledDeltaTime;
            _currentBackInputCooldownTimer = Mathf.Max(0, _currentBackInputCooldownTimer);

            if (_currentBackInputCooldownTimer <= 0)
            {
                _backInputLocked = false;
            }
        }
        
        navTimer += Time.unscaledDeltaTime;
        
        // The timer resets only when a move happens, so after a pause the next strong push moves
        // at once.
        if (navTimer < 0.2f)
            return;

        Vector2 navInput = playerInput.actions["Navigate"].ReadValue<Vector2>();
        
        // Works better for 1d lists
        float horizontalVal = Mathf.Abs(navInput.x) > Mathf.Abs(navInput.y) ? navInput.x : 0;
        float verticalVal = Mathf.Abs(navInput.y) >= Mathf.Abs(navInput.x) ? navInput.y : 0;
        navInput = new Vector2(horizontalVal, verticalVal);

        if (navInput.y > _inputDeadzone)
        {
            Navigate(MoveDirection.Up);
            navTimer = 0f;
        }
        else if (navInput.y < -_inputDeadzone)
        {
            Navigate(MoveDirection.Down);
            navTimer = 0f;
        }
        else if (navInput.x > _inputDeadzone)
        {
            Navigate(MoveDirection.Right);
            navTimer = 0f;
        }
        else if (navInput.x < -_inputDeadzone)
        {
            Navigate(MoveDirection.Left);
            navTimer = 0f;
        }
    }

    /// <summary>
    /// Uses the Selectable's own neighbour lookups. The selection is left unchanged when nothing is
    /// selected, the selection has no Selectable, or there is no neighbour in that direction.
    /// </summary>
    private void Navigate(MoveDirection direction)
    {
        GameObject currentSelection = EventSystemToUse.currentSelectedGameObject;
        
        if (currentSelection == null)
        {
            return;
        }
        
        Selectable selectableObject = currentSelection.GetComponent<Selectable>();
        
        if (selectableObject == null)
        {
            return;
        }
        
        Selectable nextSelectableObject = null;
        
        switch (direction)
        {
            case MoveDirection.Up:
                nextSelectableObject = selectableObject.FindSelectableOnUp();
                break;
            case MoveDirection.Down:
                nextSelectableObject = selectableObject.FindSelectableOnDown();
                break;
            case MoveDirection.Left:
                nextSelectableObject = selectableObject.FindSelectableOnLeft();
                break;
            case MoveDirection.Right:
                nextSelectableObject = selectableObject.FindSelectableOnRight();
                break;
        }
        
        if (nextSelectableObject != null)
        {
            EventSystemToUse.SetSelectedGameObject(nextSelectableObject.gameObject);
        }
    }
}
