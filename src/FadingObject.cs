/*
 * Fades every child sprite toward _fadeAlpha while a collider tagged Player is inside this
 * object's trigger, and back to full opacity once it leaves, moving alpha a fixed step per frame.
 */
using UnityEngine;

public class FadingObject : MonoBehaviour
{
    [SerializeField] private float _fadeAlpha = 0.4f;
    [SerializeField] private float _fadeSpeed = 5f;
    private float _targetAlpha = 1f;
    private SpriteRenderer[] _renderers;

    void Awake() => _renderers = GetComponentsInChildren<SpriteRenderer>();

    void Update()
    {
        foreach (var sr in _renderers)
        {
            Color c = sr.color;
            // MoveTowards stops exactly at the target, so with speed 5 a fade from 1 to 0.4 takes
            // 0.12 seconds and never overshoots.
            float nextAlpha = Mathf.MoveTowards(c.a, _targetAlpha, _fadeSpeed * Time.deltaTime);
            sr.color = new Color(c.r, c.g, c.b, nextAlpha);
        }
    }

    void OnTriggerEnter(Collider other) { if (other.CompareTag("Player")) _targetAlpha = _fadeAlpha; }
    void OnTriggerExit(Collider other) { if (other.CompareTag("Player")) _targetAlpha = 1f; }
}
