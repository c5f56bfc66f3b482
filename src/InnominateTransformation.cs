/*
 * Lets the player switch into a stored disguise with W and, while disguised as a plant, use Q for
 * a tree-to-tree teleport. UpdateDNA records the form, and ToggleForm applies or reverts it by
 * swapping the sprite, tint, animator and movement control. The tree ability runs as a coroutine:
 * it grows a range circle, scans nearby trees, draws threads to them, lets the player click one,
 * then fades out. The circle borrows the absorption component's RangeRenderer, and the camera is
 * held through InnominateVision's custom view until cleanup hands both back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;


public class InnominateTransformation : MonoBehaviour
{
    /// <summary>
    /// Prefab with a LineRenderer, instanced as a parented thread once per candidate tree and once
    /// more as the main hook toward the tree under the cursor.
    /// </summary>
    [SerializeField] private GameObject _abyssalThreadPrefab;
    
    // 同步逻辑所需组件
    private InnominateAbsorption _abs;
    private InnominateController _controller;
    private SpriteRenderer _renderer;
    private InnominateVision _vision;
    private Animator _anim;
    private InputAction _transformBtn, _abilityBtn, _clickBtn, _mousePos;
    
    /// <summary>
    /// The stored sprite gates W: it stays null until UpdateDNA or a tree teleport fills it and is
    /// cleared on reverting, so W does nothing while no form is stored.
    /// </summary>
    private Sprite _storedSprite;
    [SerializeField] private Color32 _mimicColor = new Color32(131, 108, 153, 255);
    [SerializeField] private Color32 _treeHighlight = new Color32(130, 107, 153, 255);
    private bool _storedIsPlant, _isTransformed, _isSelectingTree;
    private RuntimeAnimatorController _storedAnimator;
    private RuntimeAnimatorController _originalAnimator;
    /// <summary>
    /// Trees found by the latest scan, and their thread renderers, one per tree, rebuilt at each
    /// activation.
    /// </summary>
    private List<GameObject> _networkTrees = new List<GameObject>();
    private List<LineRenderer> _hintLines = new List<LineRenderer>();
    /// <summary>
    /// The 30 s cooldown starts only after a confirmed teleport, so cancelling leaves the ability
    /// ready.
    /// </summary>
    private float _abilityCooldown = 30f, _nextAbilityTime;
    private LineRenderer _mainHook;
    
    public bool IsTransformed => _isTransformed;

    private void Awake()
    {
        _abs = GetComponent<InnominateAbsorption>();
        _controller = GetComponent<InnominateController>();
        _vision = GetComponent<InnominateVision>();
        _renderer = GetComponentInChildren<SpriteRenderer>();
        _anim = GetComponentInChildren<Animator>();
        // The original controller is cached so reverting can restore it after a disguise swaps in
        // another.
        if (_anim) _originalAnimator = _anim.runtimeAnimatorController;
        
        // These actions are built in code, not from an asset, so they report presses only after
        // OnEnable enables them.
        _transformBtn = new InputAction(type: InputActionType.Button, binding: "<Keyboard>/w");
        _abilityBtn = new InputAction(type: InputActionType.Button, binding: "<Keyboard>/q");
        _clickBtn = new InputAction(type: InputActionType.Button, binding: "<Mouse>/leftButton");
        _mousePos = new InputAction(type: InputActionType.Value, binding: "<Mouse>/position");
    }

    private void OnEnable() 
    {
        _transformBtn.Enable(); 
        _abilityBtn.Enable();
        _clickBtn.Enable();
        _mousePos.Enable();
    }

    private void OnDisable() 
    { 
        _transformBtn.Disable(); 
        _abilityBtn.Disable();
        _clickBtn.Disable();
        _mousePos.Disable();
    }

    /// <summary>
    /// Only records the form; nothing on screen changes until the next W press.
    /// </summary>
    public void UpdateDNA(Sprite sprite, bool isPlant, RuntimeAnimatorController animator) 
    { 
        _storedSprite = sprite; 
        _storedIsPlant = isPlant; 
        _storedAnimator = animator; 
    }

    private void Update()
    {
        if (_transformBtn.WasPressedThisFrame() && _storedSprite != null)
        {
            ToggleForm();
        }

        // Q acts only while disguised as a plant. A press during selection clears the flag, which
        // ends the loop and starts the fade-out; a press during cooldown is ignored.
        if (_isTransformed && _storedIsPlant && _abilityBtn.WasPressedThisFrame())
        {
            if (Time.time < _nextAbilityTime) return;
            if (!_isSelectingTree) StartCoroutine(TreeNetworkAbility());
            else _isSelectingTree = false;
        }
    }

    private IEnumerator TreeNetworkAbility()
    {
        if (Time.time < _nextAbilityTime) yield break;
        _isSelectingTree = true;

        // Absorption's own range display is suspended so its RangeRenderer can draw this circle,
        // and the camera is held at 72 degrees pitch and distance 9 until cleanup.
        _abs.RangeDisabled = true;
        _vision.SetCustomView(72f, 9f, true);

        float t = 0; 
        // t rises five per second, so the circle grows to radius 2.7 and full alpha in about 0.2
        // s; a cancel stops the growth early, but the scan still runs.
        while (t < 1f && _isSelectingTree) 
        { 
            t += Time.deltaTime * 5f; 
            UpdateCircle(Mathf.Lerp(0, 2.7f, t), Mathf.Lerp(0, 1, t)); 
            yield return null; 
        }

        // Threads from an earlier run are destroyed first, so each activation starts with an empty
        // set.
        _networkTrees.Clear();
        foreach (var line in _hintLines) if (line) Destroy(line.gameObject);
        _hintLines.Clear();
        
        Collider[] hits = Physics.OverlapSphere(transform.position, 2.7f, _abs.PreyLayer);
        foreach (var hit in hits)
        {
            // Only plant PreyData objects on the prey layer whose name contains "tree" in any
            // letter case qualify; the player itself is excluded.
            if (hit.gameObject != gameObject && hit.TryGetComponent<PreyData>(out var pd) && pd.IsPlant && 
                hit.gameObject.name.ToLower().Contains("tree"))
            {
                _networkTrees.Add(hit.gameObject);
                if (hit.TryGetComponent<SpriteRenderer>(out var hsr)) hsr.color = _treeHighlight;
                GameObject hintObj = Instantiate(_abyssalThreadPrefab, transform);
                LineRenderer lr = hintObj.GetComponent<LineRenderer>();
                lr.useWorldSpace = true;
                // Scaling the prefab's own widths makes hint threads 15 percent as wide as the
                // main hook.
                lr.startWidth *= 0.15f; lr.endWidth *= 0.15f;
                lr.SetPosition(0, transform.position + Vector3.up * 0.5f);
                lr.SetPosition(1, hit.transform.position + Vector3.up * 0.5f);
                _hintLines.Add(lr);
            }
        }

        GameObject mainObj = Instantiate(_abyssalThreadPrefab, transform);
        _mainHook = mainObj.GetComponent<LineRenderer>();
        if (_mainHook) { _mainHook.useWorldSpace = true; _mainHook.enabled = false; }

        // Each frame the full circle is redrawn and the hook follows the tree nearest the cursor;
        // a click confirms and W cancels.
        while (_isSelectingTree)
        {
            UpdateCircle(2.7f, 1f);
            GameObject target = GetNearestTreeToMouse(); 
            if (target != null && _mainHook)
            {
                _mainHook.enabled = true;
                _mainHook.SetPosition(0, transform.position + Vector3.up * 0.5f);
                _mainHook.SetPosition(1, target.transform.position + Vector3.up * 0.5f);

                if (_clickBtn.WasPressedThisFrame())
                {
                    // Confirming copies the tree's sprite into the stored form and onto the
                    // renderer, destroys the tree, moves the player to its spot and warps the
                    // camera so it does not glide across the gap.
                    if (target.TryGetComponent<SpriteRenderer>(out var sr)) { _storedSprite = sr.sprite; _renderer.sprite = _storedSprite; }
                    Vector3 targetPos = target.transform.position;
                    Destroy(target);
                    _controller.TeleportTo(targetPos); 
                    _vision.OnTargetTeleport();
                    _nextAbilityTime = Time.time + _abilityCooldown;
                    _isSelectingTree = false;
                    break;
                }
            }
            else if (_mainHook) _mainHook.enabled = false;

            if (_transformBtn.WasPressedThisFrame()) _isSelectingTree = false;
            yield return null;
        }

        float exitT = 0;
        // The circle shrinks and fades at six per second, about 0.17 s, whether the ability was
        // confirmed or cancelled.
        while (exitT < 1f)
        {
            exitT += Time.deltaTime * 6f;
            UpdateCircle(Mathf.Lerp(2.7f, 0, exitT), Mathf.Lerp(1, 0, exitT));
            yield return null;
        }

        // Cleanup undoes the activation: threads removed, surviving trees reset to white, circle
        // hidden, absorption range re-enabled, camera override dropped and any running vision
        // cancelled.
        if (_mainHook) Destroy(_mainHook.gameObject);
        foreach (var line in _hintLines) if (line) Destroy(line.gameObject);
        _hintLines.Clear();
        foreach (var tree in _networkTrees) if (tree && tree.TryGetComponent<SpriteRenderer>(out var sr)) sr.color = Color.white;
        if (_abs.RangeRenderer) _abs.RangeRenderer.enabled = false;
        _abs.RangeDisabled = false;
        _vision.SetCustomView(0, 0, false);
        _vision.InterruptVision();
        _isSelectingTree = false;
    }

    /// <summary>
    /// Places CircleSegments points evenly around the player at height 0.2 and sets one alpha on
    /// both ends. With 4 segments the step is π/2, so points land at +x, +z, -x and -z, each radius
    /// away.
    /// </summary>
    private void UpdateCircle(float radius, float alpha)
    {
        LineRenderer lr = _abs.RangeRenderer;
        if (!lr) return;
        lr.enabled = true;
        lr.positionCount = _abs.CircleSegments;
        Color c = lr.startColor; c.a = alpha;
        lr.startColor = lr.endColor = c;

        for (int i = 0; i < _abs.CircleSegments; i++)
        {
            float ang = i * (2f * Mathf.PI / _abs.CircleSegments);
            Vector3 dir = new Vector3(Mathf.Cos(ang) * radius, 0.2f, Mathf.Sin(ang) * radius);
            lr.SetPosition(i, transform.position + dir);
        }
    }

    /// <summary>
    /// Draws the same ring as UpdateCircle but leaves the line's colors as they are.
    /// </summary>
    private void DrawTreeRangeIndicator(float radius)
    {
        LineRenderer lr = _abs.RangeRenderer;
        if (!lr) return;
        lr.enabled = true;
        lr.positionCount = _abs.CircleSegments;
        for (int i = 0; i < _abs.CircleSegments; i++)
        {
            float ang = i * (2f * Mathf.PI / _abs.CircleSegments);
            Vector3 dir = new Vector3(Mathf.Cos(ang) * radius, 0.2f, Mathf.Sin(ang) * radius);
            lr.SetPosition(i, transform.position + dir);
        }
    }

    /// <summary>
    /// Projects the cursor onto the horizontal plane at the player's height and returns the listed
    /// tree closest to that point, if within 2.5 units. Example: trees 1.0 and 2.0 away give the
    /// first; a lone tree 3.0 away gives null.
    /// </summary>
    private GameObject GetNearestTreeToMouse()
    {
        Ray ray = Camera.main.ScreenPointToRay(_mousePos.ReadValue<Vector2>());
        Plane plane = new Plane(Vector3.up, transform.position);
        if (plane.Raycast(ray, out float dist))
        {
            Vector3 mp = ray.GetPoint(dist);
            GameObject closest = null;
            float minDist = 2.5f;
            foreach (var t in _networkTrees)
            {
                float d = Vector3.Distance(mp, t.transform.position);
                if (d < minDist) { minDist = d; closest = t; }
            }
            return closest;
        }
        return null;
    }

    /// <summary>
    /// Flips between the stored disguise, tinted with the mimic color, and the absorption
    /// component's original sprite in white.
    /// </summary>
    public void ToggleForm()
    {
        _isTransformed = !_isTransformed;
        _renderer.sprite = _isTransformed ? _storedSprite : _abs.OriginalSprite;
        _renderer.color = _isTransformed ? _mimicColor : Color.white;
        
        // A stored controller is swapped in and rebound, with Update(0) applying its first pose
        // this frame; reverting restores the original controller, disabling the Animator if there
        // is none; a disguise without a controller disables the Animator.
        if (_anim != null)
        {
            if (_isTransformed && _storedAnimator != null)
            {
                _anim.enabled = true;
                _anim.runtimeAnimatorController = _storedAnimator;
                _anim.Rebind();
                _anim.Update(0);
            }
            else if (!_isTransformed)
            {
                _anim.runtimeAnimatorController = _originalAnimator;
                _anim.enabled = _originalAnimator != null;
                if (_anim.enabled) _anim.Rebind();
            }
            else
            {
                _anim.enabled = false;
            }
        }

        _controller.TeleportTo(transform.position);
        // Control is off only when transformed into a plant form; every other combination gives
        // true.
        _controller.ToggleControl(!_isTransformed || !_storedIsPlant);
        // Reverting clears the stored form, so another UpdateDNA is needed before W works again,
        // and resets the vision state and camera override.
        if (!_isTransformed) 
        { 
            _storedSprite = null; 
            _storedAnimator = null; 
            _vision.InterruptVision(); 
            _vision.SetCustomView(0, 0, false);
        }
    }
    
    /// <summary>
    /// Reverts only when disguised, whereas ToggleForm would transform from the original form.
    /// </summary>
    public void ForceResetForm()
    { 
        if (_isTransformed) ToggleForm(); 
    }
}
