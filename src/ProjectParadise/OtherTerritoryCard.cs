/*
 * Shows a sliding panel with another player's territory: its name, sustainability state and five
 * resource amounts. The territory comes from the offline Player, or in multiplayer from the
 * territory key stored for the Photon player. Init stores the player and slides the panel from the
 * minimized anchor to the show anchor. FillBusinessConcluded lists businesses finished there and
 * moves the panel to the maximized anchor with input blocked, and MinimizePanel moves it back and
 * unblocks input. Because PersistentData.Instance.IsMultiplayer chooses which stored player is
 * read, the matching Init overload has to run first.
 */
namespace ProjectParadise
{
    using ExitGames.Client.Photon.LoadBalancing;
    using UnityEngine;
    using UnityEngine.UI;
    using System;
    using System.Collections;

    public class OtherTerritoryCard : SingletonMonoBehaviour<OtherTerritoryCard>
    {
        #region Fields

        [SerializeField]
        private UnityEngine.UI.Text _territoryName;

        [SerializeField]
        private GameObject _technology;

        [SerializeField]
        private GameObject _knowledge;

        [SerializeField]
        private GameObject _talent;

        [SerializeField]
        private GameObject _people;

        /// <summary>
        /// Holds the natural resource object that the Natural property returns.
        /// </summary>
        [SerializeField]
        private GameObject _narural;

        [SerializeField]
        private GameObject _panel;

        [SerializeField]
        private UnityEngine.UI.Text _technologyText;

        [SerializeField]
        private UnityEngine.UI.Text _knowledgeText;

        [SerializeField]
        private UnityEngine.UI.Text _talentText;

        [SerializeField]
        private UnityEngine.UI.Text _peopleText;

        [SerializeField]
        private UnityEngine.UI.Text _naturalText;

        /// <summary>
        /// Anchors for panel positions: _anchorShow after Init, _anchorMaximized while the list is
        /// open, _anchorMinimized as the start point for Init and the target of MinimizePanel, and
        /// _anchorHide where HideCard parks the panel.
        /// </summary>
        [SerializeField]
        private Transform _anchorShow;

        [SerializeField]
        private Transform _anchorHide;

        [SerializeField]
        private Transform _grid;

        [SerializeField]
        private GameObject _prefabRowInfo;

        [SerializeField]
        private Transform _anchorMaximized;

        [SerializeField]
        private Transform _anchorMinimized;

        /// <summary>
        /// The pairs _buttonMinimized/_buttonMaximized and _btnPlus/_btnMinus are swapped together
        /// by FillBusinessConcluded and MinimizePanel, so only the control that fits the current
        /// panel state stays active.
        /// </summary>
        [SerializeField]
        private GameObject _buttonMinimized;

        [SerializeField]
        private GameObject _buttonMaximized;

        [SerializeField]
        private GameObject _btnPlus;

        [SerializeField]
        private GameObject _btnMinus;

        /// <summary>
        /// Sprites are picked by territory.IsSustainable (status image and face) or by each
        /// finished business's CompletedState (_cellHappy or _cellSad for its row).
        /// </summary>
        [SerializeField]
        private Sprite _sustentable;

        [SerializeField]
        private Sprite _unsustentable;

        [SerializeField]
        private Image _status;

        [SerializeField]
        private Text _statusText;

        [SerializeField]
        private GameObject _blockPanel;

        [SerializeField]
        private GameObject _blockWorld;

        /// <summary>
        /// Brought to the front just before this object in FillBusinessConcluded.
        /// </summary>
        [SerializeField]
        private Transform _otherParent;

        /// <summary>
        /// One meter per resource, each updated with the same quantity as its matching text.
        /// </summary>
        [SerializeField]
        private TerritoryPanelMeter _technologyMeter;

        [SerializeField]
        private TerritoryPanelMeter _knowldgeMeter;

        [SerializeField]
        private TerritoryPanelMeter _talentMeter;

        [SerializeField]
        private TerritoryPanelMeter _peopleMeter;

        [SerializeField]
        private TerritoryPanelMeter _naturalMeter;

        [SerializeField]
        private Image _statusSmile;

        [SerializeField]
        private Sprite _smile;

        [SerializeField]
        private Sprite _sad;

        [SerializeField]
        private Sprite _cellHappy;

        [SerializeField]
        private Sprite _cellSad;

        /// <summary>
        /// Which of these two fields is read depends on the multiplayer flag. Each Init overload
        /// sets only its own field, so the other field keeps whatever it held before.
        /// </summary>
        private Player _player;

        private ExitGames.Client.Photon.LoadBalancing.Player _playerOnline;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Read-only access to the resource objects assigned in the Inspector.
        /// </summary>
        public GameObject Technology
        {
            get { return this._technology; }
        }

        public GameObject Knowledge
        {
            get { return this._knowledge; }
        }

        public GameObject Talent
        {
            get { return this._talent; }
        }

        public GameObject People
        {
            get { return this._people; }
        }

        public GameObject Natural
        {
            get { return this._narural; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The panel is placed at the minimized anchor before it is activated, so the tween always
        /// starts from the same point. Values are filled before the tween begins, so they are
        /// already shown as the panel slides in.
        /// </summary>
        public void Init(Player player)
        {
            this._player = player;
            this._panel.transform.position = this._anchorMinimized.position;
            this._panel.SetActive(true);
            this.SetTerritoryPanelValues();
            iTween.MoveTo(this._panel.gameObject, this._anchorShow.position, 0.3f);
        }

        /// <summary>
        /// Online counterpart of Init; the territory is later found through this player's Photon
        /// ID.
        /// </summary>
        public void Init(ExitGames.Client.Photon.LoadBalancing.Player player)
        {
            this._playerOnline = player;
            this._panel.transform.position = this._anchorMinimized.position;
            this._panel.SetActive(true);
            this.SetTerritoryPanelValues();
            iTween.MoveTo(this._panel.gameObject, this._anchorShow.position, 0.3f);
        }

        /// <summary>
        /// Resolves the territory for the current mode and writes its name, status sprites, status
        /// text and resource values into the panel.
        /// </summary>
        public void SetTerritoryPanelValues()
        {
            Territory territory = null;
            if (PersistentData.Instance.IsMultiplayer)
            {
                // In multiplayer, _playerOnline.ID is read directly, which requires the online
                // Init overload to have run first.
                string territoryKey = GameMultiplayerClient.Instance.GetPlayerTerritory(this._playerOnline.ID);
                territory = GameManager.Instance.GameMap.GetTerritory(territoryKey);
            }
            else
            {
                // Offline, a missing player or territory ends the method early, and the panel
                // keeps its earlier texts, sprites and meters.
                if (this._player == null)
                {
                    return;
                }

                if (this._player.MyTerritory == null)
                {
                    return;
                }

                territory = this._player.MyTerritory;
            }

            this._territoryName.text = territory.Name;

            if (territory.IsSustainable)
            {
                this._status.sprite = this._sustentable;
                this._statusSmile.sprite = this._smile;
                this._statusText.text = LanguageManager.LoadText("General", "Sustainable");
            }
            else
            {
                this._status.sprite = this._unsustentable;
                this._statusSmile.sprite = this._sad;
                this._statusText.text = LanguageManager.LoadText("General", "Unsustainable");
            }

            // Resources match by a lower-cased substring of R.N, tested in the order technology,
            // knowledge, talent, people, natural. Only the first match applies, and names that
            // match none are skipped. Example: "Natural Resources" lowers to "natural resources",
            // which contains "natural", so it sets the natural text and meter. If two resources
            // match one bucket, the later Q overwrites the earlier one.
            foreach (TerritoryResource resource in territory.Resources)
            {
                if (resource.R.N.ToLower().Contains("technology"))
                {
                    this._technologyText.text = string.Empty + resource.Q;
                    this._technologyMeter.UpdateMeter(resource.Q);
                }
                else if (resource.R.N.ToLower().Contains("knowledge"))
                {
                    this._knowledgeText.text = string.Empty + resource.Q;
                    this._knowldgeMeter.UpdateMeter(resource.Q);
                }
                else if (resource.R.N.ToLower().Contains("talent"))
                {
                    this._talentText.text = string.Empty + resource.Q;
                    this._talentMeter.UpdateMeter(resource.Q);
                }
                else if (resource.R.N.ToLower().Contains("people"))
                {
                    this._peopleText.text = string.Empty + resource.Q;
                    this._peopleMeter.UpdateMeter(resource.Q);
                }
                else if (resource.R.N.ToLower().Contains("natural"))
                {
                    this._naturalText.text = string.Empty + resource.Q;
                    this._naturalMeter.UpdateMeter(resource.Q);
                }
            }
        }

        /// <summary>
        /// MoveAdd shifts the panel 500 units down from its current position over 0.3 seconds, and
        /// iTween then calls HideCard by name.
        /// </summary>
        public void Hide()
        {
            Hashtable values = new Hashtable();
            values.Add("y", -500.0f);
            values.Add("time", 0.3f);
            values.Add("oncompletetarget", this.gameObject);
            values.Add("oncomplete", "HideCard");
            iTween.MoveAdd(this._panel.gameObject, values);
            AudioController.Play("0048_switch_slide_3");
        }

        /// <summary>
        /// Snaps the panel to the hide anchor once the relative slide ends, wherever that slide
        /// left it.
        /// </summary>
        private void HideCard()
        {
            this._panel.transform.position = this._anchorHide.position;
        }

        /// <summary>
        /// Expands the panel into its business-list view: it swaps buttons, blocks input, refreshes
        /// the territory values, rebuilds the row grid and moves the panel to the maximized anchor.
        /// </summary>
        public void FillBusinessConcluded()
        {
            this._btnMinus.SetActive(true);
            this._btnPlus.SetActive(false);

            this._blockPanel.SetActive(true);
            this._blockWorld.SetActive(true);

            this._buttonMinimized.SetActive(false);
            this._buttonMaximized.SetActive(true);

            this.SetTerritoryPanelValues();

            // The parent goes first and then this object, so both end up last among their siblings
            // and draw above the rest of the UI.
            this._otherParent.SetAsLastSibling();
            this.transform.SetAsLastSibling();

            // Old rows are destroyed from the last child back. Destroy takes effect at frame end,
            // so the indices stay valid during the loop.
            for (int i = this._grid.childCount - 1; i >= 0; i--)
            {
                GameObject.Destroy(this._grid.GetChild(i).gameObject);
            }

            if (PersistentData.Instance.IsMultiplayer)
            {
                Territory territory = null;

                // The territory is found the same way as in SetTerritoryPanelValues. Its
                // FinishedBusinessHereOnline list holds card IDs, which are resolved in
                // BusinessDeck and loaded with LoadOnlineData before their owner is read.
                string territoryKey = GameMultiplayerClient.Instance.GetPlayerTerritory(this._playerOnline.ID);
                territory = GameManager.Instance.GameMap.GetTerritory(territoryKey);

                foreach (string businessCardId in territory.FinishedBusinessHereOnline)
                {
                    BusinessCard card = GameManager.Instance.BusinessDeck.GetCard(businessCardId) as BusinessCard;
                    card.LoadOnlineData();

                    GameObject row = Instantiate(this._prefabRowInfo);

                    // A business that kept or made the territory sustainable gets the happy cell;
                    // any other state gets the sad cell sprite.
                    if (card.CompletedState == CompletedState.Keep_Sustainable || card.CompletedState == CompletedState.Made_Sustainable)
                    {
                        // Online rows use the owner name from GetPlayerNameColoredOnline, while
                        // offline rows below use the plain partner name.
                        row.GetComponent<RowTerritoryBusiness>().SetUpRow(card.Name, GameManager.Instance.GetPlayerNameColoredOnline(card.BusinessOwnerOnline.PId), this._cellHappy);
                    }
                    else
                    {
                        row.GetComponent<RowTerritoryBusiness>().SetUpRow(card.Name, GameManager.Instance.GetPlayerNameColoredOnline(card.BusinessOwnerOnline.PId), this._cellSad);
                    }

                    // Rows are parented after SetUpRow and then given the grid's local scale,
                    // because SetParent keeps world scale by default.
                    row.transform.SetParent(this._grid);
                    row.transform.localScale = this._grid.localScale;
                }
            }
            else if (this._player != null && this._player.MyTerritory != null)
            {
                // The offline path reads _player.MyTerritory once the same null checks that
                // SetTerritoryPanelValues makes have passed.
                foreach (BusinessCard businessCard in this._player.MyTerritory.FinishedBusinessHereOffline)
                {
                    GameObject row = Instantiate(this._prefabRowInfo);

                    Debug.Log(businessCard.Name + " " + businessCard.BusinessOwner.Partner.Name);

                    if (businessCard.CompletedState == CompletedState.Keep_Sustainable || businessCard.CompletedState == CompletedState.Made_Sustainable)
                    {
                        row.GetComponent<RowTerritoryBusiness>().SetUpRow(businessCard.Name, businessCard.BusinessOwner.Partner.Name, this._cellHappy);
                    }
                    else
                    {
                        row.GetComponent<RowTerritoryBusiness>().SetUpRow(businessCard.Name, businessCard.BusinessOwner.Partner.Name, this._cellSad);
                    }

                    row.transform.SetParent(this._grid);
                    row.transform.localScale = this._grid.localScale;
                }
            }

            // The slide sound plays as the panel starts moving to the maximized anchor.
            iTween.MoveTo(this._panel, this._anchorMaximized.position, 0.3f);
            AudioController.Play("0048_switch_slide_3");
        }

        /// <summary>
        /// Undoes the toggles made by FillBusinessConcluded and unblocks input. The rows stay in
        /// the grid until the next expand rebuilds them.
        /// </summary>
        public void MinimizePanel()
        {
            this._btnMinus.SetActive(false);
            this._btnPlus.SetActive(true);

            this._blockPanel.SetActive(false);
            this._blockWorld.SetActive(false);

            this._buttonMinimized.SetActive(true);
            this._buttonMaximized.SetActive(false);

            iTween.MoveTo(this._panel, this._anchorMinimized.position, 0.3f);
            AudioController.Play("0048_switch_slide_3");
        }

        #endregion Methods
    }
}
