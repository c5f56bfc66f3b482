/*
 * Lets the player select and absorb nearby prey, then take on its look. Pressing E toggles a
 * selection mode that grows a ring on the ground, and hovering the mouse highlights prey inside
 * it. A left click starts a coroutine that stretches a thread to the target, destroys it,
 * teleports the player there and grants energy. The same absorption stores the prey's sprite for
 * mimicry, which R toggles. The _isAbsorbing flag blocks all selection input until the sequence
 * ends, and a cooldown then delays the next selection.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public class InnominateAbsorption : MonoBehaviour
{
    [Header("Absorption Settings")]
    [SerializeField] private float _baseRadius = 0.9f;
    [SerializeField] private float _boostRadius = 1.8f;
    [SerializeField] private float _expansionSpeed = 3f;
    [SerializeField] private float _absorbCooldown = 3f;
    [SerializeField] private float _slowAbsorbDuration = 0.9f;
    [SerializeField] private float _fastAbsorbDuration = 0.3f;
    [SerializeField] private LayerMask _preyLayer;
    [SerializeField] private int _circleSegments = 90;
    [SerializeField] private float _fadeSpeed = 6f;

    [Header("Mimicry Settings")]
    [SerializeField] private SpriteRenderer _playerRenderer;
    private Sprite _originalSprite;
    private Sprite _mimicSprite;
    private bool _isMimicActive;
    private bool _isPlantForm;

    [Header("Visuals & Camera")]
    [SerializeField] private LineRenderer _rangeRenderer;
    [SerializeField] private LineRenderer _abyssalThread;
    [SerializeField] private Transform _cameraAnchor;

    public float CurrentVisualRadius { get => _currentVisualRadius; set => _currentVisualRadius = value; }
    public float CurrentAlpha { get => _currentAlpha; set => _currentAlpha = value; }
    public LineRenderer RangeRenderer => _rangeRenderer;
    public int CircleSegments => _circleSegments;
    public bool IsAbsorbing => _isAbsorbing;
    public LayerMask PreyLayer => _preyLayer;

    [Header("Visuals")]
    public GameObject Range_Visual;
    public bool RangeDisabled = false;

    private float _currentVisualRadius;
    /// <summary>
    /// Time.time after which E can open selection again, set when an absorption finishes.
    /// </summary>
    private float _nextAbsorbTime;
    private float _currentAlpha;
    /// <summary>
    /// Alphas of the ring's colours as authored, used as the ceiling when fading it in and out.
    /// </summary>
    private float _maxStartAlpha, _maxEndAlpha;
    private bool _isSelecting, _isAbsorbing;
    private GameObject _lastTarget;
    /// <summary>
    /// Colour of the highlighted prey before its tint, put back by ResetHighlight.
    /// </summary>
    private Color _originalColor = Color.white;

    private InnominateController _player;
    private InnominateVision _vision;
    private Camera _cam;

    private InputAction _absorbBtn, _clickBtn, _cancelBtn, _mimicBtn, _mousePos;

    private GameManager _gm;

    private void Awake()
    {
        _gm = FindFirstObjectByType<GameManager>();
        _player = GetComponent<InnominateController>();
        _vision = GetComponent<InnominateVision>();
        _cam = Camera.main;
        _originalSprite = _playerRenderer.sprite;

        if (_rangeRenderer) { _rangeRenderer.useWorldSpace = true; _maxStartAlpha = _rangeRenderer.startColor.a; _maxEndAlpha = _rangeRenderer.endColor.a; }
        if (_abyssalThread) _abyssalThread.useWorldSpace = true;

        _absorbBtn = new InputAction(type: InputActionType.Button, binding: "<Keyboard>/e");
        _clickBtn = new InputAction(type: InputActionType.Button, binding: "<Mouse>/leftButton");
        _cancelBtn = new InputAction(type: InputActionType.Button, binding: "<Mouse>/rightButton");
        _mimicBtn = new InputAction(type: InputActionType.Button, binding: "<Keyboard>/r");
        _mousePos = new InputAction(binding: "<Mouse>/position");
    }

    private void OnEnable() { _absorbBtn.Enable(); _clickBtn.Enable(); _cancelBtn.Enable(); _mimicBtn.Enable(); _mousePos.Enable(); }
    private void OnDisable() { _absorbBtn.Disable(); _clickBtn.Disable(); _cancelBtn.Disable(); _mimicBtn.Disable(); _mousePos.Disable(); }

    private void Update()
    {
        if (RangeDisabled) { return; }
        // During an absorption the ring only fades out and all input is ignored.
        if (_isAbsorbing)
        {
            _currentAlpha = Mathf.MoveTowards(_currentAlpha, 0, Time.deltaTime * _fadeSpeed);
            _rangeRenderer.enabled = _currentAlpha > 0.01f;
            if (_rangeRenderer.enabled) DrawRangeIndicator();
            return;
        }

        // Once the cooldown has passed, E toggles selection, and turning it off clears any
        // highlight.
        if (_absorbBtn.WasPressedThisFrame() && Time.time >= _nextAbsorbTime)
        {
            _isSelecting = !_isSelecting;
            if (!_isSelecting) ResetHighlight();
        }

        // The ring aims for _boostRadius (1.8) while the vision view is active, otherwise
        // _baseRadius (0.9), and for 0 when not selecting.
        float targetSize = _isSelecting ? (_vision.IsViewActive ? _boostRadius : _baseRadius) : 0f;
        // Lerp with a frame-scaled factor eases toward the size without reaching it exactly, so
        // the reach used by CheckDistance keeps growing during the first frames.
        _currentVisualRadius = Mathf.Lerp(_currentVisualRadius, targetSize, Time.deltaTime * _expansionSpeed);
        float targetAlpha = _isSelecting ? 1f : 0f;
        _currentAlpha = Mathf.MoveTowards(_currentAlpha, targetAlpha, Time.deltaTime * _fadeSpeed);

        // Below 0.01 alpha the ring is hidden and no hover or click is handled.
        _rangeRenderer.enabled = _currentAlpha > 0.01f;
        if (_rangeRenderer.enabled)
        {
            DrawRangeIndicator();
            if (_isSelecting)
            {
                UpdateHover();
                // The click needs a highlighted target that is still within the current radius,
                // checked again at the moment of clicking.
                if (_clickBtn.WasPressedThisFrame() && _lastTarget && CheckDistance(_lastTarget))
                    StartCoroutine(AbsorbSequence(_lastTarget));
                if (_cancelBtn.WasPressedThisFrame()) { _isSelecting = false; ResetHighlight(); }
            }
        }
        else if (_lastTarget) ResetHighlight();

        // Mimicry can be toggled only after some prey has supplied a sprite.
        if (_mimicBtn.WasPressedThisFrame() && _mimicSprite) ToggleMimic();
    }

    /// <summary>
    /// Runs over several frames, and the order matters: lock control and hide the player, extend
    /// the thread, consume the target, teleport, then fade back in before returning control and
    /// starting the cooldown.
    /// </summary>
    private IEnumerator AbsorbSequence(GameObject target)
    {
        _isAbsorbing = true;
        _isSelecting = false;

        if (TryGetComponent(out InnominateTransformation transformation))
        {
            transformation.ForceResetForm();
        }

        if (_vision != null)
        {
            _vision.InterruptVision();
            _vision.ForceMinDist(true);
        }

        Vector3 startPos = transform.position;
        Vector3 heightOffset = new Vector3(0, 0.05f, 0f);
        
        _player.ToggleControl(false);
        // Only the alpha is zeroed, so the player is invisible while the thread travels.
        _playerRenderer.color = new Color(1, 1, 1, 0);
        _abyssalThread.enabled = true;
        _abyssalThread.positionCount = 2;
        _abyssalThread.SetPosition(0, startPos + heightOffset);

        float duration = _fastAbsorbDuration;
        float elapsed = 0f;
        Vector3 currentTip = startPos;

        while (elapsed < duration)
        {
            // If the target is destroyed elsewhere mid-flight, the thread stops where it is.
            if (!target) break;

            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            
            // The tip follows the target's current position, so moving prey is tracked; with a
            // duration of 0.3, a t of 0.5 is reached after 0.15 seconds.
            currentTip = Vector3.Lerp(startPos, target.transform.position, t);
            _abyssalThread.SetPosition(1, currentTip + heightOffset);
            
            if (_cameraAnchor) 
            {
                _cameraAnchor.position = currentTip;
            }
            yield return null;
        }

        // If the target vanished, the player lands at the thread tip instead.
        Vector3 finalDestination = target != null ? target.transform.position : currentTip;

        if (target)
        {
            PreyData data;
            // Prey without PreyData is still destroyed but gives no energy and no mimic sprite.
            if (target.TryGetComponent(out data))
            {
                _player.AddEnergy(data.EnergyValue);

                if (TryGetComponent(out InnominateTransformation dnaTransformation))
                {
                    dnaTransformation.UpdateDNA(data.ObjectSprite, data.IsPlant, data.MonsterAnimator);
                }
                _mimicSprite = data.ObjectSprite;
                _isPlantForm = data.IsPlant;
                _vision.AddBoostTime();
            }
            Destroy(target);
        }

        _player.TeleportTo(finalDestination); 
        
        if (_cameraAnchor) 
        { 
            _cameraAnchor.position = finalDestination; 
            // The anchor is first placed at the landing point, then zeroed locally so it sits back
            // on the player.
            _cameraAnchor.localPosition = Vector3.zero;
            if (_vision != null) _vision.OnTargetTeleport();
        }
        
        _abyssalThread.enabled = false;

        float fadeAlpha = 0;
        // The player fades in over about 0.2 seconds at 5 per second, and the anchor is held at
        // the player each frame.
        while (fadeAlpha < 1f)
        {
            fadeAlpha += Time.deltaTime * 5f;
            _playerRenderer.color = new Color(1, 1, 1, fadeAlpha);
            if (_cameraAnchor) _cameraAnchor.localPosition = Vector3.zero;
            yield return null;
        }

        if (_vision != null)
        {
            _vision.ForceMinDist(false);
        }

        _player.ToggleControl(true);
        // The cooldown counts from the end of the sequence, not from the click.
        _nextAbsorbTime = Time.time + _absorbCooldown;
        _lastTarget = null;
        _isAbsorbing = false;
    }

    public Sprite GetMimicSprite() { return _mimicSprite; }

    public Sprite OriginalSprite => _originalSprite;
    public bool IsPlantForm => _isPlantForm;

    private void DrawRangeIndicator()
    {
        _rangeRenderer.loop = true;
        _rangeRenderer.positionCount = _circleSegments;
        Color start = _rangeRenderer.startColor, end = _rangeRenderer.endColor;
        // Scaling the authored alphas by _currentAlpha fades the ring while keeping its colour
        // gradient.
        start.a = _maxStartAlpha * _currentAlpha; end.a = _maxEndAlpha * _currentAlpha;
        _rangeRenderer.startColor = start; _rangeRenderer.endColor = end;
        Vector3 c = transform.position;
        for (int i = 0; i < _circleSegments; i++)
        {
            // Each point is an equal slice of a full circle; with 90 segments the points are 4
            // degrees apart, lifted 0.1 above the player.
            float f = i * (Mathf.PI * 2 / _circleSegments);
            _rangeRenderer.SetPosition(i, c + new Vector3(Mathf.Cos(f) * _currentVisualRadius, 0.1f, Mathf.Sin(f) * _currentVisualRadius));
        }
    }

    private void UpdateHover()
    {
        Ray ray = _cam.ScreenPointToRay(_mousePos.ReadValue<Vector2>());
        float dist;
        // The mouse ray is cast onto a horizontal plane at the player's height to find the ground
        // point under the cursor.
        if (new Plane(Vector3.up, new Vector3(0, transform.position.y, 0)).Raycast(ray, out dist))
        {
            // Only the first prey collider within 0.18 of that point is considered.
            Collider[] hits = Physics.OverlapSphere(ray.GetPoint(dist), 0.18f, _preyLayer);
            if (hits.Length > 0 && CheckDistance(hits[0].gameObject)) { SetTarget(hits[0].gameObject); return; }
        }
        ResetHighlight();
    }

    private void SetTarget(GameObject target)
    {
        // Hovering the same target again does nothing, which keeps its saved colour from being
        // replaced by the tint.
        if (target == _lastTarget) return;
        ResetHighlight();
        _lastTarget = target;
        SpriteRenderer sr;
        // The prey's colour is saved before the fixed tint is applied so that ResetHighlight can
        // restore it.
        if (_lastTarget.TryGetComponent(out sr)) { _originalColor = sr.color; sr.color = new Color32(130, 108, 153, 255); }
    }

    private void ToggleMimic()
    {
        _isMimicActive = !_isMimicActive;
        _playerRenderer.sprite = _isMimicActive ? _mimicSprite : _originalSprite;
        // Control is taken away only while mimicking a plant; any other mimic or the original form
        // keeps control.
        _player.ToggleControl(!_isPlantForm || !_isMimicActive);
    }

    private bool CheckDistance(GameObject t) => t && Vector3.Distance(transform.position, t.transform.position) <= _currentVisualRadius;

    private void ResetHighlight()
    {
        SpriteRenderer sr;
        if (_lastTarget && _lastTarget.TryGetComponent(out sr)) sr.color = _originalColor;
        _lastTarget = null;
    }
}
