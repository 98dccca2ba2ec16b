/*
 * Opens and closes the set of panels shown when viewing another player: a player card, a business
 * card and a territory card. Show first hides the local minimized cards through
 * PlayersCardsManager, then starts each panel's Init. Hide starts each panel's hide and shows the
 * minimized cards again.
 */
using UnityEngine;
using System.Collections;

namespace ProjectParadise
{
    public class OtherCardsManager : SingletonMonoBehaviour<OtherCardsManager>
    {
        [SerializeField] GameObject _businessCard;
        [SerializeField] GameObject _territoryCard;
        [SerializeField] GameObject _playerCard;
        [SerializeField] GameObject _buttonHide;

        ExitGames.Client.Photon.LoadBalancing.Player _playerOnline;
        Player _player;

        public GameObject PlayerCard
        {
            get { return _playerCard; }
        }

        /// <summary>
        /// Local version; the player is passed to all three panels with no checks.
        /// </summary>
        public void Show(Player player)
        {
            _player = player;

            SingletonMonoBehaviour<PlayersCardsManager>.Instance.HideMinimizedCards();
            _playerCard.SetActive(true);
            _businessCard.SetActive(true);

            _playerCard.GetComponent<PlayerCard>().Init(_player);
            SingletonMonoBehaviour<OtherBusinessCard>.Instance.Init(_player);
            SingletonMonoBehaviour<OtherTerritoryCard>.Instance.Init(_player);

            AudioController.Play("0048_switch_slide_3");
        }

        /// <summary>
        /// The online version returns without changing anything if the player has no business card
        /// name, if that name does not give a BusinessCard from the deck, or if no territory name
        /// is found. Only then are the panels initialized.
        /// </summary>
        public void Show(ExitGames.Client.Photon.LoadBalancing.Player player)
        {
            _playerOnline = player;

            string bName = GameMultiplayerClient.Instance.GetPlayerBusinessCard(_playerOnline.ID);
            if (string.IsNullOrEmpty(bName))
            {
                return;
            }

            BusinessCard b = GameManager.Instance.BusinessDeck.GetCard(bName) as BusinessCard;
            if (b == null)
            {
                return;
            }

            string tName = GameMultiplayerClient.Instance.GetPlayerTerritory(_playerOnline.ID);
            if (string.IsNullOrEmpty(tName))
            {
                return;
            }
            
            SingletonMonoBehaviour<PlayersCardsManager>.Instance.HideMinimizedCards();
            _playerCard.SetActive(true);
            _businessCard.SetActive(true);

            _playerCard.GetComponent<PlayerCard>().InitOnline(_playerOnline);
            SingletonMonoBehaviour<OtherBusinessCard>.Instance.Init(_playerOnline);
            SingletonMonoBehaviour<OtherTerritoryCard>.Instance.Init(_playerOnline);

            AudioController.Play("0048_switch_slide_3");
        }

        public void Hide()
        {
            _businessCard.GetComponent<OtherBusinessCard>().Hide();
            _territoryCard.GetComponent<OtherTerritoryCard>().Hide();
            _playerCard.GetComponent<PlayerCard>().Hide();

            SingletonMonoBehaviour<PlayersCardsManager>.Instance.ShowMinimizedCards();

            AudioController.Play("0048_switch_slide_3");
        }

        /// <summary>
        /// Shows the hide button after a 0.5 second wait in scaled game time; each call starts its
        /// own coroutine.
        /// </summary>
        public void SetButtonHide()
        {            
            StartCoroutine(WaitSetButton());
        }

        IEnumerator WaitSetButton()
        {
            yield return new WaitForSeconds(0.5f);
            _buttonHide.SetActive(true);
        }

        /// <summary>
        /// Hides the button at once, without waiting.
        /// </summary>
        public void HideButton()
        {
            _buttonHide.SetActive(false);
        }
    }
}
