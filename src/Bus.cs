/*
 * Drives a 2D Rigidbody vehicle from Input System callbacks and drags a queue of picked-up fish
 * behind it. OnDrive and OnHandbrake only store input; FixedUpdate turns it into velocity with
 * either tank steering or direction-facing steering, then lines up passengers and clamps the body
 * to the camera view. The steering mode comes from SettingsManager when it exists, otherwise from
 * PlayerInput control scheme names, otherwise from the platform. Trigger contacts hand bus stops
 * to BusStopManager and scale the driving values while inside road areas.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class Bus : MonoBehaviour
{
    private Transform Transform;
    [SerializeField] private float acceleration = 8f;
    [SerializeField] private float deceleration = 6f;
    [SerializeField] private float maxForwardSpeed = 10f;
    [SerializeField] private float maxReverseSpeed = 5f;
    [SerializeField] private float turnSpeed = 150f;
    private Rigidbody2D rb;
    [SerializeField] private float speedMultiplier = 1.5f;
    private Vector2 movement;
    private float currentSpeed;
    private bool isHandbrakeActive;
    /// <summary>
    /// Sideways input must exceed this magnitude before tank steering turns the bus; anything
    /// smaller counts as no turn.
    /// </summary>
    private const float RotationDeadZone = 0.4f;

    /// <summary>
    /// Passengers in boarding order; PassengersPosition places the first one closest to the bus.
    /// </summary>
    public Queue<Fish> passengerQueue = new Queue<Fish>();

    [SerializeField] private PlayerInput playerInput; // optional reference

    // Cached mode based on SettingsManager (keeps logic portable)
    private bool isMobileDirectionalMode;

    // --- Clamp settings ---
    [Header("Screen Clamp")]
    [SerializeField] private bool enableScreenClamp = true;
    [Tooltip("Extra padding from screen edge in world units.")]
    [SerializeField] private float clampPadding = 0.1f;
    [Tooltip("If true, recompute size each frame (useful if bus scales changes).")]
    [SerializeField] private bool dynamicSize = false;
    [Tooltip("Optional explicit size override (X=width, Y=height). Leave zero to auto-detect.")]
    [SerializeField] private Vector2 manualSize = Vector2.zero;

    private Camera _cam;
    private Collider2D _col2D;
    private SpriteRenderer _spriteRenderer;
    /// <summary>
    /// Half width and height, used so the whole body and not just its centre stays inside the view.
    /// </summary>
    private Vector2 _halfSize;

    private void Awake()
    {
        Transform = GetComponent<Transform>();
        rb = GetComponent<Rigidbody2D>();
        if (playerInput == null)
            playerInput = GetComponent<PlayerInput>();

        _cam = Camera.main;
        _col2D = GetComponent<Collider2D>();
        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        // Size is computed once here; later scale or rotation changes are picked up only when
        // dynamicSize is set.
        ComputeHalfSize();
    }

    private void OnEnable()
    {
        // Subscribe to SettingsManager toggles when available
        if (SettingsManager.Instance != null)
        {
            // When SettingsManager exists it alone decides the mode, and the PlayerInput fallback
            // is not subscribed.
            SettingsManager.Instance.ControlModeChanged += HandleSettingsControlModeChanged;
            isMobileDirectionalMode = SettingsManager.Instance.IsMobileDirectionalMode();
            return;
        }

        // Fallback: listen for PlayerInput control scheme changes to keep local state in sync
        if (playerInput != null)
        {
            UpdateLocalModeFromScheme(playerInput.currentControlScheme);
            playerInput.onControlsChanged += PlayerInput_onControlsChanged;
        }
        else
        {
            // Legacy default: use mobile directional on mobile platforms
            isMobileDirectionalMode = Application.isMobilePlatform;
        }
    }

    private void OnDisable()
    {
        // Both unsubscriptions are attempted; removing a handler that was never added has no
        // effect.
        if (SettingsManager.Instance != null)
        {
            SettingsManager.Instance.ControlModeChanged -= HandleSettingsControlModeChanged;
        }

        if (playerInput != null)
        {
            playerInput.onControlsChanged -= PlayerInput_onControlsChanged;
        }
    }

    private void PlayerInput_onControlsChanged(PlayerInput obj)
    {
        // If we don't use SettingsManager, respond to scheme changes and update local flag
        if (SettingsManager.Instance != null)
        {
            return;
        }

        UpdateLocalModeFromScheme(obj.currentControlScheme);
    }

    /// <summary>
    /// The settings event reports tank controls, so the directional flag is its inverse.
    /// </summary>
    private void HandleSettingsControlModeChanged(bool useTankControls)
    {
        // Update local flag based on settings
        isMobileDirectionalMode = !useTankControls;
    }

    // Helpers to interpret PlayerInput control schemes (case-insensitive, simple contains checks)
    private void UpdateLocalModeFromScheme(string scheme)
    {
        // Touch and gamepad schemes both select direction-facing steering; any other scheme,
        // including null or empty, selects tank steering.
        bool isTouchOrGamepad = IsTouchScheme(scheme) || IsGamepadScheme(scheme);
        isMobileDirectionalMode = isTouchOrGamepad;
    }

    private static bool IsTouchScheme(string scheme)
    {
        // Recognize variations that include "touch" (e.g., "Touch", "TouchScheme", "MobileTouch")
        return !string.IsNullOrEmpty(scheme) && scheme.IndexOf("touch", System.StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private static bool IsGamepadScheme(string scheme)
    {
        if (string.IsNullOrEmpty(scheme))
        {
            return false;
        }

        string lower = scheme.ToLowerInvariant();
        // Any scheme containing "pad" matches, which already covers "gamepad".
        return lower.Contains("gamepad") || lower.Contains("controller") || lower.Contains("pad");
    }

    private void FixedUpdate()
    {
        // Movement runs first so the passenger layout and the clamp use this step's rotation and
        // position.
        if (isMobileDirectionalMode)
            ApplyMobileDirectionalMovement();
        else
            ApplyTankMovement();

        PassengersPosition();

        if (enableScreenClamp)
        {
            if (dynamicSize)
                ComputeHalfSize();
            ClampToScreen();
        }
    }

    public void OnDrive(InputAction.CallbackContext context)
    {
        // React to performed and canceled phases (gamepad may use performed/canceled)
        if (context.phase == InputActionPhase.Performed || context.phase == InputActionPhase.Started)
        {
            movement = context.ReadValue<Vector2>();
        }
        else if (context.phase == InputActionPhase.Canceled)
        {
            movement = Vector2.zero;
        }
    }

    public void OnHandbrake(InputAction.CallbackContext context)
    {
        if (context.phase == InputActionPhase.Performed)
        {
            isHandbrakeActive = true;
        }
        else if (context.phase == InputActionPhase.Canceled)
        {
            isHandbrakeActive = false;
        }
    }

    private void ApplyTankMovement()
    {
        // Determine deceleration when no input or handbrake
        float currentDecel = isHandbrakeActive ? deceleration * 4f : deceleration;
        float currentTurn = isHandbrakeActive ? turnSpeed * 2.5f : turnSpeed;

        float targetSpeed = 0f;

        // Only accelerate if there is vertical input and not braking
        if (Mathf.Abs(movement.y) > 0.1f && !isHandbrakeActive)
        {
            if (movement.y > 0f)
            {
                // Target speed scales with stick deflection: movement.y of 0.5 aims at 5 with the
                // default maximum of 10, and speed moves toward it by acceleration times the fixed
                // step, 0.16 per step at 8 and 0.02 s.
                targetSpeed = maxForwardSpeed * movement.y;
            }
            else if (movement.y < 0f)
            {
                targetSpeed = maxReverseSpeed * movement.y;
            }

            currentSpeed = Mathf.MoveTowards(currentSpeed, targetSpeed, acceleration * Time.fixedDeltaTime);
        }
        else
        {
            // Decelerate when there is no input or handbrake is active
            currentSpeed = Mathf.MoveTowards(currentSpeed, 0f, currentDecel * Time.fixedDeltaTime);
        }

        // Dead-zone logic for turning:
        // - Small movement (<= RotationDeadZone) keeps bus facing forward
        // - Larger movement triggers rotational input (+1 right, -1 left)
        float rotationInput = 0f;

        if (movement.x > RotationDeadZone)
        {
            rotationInput = 1f;
        }
        else if (movement.x < -RotationDeadZone)
        {
            rotationInput = -1f;
        }

        // Rotation (only when speed present)
        if (Mathf.Abs(currentSpeed) > 0.1f && rotationInput != 0f)
        {
            // Reversing flips the turn so steering follows the direction of travel; positive
            // rotationInput gives a negative z rotation, turning clockwise when going forward.
            float direction = currentSpeed >= 0f ? 1f : -1f;
            float rotation = -rotationInput * currentTurn * Time.fixedDeltaTime * direction;
            Transform.Rotate(0, 0, rotation);
        }

        Vector2 forwardMovement = Transform.up;
        // Velocity always points along the bus's up axis, and angular velocity is zeroed each step
        // so any spin from contacts is removed.
        rb.linearVelocity = forwardMovement * currentSpeed;
        rb.angularVelocity = 0f;
    }

    private void ApplyMobileDirectionalMovement()
    {
        if (movement.magnitude < 0.1f)
        {
            // slow down using existing deceleration logic
            rb.linearVelocity = Vector2.MoveTowards(rb.linearVelocity, Vector2.zero, deceleration * Time.fixedDeltaTime);
            // currentSpeed is kept in step with the actual decaying velocity.
            currentSpeed = rb.linearVelocity.magnitude;
            return;
        }

        Vector2 normalized = movement.normalized;
        // Atan2 measures from the x axis and the bus faces along its up axis, hence the 90 degree
        // offset; input (1, 0) gives -90, facing right.
        float angle = Mathf.Atan2(normalized.y, normalized.x) * Mathf.Rad2Deg - 90f;
        Quaternion targetRotation = Quaternion.Euler(0, 0, angle);

        Transform.rotation = Quaternion.RotateTowards(Transform.rotation, targetRotation, turnSpeed * Time.fixedDeltaTime);

        // Speed is always the forward maximum here whatever the stick deflection, and the bus
        // moves along its current facing while still turning toward the target.
        currentSpeed = maxForwardSpeed;
        rb.linearVelocity = Transform.up * currentSpeed;
        rb.angularVelocity = 0f;
    }

    public void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.CompareTag("BusStop"))
        {
            BusStopManager.Instance.BusStopEntered(collider, this);
        }
        else if (collider.CompareTag("Road"))
        {
            // simple "cobblestone road" speed bonus
            acceleration *= speedMultiplier;
            deceleration *= speedMultiplier;
            maxForwardSpeed *= speedMultiplier;
            maxReverseSpeed *= speedMultiplier;
            turnSpeed *= speedMultiplier;
        }
    }

    public void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.CompareTag("Road"))
        {
            acceleration /= speedMultiplier;
            deceleration /= speedMultiplier;
            maxForwardSpeed /= speedMultiplier;
            maxReverseSpeed /= speedMultiplier;
            turnSpeed /= speedMultiplier;
        }
    }

    public void RemovePassenger(Fish fish)
    {
        if (fish == null || passengerQueue.Count == 0)
            return;

        // rebuild the queue skipping the fish to remove (safer for Queue<T>)
        var newQueue = new Queue<Fish>(passengerQueue.Count);
        while (passengerQueue.Count > 0)
        {
            var item = passengerQueue.Dequeue();
            // Null and destroyed entries are dropped, every occurrence of the given fish is
            // removed, and the rest keep their order.
            if (item == null)
                continue;
            if (item == fish)
                continue; // skip removed fish
            newQueue.Enqueue(item);
        }

        passengerQueue = newQueue;
    }

    public void PassengersPosition()
    {
        float distanceBetweenBusAndPassengers = 0.5f;
        Vector3 busPosition = Transform.position;
        Vector3 offsetFromBus = -Transform.up * distanceBetweenBusAndPassengers;
        int index = 0;

        foreach (Fish fish in passengerQueue)
        {
            if (fish == null) continue;

            // The n-th live passenger aims at n times 0.5 units behind the bus along its down
            // axis, null entries taking no slot, and moves 20% of the way there each step.
            Vector3 targetPosition = busPosition + offsetFromBus * (index + 1);
            fish.transform.position = Vector3.Lerp(fish.transform.position, targetPosition, 0.2f);
            fish.transform.rotation = Quaternion.Lerp(fish.transform.rotation, Transform.rotation, 90f);
            index++;
        }
    }

    private void ComputeHalfSize()
    {
        // Size source priority: manual override when both axes are positive, then Collider2D
        // bounds, then the child sprite's bounds, then a unit square.
        if (manualSize.x > 0 && manualSize.y > 0)
        {
            _halfSize = manualSize * 0.5f;
            return;
        }

        // Prefer Collider2D bounds for Rigidbody2D (rotation not accounted unless we fit AABB manually)
        if (_col2D != null)
        {
            // Bounds are a world-space axis-aligned box, so they include the rotation at the
            // moment they are read.
            var bounds = _col2D.bounds;
            _halfSize = new Vector2(bounds.extents.x, bounds.extents.y);
            return;
        }

        if (_spriteRenderer != null)
        {
            var b = _spriteRenderer.bounds;
            _halfSize = new Vector2(b.extents.x, b.extents.y);
            return;
        }

        // Fallback: assume unit size
        _halfSize = new Vector2(0.5f, 0.5f);
    }

    private void ClampToScreen()
    {
        if (_cam == null)
            _cam = Camera.main;
        if (_cam == null) return;

        // rb.position is two-dimensional, so pos has a z of zero; only x and y are clamped and
        // written back.
        Vector3 pos = rb.position;

        if (_cam.orthographic)
        {
            float orthoHeight = _cam.orthographicSize;
            // For example, size 5 with a 16:9 aspect gives a half width of about 8.89; with the
            // camera at the origin, half size 0.5 and padding 0.1, x is held to about ±8.29 and y
            // to ±4.4.
            float orthoWidth = orthoHeight * _cam.aspect;

            float left = _cam.transform.position.x - orthoWidth + _halfSize.x + clampPadding;
            float right = _cam.transform.position.x + orthoWidth - _halfSize.x - clampPadding;
            float bottom = _cam.transform.position.y - orthoHeight + _halfSize.y + clampPadding;
            float top = _cam.transform.position.y + orthoHeight - _halfSize.y - clampPadding;

            pos.x = Mathf.Clamp(pos.x, left, right);
            pos.y = Mathf.Clamp(pos.y, bottom, top);
        }
        else
        {
            // Perspective camera: approximate using distance to plane containing bus z
            float distance = Mathf.Abs(_cam.transform.position.z - Transform.position.z);
            Vector3 screenBottomLeft = _cam.ScreenToWorldPoint(new Vector3(0, 0, distance));
            Vector3 screenTopRight = _cam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, distance));

            float left = screenBottomLeft.x + _halfSize.x + clampPadding;
            float right = screenTopRight.x - _halfSize.x - clampPadding;
            float bottom = screenBottomLeft.y + _halfSize.y + clampPadding;
            float top = screenTopRight.y - _halfSize.y - clampPadding;

            pos.x = Mathf.Clamp(pos.x, left, right);
            pos.y = Mathf.Clamp(pos.y, bottom, top);
        }

        // Modify rb.position, not Transform.position
        rb.position = pos;
    }
}
