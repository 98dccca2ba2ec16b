using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    /// <summary>
    /// Shows one mentor tip at a time over a blocking background. A click on the balloon, or the
    /// end of the time-out when one is given (a time of 0 waits for the click), closes the tip
    /// and runs its close action. A tip with an accept action also shows the accept button,
    /// which closes the tip and runs that action instead. A new tip replaces the open one.
    /// </summary>
    public class MentorManager : SingletonMonoBehaviour<MentorManager>
    {
        [SerializeField]
        private GameObject _background;
        [SerializeField]
        private GameObject _tip;
        [SerializeField]
        private Text _tipText;
        [SerializeField]
        private Image _mentorImage;
        [SerializeField]
        private Button _closeButton;
        [SerializeField]
        private Button _acceptButton;

        private Action _closeAction;
        private Action _acceptAction;
        private Coroutine _timeOut;

        protected override void Awake()
        {
            base.Awake();
            _closeButton.onClick.AddListener(CloseTip);
            _acceptButton.onClick.AddListener(Accept);
            Hide();
        }

        public void OpenMentorTip(string text, float time, MentorType type)
        {
            OpenMentorTip(text, time, null, null, type);
        }

        public void OpenMentorTip(string text, Action closeAction, MentorType type)
        {
            OpenMentorTip(text, 0f, closeAction, null, type);
        }

        public void OpenMentorTip(string text, float time, Action closeAction, MentorType type)
        {
            OpenMentorTip(text, time, closeAction, null, type);
        }

        public void OpenMentorTip(string text, float time, Action closeAction, Action acceptAction, MentorType type)
        {
            StopTimeOut();
            _closeAction = closeAction;
            _acceptAction = acceptAction;

            _tipText.text = text;
            // The pictures are named after the mood, for example "mentor_happy".
            _mentorImage.sprite = SingletonMonoBehaviour<PersistentData>.Instance.AssetBundleMentor.LoadAsset("mentor_" + type.ToString().ToLower(), typeof(Sprite)) as Sprite;
            _acceptButton.gameObject.SetActive(acceptAction != null);

            transform.SetAsLastSibling();
            _background.SetActive(true);
            _tip.SetActive(true);

            if (time > 0f)
            {
                _timeOut = StartCoroutine(TimeOut(time));
            }
        }

        /// <summary>
        /// Closes the tip without running its actions.
        /// </summary>
        public void CloseMentorTip()
        {
            Hide();
        }

        /// <summary>
        /// Lifts the blocking background only, for example once a video offered by a tip ended.
        /// </summary>
        public void DisableBackground()
        {
            _background.SetActive(false);
        }

        private IEnumerator TimeOut(float time)
        {
            yield return new WaitForSeconds(time);
            _timeOut = null;
            CloseTip();
        }

        private void CloseTip()
        {
            Action action = _closeAction;
            Hide();
            if (action != null)
            {
                action();
            }
        }

        private void Accept()
        {
            Action action = _acceptAction;
            Hide();
            if (action != null)
            {
                action();
            }
        }

        private void Hide()
        {
            StopTimeOut();
            _closeAction = null;
            _acceptAction = null;
            _tip.SetActive(false);
            _background.SetActive(false);
        }

        private void StopTimeOut()
        {
            if (_timeOut != null)
            {
                StopCoroutine(_timeOut);
                _timeOut = null;
            }
        }
    }
}
