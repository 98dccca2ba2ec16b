/*
 * Offers to spend a stored dice-again item, with the count kept in PlayerPrefs. ShowScreen stores
 * two callbacks, shows the count and the exchange value, and starts a 60-second auto-cancel timer.
 * UseItem decrements the stored count, punches the item image, then closes after 2 s and runs the
 * use-item callback. Cancel runs the other callback. Each exit clears both callbacks and stops the
 * coroutines, so at most one callback fires per showing.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ProjectParadise
{
    public class DiceExchangeScreen : SingletonMonoBehaviour<DiceExchangeScreen>
    {
        [SerializeField]
        GameObject _screen;

        [SerializeField]
        Text _textItemQty;

        [SerializeField]
        Text _textDiceValue;

        [SerializeField]
        GameObject _itemParent;

        [SerializeField]
        GameObject _buttonParent;

        UnityAction _action;

        UnityAction _actionUseItem;

        /// <summary>
        /// Reports 5 until UseItem first reads the stored count.
        /// </summary>
        int _itemQty = 5;

        public int ItemQty
        {
            get { return _itemQty; }
        }

        public void ShowScreen (int exchangeValue, UnityAction actionUseItem, UnityAction action)
        {
            _buttonParent.SetActive(true);

            _action = action;

            _actionUseItem = actionUseItem;

            _screen.SetActive(true);

            transform.SetAsLastSibling();

            _textItemQty.text = "x" + PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN);

            _textDiceValue.text = "x" + exchangeValue;

            StartCoroutine(WaitClose());
        }

        public void Cancel()
        {
            _screen.SetActive(false);

            if (_action != null)
            {
                _action();
            }
            _action = null;
            _actionUseItem = null;

            StopAllCoroutines();
        }

        public void UseItem()
        {
            _buttonParent.SetActive(false);

            // Stops the 60 s timer, so Cancel cannot fire while the use animation plays.
            StopAllCoroutines();

            _itemQty = PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN);

            _itemQty = _itemQty - 1;

            // The decremented count is written back immediately, before the animation or callback
            // runs.
            PlayerPrefs.SetInt(DatabaseConstants.DICE_AGAIN, _itemQty);

            _textItemQty.text = "x" + _itemQty;

            var punch = new Hashtable();
            punch.Add("x", 2);
            punch.Add("y", 2);
            punch.Add("z", 2);
            punch.Add("time", 0.8f);
            punch.Add("oncompletetarget", gameObject);
            // When the punch finishes, CallUseItem is called by name, which waits 2 s and then
            // closes through CloseScreen.
            punch.Add("oncomplete", "CallUseItem");

            iTween.PunchScale(_itemParent, punch);
        }

        void CallUseItem ()
        {
            StartCoroutine(WaitToUseItem());
        }

        IEnumerator WaitToUseItem ()
        {
            yield return new WaitForSeconds(2f);

            CloseScreen();
        }

        public void CloseScreen()
        {
            _screen.SetActive(false);

            if (_actionUseItem != null)
            {
                _actionUseItem();
            }
            _action = null;

            _actionUseItem = null;

            StopAllCoroutines();
        }

        /// <summary>
        /// If the player does nothing for 60 s, the screen closes as a cancel.
        /// </summary>
        IEnumerator WaitClose()
        {
            yield return new WaitForSeconds(60f);

            Cancel();
        }
    }
}
