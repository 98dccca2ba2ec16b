using UnityEngine;

namespace ProjectParadise
{
    /// <summary>
    /// Base of the skill items (starters and enders) shown as objects in the scene.
    /// </summary>
    public class SkillObjectBase : MonoBehaviour
    {
    }
}
