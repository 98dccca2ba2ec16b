/*
 * Builds a panel listing the business partnerships of a chosen player, taken either from the
 * offline player list or from the players in a Photon room. Each Fill method blocks world and
 * panel input, clears two row grids, and fills the receive grid with shares the chosen player
 * holds on other players' cards. It fills the shared grid with every share on the chosen player's
 * own card, then slides the panel to the centre with ShowScreen. Hide unblocks input and slides
 * the panel off screen, and iTween then calls HideScreen to deactivate it. Until HideScreen clears
 * _animationOn, both Fill methods return at once.
 */
namespace ProjectParadise
{
    using ExitGames.Client.Photon.LoadBalancing;
    using System;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// A singleton MonoBehaviour whose serialized fields are wired in the Inspector; _playerInfo is
    /// the panel object that is shown, moved and hidden.
    /// </summary>
    public class OtherPlayerBusinessPartners : SingletonMonoBehaviour<OtherPlayerBusinessPartners>
    {
        #region Fields

        [SerializeField]
        private GameObject _playerInfo;

        [SerializeField]
        private UnityEngine.UI.Text _playerName;

        [SerializeField]
        private UnityEngine.UI.Image _playerPicture;

        /// <summary>
        /// Holds one row for each share the shown player has on another player's card.
        /// </summary>
        [SerializeField]
        private Transform _gridReceive;

        /// <summary>
        /// Holds one row for each non-zero share on the shown player's own card.
        /// </summary>
        [SerializeField]
        private Transform _gridShared;

        /// <summary>
        /// Row prefab that is instanced once per non-zero share; it must carry a
        /// RowBusinessComplete component, because each row is set up through GetComponent.
        /// </summary>
        [SerializeField]
        private GameObject _prefabRowInfo;

        [SerializeField]
        private UnityEngine.UI.Text _businessConcluded;

        [SerializeField]
        private UnityEngine.UI.Text _challenges;

        [SerializeField]
        private UnityEngine.UI.Text _insights;

        /// <summary>
        /// Both blockers are switched on by the Fill methods and switched off again at the start of
        /// Hide.
        /// </summary>
        [SerializeField]
        private GameObject _blockPanel;

        [SerializeField]
        private GameObject _blockWorld;

        /// <summary>
        /// Target position for the slide-in tween in ShowScreen.
        /// </summary>
        [SerializeField]
        private Transform _centerAnchor;

        /// <summary>
        /// Set to the player last shown by the offline path or the online path respectively.
        /// </summary>
        private Player _player;

        private ExitGames.Client.Photon.LoadBalancing.Player _playerOnline;

        /// <summary>
        /// Set when a Fill method starts and cleared only in HideScreen, so it stays true the whole
        /// time the panel is open, not just during a tween.
        /// </summary>
        private bool _animationOn;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Changes draw order only. Making this object and its parent the last siblings draws them
        /// above their siblings in Unity UI. The panel is neither activated nor moved.
        /// </summary>
        public void ShowInfoScreen()
        {
            this.transform.SetAsLastSibling();
            this.transform.parent.SetAsLastSibling();
        }

        public void FillTransactionsOffline(Player playerSelected)
        {
            // Re-entry guard: while a panel is open or opening, further calls do nothing until
            // HideScreen clears the flag.
            if (this._animationOn)
            {
                return;
            }

            _animationOn = true;

            this._blockWorld.SetActive(true);
            this._blockPanel.SetActive(true);

            this._player = playerSelected;
            this._playerInfo.SetActive(true);

            // Brings the panel and its parent to the front before filling, as ShowInfoScreen does.
            this.transform.SetAsLastSibling();
            this.transform.parent.SetAsLastSibling();

            this._playerPicture.sprite = playerSelected.Picture;
            this._playerName.text = playerSelected.Name;

            // Children are removed by index from last to first. Destroy takes effect at the end of
            // the frame, so the child count does not shrink while this loop runs.
            for (int i = this._gridReceive.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(this._gridReceive.GetChild(i).gameObject);
            }

            // The header counts are written only in the else branch, when the loop reaches the
            // selected player itself; if that player is missing from PlayersListOffline, the
            // counts keep their previous text.
            foreach (Player player in GameManager.Instance.PlayersListOffline)
            {
                // Every other player's card is scanned, and each share above zero that the selected
                // player holds on it becomes a row.
                if (player != playerSelected)
                {
                    foreach (PartnerData item in player.MyBusinessCard.Partners)
                    {
                        // Only entries naming the selected player count. Example: if another
                        // player's card lists the selected player with EntrepreneurPercentage 10
                        // and InvestorPercentage 5, two rows are added, each captioned with that
                        // card's owner name and card name.
                        if (item.Partner != playerSelected)
                        {
                            continue;
                        }

                        if (item.EntrepreneurPercentage > 0)
                        {
                            // SetParent keeps world-space values by default, so each row's local
                            // scale is set to the grid's own scale after parenting.
                            GameObject row = Instantiate(this._prefabRowInfo);
                            row.transform.SetParent(this._gridReceive);
                            row.transform.localScale = this._gridReceive.localScale;
                            row.GetComponent<RowBusinessComplete>().SetUpRow(player.MyBusinessCard.BusinessOwner.Partner.Name, player.MyBusinessCard.Name, item.EntrepreneurPercentage, LanguageManager.LoadText("General", "Entrepreneur"));
                        }

                        if (item.InvestorPercentage > 0)
                        {
                            var row = Instantiate(this._prefabRowInfo);
                            row.transform.SetParent(this._gridReceive);
                            row.GetComponent<RowBusinessComplete>().SetUpRow(player.MyBusinessCard.BusinessOwner.Partner.Name, player.MyBusinessCard.Name, item.InvestorPercentage, LanguageManager.LoadText("General", "Investor"));
                            row.transform.localScale = this._gridReceive.localScale;
                        }
                    }
                }
                else
                {
                    // Insights shows the same completed-business count as business concluded,
                    // while challenges shows the CompletedChallenges count.
                    this._businessConcluded.text = string.Empty + player.CompletedBusiness.Count;
                    this._insights.text = string.Empty + player.CompletedBusiness.Count;
                    this._challenges.text = string.Empty + player.CompletedChallenges.Count;
                }
            }

            for (int i = this._gridShared.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(this._gridShared.GetChild(i).gameObject);
            }

            // Each partner on the selected player's own card gives one row per share above zero,
            // captioned with that partner's name.
            foreach (PartnerData item in playerSelected.MyBusinessCard.Partners)
            {
                if (item.EntrepreneurPercentage > 0)
                {
                    GameObject row = Instantiate(this._prefabRowInfo);
                    row.transform.SetParent(this._gridShared);
                    row.transform.localScale = this._gridShared.localScale;
                    row.GetComponent<RowBusinessComplete>().SetUpRow(item.Partner.Name, playerSelected.MyBusinessCard.Name, item.EntrepreneurPercentage, LanguageManager.LoadText("General", "Entrepreneur"));
                }

                if (item.InvestorPercentage > 0)
                {
                    var row = Instantiate(this._prefabRowInfo);
                    row.transform.SetParent(this._gridShared);
                    row.GetComponent<RowBusinessComplete>().SetUpRow(item.Partner.Name, playerSelected.MyBusinessCard.Name, item.InvestorPercentage, LanguageManager.LoadText("General", "Investor"));
                    row.transform.localScale = this._gridShared.localScale;
                }
            }

            ShowScreen();
        }

        public void FillTransactionsOnline(ExitGames.Client.Photon.LoadBalancing.Player playerSelected)
        {
            if (this._animationOn)
            {
                return;
            }

            this._animationOn = true;

            // The online path follows the offline one, but it identifies players by Photon ID and
            // reads partner data from cards looked up in BusinessDeck.
            this._blockWorld.SetActive(true);
            this._blockPanel.SetActive(true);
            this._playerOnline = playerSelected;
            this._playerInfo.SetActive(true);
            this.transform.SetAsLastSibling();
            this.transform.parent.SetAsLastSibling();

            // The picture is assigned inside the callback given to GetPlayerPicture, whenever that
            // callback runs.
            GameManager.Instance.GetPlayerPicture(playerSelected.ID, new Action<Sprite>((Sprite pic) => { this._playerPicture.sprite = pic; }));

            this._playerName.text = GameMultiplayerClient.Instance.GetPlayerAvatarName(playerSelected);

            // One count fills both business concluded and insights.
            int completeBusiness = GameMultiplayerClient.Instance.GetPlayerCompletedBusinessCount(playerSelected);
            this._businessConcluded.text = string.Empty + completeBusiness;
            this._insights.text = string.Empty + completeBusiness;

            UnityEngine.Color playerColor = Utils.HexToColor(GameManager.Instance.GetPlayerColorOnline(playerSelected.ID));

            this._challenges.text = string.Empty + GameMultiplayerClient.Instance.GetPlayerCompletedChallengeCount(playerSelected);

            for (int i = this._gridReceive.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(this._gridReceive.GetChild(i).gameObject);
            }

            foreach (ExitGames.Client.Photon.LoadBalancing.Player player in GameMultiplayerClient.Instance.PlayersListInRoom())
            {
                if (player.ID != playerSelected.ID)
                {
                    // Each other player's card ID is resolved to a BusinessCard. The as cast
                    // yields null if the deck returns some other card type.
                    string cardId = GameMultiplayerClient.Instance.GetPlayerBusinessCard(player.ID);
                    BusinessCard card = GameManager.Instance.BusinessDeck.GetCard(cardId) as BusinessCard;
                    // A player with no card in the room yet has no partnerships to list.
                    if (card == null)
                    {
                        continue;
                    }

                    // LoadOnlineData runs before BusinessOwnerOnline and PartnersOnline are read
                    // from the card.
                    card.LoadOnlineData();

                    // The owner name is looked up once per card and reused for every row that card
                    // produces.
                    string playerOnlineName = GameManager.Instance.GetPlayerNameOnline(card.BusinessOwnerOnline.PId);

                    foreach (PartnerDataOnline item in card.PartnersOnline)
                    {
                        // Only entries whose PId equals the selected player's ID produce rows: EP
                        // gives the entrepreneur row and IP gives the investor row.
                        if (item.PId != playerSelected.ID)
                        {
                            continue;
                        }

                        if (item.EP > 0)
                        {
                            GameObject row = Instantiate(this._prefabRowInfo);
                            row.transform.SetParent(this._gridReceive);
                            row.transform.localScale = this._gridReceive.localScale;
                            row.GetComponent<RowBusinessComplete>().SetUpRow(playerOnlineName, card.Name, item.EP, LanguageManager.LoadText("General", "Entrepreneur"));
                        }

                        if (item.IP > 0)
                        {
                            var row = Instantiate(this._prefabRowInfo);
                            row.transform.SetParent(this._gridReceive);
                            row.GetComponent<RowBusinessComplete>().SetUpRow(playerOnlineName, card.Name, item.IP, LanguageManager.LoadText("General", "Investor"));
                            row.transform.localScale = this._gridReceive.localScale;
                        }
                    }
                }
            }

            for (int i = this._gridShared.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(this._gridShared.GetChild(i).gameObject);
            }

            // The selected player's own card feeds the shared grid, and each partner's display
            // name is resolved from its PId.
            string businessCardId = GameMultiplayerClient.Instance.GetPlayerBusinessCard(playerSelected.ID);
            BusinessCard businessCard = GameManager.Instance.BusinessDeck.GetCard(businessCardId) as BusinessCard;
            businessCard.LoadOnlineData();

            foreach (PartnerDataOnline item in businessCard.PartnersOnline)
            {
                string playerOnlineName = GameManager.Instance.GetPlayerNameOnline(item.PId);
                if (item.EP > 0)
                {
                    GameObject row = Instantiate(this._prefabRowInfo);
                    row.transform.SetParent(this._gridShared);
                    row.transform.localScale = this._gridShared.localScale;
                    row.GetComponent<RowBusinessComplete>().SetUpRow(playerOnlineName, businessCard.Name, item.EP, LanguageManager.LoadText("General", "Entrepreneur"));
                }

                if (item.IP > 0)
                {
                    var row = Instantiate(this._prefabRowInfo);
                    row.transform.SetParent(this._gridShared);
                    row.GetComponent<RowBusinessComplete>().SetUpRow(playerOnlineName, businessCard.Name, item.IP, LanguageManager.LoadText("General", "Investor"));
                    row.transform.localScale = this._gridShared.localScale;
                }
            }

            this.ShowScreen();
        }

        /// <summary>
        /// Moves _playerInfo to the centre anchor over half a second. It leaves _animationOn alone,
        /// because the Fill method has already set it.
        /// </summary>
        public void ShowScreen()
        {
            iTween.MoveTo(this._playerInfo, this._centerAnchor.position, 0.5f);
        }

        /// <summary>
        /// Runs from the iTween oncomplete name set in Hide, so renaming it breaks that callback.
        /// Clearing the flag here is what lets the next Fill call through.
        /// </summary>
        public void HideScreen()
        {
            this._playerInfo.SetActive(false);
            _animationOn = false;
        }

        /// <summary>
        /// The input blockers go off at once, before the panel has left the screen. The Hashtable
        /// form of MoveTo moves only along y, to -2000 over 0.7 seconds, and then sends HideScreen
        /// to this GameObject.
        /// </summary>
        public void Hide()
        {
            this._blockWorld.SetActive(false);
            this._blockPanel.SetActive(false);
            Hashtable values = new Hashtable();
            values.Add("y", -2000.0f);
            values.Add("time", 0.7f);
            values.Add("oncompletetarget", this.gameObject);
            values.Add("oncomplete", "HideScreen");
            iTween.MoveTo(this._playerInfo, values);
        }

        #endregion Methods
    }
}
