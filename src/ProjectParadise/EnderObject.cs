/*
 * Declares a skill object that adds no members to SkillObjectBase.
 */
using UnityEngine;

namespace ProjectParadise
{
    public class EnderObject : SkillObjectBase
    {
    }
}
