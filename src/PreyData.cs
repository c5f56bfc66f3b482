/*
 * Tracks which object the mouse is over in one static field shared by all instances, counting it
 * only within 90 units of the main camera. Exit or destruction clears the field only when this
 * object is the one stored.
 */
using UnityEngine;

public class PreyData : MonoBehaviour
{
    public int EnergyValue = 9; // Plant / Mouse
    public bool IsPlant = true;
    public Sprite ObjectSprite; // Image for UI
    public RuntimeAnimatorController MonsterAnimator; // Animator for monsters

    private static GameObject _hoveredObject;
    public static GameObject Hovered => _hoveredObject;

    void OnMouseEnter()
    {
        if (Vector3.Distance(transform.position, Camera.main.transform.position) < 90f)
        {
            _hoveredObject = gameObject;
        }
    }

    void OnMouseExit()
    {
        if (_hoveredObject == gameObject) 
        {
            _hoveredObject = null;
        }
    }

    void OnDestroy()
    {
        if (_hoveredObject == gameObject) _hoveredObject = null;
    }
}
