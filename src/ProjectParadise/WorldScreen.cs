/*
 * Opens the multiplayer chat or, in single player, the game log from one button, after moving the
 * player info screen to last sibling. Closing the log reopens chat in multiplayer.
 */
using UnityEngine;
using ProjectParadise;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class WorldScreen : MonoBehaviour
    {
        public Log gameLog;
        public Chat chat;
        public Button businessCardButton;

        public void OpenChat()
        {
            GUIManager.Instance.PlayerInfoScreenSetAsLastSibling();

            if (PersistentData.Instance.IsMultiplayer)
            {
                chat.Open();
            }else{
                gameLog.Open();
            }
        }

        public void CloseLog()
        {
            if (PersistentData.Instance.IsMultiplayer)
            {
                chat.Open();
            }
            gameLog.Close();
        }
    }

}
