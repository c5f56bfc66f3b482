/*
 * Drives the player's camera and screen effects around a timed vision skill. Each frame
 * HandleSkill advances the skill phases, energy drain and speed multiplier and picks camera
 * targets; ApplyVisuals then eases Cinemachine distance, pitch, sprite sort order and
 * post-processing toward them. SetCustomView lets another ability pin the camera, and
 * SetMenuCamera switches to a wide view with mouse parallax; both make HandleSkill return early so
 * their targets stay in place.
 */
using UnityEngine;
using Unity.Cinemachine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.InputSystem;

public class InnominateVision : MonoBehaviour
{
    [SerializeField] private CinemachineCamera _cinemachineCamera;
    [SerializeField] private Volume _postProcessVolume;
    [SerializeField] private SpriteRenderer _characterRenderer;

    [Header("Skill Timing")]
    [SerializeField] private float _skillDuration = 3.0f;
    [SerializeField] private float _boostDuration = 6.0f;
    /// <summary>
    /// Counts down whichever phase is running: the vision phase first, then the boost phase.
    /// </summary>
    private float _timer;

    [Header("Vignette Settings")]
    [Range(0f, 1f)] [SerializeField] private float _normalInt = 0.54f;
    [Range(0f, 1f)] [SerializeField] private float _skillInt = 0.45f;
    [Range(0f, 1f)] [SerializeField] private float _normalSmooth = 0.63f;
    [Range(0f, 1f)] [SerializeField] private float _skillSmooth = 0.54f;
    [SerializeField] private Color _normalCol = Color.black;
    private readonly Color _skillCol = new Color32(14, 5, 24, 255);

    [Header("Distortion & Aberration")]
    [Range(0f, 1f)] [SerializeField] private float _normalAberration = 0.27f;
    [Range(0f, 1f)] [SerializeField] private float _skillAberration = 0.54f;
    [Range(-1f, 1f)] [SerializeField] private float _normalLens = -0.27f;
    [Range(-1f, 1f)] [SerializeField] private float _skillLens = -0.09f;

    [Header("Predator Settings")]
    [SerializeField] private InnominateController _playerController;
    [SerializeField] private float _baseSpeedMult = 0.3f;
    [SerializeField] private float _speedBonusMult = 0.6f;

    [Header("Camera & Sorting Logic")]
    [SerializeField] private float _zoomSpeed = 3.6f;
    [SerializeField] private float _returnSpeed = 1.8f;
    [SerializeField] private float _minDist = 2.7f;
    [SerializeField] private float _maxDist = 4.5f;
    [SerializeField] private float _minAngle = 60f;
    [SerializeField] private float _maxAngle = 90f;
    [SerializeField] private int _normalSortOrder = 9;
    [SerializeField] private int _stealthSortOrder = 8;
    /// <summary>
    /// Pitch in degrees at or above which the character takes the stealth sort order.
    /// </summary>
    [SerializeField] private float _sortThreshold = 81f;

    [Header("Menu Camera Settings")]
    [SerializeField] private float _menuDist = 12f;
    [SerializeField] private float _menuAngle = 45f;
    [SerializeField] private float _menuTransitionSpeed = 1.2f;
    [SerializeField] private float _parallaxIntensity = 0.5f;
    [SerializeField] private float _parallaxSmooth = 2f;

    /// <summary>
    /// Targets are written by HandleSkill, SetCustomView and SetMenuCamera and read by
    /// ApplyVisuals.
    /// </summary>
    private float _targetDist, _targetAngle;
    private float _targetYRotation, _currentYRotation;
    private Vector2 _parallaxOffset;
    private bool _isBoostActive, _isForcedMin, _isMenuMode, _isViewActive, _isAbilityOverride;
    public bool IsViewActive => _isViewActive;
    public bool IsAbilityOverride => _isAbilityOverride;

    private InputAction _middleMouse, _qKey, _mouseDelta, _mousePos, _mouseScroll;
    private CinemachinePositionComposer _composer;
    private Vignette _vignette;
    private ChromaticAberration _aberration;
    private LensDistortion _lensDistort;

    private void Awake()
    {
        _mouseScroll = new InputAction(type: InputActionType.Value, binding: "<Mouse>/scroll");
        _middleMouse = new InputAction(type: InputActionType.Button, binding: "<Mouse>/middleButton");
        _qKey = new InputAction(type: InputActionType.Button, binding: "<Keyboard>/q");
        _mouseDelta = new InputAction(type: InputActionType.Value, binding: "<Mouse>/delta");
        _mousePos = new InputAction(type: InputActionType.Value, binding: "<Mouse>/position");

        // Without the composer, ApplyVisuals returns at once, leaving camera and post-processing
        // untouched.
        if (_cinemachineCamera != null) _composer = _cinemachineCamera.GetComponent<CinemachinePositionComposer>();
        
        _targetDist = _minDist;
        _targetAngle = _minAngle;

        if (_postProcessVolume != null && _postProcessVolume.profile != null)
        {
            var p = _postProcessVolume.profile;
            // An override missing from the profile leaves its field null, and ApplyPostProcess
            // skips that effect.
            p.TryGet(out _vignette);
            p.TryGet(out _aberration);
            p.TryGet(out _lensDistort);
        }
    }

    private void OnEnable()
    {
        _middleMouse.Enable();
        _qKey.Enable();
        _mouseDelta.Enable();
        _mousePos.Enable();
        _mouseScroll.Enable();
    }
    private void OnDisable()
    {
        _middleMouse.Disable();
        _qKey.Disable();
        _mouseDelta.Disable();
        _mousePos.Disable();
        _mouseScroll.Disable();
    }

    private void Update()
    {
        HandleSkill();
        ApplyVisuals();
    }

    private void HandleSkill()
    {
        if (_isMenuMode || _isAbilityOverride) return;
        // The vision cannot start while disguised, though a running one still drains and counts
        // down. This also keeps Q free for the transformation's tree ability.
        bool disguised = TryGetComponent<InnominateTransformation>(out var trans) && trans.IsTransformed;

        bool input = !disguised && (_middleMouse.WasPressedThisFrame() || _qKey.WasPressedThisFrame());
        // Starting needs at least 3 energy, one second's drain, and no phase already running.
        if (input && !_isViewActive && !_isBoostActive && _playerController.CurrentEnergy >= 3f)
        {
            _isViewActive = true;
            _timer = _skillDuration;
        }

        if (_isViewActive || _isBoostActive)
        {
            // Both phases drain 3 energy per second. Example: starting at 10, the 3 s vision phase
            // uses 9, and the remaining 1 lasts a third of a second into the boost before both end
            // at zero.
            _playerController.CurrentEnergy -= 3f * Time.deltaTime;
            if (_playerController.CurrentEnergy <= 0f)
            {
                _playerController.CurrentEnergy = 0f;
                _isViewActive = _isBoostActive = false;
                _timer = 0f;
            }
        }

        // When the timer runs out, a vision phase becomes a boost with a fresh timer; if already
        // boosting, the boost ends. The timer can dip just below zero for one frame before this
        // happens.
        if (_timer > 0f) _timer -= Time.deltaTime;
        else if (_isViewActive)
        {
            _isViewActive = false;
            _isBoostActive = true;
            _timer = _boostDuration;
        }
        else _isBoostActive = false;

        // Movement speed uses the bonus multiplier only during the boost phase; the vision phase
        // itself uses the base value.
        _playerController.PredatorSpeedMultiplier = _isBoostActive ? _speedBonusMult : _baseSpeedMult;

        // Forcing the minimum overrides distance only; pitch still follows the vision phase.
        if (_isForcedMin) _targetDist = _minDist;
        else _targetDist = _isViewActive ? _maxDist : _minDist;

        _targetAngle = _isViewActive ? _maxAngle : _minAngle;
    }

    /// <summary>
    /// While state is true, HandleSkill skips, so these targets persist and effects stay normal.
    /// Turning it off restores default targets and clears the forced minimum, but leaves any
    /// running phase alone.
    /// </summary>
    public void SetCustomView(float angle, float dist, bool state)
    {
        _isAbilityOverride = state;
        if (state)
        {
            _targetAngle = angle;
            _targetDist = dist;
        }
        else
        {
            _targetAngle = _minAngle;
            _targetDist = _minDist;
            _isForcedMin = false;
        }
    }

    private void ApplyVisuals()
    {
        if (_composer == null) return;

        if (_isMenuMode)
        {
            // Menu targets are reasserted every frame. Mouse position maps to -1..1 from screen
            // center and is scaled by intensity: at the right edge x is 1, giving a target offset
            // of 0.5 with defaults, eased in by the parallax smoothing.
            _targetDist = _menuDist;
            _targetAngle = _menuAngle;
            Vector2 mp = _mousePos.ReadValue<Vector2>();
            Vector2 center = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            Vector2 normMouse = new Vector2((mp.x - center.x) / center.x, (mp.y - center.y) / center.y);
            Vector2 tPar = normMouse * _parallaxIntensity;
            _parallaxOffset = Vector2.Lerp(_parallaxOffset, tPar, Time.deltaTime * _parallaxSmooth);
            _composer.TargetOffset = new Vector3(_parallaxOffset.x, _parallaxOffset.y, 0);
        }
        else
        {
            // Outside the menu, any parallax offset eases back to zero.
            _composer.TargetOffset = Vector3.Lerp(_composer.TargetOffset, Vector3.zero, Time.deltaTime * _returnSpeed);
        }

        // One rate drives distance, pitch and effects: 1.2 in the menu, 3.6 during vision, 1.8
        // otherwise. Each Lerp closes deltaTime times speed of the remaining gap, so motion slows
        // near the target.
        float speed = _isMenuMode ? _menuTransitionSpeed : (_isViewActive ? _zoomSpeed : _returnSpeed);
        _composer.CameraDistance = Mathf.Lerp(_composer.CameraDistance, _targetDist, Time.deltaTime * speed);
        float currentVerticalAngle = _cinemachineCamera.transform.localRotation.eulerAngles.x;
        // LerpAngle takes the short way across the 0/360 wrap that eulerAngles produces.
        float anglePitch = Mathf.LerpAngle(currentVerticalAngle, _targetAngle, Time.deltaTime * speed);
        _cinemachineCamera.transform.rotation = Quaternion.Euler(anglePitch, _currentYRotation, 0f);

        if (_characterRenderer != null)
            _characterRenderer.sortingOrder = (anglePitch >= _sortThreshold) ? _stealthSortOrder : _normalSortOrder;

        ApplyPostProcess(speed);
    }

    private void ApplyPostProcess(float speed)
    {
        // Effects take the vision look only during the vision phase outside menu and override; the
        // boost phase uses the normal look.
        bool active = _isViewActive && !_isMenuMode && !_isAbilityOverride;
        if (_vignette != null)
        {
            _vignette.intensity.value = Mathf.Lerp(_vignette.intensity.value, active ? _skillInt : _normalInt, Time.deltaTime * speed);
            _vignette.smoothness.value = Mathf.Lerp(_vignette.smoothness.value, active ? _skillSmooth : _normalSmooth, Time.deltaTime * speed);
            _vignette.color.value = Color.Lerp(_vignette.color.value, active ? _skillCol : _normalCol, Time.deltaTime * speed);
        }
        if (_aberration != null)
            _aberration.intensity.value = Mathf.Lerp(_aberration.intensity.value, active ? _skillAberration : _normalAberration, Time.deltaTime * speed);
        if (_lensDistort != null)
            _lensDistort.intensity.value = Mathf.Lerp(_lensDistort.intensity.value, active ? _skillLens : _normalLens, Time.deltaTime * speed);
    }

    public void SetMenuCamera(bool state)
    {
        _isMenuMode = state;
        if (state)
        {
            // Entering the menu cancels any running phase, and HandleSkill stays idle until the
            // menu mode ends.
            InterruptVision();
            _targetDist = _menuDist;
            _targetAngle = _menuAngle;
        }
        else
        {
            _targetDist = _minDist;
            _targetAngle = _minAngle;
        }
    }

    public void OnTargetTeleport()
    {
        if (_cinemachineCamera != null && _cinemachineCamera.Follow != null)
        {
            // Tells Cinemachine the followed object jumped by the offset from the followed
            // transform to this object, so the camera repositions instead of damping across the
            // distance.
            _cinemachineCamera.OnTargetObjectWarped(_cinemachineCamera.Follow, transform.position - _cinemachineCamera.Follow.position);
        }
    }

    public void InterruptVision()
    {
        // Cancels both phases at once; drained energy is not returned.
        _isViewActive = _isBoostActive = false;
        _timer = 0f;
    }

    /// <summary>
    /// Takes effect through HandleSkill, so it has no effect while the menu or an override is
    /// active.
    /// </summary>
    public void ForceMinDist(bool state) => _isForcedMin = state;
    /// <summary>
    /// Adds a flat 6 s, only while the boost runs; during the vision phase or when idle nothing
    /// happens.
    /// </summary>
    public void AddBoostTime() { if (_isBoostActive) _timer += 6f; }
}
