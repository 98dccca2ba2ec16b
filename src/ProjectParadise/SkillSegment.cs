using UnityEngine;

namespace ProjectParadise
{
    /// <summary>
    /// A segment of the skills display on the avatar screen; it is switched on when the player
    /// owns the skill with this id.
    /// </summary>
    public class SkillSegment : MonoBehaviour
    {
        public string id;
    }
}
