/*
 * Holds a form's sprite, plant flag and ability type, with an overridable ability hook that does
 * nothing by default.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InnominateForm : MonoBehaviour
{
    [Header("Form Settings")]
    public Sprite FormSprite;
    public bool IsPlant;
    public System.Type AbilityScript; // 用于动态绑定技能
    
    // 技能触发接口
    public virtual void UseAbility() { }
}
