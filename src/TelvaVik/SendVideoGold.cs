/*
 * Shows a gold reward flying into the HUD. Each SendGold overload spawns the gold prefab on the
 * canvas at a start transform, sends it to a target labelled +1, and writes the database's
 * hard-currency amount into goldText.
 */
using UnityEngine;
using System.Collections;
using ProjectParadise;
using UnityEngine.UI;

namespace TelvaVik
{
    public class SendVideoGold : SingletonMonoBehaviour<SendVideoGold>
    {
        [SerializeField] private Transform _start = null;
        [SerializeField] private Canvas _canvas = null;
        [SerializeField] private GameObject _goldObject = null;
        public Text goldText;

        public void SendGold()
        {
            GameObject resource = Instantiate(_goldObject, _start.position, _start.rotation) as GameObject;
            resource.transform.SetParent(_canvas.transform);
            resource.transform.localScale = this.transform.localScale; // sets the scale for the VideoObject
            resource.GetComponent<CardSendResource>().Send(GUIManager.Instance.GoldPosition, 4, "+1");
            goldText.text = string.Empty + Database.Instance.GetHardCurrency();
            StartCoroutine(SetGold());
        }

        /// <summary>
        /// Variant with a start and destination given by the caller; it leaves the spawned object's
        /// scale as instantiated.
        /// </summary>
        public void SendGold(Transform positionGold, Transform positionDestination)
        {
            GameObject resource = Instantiate(_goldObject, positionGold.position, positionGold.rotation) as GameObject;
            resource.transform.SetParent(_canvas.transform);
            resource.GetComponent<CardSendResource>().Send(positionDestination.position, 4, "+1");
            goldText.text = string.Empty + Database.Instance.GetHardCurrency();
            StartCoroutine(SetGold());
        }

        /// <summary>
        /// Sets the text again, then waits 0.9 seconds.
        /// </summary>
        IEnumerator SetGold()
        {
            goldText.text = string.Empty + Database.Instance.GetHardCurrency();
            yield return new WaitForSeconds(0.9f);
        }

    }
}
