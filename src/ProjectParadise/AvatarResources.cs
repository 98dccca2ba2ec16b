/*
 * Tags an object with the resource type it stands for.
 */
using UnityEngine;

namespace ProjectParadise
{
    public class AvatarResources : MonoBehaviour
    {
        public ResourceType myType;
    }
}
