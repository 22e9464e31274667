/*
 * Connects the settings screen widgets to the shared SettingsManager singleton: Start copies the
 * manager's stored values into the sliders and toggles, then attaches listeners that write user
 * changes back and, for the sliders, redisplay the stored value. The post-processing toggle keeps
 * three things aligned: the URP renderer choice, the optional Volume and the saved flag, and
 * ValidateRendererVsVolume rechecks the renderer index afterwards. The tank-controls toggle shows
 * a preference kept per input device category; it is refreshed from manager events, when the
 * controls panel opens and after a reset, and a flag stops these programmatic updates from being
 * saved back. The panel methods show one of three panels at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Handles all SettingsPanel UI logic:
/// - Panel swapping (Video / Audio / Controls)
/// - Volume sliders
/// - Post-processing toggle (URP-friendly)
/// - Control scheme toggle
///
/// Optional: device-aware UI
/// - Reads SettingsManager.ActiveInputCategory to show current device
/// </summary>
public partial class SettingsUI_Manager : MonoBehaviour
{
    // ---------------------------------------------------------
    // PANEL BUTTONS
    // ---------------------------------------------------------
    [SerializeField] private Button videoSettings;    
    [SerializeField] private Button audioSettings;    
    [SerializeField] private Button controlSettings;  

    // ---------------------------------------------------------
    // PANEL GAMEOBJECTS
    // ---------------------------------------------------------
    [SerializeField] private GameObject videoSettingsPanel;
    [SerializeField] private GameObject audioSettingsPanel;
    [SerializeField] private GameObject controlSettingsPanel;

    // ---------------------------------------------------------
    // AUDIO UI
    // ---------------------------------------------------------
    [SerializeField] private Slider MasterSlider;
    [SerializeField] private Slider MusicSlider;
    [SerializeField] private Slider SFXSlider;

    // ---------------------------------------------------------
    // VIDEO UI (Post Processing)
    // ---------------------------------------------------------
    [SerializeField] private Toggle UsePostProcessing;
    [SerializeField] private Volume postProcessingVolume;
    [SerializeField] private UniversalRenderPipelineAsset urpAsset;

    [Header("Renderer Indices (1 = No PP, 0 = With PP)")]
    [SerializeField] private int noPostProcessingRendererIndex = 1;
    [SerializeField] private int postProcessingRendererIndex = 0;

    // ---------------------------------------------------------
    // CONTROLS UI + RESET BUTTON
    // ---------------------------------------------------------
    [SerializeField] private Toggle UseTankControls;
    [SerializeField] private Button ResetDefaultSettings;

    // Optional device label for debugging / transparency
    [Header("Optional Device Label")]
    [SerializeField] private TextMeshProUGUI currentDeviceLabel;

    // guard to avoid feedback loops when programmatically setting toggle
    private bool suppressControlToggleCallback = false;

    private void OnEnable()
    {
        // Subscribes only if the manager already exists when this component is enabled; the
        // matching removal in OnDisable keeps events from reaching a disabled settings screen.
        if (SettingsManager.Instance != null)
        {
            SettingsManager.Instance.ControlModeChanged += HandleControlModeChanged;
            SettingsManager.Instance.ControlInputCategoryChanged += HandleDeviceCategoryChanged;
        }
    }

    private void OnDisable()
    {
        if (SettingsManager.Instance != null)
        {
            SettingsManager.Instance.ControlModeChanged -= HandleControlModeChanged;
            SettingsManager.Instance.ControlInputCategoryChanged -= HandleDeviceCategoryChanged;
        }
    }

    private void Start()
    {
        SettingsManager mgr = SettingsManager.Instance;
        // Without the manager no values are loaded and no listeners are attached, so the widgets
        // stay as set in the scene.
        if (mgr == null)
        {
            Debug.LogWarning("SettingsUI_Manager: SettingsManager.Instance missing.");
            return;
        }

        // Load current settings into UI
        MasterSlider.value = mgr.GetMasterVolume() * 100f;
        MusicSlider.value = mgr.GetMusicVolume() * 100f;
        SFXSlider.value = mgr.GetSFXVolume() * 100f;
        UsePostProcessing.isOn = mgr.GetUsePostProcessing();

        // Show per-device tank preference (and keep toggle in sync)
        UpdateTankToggleFromActiveCategory();

        // ---------------------------------------------------------
        // SLIDER HOOKUPS
        // ---------------------------------------------------------
        MasterSlider.onValueChanged.AddListener(v =>
        {
            // Writing back the manager's stored value makes the slider show what was actually
            // kept; if that differs from v the listener runs once more with it, while an unchanged
            // value raises no event.
            mgr.SetMasterVolume(v / 100f);
            MasterSlider.value = mgr.GetMasterVolume() * 100f;
        });

        MusicSlider.onValueChanged.AddListener(v =>
        {
            mgr.SetMusicVolume(v / 100f);
            MusicSlider.value = mgr.GetMusicVolume() * 100f;
        });

        SFXSlider.onValueChanged.AddListener(v =>
        {
            mgr.SetSFXVolume(v / 100f);
            SFXSlider.value = mgr.GetSFXVolume() * 100f;
        });

        // ---------------------------------------------------------
        // POST PROCESSING TOGGLE
        // ---------------------------------------------------------
        UsePostProcessing.onValueChanged.AddListener(isOn =>
        {
            // Renderer first, then the Volume, then the saved flag; the validation afterwards
            // reapplies the renderer if its index still does not match.
            SwitchURPRenderer(isOn);

            if (postProcessingVolume != null)
                postProcessingVolume.enabled = isOn;

            mgr.SetUsePostProcessing(isOn);
            ValidateRendererVsVolume(isOn);
        });

        // ---------------------------------------------------------
        // RESET BUTTON
        // ---------------------------------------------------------
        if (ResetDefaultSettings != null)
        {
            ResetDefaultSettings.onClick.AddListener(() =>
            {
                // Assigning the sliders and isOn below fires their listeners, which repeat the
                // setter calls with the reset values.
                mgr.ResetSettings();

                MasterSlider.value = mgr.GetMasterVolume() * 100f;
                MusicSlider.value = mgr.GetMusicVolume() * 100f;
                SFXSlider.value = mgr.GetSFXVolume() * 100f;
                UsePostProcessing.isOn = mgr.GetUsePostProcessing();

                // Applied explicitly because a Toggle raises no event when isOn already equals the
                // reset value, so its listener would not apply the renderer in that case.
                SwitchURPRenderer(mgr.GetUsePostProcessing());

                if (postProcessingVolume != null)
                    postProcessingVolume.enabled = mgr.GetUsePostProcessing();

                // After reset, reflect per-device tank preference UI (reset also clears device map)
                UpdateTankToggleFromActiveCategory();
                ValidateRendererVsVolume(mgr.GetUsePostProcessing());
            });
        }

        // Apply initial post-processing state
        SwitchURPRenderer(mgr.GetUsePostProcessing());

        if (postProcessingVolume != null)
            postProcessingVolume.enabled = mgr.GetUsePostProcessing();

        ValidateRendererVsVolume(mgr.GetUsePostProcessing());

        // ---------------------------------------------------------
        // CONTROL SCHEME TOGGLE (uses per-device tank preference)
        // ---------------------------------------------------------
        // Listener that writes to the per-device tank map
        UseTankControls.onValueChanged.AddListener(OnUseTankControlsToggled);

        // Update device label if present
        UpdateDeviceLabel(mgr.ActiveInputCategory);
    }

    // ---------------------------------------------------------
    // Called when the UI toggle changes (user interacts)
    // ---------------------------------------------------------
    private void OnUseTankControlsToggled(bool isOn)
    {
        // Ignores changes made by UpdateTankToggleFromActiveCategory itself.
        if (suppressControlToggleCallback) return;

        // Persist per-device tank preference (SettingsManager handles mapping)
        SettingsManager.Instance.SetTankPreferenceForCurrentDevice(isOn);

        // Keep UI synchronized (and device label)
        UpdateTankToggleFromActiveCategory();
    }

    // ---------------------------------------------------------
    // Keep UI in sync if controls change elsewhere
    //  - ControlModeChanged event fires when SetUseTankControls changes the mode
    //  - ControlInputCategoryChanged fires when device changes
    // ---------------------------------------------------------
    private void HandleControlModeChanged(bool useTank)
    {
        // The useTank argument is ignored; the toggle shows the stored preference of the active
        // category instead.
        UpdateTankToggleFromActiveCategory();
    }

    private void HandleDeviceCategoryChanged(SettingsManager.InputCategory category)
    {
        // Refreshes both the toggle and the label, since the new category may have a different
        // saved preference.
        UpdateTankToggleFromActiveCategory();
        UpdateDeviceLabel(category);
    }

    /// <summary>
    /// Reads the tank preference of the manager's current active category, not a category passed in
    /// by an event, and shows it on the toggle.
    /// </summary>
    private void UpdateTankToggleFromActiveCategory()
    {
        SettingsManager mgr = SettingsManager.Instance;
        if (mgr == null) return;

        // Get preference for the current active device category
        var category = mgr.ActiveInputCategory;
        bool pref = mgr.GetTankPreference(category);

        // Set toggle without triggering callback
        suppressControlToggleCallback = true;
        // Raises onValueChanged when the value changes; the flag makes OnUseTankControlsToggled
        // return at once.
        UseTankControls.isOn = pref;
        suppressControlToggleCallback = false;
    }

    private void UpdateDeviceLabel(SettingsManager.InputCategory category)
    {
        if (currentDeviceLabel == null) return;

        // Any category other than the three named ones shows Unknown; e.g. Gamepad gives "Input
        // Device: Gamepad".
        string label = category switch
        {
            SettingsManager.InputCategory.KeyboardMouse => "Keyboard & Mouse",
            SettingsManager.InputCategory.Gamepad => "Gamepad",
            SettingsManager.InputCategory.Touch => "Touch",
            _ => "Unknown"
        };

        currentDeviceLabel.text = $"Input Device: {label}";
    }

    // ---------------------------------------------------------
    // PANEL SWITCHING
    // ---------------------------------------------------------
    public void ShowVideoSettings()
    {
        // Each Show method activates one panel and deactivates the other two, so exactly one is
        // visible after any call.
        videoSettingsPanel.SetActive(true);
        audioSettingsPanel.SetActive(false);
        controlSettingsPanel.SetActive(false);
    }

    public void ShowAudioSettings()
    {
        videoSettingsPanel.SetActive(false);
        audioSettingsPanel.SetActive(true);
        controlSettingsPanel.SetActive(false);
    }

    public void ShowControlSettings()
    {
        videoSettingsPanel.SetActive(false);
        audioSettingsPanel.SetActive(false);
        controlSettingsPanel.SetActive(true);

        // Update to reflect active control mode for current device each time user opens controls panel
        UpdateTankToggleFromActiveCategory();
    }

    // ---------------------------------------------------------
    // RENDERER VALIDATION
    // ---------------------------------------------------------
    private void ValidateRendererVsVolume(bool ppEnabled)
    {
        // Skips the check when no URP asset is assigned or DefaultRendererIndexField is null.
        if (urpAsset == null) return;

        var field = DefaultRendererIndexField;

        if (field == null) return;

        // Reads the current index from urpAsset through the field and casts it to int. Example:
        // ppEnabled true with the default indices expects 0; reading 1 logs a warning and calls
        // SwitchURPRenderer(true).
        int current = (int)field.GetValue(urpAsset);
        int expected = ppEnabled ? postProcessingRendererIndex : noPostProcessingRendererIndex;

        if (current != expected)
        {
            Debug.LogWarning(
                $"Renderer/Volume mismatch detected. Expected renderer {expected} but found {current}. Forcing correction."
            );

            SwitchURPRenderer(ppEnabled);
        }

        // The Volume is corrected silently, with no warning, when its enabled state disagrees with
        // ppEnabled.
        if (postProcessingVolume != null && postProcessingVolume.enabled != ppEnabled)
        {
            postProcessingVolume.enabled = ppEnabled;
        }
    }
}
