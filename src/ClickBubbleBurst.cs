using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

/// <summary>
/// Emits bubble particles and a looping pop sound while the pointer is held, except over
/// interactive UI.
/// </summary>
public class ClickBubbleBurst : MonoBehaviour
{
     [Tooltip("The ParticleSystem component used as the template for emission.")]
    [SerializeField]
    private ParticleSystem bubbleSystemTemplate;

    [Tooltip("The rate of particles to spawn per second while the button is held.")]
    [SerializeField]
    private float emissionRate = 20f; // Particles per second

    [Tooltip("Reference to the Input Action that triggers particle emission.")]
    [SerializeField]
    private InputActionReference clickAction;

    private Camera mainCamera;
    private float lastEmissionTime;
    private float emissionInterval;
    
    private Vector2 currentPointerPosition;

    private bool isClickHeld = false;
    
    private bool isLoopPlaying;
    
    // Lifecycle Methods
    void Awake()
    {
        // Cached once; a camera swapped in later is not picked up.
        mainCamera = Camera.main;
        if (bubbleSystemTemplate == null)
        {
            Debug.LogError("Bubble System Template is not set in the Inspector.");
            enabled = false;
            return;
        }
        
        // Calculate interval based on desired rate (e.g., 20 particles/sec = 0.05s interval)
        emissionInterval = 1f / emissionRate;
    }
    
    void OnEnable()
    {
        if (clickAction?.action != null)
        {
            clickAction.action.Enable();
            // Bound here and removed in OnDisable so disabling the component never leaves stale
            // handlers.
            clickAction.action.started += OnClickStarted;
            clickAction.action.canceled += OnClickCanceled;
        }
    }
    
    void OnDisable()
    {
        if (clickAction?.action != null)
        {
            clickAction.action.started -= OnClickStarted;
            clickAction.action.canceled -= OnClickCanceled;
            clickAction.action.Disable();
        }
        // A release while disabled is never heard, so the hold ends here.
        isClickHeld = false;
    }
    
    // Input Handlers
    private void OnClickStarted(InputAction.CallbackContext context)
    {
        isClickHeld = true;
    }

    private void OnClickCanceled(InputAction.CallbackContext context)
    {
        // The sound stops on release here as well as in Update, so it cannot run on for a frame.
        isClickHeld = false;
        
        // stop the BubblePop loop the instant the button/touch is released
        if (isLoopPlaying)
        {
            AudioManager.Instance?.StopSFX();
            isLoopPlaying = false;
        }
    }

    // Update Loop
    void Update()
    {
        // --- Poll pointer position -----------------------------------------
        if (Mouse.current != null && Mouse.current.leftButton.isPressed)
            currentPointerPosition = Mouse.current.position.ReadValue();
        else if (Touchscreen.current != null && Touchscreen.current.primaryTouch.isInProgress)
            currentPointerPosition = Touchscreen.current.primaryTouch.position.ReadValue();
        else if (isClickHeld)
        {
            // Fallback for any device without explicit pointer data yet.
        }
        
        bool pointerOnUI      = IsPointerOverControl();
        bool shouldEmit       = isClickHeld && !pointerOnUI;
        
        // Emission is at most one particle per interval, so 20 per second means one about every
        // 0.05 seconds.
        if (shouldEmit && Time.time >= lastEmissionTime + emissionInterval) 
        {
            Vector3 worldPosition = GetPointerWorldPosition();

            // emit particles
            EmitParticlesAt(worldPosition, 1);

            lastEmissionTime = Time.time;
            
            // START BubblePop loop (once per “hold”)
            if (!isLoopPlaying)
            {
                AudioManager.Instance?.Play("BubblePop");
                isLoopPlaying = true;
            }
        
        }

        // if the pointer hits UI or the button is released while drifting,
        // make sure the loop stops any time we’re not actually emitting
        if (!shouldEmit && isLoopPlaying)
        {
            AudioManager.Instance?.StopSFX();
            isLoopPlaying = false;
        }
    }

    /// <summary>
   /// Returns true if an interactive UI control (button, slider, on-screen stick, ...) lies beneath the current pointer position.
    /// </summary>
    private bool IsPointerOverControl()
    {
        if (EventSystem.current == null) return false;

        // Uses the last polled position, so a pointer that is not pressed uses where it last was.
        var eventData = new PointerEventData(EventSystem.current)
        {
            position = currentPointerPosition
        };

        var hits = new System.Collections.Generic.List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, hits);

        foreach (var hit in hits)
        {
            GameObject obj = hit.gameObject;

            // Direct component checks (fast & deterministic,works with on-screen joystick as well!)
            if (obj.GetComponentInParent<UnityEngine.UI.Button>() != null) return true;
            if (obj.GetComponentInParent<UnityEngine.UI.Slider>() != null) return true;
            if (obj.GetComponentInParent<UnityEngine.UI.Toggle>() != null) return true;
            if (obj.GetComponentInParent<UnityEngine.UI.Dropdown>() != null) return true;
            if (obj.GetComponentInParent<UnityEngine.UI.InputField>() != null) return true;
            if (obj.GetComponentInParent<UnityEngine.InputSystem.OnScreen.OnScreenStick>() != null) return true;
            if (obj.GetComponentInParent<UnityEngine.InputSystem.OnScreen.OnScreenButton>() != null) return true;
        }
        return false;
    }

    
    // Helper Methods

    /// <summary>Converts screen pointer position to world coords.</summary>
    private Vector3 GetPointerWorldPosition()
    {
        Vector3 worldPosition = mainCamera.ScreenToWorldPoint(currentPointerPosition);
        // Flattened to z = 0 so bubbles sit on the 2D plane, whatever depth the camera conversion
        // returns.
        worldPosition.z = 0f;
        return worldPosition;
    }
    
    // Spawns bubbles
    private void EmitParticlesAt(Vector3 position, int count)
    {
        // Configure emit parameters
        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
        emitParams.position = position;
        
        // Emit particles from the prefab system (keeping the scene clean)
        bubbleSystemTemplate.Emit(emitParams, count);
    }
}
