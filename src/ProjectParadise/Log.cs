/*
 * Keeps a list of log entries and mirrors their messages into a UI text box, one line each,
 * scrolling to the bottom after every change. Each entry is built from one or more xml paths plus
 * formatting arguments. Entries arrive one at a time through AddMessage, or are replaced as a
 * whole from a serialized string through SetData, which rebuilds the text. GetData serializes the
 * same list back. Toggle, Open and Close show or hide the panel, and Toggle and Open do nothing in
 * tutorial mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class Log : MonoBehaviour
    {
        [SerializeField]
        private Text _text;
        [SerializeField]
        private ScrollRect _scrolrect;
        /// <summary>
        /// Created in Start, but AddMessage and GetData also create it when null, so calls made
        /// before Start still work.
        /// </summary>
        private List<LogData> _data;
        [SerializeField]
        private GameObject _parentWorldScreen;
        [SerializeField]
        private GameObject _chatButton;

        private void Start()
        {
            _data = new List<LogData>();
        }

        public void AddMessage(string xmlPath, params object[] param)
        {
            if (_data == null)
            {
                _data = new List<LogData>();
            }
            LogData data = new LogData(xmlPath, param);
            _data.Add(data);
            AddText(data.Message);
        }

        public void AddMessage(List<string> xmlPath, List<object[]> param)
        {
            if (_data == null)
            {
                _data = new List<LogData>();
            }
            LogData data = new LogData(xmlPath, param);
            _data.Add(data);
            AddText(data.Message);
        }

        public void SetData(string data)
        {
            // Null or empty input keeps the current entries and text as they are.
            if (string.IsNullOrEmpty(data)) return;
            if (_data == null)
            {
                _data = new List<LogData>();
            }
            // Replaces the whole list, and SetText then clears the box and writes every message
            // again in list order.
            _data = Utils.DeserializeClass<List<LogData>>(data, false);
            SetText();
        }

        public string GetData()
        {
            if (_data == null)
            {
                _data = new List<LogData>();
            }
            return Utils.SerializeClass(_data, false);
        }

        private void SetText()
        {
            Clear();

            foreach (LogData data in _data)
            {
                AddText(data.Message);
            }

            _scrolrect.verticalNormalizedPosition = 0f;
        }

        private void AddText(string text)
        {
            // Appends instead of rebuilding, so the text keeps growing until Clear runs.
            _text.text += text + '\n';
            // A normalized position of 0 is the bottom, which keeps the newest line in view.
            _scrolrect.verticalNormalizedPosition = 0f;
        }

        private void Clear()
        {
            _text.text = string.Empty;
        }

        public void Toggle()
        {
            if (PersistentData.Instance.IsTutorial) return;

            gameObject.SetActive(!gameObject.activeSelf);
            _chatButton.SetActive(PersistentData.Instance.IsMultiplayer);
            // Moving the world screen parent to the last sibling makes it draw above its siblings.
            _parentWorldScreen.transform.SetAsLastSibling();

            AudioController.Play("0024_ui_feedback_13");
            _scrolrect.verticalNormalizedPosition = 0f;
        }

        public void Open()
        {
            if (PersistentData.Instance.IsTutorial) return;
            _chatButton.SetActive(PersistentData.Instance.IsMultiplayer);
            gameObject.SetActive(true);
            _scrolrect.verticalNormalizedPosition = 0f;
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
