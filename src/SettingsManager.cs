/*
 * Keeps the player's audio levels, graphics toggles and per-input-category tank-control
 * preferences in one object that persists across scene loads, writing all of them to PlayerPrefs
 * after each change and reading them back in Awake. Graphics setters push their value to
 * QualitySettings, Screen or the debug canvas at once, and volume setters ask AudioManager to
 * refresh. On the control side it tracks which category is in use (keyboard/mouse, gamepad or
 * touch) from the PlayerInput control scheme, from the device behind any started or performed
 * action, or from a fallback detection action when no PlayerInput exists. Each switch looks up
 * that category's stored tank preference, applies it without saving, and raises the category and
 * mode events. After enable and after each scene load or active-scene change, it waits one frame,
 * then applies a starting category and registers the action callbacks.
 */
using System; // Used for StringComparison and Action
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class SettingsManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance's Awake; any later instance destroys its own GameObject instead.
    /// </summary>
    public static SettingsManager Instance;

    [Header("Audio Settings")]
    [SerializeField, Range(0f, 1f)] public float MasterVolume = 1f;
    [SerializeField, Range(0f, 1f)] public float MusicVolume = 1f;
    [SerializeField, Range(0f, 1f)] public float SFXVolume = 1f;

    [Header("Graphics Settings")]
    [SerializeField] public bool UsePostProcessing = true;       
    [SerializeField] private int TargetFrameRate = 120;
    [SerializeField] private bool EnableVSync = true;
    /// <summary>
    /// Its active state follows ShowFPSCounter in ToggleFPS, SetShowFPSCounter and ResetSettings; a
    /// null reference just skips that step.
    /// </summary>
    [SerializeField] private UnityEngine.GameObject debugCanvas;
    [SerializeField] private bool Fullscreen = false;
    [SerializeField] private bool ShowFPSCounter = false;

    [Header("Controls Settings")]
    [SerializeField] private bool UseTankControls = true;
    /// <summary>
    /// When false, HookPlayerInputIfNeeded does nothing and every input handler returns at once,
    /// but the one-frame initial apply still picks a category and sets the mode.
    /// </summary>
    [Tooltip("Auto-detect active input scheme to apply its stored preference.")]
    [SerializeField] private bool AutoDetectControlScheme = true;

    /// <summary>
    /// These strings are the PlayerPrefs keys, so renaming one leaves the stored value behind and
    /// LoadSettings falls back to its default.
    /// </summary>
    private const string MasterKey = "MasterVolume";
    private const string MusicKey = "MusicVolume";
    private const string SFXKey = "SFXVolume";

    private const string PostProcessingKey = "UsePostProcessing";
    private const string VSyncKey = "EnableVSync";
    private const string FullscreenKey = "Fullscreen";
    private const string ShowFPSCounterKey = "ShowFPSCounter";

    [Header("Dynamic Device Switching")]
    [Tooltip("Listen to action activity to switch category when a different device starts being used.")]
    [SerializeField] private bool actionActivityDeviceSwitch = true;

    /// <summary>
    /// May be set in the inspector; HookPlayerInputIfNeeded replaces it with whatever PlayerInput
    /// it finds in the loaded scenes.
    /// </summary>
    [SerializeField] private PlayerInput playerInput;
    [SerializeField]
    [Tooltip("Fallback action for device detection when PlayerInput is missing.")]
    private InputActionReference detectionAction;
    /// <summary>
    /// Only decides whether AttachDetectionAction enables an action that is currently disabled.
    /// </summary>
    [SerializeField] private bool enableDetectionActionWhenNoPlayerInput = true;

    // Category preference flags (Keyboard/Mouse default true, others false)
    private bool tankPrefKeyboardMouse = true;
    private bool tankPrefGamepad = false;
    private bool tankPrefTouch = false;

    // Stored control mode preferences
    private const string TankPrefKBMKey = "TankPref_KBM";
    private const string TankPrefGamepadKey = "TankPref_Gamepad";
    private const string TankPrefTouchKey = "TankPref_Touch";

    /// <summary>
    /// True only while this class is the one that enabled the detection action, so
    /// DetachDetectionAction never disables an action that something else enabled.
    /// </summary>
    private bool detectionActionEnabledLocally = false;
    /// <summary>
    /// Guards onControlsChanged against a second subscription when the hook runs again for the same
    /// PlayerInput.
    /// </summary>
    private bool subscribedToPlayerInput = false;
    /// <summary>
    /// Kept apart from playerInput so that unregistering walks the same actions that received
    /// handlers, even after playerInput has been replaced.
    /// </summary>
    private PlayerInput actionsRegisteredAgainst = null;
    /// <summary>
    /// Unknown until the first apply; LoadSettings resets it so that detection starts afresh.
    /// </summary>
    private InputCategory lastAppliedCategory = InputCategory.Unknown;

    [ContextMenu("ToggleFPS")]
    public void ToggleFPS()
    {
        ShowFPSCounter = !ShowFPSCounter;
        if (debugCanvas != null)
        {
            debugCanvas.SetActive(ShowFPSCounter);
        }
        SaveSettings();
    }

    [ContextMenu("ToggleVSync")]
    public void ToggleVSync()
    {
        EnableVSync = !EnableVSync;
        // A vSyncCount of 1 waits for every vertical blank, and 0 turns syncing off.
        QualitySettings.vSyncCount = EnableVSync ? 1 : 0;
        SaveSettings();
    }

    [ContextMenu("ResetSettings")]
    public void ResetSettings()
    {
        MasterVolume = 1f;
        MusicVolume = 1f;
        SFXVolume = 1f;
        UsePostProcessing = true;
        TargetFrameRate = 120;
        EnableVSync = true;
        Fullscreen = false;
        ShowFPSCounter = false;
        tankPrefKeyboardMouse = true; // default only on reset
        tankPrefGamepad = false;
        tankPrefTouch = false;

        // StartCoroutine runs only up to the first yield here, so the control mode is re-applied
        // on the next frame, after SaveSettings, using the default preferences set above.
        // lastAppliedCategory is not cleared, so a still-available category is restored rather
        // than detected again.
        StartCoroutine(ApplyInitialAfterOneFrame());
        QualitySettings.vSyncCount = EnableVSync ? 1 : 0;
        Screen.fullScreen = Fullscreen;

        if (debugCanvas != null)
        {
            debugCanvas.SetActive(ShowFPSCounter);
        }
        SaveSettings();
    }

    // --- Audio ---
    public float GetMasterVolume() => MasterVolume;
    public float GetMusicVolume() => MusicVolume;
    public float GetSFXVolume() => SFXVolume;

    public void SetMasterVolume(float volume)
    {
        // Out-of-range input is clamped, for example 1.4 becomes 1 and -0.2 becomes 0. The field
        // is set before UpdateVolumes and SaveSettings are called.
        MasterVolume = Mathf.Clamp01(volume);
        AudioManager.Instance.UpdateVolumes();
        SaveSettings();
    }

    public void SetMusicVolume(float volume)
    {
        MusicVolume = Mathf.Clamp01(volume);
        AudioManager.Instance.UpdateVolumes();
        SaveSettings();
    }

    public void SetSFXVolume(float volume)
    {
        SFXVolume = Mathf.Clamp01(volume);
        AudioManager.Instance.UpdateVolumes();
        SaveSettings();
    }

    // --- Graphics ---
    public bool GetUsePostProcessing() => UsePostProcessing;
    public bool GetEnableVSync() => EnableVSync;
    public bool GetFullScreen() => Fullscreen;
    public bool GetShowFPSCounter() => ShowFPSCounter;
    public void SetUsePostProcessing(bool use)
    {
        // Only stores and saves the flag; nothing in this class applies post-processing.
        UsePostProcessing = use;
        SaveSettings();
    }

    public void SetEnableVSync(bool enable)
    {
        EnableVSync = enable;
        QualitySettings.vSyncCount = EnableVSync ? 1 : 0;
        
        SaveSettings();
    }

    public void SetFullScreen(bool fullscreen)
    {
        Fullscreen = fullscreen;
        Screen.fullScreen = Fullscreen;
        
        SaveSettings();
    }

    public void SetShowFPSCounter(bool show)
    {
        ShowFPSCounter = show;
        if (debugCanvas != null)
        {
            debugCanvas.SetActive(ShowFPSCounter);
        }
        SaveSettings();
    }

    // --- Controls ---
    public enum InputCategory { KeyboardMouse, Gamepad, Touch, Unknown }

    public event Action<bool> ControlModeChanged; // (true = tank, false = mobile)
    public event Action<InputCategory> ControlInputCategoryChanged; // notifies when a different category starts being effectively used

    public bool GetUseTankControls() => UseTankControls;
    public bool IsMobileDirectionalMode() => !UseTankControls;

    /// <summary>
    /// Returns the category last applied, which can be Unknown before the first apply;
    /// CurrentInputCategory instead works the answer out fresh from the scheme and devices.
    /// </summary>
    public InputCategory ActiveInputCategory => lastAppliedCategory;
    public InputCategory CurrentInputCategory
    {
        get
        {
            // The scheme name is tested for keyboard/mouse, then gamepad, then touch. A name that
            // matches none of them falls through to the device checks below.
            if (playerInput != null && !string.IsNullOrEmpty(playerInput.currentControlScheme))
            {
                string raw = playerInput.currentControlScheme;
                if (IsKeyboardMouseScheme(raw)) return InputCategory.KeyboardMouse;
                if (IsGamepadScheme(raw)) return InputCategory.Gamepad;
                if (IsTouchScheme(raw)) return InputCategory.Touch;
            }
            // Fallbacks
            if (Keyboard.current != null || Mouse.current != null) return InputCategory.KeyboardMouse;
            if (Gamepad.current != null) return InputCategory.Gamepad;
            if (Touchscreen.current != null || Application.isMobilePlatform) return InputCategory.Touch;
            return InputCategory.KeyboardMouse;
        }
    }

    /// <summary>
    /// Unknown falls to the default case and reads the keyboard/mouse flag.
    /// </summary>
    public bool GetTankPreference(InputCategory category)
    {
        switch (category)
        {
            case InputCategory.KeyboardMouse: return tankPrefKeyboardMouse;
            case InputCategory.Gamepad: return tankPrefGamepad;
            case InputCategory.Touch: return tankPrefTouch;
            default: return tankPrefKeyboardMouse;
        }
    }

    public void SetTankPreference(InputCategory category, bool tank, bool applyIfCurrent = true)
    {
        // Unknown matches no case, so no flag changes, but the settings are still saved. If the
        // active category is also Unknown, the apply step below still sets the mode.
        switch (category)
        {
            case InputCategory.KeyboardMouse: tankPrefKeyboardMouse = tank; break;
            case InputCategory.Gamepad: tankPrefGamepad = tank; break;
            case InputCategory.Touch: tankPrefTouch = tank; break;
        }
        // A preference for a category that is not active is only stored; it takes effect when that
        // category is next switched to.
        if (applyIfCurrent && category == ActiveInputCategory)
        {
            SetUseTankControls(tank, notify: true, persist: true);
        }
        SaveSettings();
    }

    public void SetTankPreferenceForCurrentDevice(bool tank)
    {
        // Before any category has been applied, ActiveInputCategory is Unknown, so no per-category
        // flag changes, though the mode itself is still set.
        SetTankPreference(ActiveInputCategory, tank, applyIfCurrent: true);
    }

    public void SetUseTankControls(bool useTank, bool notify = true, bool persist = true)
    {
        // An unchanged value returns here with no save, no ControlModeChanged event and no log, so
        // repeated applies of the same mode stay quiet.
        if (UseTankControls == useTank) return;
        UseTankControls = useTank;
        // SaveSettings has no key for UseTankControls itself; persist only rewrites the other
        // settings and the per-category flags.
        if (persist) SaveSettings();
        if (notify) ControlModeChanged?.Invoke(UseTankControls);
        Debug.Log(UseTankControls ? "Tank Controls applied." : "Mobile Directional Controls applied.");
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // The object survives scene loads, which is why it listens for scene events to find
            // each new scene's PlayerInput.
            DontDestroyOnLoad(gameObject);
            LoadSettings();
        }
        else
        {
            // Destroy takes effect at the end of the frame, so the duplicate's OnEnable and
            // OnDisable still run once.
            Destroy(gameObject);
        }
    }

    private void OnEnable()
    {
        // Loading a scene can raise both events, which starts two delayed applies and can fire
        // ControlInputCategoryChanged twice.
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
        SceneManager.sceneLoaded += OnSceneLoaded;
        HookPlayerInputIfNeeded("OnEnable");
        StartCoroutine(ApplyInitialAfterOneFrame());
    }

    private void OnDisable()
    {
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        SceneManager.sceneLoaded -= OnSceneLoaded;
        // Handlers are removed here because the PlayerInput and actions can outlive this
        // component's enabled state.
        UnregisterActionDeviceCallbacks();
        if (playerInput != null && subscribedToPlayerInput)
        {
            playerInput.onControlsChanged -= HandleControlsChanged;
            subscribedToPlayerInput = false;
        }
        DetachDetectionAction();
    }

    private void OnActiveSceneChanged(Scene prev, Scene next)
    {
        HookPlayerInputIfNeeded("SceneChanged");
        StartCoroutine(ApplyInitialAfterOneFrame());
    }
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        HookPlayerInputIfNeeded("SceneLoaded");
        StartCoroutine(ApplyInitialAfterOneFrame());
    }

    private IEnumerator ApplyInitialAfterOneFrame()
    {
        // Yielding null resumes on the next frame, after newly loaded objects have run their Awake
        // and OnEnable.
        yield return null;
        ApplyInitialControlCategory();
        RegisterActionDeviceCallbacks();
    }

    private void ApplyInitialControlCategory()
    {
        // If we previously had a detected category and preserved mapping, restore it first
        if (lastAppliedCategory != InputCategory.Unknown && IsCategoryAvailable(lastAppliedCategory))
        {
            // Restoring only reapplies the stored preference, without saving, and announces the
            // same category again.
            bool pref = GetTankPreference(lastAppliedCategory);
            SetUseTankControls(pref, notify: true, persist: false);
            ControlInputCategoryChanged?.Invoke(lastAppliedCategory);
            return;
        }
        if (playerInput != null && !string.IsNullOrEmpty(playerInput.currentControlScheme))
        {
            var scheme = playerInput.currentControlScheme;
            // Touch is tested before gamepad here, so a scheme named "Touchpad" maps to Touch
            // rather than to Gamepad through its "pad". An unrecognised name maps to
            // KeyboardMouse.
            var cat = IsKeyboardMouseScheme(scheme) ? InputCategory.KeyboardMouse : IsTouchScheme(scheme) ? InputCategory.Touch : IsGamepadScheme(scheme) ? InputCategory.Gamepad : InputCategory.KeyboardMouse;
            lastAppliedCategory = cat;
            bool pref = GetTankPreference(cat);
            SetUseTankControls(pref, notify: true, persist: false);
            ControlInputCategoryChanged?.Invoke(lastAppliedCategory);
            return;
        }
        // The order is keyboard/mouse, then mobile platform, then gamepad. For example, a phone
        // with only a gamepad connected gets Touch here, while CurrentInputCategory would report
        // Gamepad.
        var fallback = (Keyboard.current != null || Mouse.current != null) ? InputCategory.KeyboardMouse : Application.isMobilePlatform ? InputCategory.Touch : (Gamepad.current != null) ? InputCategory.Gamepad : InputCategory.KeyboardMouse;
        lastAppliedCategory = fallback;
        bool fallbackPref = GetTankPreference(fallback);
        SetUseTankControls(fallbackPref, notify: true, persist: false);
        ControlInputCategoryChanged?.Invoke(lastAppliedCategory);
    }

    /// <summary>
    /// Uses the same device checks as CurrentInputCategory's fallbacks; Unknown is never available.
    /// </summary>
    private bool IsCategoryAvailable(InputCategory cat)
    {
        switch (cat)
        {
            case InputCategory.KeyboardMouse: return Keyboard.current != null || Mouse.current != null;
            case InputCategory.Gamepad: return Gamepad.current != null;
            case InputCategory.Touch: return Touchscreen.current != null || Application.isMobilePlatform;
            default: return false;
        }
    }

    private void HookPlayerInputIfNeeded(string reason)
    {
        if (!AutoDetectControlScheme) return;
        // Returns any one PlayerInput in the loaded scenes, with no preference among several.
        var pi = FindAnyObjectByType<PlayerInput>();
        if (pi != null)
        {
            if (pi != playerInput)
            {
                if (playerInput != null && subscribedToPlayerInput)
                {
                    playerInput.onControlsChanged -= HandleControlsChanged;
                }
                // Cleared whether or not the old one was unsubscribed: a destroyed PlayerInput
                // compares null above, and the new one still needs subscribing.
                subscribedToPlayerInput = false;
                // Handlers come off the old PlayerInput's actions first, so the Register call
                // below can attach them to the new one.
                UnregisterActionDeviceCallbacks();
                playerInput = pi;
            }
            if (playerInput != null && !subscribedToPlayerInput)
            {
                playerInput.onControlsChanged += HandleControlsChanged;
                subscribedToPlayerInput = true;
            }
            // Returns at once when handlers are already attached to this PlayerInput.
            RegisterActionDeviceCallbacks();
            DetachDetectionAction();
        }
        else
        {
            if (detectionAction != null && detectionAction.action != null)
            {
                AttachDetectionAction(detectionAction.action);
            }
        }
    }

    private void HandleControlsChanged(PlayerInput pi)
    {
        if (!AutoDetectControlScheme) return;
        // Passing true makes the mode change raise ControlModeChanged.
        ApplyCurrentDevicePreference(true);
    }

    private void ApplyCurrentDevicePreference(bool forceNotify)
    {
        var cat = CurrentInputCategory;
        bool pref = GetTankPreference(cat);
        // The category event fires only on a real change, but the preference is applied on every
        // call, so a setting changed in between is picked up.
        if (cat != lastAppliedCategory)
        {
            lastAppliedCategory = cat;
            ControlInputCategoryChanged?.Invoke(lastAppliedCategory);
        }
        SetUseTankControls(pref, notify: forceNotify, persist: false);
    }

    private void RegisterActionDeviceCallbacks()
    {
        if (!actionActivityDeviceSwitch || playerInput == null) return;
        if (actionsRegisteredAgainst == playerInput) return; // already registered
        UnregisterActionDeviceCallbacks();
        // Every action in the PlayerInput's action asset gets the handler for started and
        // performed, so any input from a new device can switch the category.
        foreach (var action in playerInput.actions)
        {
            if (action == null) continue;
            action.started += OnAnyActionDeviceUsed;
            action.performed += OnAnyActionDeviceUsed;
        }
        actionsRegisteredAgainst = playerInput;
    }

    private void UnregisterActionDeviceCallbacks()
    {
        if (actionsRegisteredAgainst == null) return;
        foreach (var action in actionsRegisteredAgainst.actions)
        {
            if (action == null) continue;
            action.started -= OnAnyActionDeviceUsed;
            action.performed -= OnAnyActionDeviceUsed;
        }
        actionsRegisteredAgainst = null;
    }

    private void OnAnyActionDeviceUsed(InputAction.CallbackContext ctx)
    {
        if (!AutoDetectControlScheme || !actionActivityDeviceSwitch) return;
        // The device comes from the control that fired; without a control there is nothing to
        // classify.
        var device = ctx.control?.device;
        if (device == null) return;
        var mappedCategory = MapDeviceToCategory(device);
        if (mappedCategory == InputCategory.Unknown) return;
        // Repeated input from the same category stops here after one comparison.
        if (mappedCategory == ActiveInputCategory) return; // no change
        // Switch category immediately
        lastAppliedCategory = mappedCategory;
        // Here the category event fires before the mode is applied, whereas
        // ApplyInitialControlCategory applies the mode first.
        ControlInputCategoryChanged?.Invoke(lastAppliedCategory);
        bool pref = GetTankPreference(mappedCategory);
        SetUseTankControls(pref, notify: true, persist: false);
    }

    private InputCategory MapDeviceToCategory(InputDevice device)
    {
        // Touchscreen derives from Pointer in the Input System, so it must be tested before the
        // Pointer check below or touch would map to KeyboardMouse.
        if (device is Gamepad || device is Joystick) return InputCategory.Gamepad;
        if (device is Touchscreen) return InputCategory.Touch;
        if (device is Keyboard || device is Mouse || device is Pointer) return InputCategory.KeyboardMouse; // Mouse/pointer maps to KBM
        return InputCategory.Unknown;
    }

    private void AttachDetectionAction(InputAction action)
    {
        if (action == null) return;
        // Canceled is also hooked, so releasing a control counts as activity.
        action.started += OnDetectionAction;
        action.performed += OnDetectionAction;
        action.canceled += OnDetectionAction;
        if (enableDetectionActionWhenNoPlayerInput && !action.enabled)
        {
            action.Enable();
            detectionActionEnabledLocally = true;
        }
    }

    private void DetachDetectionAction()
    {
        // Works from the serialized reference rather than a stored action, so it detaches whatever
        // detectionAction currently points to.
        var action = detectionAction != null ? detectionAction.action : null;
        if (action == null) return;
        action.started -= OnDetectionAction;
        action.performed -= OnDetectionAction;
        action.canceled -= OnDetectionAction;
        // Disables the action only if this class enabled it and it is still enabled.
        if (detectionActionEnabledLocally && action.enabled)
        {
            action.Disable();
            detectionActionEnabledLocally = false;
        }
    }

    private void OnDetectionAction(InputAction.CallbackContext ctx)
    {
        if (!AutoDetectControlScheme) return;
        // The device that pressed the button picks the category; CurrentInputCategory would pick
        // keyboard/mouse whenever one is attached.
        OnAnyActionDeviceUsed(ctx);
    }

    /// <summary>
    /// The case-insensitive search matches "touch" anywhere, for example "Touchscreen" or
    /// "TouchPad".
    /// </summary>
    private static bool IsTouchScheme(string scheme) => !string.IsNullOrEmpty(scheme) && scheme.IndexOf("touch", StringComparison.OrdinalIgnoreCase) >= 0;
    private static bool IsGamepadScheme(string scheme)
    {
        if (string.IsNullOrEmpty(scheme)) return false;
        string s = scheme.ToLowerInvariant();
        // Any name containing "pad" matches, for example "Touchpad" or "Keypad", so callers must
        // test touch or keyboard first where that matters. Joystick counts as Gamepad, as in
        // MapDeviceToCategory.
        return s.Contains("gamepad") || s.Contains("controller") || s.Contains("pad") || s.Contains("joystick");
    }

    private static bool IsKeyboardMouseScheme(string scheme)
    {
        if (string.IsNullOrEmpty(scheme)) return false;
        string s = scheme.ToLowerInvariant();
        // Schemes named "Keyboard&Mouse" or "Mouse" both match once lower-cased.
        return s.Contains("keyboard") || s.Contains("mouse");
    }

    /// <summary>
    /// Every setter calls this, so each change rewrites all keys; PlayerPrefs.Save then writes them
    /// to storage.
    /// </summary>
    public void SaveSettings()
    {
        PlayerPrefs.SetFloat(MasterKey, MasterVolume);
        PlayerPrefs.SetFloat(MusicKey, MusicVolume);
        PlayerPrefs.SetFloat(SFXKey, SFXVolume);
        PlayerPrefs.SetInt(PostProcessingKey, UsePostProcessing ? 1 : 0);
        PlayerPrefs.SetInt(VSyncKey, EnableVSync ? 1 : 0);
        PlayerPrefs.SetInt(FullscreenKey, Fullscreen ? 1 : 0);
        PlayerPrefs.SetInt(ShowFPSCounterKey, ShowFPSCounter ? 1 : 0);

        // Save category preferences
        PlayerPrefs.SetInt(TankPrefKBMKey, tankPrefKeyboardMouse ? 1 : 0);
        PlayerPrefs.SetInt(TankPrefGamepadKey, tankPrefGamepad ? 1 : 0);
        PlayerPrefs.SetInt(TankPrefTouchKey, tankPrefTouch ? 1 : 0);

        PlayerPrefs.Save();
    }

    public void LoadSettings()
    {
        // The first-run defaults differ from ResetSettings: music and SFX are 0.8 rather than 1,
        // and fullscreen is on rather than off.
        MasterVolume = PlayerPrefs.GetFloat(MasterKey, 1f);
        MusicVolume = PlayerPrefs.GetFloat(MusicKey, 0.8f);
        SFXVolume = PlayerPrefs.GetFloat(SFXKey, 0.8f);
        // Flags are stored as 1 or 0, and any stored value other than 1 reads as false.
        UsePostProcessing = PlayerPrefs.GetInt(PostProcessingKey, 1) == 1;
        EnableVSync = PlayerPrefs.GetInt(VSyncKey, 1) == 1;
        Fullscreen = PlayerPrefs.GetInt(FullscreenKey, 1) == 1;
        // Only fields are set here; vSync, fullscreen and the debug canvas are applied to the
        // engine only by the setters, the toggles and ResetSettings.
        ShowFPSCounter = PlayerPrefs.GetInt(ShowFPSCounterKey, 0) == 1;

        tankPrefKeyboardMouse = PlayerPrefs.GetInt(TankPrefKBMKey, 1) == 1;
        tankPrefGamepad = PlayerPrefs.GetInt(TankPrefGamepadKey, 0) == 1;
        tankPrefTouch = PlayerPrefs.GetInt(TankPrefTouchKey, 0) == 1;

        // Clearing it makes the first ApplyInitialControlCategory detect the category instead of
        // restoring an old one.
        lastAppliedCategory = InputCategory.Unknown;
    }
}
