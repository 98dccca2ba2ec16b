using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    /// <summary>
    /// A list tab on the main screen: swaps between selected and unselected visuals and shows a
    /// badge with the number of entries in its list. The badge hides when the number is 0.
    /// </summary>
    public class Tab : MonoBehaviour
    {
        [SerializeField] private GameObject _selectedTab;
        [SerializeField] private GameObject _notSelectedTab;
        [SerializeField] private GameObject _indicator;
        [SerializeField] private Text _indicativeNumber;

        public void SelectMe()
        {
            _selectedTab.SetActive(true);
            _notSelectedTab.SetActive(false);
        }

        public void DeselectMe()
        {
            _selectedTab.SetActive(false);
            _notSelectedTab.SetActive(true);
        }

        public void UpdateIndicativeNumber(int number)
        {
            _indicator.SetActive(number > 0);
            _indicativeNumber.text = number.ToString();
        }
    }
}
