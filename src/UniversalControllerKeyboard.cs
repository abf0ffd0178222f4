using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Steamworks;
using System.IO;

/// <summary>
/// Universal keyboard solution that works with both physical and virtual controllers.
/// Automatically detects controller type via Steam Input and uses appropriate keyboard.
/// Includes comprehensive logging to file for Steam debugging.
/// </summary>
public class UniversalControllerKeyboard : MonoBehaviour
{
    [Header("Input Field Configuration")]
    [SerializeField, Tooltip("The TMP_InputField to attach the keyboard to. Auto-detected if not set.")]
    private TMP_InputField inputField;

    [SerializeField, Tooltip("Description shown in the Steam keyboard header")]
    private string keyboardDescription = "Enter Ruleset Name";

    [SerializeField, Tooltip("Maximum number of characters allowed")]
    private uint maxCharacters = 256;

    [Header("Debug Options")]
    [SerializeField, Tooltip("Enable detailed logging for troubleshooting")]
    private bool verboseLogging = true;

    [SerializeField, Tooltip("Write logs to file for debugging when running via Steam")]
    private bool writeLogsToFile = true;

    [SerializeField, Tooltip("Show debug info on screen (helpful for testing)")]
    private bool showOnScreenDebug = false;

    [Header("Navigation Options")]
    [SerializeField, Tooltip("GameObject to select after keyboard closes (optional - uses input field's navigation if not set)")]
    private GameObject selectAfterKeyboard;

    private TouchScreenKeyboard touchKeyboard;
    /// <summary>
    /// Set only after the Steam keyboard or the touch keyboard actually opens. Cleared when text is
    /// read, on dismissal, or when the touch keyboard finishes. While it is true, Submit is
    /// ignored.
    /// </summary>
    private bool keyboardOpen = false;
    /// <summary>
    /// Driven by onSelect/onDeselect, so Update listens for Submit only while this field has focus.
    /// </summary>
    private bool inputFieldIsSelected = false;
    /// <summary>
    /// Kept in a field so the callback stays registered until OnDestroy disposes it.
    /// </summary>
    private Callback<GamepadTextInputDismissed_t> m_GamepadTextInputDismissed;
    private string onScreenDebugText = "";

    /// <summary>
    /// The path is static, so every instance writes to the same file, and each instance's Start
    /// truncates it.
    /// </summary>
    private static string LogFilePath => Path.Combine(Application.persistentDataPath, "SteamKeyboardDebug.log");

    void Start()
    {
        // Initialize log file
        if (writeLogsToFile)
        {
            try
            {
                // WriteAllText overwrites, so each run starts a fresh log holding only the date
                // header, and later lines are appended to it.
                File.WriteAllText(LogFilePath, $"=== Steam Keyboard Debug Log - {System.DateTime.Now} ===\n");
                LogToFile($"Log file location: {LogFilePath}");
            }
            catch (System.Exception ex)
            {
                // A failure here only reaches the console; later LogToFile calls still try to
                // append and report their own failures.
                Debug.LogError($"[UniversalControllerKeyboard] Failed to create log file: {ex.Message}");
            }
        }

        // Auto-detect input field if not set
        if (inputField == null)
        {
            // Only this GameObject is searched. If nothing is found, no listeners are attached and
            // Submit can never open a keyboard.
            inputField = GetComponent<TMP_InputField>();
        }

        // Validate input field
        if (inputField != null)
        {
            // IMPORTANT: DO NOT enable onFocusSelectAll - it directly calls Input.GetKeyDown(Return)!
            // This breaks virtual controllers. We handle selection in OnSelected() instead.

            // Subscribe to input field events to detect when it's selected
            inputField.onSelect.AddListener(OnSelected);
            // Removed again in OnDestroy, so inputField has to be the same object at both points.
            inputField.onDeselect.AddListener(OnDeselected);
            // The menu may already have selected the field before this Start ran.
            inputFieldIsSelected = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == inputField.gameObject;

            LogInfo($"[UniversalControllerKeyboard] Initialized on {gameObject.name}");
        }
        else
        {
            LogError($"[UniversalControllerKeyboard] No TMP_InputField assigned or found on {gameObject.name}!");
        }

        // Initialize Steam Input to detect controller types
        if (SteamManager.Initialized)
        {
            // The result is only logged; the dismissal callback is registered whether or not Init
            // succeeds.
            bool initSuccess = SteamInput.Init(false);
            LogInfo($"[UniversalControllerKeyboard] Steam Input API initialized: {initSuccess}");

            // Log connected controllers
            InputHandle_t[] handles = new InputHandle_t[16];
            // The buffer holds 16 handles, so at most 16 controllers are reported.
            int numControllers = SteamInput.GetConnectedControllers(handles);
            LogInfo($"[UniversalControllerKeyboard] Connected controllers detected by Steam Input: {numControllers}");

            // Zero controllers only produces warnings; OpenKeyboard still tries the Steam keyboard
            // later.
            if (numControllers == 0)
            {
                LogWarning($"[UniversalControllerKeyboard] No controllers detected by Steam Input API!");
                LogWarning($"  This is why ShowGamepadTextInput fails.");
                LogWarning($"  Make sure:");
                LogWarning($"  1. Controller is connected before launching game");
                LogWarning($"  2. Steam → Settings → Controller → Enable controller support");
                LogWarning($"  3. Try restarting Steam with controller connected");
            }

            // Register callback to know when keyboard is done
            m_GamepadTextInputDismissed = Callback<GamepadTextInputDismissed_t>.Create(OnGamepadTextInputDismissed);
            LogInfo($"[UniversalControllerKeyboard] Steam callback registered. Steam initialized: {SteamManager.Initialized}");
        }
        else
        {
            LogWarning("[UniversalControllerKeyboard] Steam is not initialized. Keyboard will use fallback if available.");
        }
    }

    void OnSelected(string currentText)
    {
        inputFieldIsSelected = true;
        LogInfo("[UniversalControllerKeyboard] Input field selected (press Submit/A to open keyboard)");
        UpdateOnScreenDebug("Input field selected - press Submit/A to open keyboard");
    }

    void OnDeselected(string currentText)
    {
        inputFieldIsSelected = false;
        LogInfo("[UniversalControllerKeyboard] Input field deselected");
    }

    void OnGUI()
    {
        if (showOnScreenDebug && !string.IsNullOrEmpty(onScreenDebugText))
        {
            GUI.Label(new Rect(10, 10, Screen.width - 20, 200), onScreenDebugText);
        }
    }

    void Update()
    {
        // CRITICAL: Run Steam Input callbacks every frame (even without controller state usage)
        // This is required for Steam keyboard to work properly
        if (SteamManager.Initialized)
        {
            // Runs every frame while Steam is initialized, whether or not a keyboard is open.
            SteamInput.RunFrame(true);  // true = bReservedValue (deprecated, always pass true)
        }

        // Check for Submit button (A on gamepad, Enter on keyboard) when input field is selected
        // Use UI Submit button instead of raw controller buttons to work with virtual controller
        if (inputFieldIsSelected && !keyboardOpen)
        {
            bool submitPressed = false;

            // Check Unity's Submit button (maps to A on gamepad, Enter on keyboard)
            if (Input.GetButtonDown("Submit"))
            {
                submitPressed = true;
            }

            // Also check direct Enter key and numpad enter as fallback
            if (!submitPressed)
            {
                // JoystickButton0 is checked directly, so a pad press is caught even when no
                // Submit button is mapped to it.
                submitPressed = Input.GetKeyDown(KeyCode.Return) ||
                                Input.GetKeyDown(KeyCode.KeypadEnter) ||
                                Input.GetKeyDown(KeyCode.JoystickButton0);
            }

            if (submitPressed)
            {
                LogInfo("[UniversalControllerKeyboard] Submit button pressed on input field");
                UpdateOnScreenDebug("Submit pressed - opening keyboard...");
                OpenKeyboard();
            }
        }

        // Handle Steam keyboard input events
        if (SteamManager.Initialized && keyboardOpen)
        {
            // Check if we've received the text input event
            if (SteamUtils.GetEnteredGamepadTextInput(out string text, maxCharacters))
            {
                // Steam's text replaces the field outright; maxCharacters is the buffer size
                // passed to Steam.
                inputField.text = text;

                // Mark as closed since we got the text
                keyboardOpen = false;

                // Immediately deselect input field to prevent value restoration
                // Without this, the gamepad continues navigating and causes input fields
                // to restore their previous saved values instead of keeping the Steam keyboard text
                if (EventSystem.current != null)
                {
                    // If this read wins the race with OnGamepadTextInputDismissed, the callback
                    // still runs afterwards, and its navigation replaces the null selection set
                    // here.
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        // Handle TouchScreenKeyboard
        if (touchKeyboard != null)
        {
            // Done copies the text; Canceled or LostFocus keeps the old text. While Visible the
            // session stays open, and it is polled again next frame.
            if (touchKeyboard.status == TouchScreenKeyboard.Status.Done)
            {
                inputField.text = touchKeyboard.text;
                touchKeyboard = null;
                keyboardOpen = false;
            }
            else if (touchKeyboard.status != TouchScreenKeyboard.Status.Visible)
            {
                // Keep the original text if canceled or the keyboard lost focus
                touchKeyboard = null;
                keyboardOpen = false;
            }
        }
    }

    void OpenKeyboard()
    {
        // Prevent opening multiple keyboards - only allow one at a time
        if (keyboardOpen)
        {
            LogWarning("[UniversalControllerKeyboard] Keyboard already open, ignoring request");
            return;
        }

        LogInfo("[UniversalControllerKeyboard] OpenKeyboard() called");
        UpdateOnScreenDebug("OpenKeyboard() called");

        // Try Steam keyboard first (works for both physical and virtual controllers)
        if (SteamManager.Initialized)
        {
            bool overlayEnabled = SteamUtils.IsOverlayEnabled();
            LogInfo($"[UniversalControllerKeyboard] Steam initialized: YES, Overlay enabled: {overlayEnabled}");
            UpdateOnScreenDebug($"Steam: Initialized={SteamManager.Initialized}, Overlay={overlayEnabled}");

            // With the overlay off, ShowGamepadTextInput is never called and control falls through
            // to the touch keyboard check.
            if (overlayEnabled)
            {
                LogInfo($"[UniversalControllerKeyboard] Calling ShowGamepadTextInput for '{keyboardDescription}'");
                UpdateOnScreenDebug($"Calling ShowGamepadTextInput...");

                // Show Steam's native keyboard
                // This works with BOTH physical and virtual controllers
                // Steam automatically routes controller input to the keyboard
                // Pass in current text so the keyboard shows existing content
                bool success = SteamUtils.ShowGamepadTextInput(
                    EGamepadTextInputMode.k_EGamepadTextInputModeNormal,
                    EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine,
                    keyboardDescription,
                    maxCharacters,
                    inputField.text  // ← Pass in existing text
                );

                // Returning here keeps the touch keyboard from opening as well. On FALSE, control
                // falls through to that fallback.
                if (success)
                {
                    keyboardOpen = true;
                    LogInfo($"[UniversalControllerKeyboard] ✅ Steam keyboard opened successfully!");
                    UpdateOnScreenDebug("✅ Keyboard opened successfully!");
                    return;
                }
                else
                {
                    LogError($"[UniversalControllerKeyboard] ❌ ShowGamepadTextInput returned FALSE - This usually means:");
                    LogError($"  1. No controller is connected/detected");
                    LogError($"  2. Steam Input is intercepting the controller");
                    LogError($"  3. The game isn't launched through Steam (for uploaded builds)");
                    LogError($"  Check: Steam Library → Right-click game → Properties → Controller settings");
                    UpdateOnScreenDebug($"❌ ShowGamepadTextInput returned FALSE\nCheck log file for details");
                }
            }
            else
            {
                LogError($"[UniversalControllerKeyboard] ❌ Steam Overlay is DISABLED!");
                LogError($"  Fix: Steam → Settings → In-Game → Enable 'Enable the Steam Overlay while in-game'");
                LogError($"  Then restart your game");
                UpdateOnScreenDebug($"❌ Steam Overlay is DISABLED!\nEnable in Steam Settings");
            }
        }
        else
        {
            LogError($"[UniversalControllerKeyboard] ❌ Steam is NOT initialized!");
            LogError($"  Make sure:");
            LogError($"  1. Steam is running");
            LogError($"  2. For standalone builds: steam_appid.txt exists next to .exe");
            LogError($"  3. For Steam builds: Launch through Steam Library");
            UpdateOnScreenDebug($"❌ Steam NOT initialized!\nCheck log file for details");
        }

        // Fallback to Unity's TouchScreenKeyboard (Steam Deck or other platforms)
        if (TouchScreenKeyboard.isSupported)
        {
            LogInfo("[UniversalControllerKeyboard] Opening TouchScreenKeyboard as fallback");
            UpdateOnScreenDebug("Opening TouchScreenKeyboard fallback");
            touchKeyboard = TouchScreenKeyboard.Open(
                inputField.text,
                TouchScreenKeyboardType.Default,
                false,  // autocorrection
                false,  // multiline
                false,  // secure
                false,  // alert
                keyboardDescription
            );
            // The same flag guards both paths; Update clears it once the touch keyboard reports
            // Done, Canceled or LostFocus.
            keyboardOpen = true;
        }
        else
        {
            // Nothing opens and keyboardOpen stays false, so the next Submit retries the whole
            // sequence.
            LogWarning("[UniversalControllerKeyboard] No keyboard system available! Input will require physical keyboard.");
            UpdateOnScreenDebug("No keyboard system available");
        }
    }

    /// <summary>
    /// Runs from Steam callback dispatch. On cancel the field keeps its old text, but focus still
    /// moves on.
    /// </summary>
    void OnGamepadTextInputDismissed(GamepadTextInputDismissed_t pCallback)
    {
        LogInfo($"[UniversalControllerKeyboard] Steam keyboard dismissed. Submitted: {pCallback.m_bSubmitted}");
        UpdateOnScreenDebug($"Keyboard dismissed. Submitted: {pCallback.m_bSubmitted}");

        if (pCallback.m_bSubmitted)
        {
            // Grab the text the user entered
            if (SteamUtils.GetEnteredGamepadTextInput(out string text, maxCharacters))
            {
                inputField.text = text;
                LogInfo($"[UniversalControllerKeyboard] Text updated: '{text}'");
                UpdateOnScreenDebug($"Text updated: '{text}'");
            }
        }

        // Cleared whether or not text was submitted, so the field can be reopened.
        keyboardOpen = false;

        // Navigate to next element after keyboard closes
        if (EventSystem.current != null)
        {
            GameObject nextSelectable = GetNextSelectable();
            if (nextSelectable != null)
            {
                EventSystem.current.SetSelectedGameObject(nextSelectable);
                LogInfo($"[UniversalControllerKeyboard] Selected next element: {nextSelectable.name}");
            }
            else
            {
                // Fallback: reselect this input field
                EventSystem.current.SetSelectedGameObject(inputField.gameObject);
                LogInfo("[UniversalControllerKeyboard] Reselected input field (no next element found)");
            }
        }
    }

    /// <summary>
    /// The order is the explicit selectAfterKeyboard, then the field's Down neighbour, then its
    /// Right neighbour, and finally the field itself.
    /// </summary>
    GameObject GetNextSelectable()
    {
        // Priority 1: Use explicitly configured element
        if (selectAfterKeyboard != null)
        {
            return selectAfterKeyboard;
        }

        // Priority 2: Use input field's navigation (DOWN direction is most common)
        Selectable selectable = inputField.GetComponent<Selectable>();
        if (selectable != null)
        {
            // Try DOWN first (most common navigation after text input)
            Selectable down = selectable.FindSelectableOnDown();
            if (down != null)
            {
                return down.gameObject;
            }

            // Try RIGHT as alternative
            Selectable right = selectable.FindSelectableOnRight();
            if (right != null)
            {
                return right.gameObject;
            }
        }

        // Fallback: return the input field itself
        return inputField.gameObject;
    }

    /// <summary>
    /// verboseLogging silences only console info. File output depends on writeLogsToFile alone, and
    /// warnings and errors always reach the console.
    /// </summary>
    private void LogInfo(string message)
    {
        if (verboseLogging)
        {
            Debug.Log(message);
        }
        LogToFile(message);
    }

    private void LogWarning(string message)
    {
        Debug.LogWarning(message);
        LogToFile("WARNING: " + message);
    }

    private void LogError(string message)
    {
        Debug.LogError(message);
        LogToFile("ERROR: " + message);
    }

    /// <summary>
    /// The file is opened and appended once per message. Exceptions are caught and reported, so a
    /// logging failure does not stop the keyboard flow.
    /// </summary>
    private void LogToFile(string message)
    {
        if (writeLogsToFile)
        {
            try
            {
                // Time of day only, for example 14:03:27.512; the date appears once in the header
                // written by Start.
                string timestamp = System.DateTime.Now.ToString("HH:mm:ss.fff");
                File.AppendAllText(LogFilePath, $"[{timestamp}] {message}\n");
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[UniversalControllerKeyboard] Failed to write to log file: {ex.Message}");
            }
        }
    }

    private void UpdateOnScreenDebug(string message)
    {
        if (showOnScreenDebug)
        {
            // Replaces rather than appends, so only the latest message is shown.
            onScreenDebugText = $"Steam Keyboard Debug:\n{message}\n\nLog file: {LogFilePath}";
        }
    }

    void OnDestroy()
    {
        // Clean up event listeners
        if (inputField != null)
        {
            inputField.onSelect.RemoveListener(OnSelected);
            inputField.onDeselect.RemoveListener(OnDeselected);
        }

        // Clean up Steam callback
        m_GamepadTextInputDismissed?.Dispose();

        // Shutdown Steam Input
        if (SteamManager.Initialized)
        {
            // Shutdown applies to the Steam Input interface as a whole, not only to this
            // component.
            SteamInput.Shutdown();
        }
    }
}
