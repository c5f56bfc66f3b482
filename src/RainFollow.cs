using UnityEngine;

public class RainFollow : MonoBehaviour
{
    [Header("References")]
    public Transform player; 
    
    [Header("Color Settings")]
    [SerializeField] 
    private Color _rainColor = new Color32(14, 5, 24, 150); 

    private float fixedY;
    private ParticleSystem _ps;

    void Awake()
    {
        _ps = GetComponent<ParticleSystem>();
        ApplyRainColor();
    }

    void Start()
    {
        fixedY = transform.position.y;
    }

    void LateUpdate()
    {
        if (player != null)
        {
            transform.position = new Vector3(
                player.position.x, 
                fixedY, 
                player.position.z
            );
        }
    }

    private void ApplyRainColor()
    {
        if (_ps != null)
        {
            var main = _ps.main;
            main.startColor = _rainColor;
        }
    }

    #if UNITY_EDITOR
    void OnValidate()
    {
        if (_ps == null) _ps = GetComponent<ParticleSystem>();
        ApplyRainColor();
    }
    #endif
}
