/*
 * Shows a five-day daily reward panel with past days marked collected and today highlighted.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectParadise
{
    public class DailyBonus : MonoBehaviour
    {
        [SerializeField]
        List<DailyItem> daysObjects = new List<DailyItem>();

        public void Setup(int days)
        {
            // Wraps the count into a five-day cycle: 7 gives 2, so items 0 and 1 show collected
            // and item 2 is today.
            days = days % 5;
            for(int i = 0;i < days; i++)
            {
                daysObjects[i].GetComponent<DailyItem>().SetupAlreadyGet();
            }
            daysObjects[days].SetupThisDay();
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
