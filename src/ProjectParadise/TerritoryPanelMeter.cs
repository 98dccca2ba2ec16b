/*
 * Fills a mask image in proportion to a territory value: fillAmount = value / 100 / 18, so 900
 * gives 0.5 and 1800 gives 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class TerritoryPanelMeter : MonoBehaviour
    {
        [SerializeField]
        private Image _territoryValueMask;

        private const int MAX_VALUE = 18;

        private float _step;

        public void UpdateMeter(int territoryValue)
        {
            _step = 1f / MAX_VALUE;

            _territoryValueMask.fillAmount = ((territoryValue / 100f) * _step);
        }
    }
}
