/*
 * Controls the local human player's challenge card, which can be minimized or zoomed into a
 * maximized panel. For an individual or a common challenge, the card zooms in, shows a send-gold
 * button and starts a 10-second timer. Either the button or the timer launches a flying gold
 * marker toward the GUI gold counter, credits the player and refreshes the counter. Two seconds
 * later the card shrinks back and the stored callback runs once. The cached _player, the
 * _commonChallenge flag and the _action callback are shared across these steps, so a Show call
 * must come before ButtonSendGold.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.UI;
using ProjectParadise;

namespace ProjectParadise
{
    public class ChallengeCardPanel : SingletonMonoBehaviour<ChallengeCardPanel>
    {
        [SerializeField]
        Text _description;

        [SerializeField]
        Text _goldValue;

        [SerializeField]
        Text _goldCommomValue;

        [SerializeField]
        GameObject _maximizedPanel;

        [SerializeField]
        GameObject _goldObject;

        [SerializeField]
        GameObject _goldCommomObject;

        [SerializeField]
        Canvas _canvas;

        [SerializeField]
        Transform _anchorMaximized;

        [SerializeField]
        GameObject _blockPanel;

        [SerializeField]
        Transform _anchor;

        [SerializeField]
        GameObject _textCommon;

        [SerializeField]
        GameObject _textIndividual;

        [SerializeField]
        GameObject _buttonSendGold;

        [SerializeField]
        GameObject _buttonClose;

        [SerializeField]
        Transform _minimizedCard;

        /// <summary>
        /// Cached by FindPlayer. Every path that reads the card needs this to be non-null.
        /// </summary>
        Player _player;

        UnityAction _action;

        bool _completedIndividualChallenge;

        /// <summary>
        /// Chooses the payout in ButtonSendGold: the card's own gold when false, a fixed 1 when
        /// true.
        /// </summary>
        bool _commonChallenge;

        public void Init()
        {
            SetChallengeValues();

            ShowMinimizedCard();
        }

        public void SetChallengeValues()
        {
            // Moving the panel to the end of its siblings draws it above the other UI under the
            // same parent.
            transform.SetAsLastSibling();

            FindPlayer();

            _description.text = _player.MyChallengeCard.Description;

            // For example, card gold 3 shows as "3X". The common reward is always shown as "1X".
            _goldValue.text = string.Empty + _player.MyChallengeCard.Gold + "X";

            _goldCommomValue.text = "1X";
        }

        /// <summary>
        /// Resolves the player only once. In multiplayer it uses the local player; offline it takes
        /// the first non-CPU player in the list. If none is found, _player stays null.
        /// </summary>
        void FindPlayer()
        {
            if (_player != null)
            {
                return;
            }

            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                _player = GameManager.Instance.LocalPlayer;
            }
            else
            {
                foreach(var player in GameManager.Instance.PlayersListOffline)
                {
                    if (!player.IsCPU)
                    {
                        _player = player;
                        break;
                    }
                }
            }
        }

        public void ShowMaximizedCard()
        {
            // In the tutorial the card cannot be opened.
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
            {
                return;
            }

            _blockPanel.SetActive(true);

            _buttonClose.SetActive(true);

            FindPlayer();

            SetChallengeValues();

            AudioController.Play("0048_switch_slide_3");

            _maximizedPanel.SetActive(true);

            ZoomCard();
        }

        /// <summary>
        /// Same as ShowMaximizedCard, except the close button is left as it is, so the player has
        /// to wait for the gold flow instead.
        /// </summary>
        public void ShowMaximizedCardToGetGold()
        {
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
            {
                return;
            }

            _blockPanel.SetActive(true);

            FindPlayer();

            SetChallengeValues();

            AudioController.Play("0048_switch_slide_3");

            _maximizedPanel.SetActive(true);

            ZoomCard();
        }

        public void ShowMinimizedCard()
        {
            _buttonClose.SetActive(false);

            _blockPanel.SetActive(false);

            _textCommon.SetActive(false);

            _textIndividual.SetActive(false);

            // Shrinks the panel to 0.01 while moving it to the minimized card over 0.3 s. When the
            // shrink finishes, CloseMaximized runs by name.
            var scaleValue = new Hashtable();
            scaleValue.Add("x", 0.01f);
            scaleValue.Add("y", 0.01f);
            scaleValue.Add("z", 0.01f);
            scaleValue.Add("time", 0.3f);
            scaleValue.Add("oncompletetarget", gameObject);
            scaleValue.Add("oncomplete", "CloseMaximized");
            iTween.ScaleTo(_maximizedPanel.gameObject, scaleValue);

            iTween.MoveTo(_maximizedPanel.gameObject, _minimizedCard.position, 0.3f);

            AudioController.Play("0048_switch_slide_3");
        }

        public void ShowIndividualChallenge(UnityAction action = null)
        {
            _textCommon.SetActive(false);

            _textIndividual.SetActive(true);

            _commonChallenge = false;

            _buttonSendGold.SetActive(true);

            _buttonClose.SetActive(false);

            // Even when this returns early in the tutorial, the lines below still set the values,
            // zoom the card and start the 10 s auto-send.
            ShowMaximizedCardToGetGold();

            _action = action;
            
            SetChallengeValues();                       
            
            _maximizedPanel.SetActive(true);

            ZoomCard();

            AudioController.Play("0048_switch_slide_3");

            CallSendGoldIndividual();
        }

        public void ShowCommonChallenge(UnityAction action)
        {
            _textCommon.SetActive(true);

            _textIndividual.SetActive(false);

            _commonChallenge = true;

            _buttonSendGold.SetActive(true);

            _buttonClose.SetActive(false);

            ShowMaximizedCardToGetGold();

            _action = action;
            
            SetChallengeValues();

            _maximizedPanel.SetActive(true);

            ZoomCard();
            
            AudioController.Play("0048_switch_slide_3");

            CallSendGoldCommon();
        }

        /// <summary>
        /// Snaps the panel to the minimized card's position first, so the zoom always starts from
        /// the small card, then grows it to full size while moving it to _anchor.
        /// </summary>
        void ZoomCard()
        {
            _maximizedPanel.transform.position = _minimizedCard.position;

            iTween.ScaleTo(_maximizedPanel.gameObject, new Vector3(1f, 1f, 1f), 0.3f);

            iTween.MoveTo(_maximizedPanel.gameObject, _anchor.position, 0.3f);
        }

        public void ButtonSendGold()
        {
            _buttonSendGold.SetActive(false);

            // Stops the pending 10 s auto-send, so the gold is not granted a second time.
            StopAllCoroutines();

            if (!_commonChallenge)
            {
                SendGoldIndividual(_player.MyChallengeCard.Gold);
            }
            else
            {
                SendGoldCommom(1);
            }            
        }

        void CallSendGoldIndividual()
        {
            StartCoroutine(WaitGoldIndividual(_player.MyChallengeCard.Gold));
        }

        /// <summary>
        /// Auto-sends if the button was not pressed within 10 seconds.
        /// </summary>
        IEnumerator WaitGoldIndividual(int goldValue)
        {
            yield return new WaitForSeconds(10f);

            _buttonSendGold.SetActive(false);

            SendGoldIndividual(goldValue);
        }

        public void SendGoldIndividual(int goldValue)
        {
            var goldObject = (GameObject)Instantiate(_goldObject, _goldValue.transform.position, _goldValue.transform.rotation);
            goldObject.transform.SetParent(_canvas.transform);
           
            // The marker flies to the GUI gold position with direction 4 and label "+goldValue",
            // using the one-second Send overload.
            goldObject.GetComponent<CardSendResource>().Send(GUIManager.Instance.GoldPosition, 4, "+" + goldValue);
            
            _player.AddGold(goldValue);

            // The counter is refreshed from the database's hard currency, not from the player
            // object.
            GUIManager.Instance.SetGold(Database.Instance.GetHardCurrency());

            AudioController.Play("0038_wire_whoosh");

            StartCoroutine(WaitGold());
        }

        void CallSendGoldCommon()
        {
            StartCoroutine(WaitGoldCommom());
        }

        IEnumerator WaitGoldCommom()
        {
            yield return new WaitForSeconds(10f);

            _buttonSendGold.SetActive(false);

            SendGoldCommom(1);
        }

        void SendGoldCommom(int goldValue)
        {
            var goldObject = (GameObject)Instantiate(_goldObject, _goldCommomValue.transform.position, _goldCommomValue.transform.rotation);
            goldObject.transform.SetParent(_canvas.transform);
           
            // The label is fixed at "+1", while goldValue is what gets added to the player.
            goldObject.GetComponent<CardSendResource>().Send(GUIManager.Instance.GoldPosition, 4, "+" + 1);
            
            _player.AddGold(goldValue);

            GUIManager.Instance.SetGold(Database.Instance.GetHardCurrency());

            AudioController.Play("0038_wire_whoosh");

            StartCoroutine(WaitGold());
        }

        /// <summary>
        /// Waits 2 s, which outlasts the marker's 1 s flight, then minimizes the card and runs the
        /// callback once.
        /// </summary>
        IEnumerator WaitGold()
        {
            yield return new WaitForSeconds(2f);

            ShowMinimizedCard();

            if (_action != null)
            {
                _action();
            }
            _action = null;
        }

        void CloseMaximized()
        {
            _maximizedPanel.SetActive(false);

            _blockPanel.SetActive(false);
        }
    }
}
