/*
 * A Screen subtype that adds only an empty public constructor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class UpgradeScreen : Screen
    {
        public UpgradeScreen()
        {
        }
    }

}
