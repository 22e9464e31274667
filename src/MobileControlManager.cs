/*
 * Shows or hides the on-screen controls canvas and the pause button once, in Awake, depending on
 * whether the game runs on a mobile platform or in the Editor with treatEditorAsMobile set;
 * control schemes are left alone.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class MobileControlManager : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private PlayerInput playerInput;
    [SerializeField] private GameObject mobileControlsCanvas;
    [SerializeField] private GameObject pauseButtonUI;

    [Header("Editor Testing")]
    [Tooltip("Force treat Editor as mobile (for testing the mobile UI).")]
    [SerializeField] private bool treatEditorAsMobile = false;

    /// <summary>
    /// Outside the Editor the test flag has no effect, so a desktop build hides whichever mobile UI
    /// objects are assigned.
    /// </summary>
    bool IsMobileRuntime =>
        Application.isMobilePlatform || (Application.isEditor && treatEditorAsMobile);

    void Awake()
    {
        if (playerInput == null)
            playerInput = GetComponent<PlayerInput>();

        // Show/hide mobile UI based on platform (NO scheme switching here)
        ApplyUI(IsMobileRuntime);
    }

    void OnEnable()
    {
        // Nothing else needed (no scheme swapping)
    }

    void OnDisable()
    {
        // Nothing else needed
    }

    void ApplyUI(bool showMobile)
    {
        if (mobileControlsCanvas != null)
            mobileControlsCanvas.SetActive(showMobile);

        if (pauseButtonUI != null)
            pauseButtonUI.SetActive(showMobile);
    }
}
