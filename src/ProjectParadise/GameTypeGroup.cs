/*
 * Keeps one game type chosen among the listed options: at start the first entry selects itself,
 * and each new choice is passed to the game mode screen and deselects every entry of a different
 * type.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectParadise
{
    public class GameTypeGroup : MonoBehaviour
    {
        #region Serialize Parameters
        /// <summary>
        /// Each entry carries a GameTypeObject; Start needs at least one entry.
        /// </summary>
        [SerializeField] List<GameObject> gameModeList;
        [SerializeField] GameModeScreen gameModeScreen;
        #endregion

        #region Private Variables
        GameTypeObject.GameType selectedgameType;
        bool hasSelectedGameType;
        #endregion


        #region Private Function
        void Start()
        {
            gameModeList[0].GetComponent<GameTypeObject>().SelectMe();
        }

        public void SelectGameType(GameTypeObject.GameType gameType)
        {
            // Choosing the type that is already selected does nothing. The first choice always
            // counts, even when it is the enum's default value.
            if (!hasSelectedGameType || gameType != selectedgameType)
            {
                gameModeScreen.SetChosenGameType(gameType);

                this.selectedgameType = gameType;
                this.hasSelectedGameType = true;
                // This loop only deselects; it never selects the entry of the chosen type.
                for (int i = 0; i < gameModeList.Count; i++)
                {
                    if (this.gameModeList[i].GetComponent<GameTypeObject>().MyGameType != gameType)
                    {
                        this.gameModeList[i].GetComponent<GameTypeObject>().DeselectMe();
                    }
                }
            }

        }
        #endregion
    }
}
