/*
 * Spins this object about its z axis at a random speed picked once at start, and the optional
 * shadow in the opposite direction at twice that speed.
 */
using UnityEngine;

public class LogoEffects : MonoBehaviour
{
    public float minSpeed;
    public float maxSpeed = 27f;
    public Transform shadowTransform;
    
    private float currentSpeed;

    void Start()
    {
        currentSpeed = Random.Range(minSpeed, maxSpeed);
    }

    void Update()
    {
        transform.Rotate(0, 0, -currentSpeed * Time.deltaTime);

        if (shadowTransform != null)
        {
            shadowTransform.Rotate(0, 0, currentSpeed * 2.0f * Time.deltaTime);
        }
    }
}
