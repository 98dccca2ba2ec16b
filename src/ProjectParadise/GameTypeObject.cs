/*
 * One selectable game-length option: selecting it swaps the selected and deselected visuals and
 * reports its type to its GameTypeGroup; deselecting only swaps the visuals back.
 */
using UnityEngine;

namespace ProjectParadise
{
    public class GameTypeObject : MonoBehaviour
    {
        public enum GameType
        {
            /// <summary>
            /// With NONE at -1, SHORT, MEDIUM and LONG take the values 0, 1 and 2.
            /// </summary>
            NONE = -1,
            SHORT,
            MEDIUM,
            LONG
        }

        [SerializeField]
        GameType myGameType;
        [SerializeField]
        GameTypeGroup gameTypeGroup;
        [SerializeField]
        GameObject selected;
        [SerializeField]
        GameObject deselected;

        public bool isSelected;

        public GameType MyGameType
        {
            get { return myGameType; }
        }

        public void SelectMe()
        {
            selected.SetActive(true);
            deselected.SetActive(false);
            gameTypeGroup.SelectGameType(myGameType);
        }

        public void DeselectMe()
        {
            selected.SetActive(false);
            deselected.SetActive(true);
        }
    }
}
