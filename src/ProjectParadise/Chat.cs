/*
 * Keeps a capped list of chat lines for a multiplayer match, shows them in one UI text and stores
 * them as JSON through the multiplayer client. Submit builds a line from the local player's
 * colored name and the input text; the lowest-id player appends it through AddMessage, which
 * trims, redraws and saves, while other players send it through the client. Load replaces the list
 * from the stored JSON. Submit, Save, Load and Open return at once in the tutorial or outside
 * multiplayer, and otherwise call Init first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class Chat : MonoBehaviour
    {
        [SerializeField] private Text _text = null;
        [SerializeField] private ScrollRect _scrolrect = null;
        [SerializeField] private InputField _input = null;
        private List<string> _messages;
        [SerializeField] private int _messagesLimit = 10;

        private void Start() { }

        /// <summary>
        /// Runs its setup once: later calls see the list and return, so stored messages and typed
        /// input are kept.
        /// </summary>
        private void Init()
        {
            if (_messages != null)
            {
                return;
            }

            _messages = new List<string>();
            _text.text = string.Empty;
            _input.text = string.Empty;
        }

        public void AddMessage(string message)
        {
            // Trimming before adding keeps the count at the limit: with a limit of 10 and 10
            // stored, the oldest is removed, then the new line makes 10 again.
            CheckMessagesLimit();
            _messages.Add(message);

            DisplayMessages();
            Save();
        }

        public void Submit()
        {
            if (PersistentData.Instance.IsTutorial ||
                !PersistentData.Instance.IsMultiplayer)
            {
                return;
            }

            Init();

            if (string.IsNullOrEmpty(_input.text))
            {
                return;
            }

            var playerName = GameManager.Instance.GetPlayerNameColoredOnline(GameMultiplayerClient.Instance.LocalPlayerId);
            var chatMessage = playerName + ": " + _input.text;

            // Only the lowest-id player appends and saves the line here; every other player hands
            // it to the client.
            if (GameMultiplayerClient.Instance.IsLocalPlayerLowestId())
            {
                AddMessage(chatMessage);
            }
            else
            {
                GameMultiplayerClient.Instance.SendChatMessage(chatMessage);
            }

            _input.text = string.Empty;
        }

        public void Save()
        {
            if (PersistentData.Instance.IsTutorial ||
                !PersistentData.Instance.IsMultiplayer)
            {
                return;
            }

            Init();

            var json = Utils.SerializeClass(_messages, false);
            GameMultiplayerClient.Instance.SetGameChat(json);
        }

        public void Load()
        {
            if (PersistentData.Instance.IsTutorial ||
                !PersistentData.Instance.IsMultiplayer)
            {
                return;
            }

            Init();

            var json = GameMultiplayerClient.Instance.GetGameChat();
            // An empty or missing stored chat leaves the current list as it is.
            if (!string.IsNullOrEmpty(json))
            {
                _messages = Utils.DeserializeClass<List<string>>(json, false);
            }

            DisplayMessages();
        }

        private void DisplayMessages()
        {
            _text.text = string.Empty;
            for (int i = 0; i < _messages.Count; i++)
            {
                if (i > 0)
                {
                    _text.text += "\n";
                }
                _text.text += _messages[i];
            }

            // Unity cannot start a coroutine on an inactive object, so scrolling is skipped while
            // the chat is closed.
            if (gameObject.activeSelf)
            {
                StartCoroutine(AutoScroll());
            }
        }

        IEnumerator AutoScroll()
        {
            // Waits one frame so the layout can take in the new text before snapping to the
            // bottom.
            yield return 0;
            _scrolrect.verticalNormalizedPosition = 0;
        }

        private void CheckMessagesLimit()
        {
            if (_messages.Count >= _messagesLimit)
            {
                _messages.RemoveAt(0);
            }
        }

        public void Open()
        {
            if (PersistentData.Instance.IsTutorial ||
                !PersistentData.Instance.IsMultiplayer)
            {
                return;
            }

            Init();

            // Opening the chat hides the first child of the chat button.
            GameManager.Instance.ButtonChat.transform.GetChild(0).gameObject.SetActive(false);
            gameObject.SetActive(true);
            _scrolrect.verticalNormalizedPosition = 0;
            // Moving the parent to last sibling draws it over the other UI under the same parent.
            transform.parent.SetAsLastSibling();
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
