/*
 * Shows two progress bars as UI image fills, each scaled from a 0–100 based value. One overload
 * sets both bars; the other sets only the required bar.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class BusinessCardMeter : MonoBehaviour
    {
        const int MAX_VALUE = 18;

        float _step;

        [SerializeField]
        Image _requiredMask;

        [SerializeField]
        Image _territoryValueMask;

        public void UpdateMeter(int requiredValue, int territoryValue)
        {
            _step = 1f / MAX_VALUE;

            // Fill is value / 100 / 18. For example, 100 gives about 0.056, and 1800 is needed for
            // a full bar of 1.0.
            _requiredMask.fillAmount = (float)requiredValue / 100f * _step;

            _territoryValueMask.fillAmount = (float)territoryValue / 100f * _step;
        }

        public void UpdateMeter(int requiredValue)
        {
            _step = 1f / MAX_VALUE;

            _requiredMask.fillAmount = (float)requiredValue / 100f * _step;
        }
    }
}
