/*
 * Shows the local human player's own partnership summary: a header with name, picture and counts,
 * plus two grids. The receive grid lists shares that player holds on other players' business
 * cards, and the shared grid lists shares others hold on that player's card. FillTransactions is
 * the entry point. It does nothing in the tutorial or while the maximized business card or card
 * selection panel is open; otherwise it picks the offline or Photon path. ShowScreen and Hide set
 * _animationOn while their tweens run, so Fill and Hide calls made during a slide are ignored.
 */
namespace ProjectParadise
{
    using ExitGames.Client.Photon.LoadBalancing;
    using System;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;

    public class PlayerBusinessCardComplete : SingletonMonoBehaviour<PlayerBusinessCardComplete>
    {
        #region Fields

        [SerializeField]
        private GameObject _playerInfo;

        [SerializeField]
        private UnityEngine.UI.Text _playerName;

        [SerializeField]
        private UnityEngine.UI.Image _playerPicture;

        [SerializeField]
        private Transform _gridReceive;

        [SerializeField]
        private Transform _gridShared;

        [SerializeField]
        private GameObject _prefabRowInfo;

        [SerializeField]
        private UnityEngine.UI.Text _businessConcluded;

        [SerializeField]
        private UnityEngine.UI.Text _challenges;

        [SerializeField]
        private UnityEngine.UI.Text _insights;

        [SerializeField]
        private Transform _anchorCenter;

        /// <summary>
        /// True while a slide tween started by ShowScreen or Hide is running.
        /// </summary>
        [SerializeField]
        private bool _animationOn;

        [SerializeField]
        private GameObject _blockPanel;

        [SerializeField]
        private GameObject _blockWorld;

        /// <summary>
        /// While either _businessCardMaximized or _panelSelectCards is active, FillTransactions
        /// opens nothing.
        /// </summary>
        [SerializeField]
        private GameObject _businessCardMaximized;

        [SerializeField]
        private GameObject _panelSelectCards;

        #endregion Fields

        #region Methods

        // Use this for initialization
        private void Start()
        {
            // Clears the serialized flag on start, so a value saved in the scene cannot make every
            // Fill call be ignored.
            this._animationOn = false;
        }

        public void FillTransactions()
        {
            // Returns before the sound plays, so nothing at all happens during the tutorial.
            if (PersistentData.Instance.IsTutorial)
            {
                return;
            }

            if (!this._businessCardMaximized.activeSelf)
            {
                if (!this._panelSelectCards.activeSelf)
                {
                    if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
                    {
                        this.FillTransactionsOnline();
                    }
                    else
                    {
                        this.FillTransactionsOffline();
                    }

                    // The slide sound plays whenever both panels are closed, even if the chosen
                    // Fill method then returns early because a tween is running.
                    AudioController.Play("0048_switch_slide_3");
                }
            }
        }

        public void FillTransactionsOffline()
        {
            // The flag is set later, by ShowScreen, so it guards only while a tween runs and not
            // the whole time the panel is open.
            if (!this._animationOn)
            {
                this._blockWorld.SetActive(true);
                this._blockPanel.SetActive(true);
                this._playerInfo.SetActive(true);
                // Only this object moves to the front; its parent's sibling order stays as it was.
                this.transform.SetAsLastSibling();

                for (int i = this._gridReceive.childCount - 1; i >= 0; i--)
                {
                    UnityEngine.Object.Destroy(this._gridReceive.GetChild(i).gameObject);
                }

                // Each non-CPU player fills the header and is then skipped. For each CPU player,
                // every partner entry whose Partner is not a CPU becomes a receive row, captioned
                // with that CPU card's owner name. If several non-CPU players are listed, the
                // header ends up showing the last one.
                foreach (Player player in GameManager.Instance.PlayersListOffline)
                {
                    if (!player.IsCPU)
                    {
                        this._playerPicture.sprite = player.Picture;
                        this._playerName.text = player.Name;

                        this._businessConcluded.text = string.Empty + player.CompletedBusiness.Count;
                        this._insights.text = string.Empty + player.CompletedBusiness.Count;
                        this._challenges.text = string.Empty + player.CompletedChallenges.Count;
                        continue;
                    }

                    foreach (PartnerData item in player.MyBusinessCard.Partners)
                    {
                        if (item.Partner.IsCPU == false)
                        {
                            // Each share above zero becomes its own row. Example:
                            // EntrepreneurPercentage 20 with InvestorPercentage 0 yields a single
                            // entrepreneur row of 20.
                            if (item.EntrepreneurPercentage > 0)
                            {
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
                }

                for (int i = this._gridShared.childCount - 1; i >= 0; i--)
                {
                    UnityEngine.Object.Destroy(this._gridShared.GetChild(i).gameObject);
                }

                // The shared grid lists only CPU partners on HumanPlayer's own card, each
                // captioned with that partner's name.
                foreach (PartnerData item in GameManager.Instance.HumanPlayer.MyBusinessCard.Partners)
                {
                    if (item.Partner.IsCPU)
                    {
                        if (item.EntrepreneurPercentage > 0)
                        {
                            GameObject row = Instantiate(this._prefabRowInfo);
                            row.transform.SetParent(this._gridShared);
                            row.transform.localScale = this._gridShared.localScale;
                            row.GetComponent<RowBusinessComplete>().SetUpRow(item.Partner.Name, GameManager.Instance.HumanPlayer.MyBusinessCard.Name, item.EntrepreneurPercentage, LanguageManager.LoadText("General", "Entrepreneur"));
                        }

                        if (item.InvestorPercentage > 0)
                        {
                            var row = Instantiate(this._prefabRowInfo);
                            row.transform.SetParent(this._gridShared);
                            row.GetComponent<RowBusinessComplete>().SetUpRow(item.Partner.Name, GameManager.Instance.HumanPlayer.MyBusinessCard.Name, item.InvestorPercentage, LanguageManager.LoadText("General", "Investor"));
                            row.transform.localScale = this._gridShared.localScale;
                        }
                    }
                }

                this.ShowScreen();
            }
        }

        public void FillTransactionsOnline()
        {
            // Same guard as the offline path. Both grids are cleared before the room loop, because
            // that loop fills only the receive grid.
            if (!this._animationOn)
            {
                this._blockWorld.SetActive(true);
                this._blockPanel.SetActive(true);
                this._playerInfo.SetActive(true);

                this.transform.SetAsLastSibling();

                for (int i = this._gridReceive.childCount - 1; i >= 0; i--)
                {
                    UnityEngine.Object.Destroy(this._gridReceive.GetChild(i).gameObject);
                }

                for (int i = this._gridShared.childCount - 1; i >= 0; i--)
                {
                    UnityEngine.Object.Destroy(this._gridShared.GetChild(i).gameObject);
                }

                foreach (ExitGames.Client.Photon.LoadBalancing.Player player in GameMultiplayerClient.Instance.PlayersListInRoom())
                {
                    // The local player fills the header from GameManager.Instance.LocalPlayer's
                    // online lists, with the name and picture taken for the Photon player; the
                    // picture is applied in the callback.
                    if (player.IsLocal)
                    {
                        this._businessConcluded.text = string.Empty + GameManager.Instance.LocalPlayer.CompletedBusinessOnline.Count;
                        this._insights.text = string.Empty + GameManager.Instance.LocalPlayer.CompletedBusinessOnline.Count;

                        GameManager.Instance.GetPlayerPicture(player.ID, new Action<Sprite>((Sprite pic) => { this._playerPicture.sprite = pic; }));

                        this._playerName.text = GameMultiplayerClient.Instance.GetPlayerAvatarName(player);

                        this._challenges.text = string.Empty + GameManager.Instance.LocalPlayer.CompletedChallengesOnline.Count;
                    }
                    else
                    {
                        // For every other player, the card is resolved from the deck and loaded
                        // with LoadOnlineData before its PartnersOnline are read.
                        string businessCardId = GameMultiplayerClient.Instance.GetPlayerBusinessCard(player);
                        BusinessCard card = GameManager.Instance.BusinessDeck.GetCard(businessCardId) as BusinessCard;
                        card.LoadOnlineData();

                        foreach (PartnerDataOnline item in card.PartnersOnline)
                        {
                            // Only entries for the local player become receive rows. Example: a
                            // card listing the local player with EP 0 and IP 15 adds just one
                            // investor row of 15, captioned with that card owner's name.
                            if (item.PId == GameMultiplayerClient.Instance.LocalPlayerId)
                            {
                                if (item.EP > 0)
                                {
                                    GameObject row = Instantiate(this._prefabRowInfo);
                                    row.transform.SetParent(this._gridReceive);
                                    row.transform.localScale = this._gridReceive.localScale;
                                    row.GetComponent<RowBusinessComplete>().SetUpRow(GameManager.Instance.GetPlayerNameOnline(player.ID), card.Name, item.EP, LanguageManager.LoadText("General", "Entrepreneur"));
                                }

                                if (item.IP > 0)
                                {
                                    var row = Instantiate(this._prefabRowInfo);
                                    row.transform.SetParent(this._gridReceive);
                                    row.GetComponent<RowBusinessComplete>().SetUpRow(GameManager.Instance.GetPlayerNameOnline(player.ID), card.Name, item.IP, LanguageManager.LoadText("General", "Investor"));
                                    row.transform.localScale = this._gridReceive.localScale;
                                }
                            }
                        }
                    }
                }

                // The shared grid lists every partner on the local player's own card with no
                // filter on PId, each captioned with the name found for its PId.
                foreach (PartnerDataOnline item in GameManager.Instance.LocalPlayer.MyBusinessCard.PartnersOnline)
                {
                    if (item.EP > 0)
                    {
                        GameObject row = Instantiate(this._prefabRowInfo);
                        row.transform.SetParent(this._gridShared);
                        row.transform.localScale = this._gridShared.localScale;
                        row.GetComponent<RowBusinessComplete>().SetUpRow(GameManager.Instance.GetPlayerNameOnline(item.PId), GameManager.Instance.LocalPlayer.MyBusinessCard.Name, item.EP, LanguageManager.LoadText("General", "Entrepreneur"));
                    }

                    if (item.IP > 0)
                    {
                        var row = Instantiate(this._prefabRowInfo);
                        row.transform.SetParent(this._gridShared);
                        row.GetComponent<RowBusinessComplete>().SetUpRow(GameManager.Instance.GetPlayerNameOnline(item.PId), GameManager.Instance.LocalPlayer.MyBusinessCard.Name, item.IP, LanguageManager.LoadText("General", "Investor"));
                        row.transform.localScale = this._gridShared.localScale;
                    }
                }

                this.ShowScreen();
            }
        }

        /// <summary>
        /// The flag is set before the tween starts; EnableAnimation clears it when the panel
        /// reaches the centre anchor 0.5 seconds later.
        /// </summary>
        public void ShowScreen()
        {
            this._animationOn = true;

            Hashtable values = new Hashtable();

            values.Add("position", this._anchorCenter.position);
            values.Add("time", 0.5f);
            values.Add("oncompletetarget", this.gameObject);
            values.Add("oncomplete", "EnableAnimation");

            iTween.MoveTo(this._playerInfo.gameObject, values);
        }

        /// <summary>
        /// Called through the iTween oncomplete name set in ShowScreen. If it is renamed, the flag
        /// stays set and later Fill and Hide calls are ignored.
        /// </summary>
        private void EnableAnimation()
        {
            this._animationOn = false;
        }

        /// <summary>
        /// Called when the Hide tween ends. It deactivates the panel after it has slid away and
        /// clears the flag, so FillTransactions can open the panel again.
        /// </summary>
        public void HideScreen()
        {
            this._playerInfo.SetActive(false);
            _animationOn = false;
        }

        /// <summary>
        /// Does nothing while a tween runs or when the panel is already inactive. Otherwise it sets
        /// the flag, unblocks input at once and slides the panel down to y -2000 over 0.7 seconds.
        /// </summary>
        public void Hide()
        {
            if (!this._animationOn)
            {
                if (this._playerInfo.activeSelf)
                {
                    this._animationOn = true;
                    this._blockWorld.SetActive(false);
                    this._blockPanel.SetActive(false);
                    Hashtable values = new Hashtable();
                    values.Add("y", -2000.0f);
                    values.Add("time", 0.7f);
                    values.Add("oncompletetarget", this.gameObject);
                    values.Add("oncomplete", "HideScreen");
                    iTween.MoveTo(this._playerInfo, values);
                }
            }
        }

        #endregion Methods
    }
}
