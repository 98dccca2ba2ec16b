/*
 * Groups a quantity label, a name label and the resource tags shown under them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


namespace ProjectParadise
{
    public class AvatarResourcesGroup : MonoBehaviour
    {
        public Text quantity;
        public Text resourceName;
        public List<AvatarResources> resourcesOnThisGroup = new List<AvatarResources>();
    }
}
