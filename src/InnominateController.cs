/*
 * Moves the player by right-click-to-walk on a horizontal plane. Update records the clicked ground
 * point as a target while the button is held, and FixedUpdate slides the Rigidbody toward it and
 * feeds direction to the animator. LateUpdate turns the sprite to match the camera's pitch and
 * yaw. canControl, set by ToggleControl, stops both new targets and movement, and TeleportTo
 * resets the target so the player does not walk back.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Rigidbody))]
public class InnominateController : MonoBehaviour
{
    private bool isWalking;
    private float currentSpeed;
    /// <summary>
    /// When false, the player neither reads input nor moves, and the animator is not updated.
    /// </summary>
    private bool canControl = true;

    [Header("Stats")]
    public float CurrentEnergy;
    public float MaxEnergy = 100f;

    [Header("Predator Settings")]
    public float PredatorSpeedMultiplier = 1f;
    public float WalkSpeed = 3f;
    public float DeadZoneRadius = 0.1f;

    public UnityEngine.Tilemaps.Tilemap tilemap;

    private Vector3 targetPosition; 
    private InputAction _moveBtn, _mousePos;
    private Camera _cam;
    private Rigidbody rb;
    private Animator _anim;

    private void Awake()
    {
        _cam = Camera.main;

        rb = GetComponent<Rigidbody>();
        rb.freezeRotation = true; 

        _anim = GetComponentInChildren<Animator>();
        _moveBtn = new InputAction(binding: "<Mouse>/rightButton");
        _mousePos = new InputAction(binding: "<Mouse>/position");
        
        // Starting with the target at the current position keeps the player still until the first
        // click.
        targetPosition = transform.position; 
    }

    private void OnEnable() { _moveBtn.Enable(); _mousePos.Enable(); }
    private void OnDisable() { _moveBtn.Disable(); _mousePos.Disable(); }

    private void Update()
    {
        if (!canControl) { return; }

        if (_moveBtn.IsPressed())
        {
            targetPosition = GetMouseWorldPosition();
        }

        // Distance beyond DeadZoneRadius (default 0.1) counts as walking.
        isWalking = Vector3.Distance(transform.position, targetPosition) > DeadZoneRadius;
        
        currentSpeed = WalkSpeed * PredatorSpeedMultiplier;
    }

    private void LateUpdate()
    {
        if (_cam != null)
        {
            // Roll is zeroed, so the sprite faces the camera without tilting sideways.
            transform.rotation = Quaternion.Euler(_cam.transform.eulerAngles.x, _cam.transform.eulerAngles.y, 0);
        }
    }

    private void FixedUpdate()
    {
        if (!canControl) { return; }
        // Movement stops within 0.05 of the target, and the animator is set to idle there.
        if (Vector3.Distance(transform.position, targetPosition) > 0.05f)
        {
            // Each physics step moves at most speed × fixedDeltaTime; at 3 units per second and a
            // 0.02 step that is 0.06 units.
            Vector3 newPosition = Vector3.MoveTowards(transform.position, targetPosition, currentSpeed * Time.fixedDeltaTime);
            rb.MovePosition(newPosition); 
            
            UpdateAnimator(true);
        }
        else
        {
            UpdateAnimator(false);
        }
    }

    private void UpdateAnimator(bool moving)
    {
        // Skipped when there is no usable animator, as after the form changes.
        if (_anim == null || !_anim.enabled || _anim.runtimeAnimatorController == null) return;
        
        Vector3 moveDir = Vector3.zero;
        if (moving)
        {
            moveDir = (targetPosition - transform.position).normalized;
        }

        // Only parameters the controller declares are set, so controllers lacking some of these
        // names still work.
        foreach (AnimatorControllerParameter param in _anim.parameters)
        {
            if (param.name == "IsWalking") _anim.SetBool("IsWalking", moving);
            else if (param.name == "X") _anim.SetFloat("X", moving ? moveDir.x : 0f);
            else if (param.name == "Y") _anim.SetFloat("Y", moving ? moveDir.z : 0f);
            else if (param.name == "Speed") _anim.SetFloat("Speed", moving ? currentSpeed : 0f);
        }
    }

    public void TeleportTo(Vector3 position)
    {
        transform.position = position;
        // Moving the target with the body stops FixedUpdate from walking back to the old spot.
        targetPosition = position;
        
        if (rb != null)
        {
            rb.MovePosition(position);
            rb.linearVelocity = Vector3.zero;
        }
    }

    public void ToggleControl(bool state)
    {
        canControl = state;
    }

    public void AddEnergy(float amount)
    {
        // Energy is capped, so 90 plus 25 with a maximum of 100 gives 100.
        CurrentEnergy = Mathf.Min(CurrentEnergy + amount, MaxEnergy);
    }

    private Vector3 GetMouseWorldPosition()
    {
        Ray ray = _cam.ScreenPointToRay(_mousePos.ReadValue<Vector2>());
        Plane plane = new Plane(Vector3.up, new Vector3(0, transform.position.y, 0));
        float dist;
        if (plane.Raycast(ray, out dist)) 
        {
            return ray.GetPoint(dist); 
        }
        // If the ray misses the plane, the current position is returned and the player stays put.
        return transform.position;
    }
}
