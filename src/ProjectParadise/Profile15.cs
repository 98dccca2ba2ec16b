/*
 * Avatar subtype that adds nothing to the base class behaviour.
 */
using UnityEngine;

namespace ProjectParadise
{
    public class Profile15 : Avatar
    {
    }
}
