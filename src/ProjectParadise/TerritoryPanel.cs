/*
 * Shows a territory's name, sustainability status and five resource values in a panel that slides
 * between a minimized and a maximized anchor. SetTerritoryPanelValues fills it from the human
 * player's own territory, which FindPlayer finds once and caches; SelectedTerritoryValues fills it
 * from any territory passed in. Both set _territoryReference, which FillBusinessConcluded reads to
 * rebuild the grid of businesses completed there, so one of them must run first.
 * FillBusinessConcluded and MinimizePanel swap the plus/minus buttons and blockers and tween the
 * panel with iTween.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class TerritoryPanel : SingletonMonoBehaviour<TerritoryPanel>
    {
        [SerializeField]
        private Text _territoryName;

        [SerializeField]
        private GameObject _technology;

        [SerializeField]
        private GameObject _knowledge;

        [SerializeField]
        private GameObject _talent;

        [SerializeField]
        private GameObject _people;

        [SerializeField]
        private GameObject _narural;

        [SerializeField]
        private GameObject _panel;

        [SerializeField]
        private Text _technologyText;

        [SerializeField]
        private Text _knowledgeText;

        [SerializeField]
        private Text _talentText;

        [SerializeField]
        private Text _peopleText;

        [SerializeField]
        private Text _naturalText;

        [SerializeField]
        private Transform _grid;

        [SerializeField]
        private GameObject _prefabRowInfo;

        [SerializeField]
        private Transform _anchorMaximized;

        [SerializeField]
        private Transform _anchorMinimized;

        [SerializeField]
        private GameObject _buttonMinimized;

        [SerializeField]
        private GameObject _buttonMaximized;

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
        private GameObject _btnPlus;

        [SerializeField]
        private GameObject _btnMinus;

        [SerializeField]
        private GameObject _blockWorld;

        [SerializeField]
        private GameObject _chooseTerritoryScreen;

        [SerializeField]
        private GameObject _insightCard;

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
        private GameObject _tutorialHand;

        [SerializeField]
        private Image _statusSmile;

        [SerializeField]
        private Sprite _smile;

        [SerializeField]
        private Sprite _sad;

        [SerializeField]
        private Sprite _cellKeepHappy;

        [SerializeField]
        private Sprite _cellKeepSad;

        [SerializeField]
        private Sprite _cellMadeHappy;

        [SerializeField]
        private Sprite _cellMadeSad;

        /// <summary>
        /// The human player, cached by FindPlayer after the first successful lookup.
        /// </summary>
        private Player _player;

        /// <summary>
        /// The territory shown most recently; FillBusinessConcluded lists the finished businesses
        /// of this territory.
        /// </summary>
        private Territory _territoryReference;

        public GameObject Technology
        {
            get
            {
                return _technology;
            }
        }
        public GameObject Knowledge
        {
            get
            {
                return _knowledge;
            }
        }
        public GameObject Talent
        {
            get
            {
                return _talent;
            }
        }
        public GameObject People
        {
            get
            {
                return _people;
            }
        }
        public GameObject Natural
        {
            get
            {
                return _narural;
            }
        }

        private void Start()
        {
            // The panel starts at the minimized anchor; FillBusinessConcluded and MinimizePanel
            // move it between the anchors afterwards.
            _panel.transform.position = _anchorMinimized.position;
        }

        /// <summary>
        /// Activates the panel, brings it in front of its siblings, and fills it from the player's
        /// own territory.
        /// </summary>
        public void Init()
        {
            _panel.SetActive(true);
            transform.SetAsLastSibling();
            SetTerritoryPanelValues();
        }
        /// <summary>
        /// Returns at once when a player is cached, so later calls never search again. Offline, it
        /// takes the first non-CPU player in PlayersListOffline. If every player is a CPU, _player
        /// stays null and the search repeats on the next call.
        /// </summary>
        private void FindPlayer()
        {
            if (_player != null)
                return;

            if (PersistentData.Instance.IsMultiplayer)
            {
                _player = GameManager.Instance.LocalPlayer;
            }
            else
            {
                foreach (Player player in GameManager.Instance.PlayersListOffline)
                {
                    if (!player.IsCPU)
                    {
                        _player = player;
                        break;
                    }
                }
            }
        }

        public void SetTerritoryPanelValues()
        {
            FindPlayer();
            // With no player or no territory yet, the method returns and leaves every label as it
            // was.
            if (_player == null)
                return;

            if (_player.MyTerritory == null)
                return;

            _territoryReference = _player.MyTerritory;
            _territoryName.text = _player.MyTerritory.Name;
            if (_player.MyTerritory.IsSustainable)
            {
                _status.sprite = _sustentable;
                _statusSmile.sprite = _smile;
                _statusText.text = LanguageManager.LoadText("General", "Sustainable");
            }
            else
            {
                _status.sprite = _unsustentable;
                _statusSmile.sprite = _sad;
                _statusText.text = LanguageManager.LoadText("General", "Unsustainable");
            }

            // Each resource is matched by a case-insensitive substring, in the order technology,
            // knowledge, talent, people, natural. The first match decides the row, and names
            // matching none are ignored. If two resources map to the same row, the later one wins.
            // The raw quantity Q goes to both the label and the meter.
            if (_player.MyTerritory.Resources != null)
            {
                foreach (TerritoryResource resource in _player.MyTerritory.Resources)
                {
                    if (resource.R.N.ToLower().Contains("technology"))
                    {
                        _technologyText.text = string.Empty + resource.Q;
                        _technologyMeter.UpdateMeter(resource.Q);
                    }
                    else if (resource.R.N.ToLower().Contains("knowledge"))
                    {
                        _knowledgeText.text = string.Empty + resource.Q;
                        _knowldgeMeter.UpdateMeter(resource.Q);
                    }
                    else if (resource.R.N.ToLower().Contains("talent"))
                    {
                        _talentText.text = string.Empty + resource.Q;
                        _talentMeter.UpdateMeter(resource.Q);
                    }
                    else if (resource.R.N.ToLower().Contains("people"))
                    {
                        _peopleText.text = string.Empty + resource.Q;
                        _peopleMeter.UpdateMeter(resource.Q);
                    }
                    else if (resource.R.N.ToLower().Contains("natural"))
                    {
                        _naturalText.text = string.Empty + resource.Q;
                        _naturalMeter.UpdateMeter(resource.Q);
                    }
                }
            }
        }

        /// <summary>
        /// Same display logic as SetTerritoryPanelValues, but for any territory. It also activates
        /// the panel and requires selectedTerritory.Resources to be non-null, because there is no
        /// null check here.
        /// </summary>
        public void SelectedTerritoryValues(Territory selectedTerritory)
        {
            _territoryReference = selectedTerritory;
            _panel.SetActive(true);
            _territoryName.text = selectedTerritory.Name;
            if (selectedTerritory.IsSustainable)
            {
                _status.sprite = _sustentable;
                _statusSmile.sprite = _smile;
                _statusText.text = LanguageManager.LoadText("General", "Sustainable");
            }
            else
            {
                _status.sprite = _unsustentable;
                _statusSmile.sprite = _sad;
                _statusText.text = LanguageManager.LoadText("General", "Unsustainable");
            }

            foreach (TerritoryResource resource in selectedTerritory.Resources)
            {
                if (resource.R.N.ToLower().Contains("technology"))
                {
                    _technologyText.text = string.Empty + resource.Q;
                    _technologyMeter.UpdateMeter(resource.Q);
                }
                else if (resource.R.N.ToLower().Contains("knowledge"))
                {
                    _knowledgeText.text = string.Empty + resource.Q;
                    _knowldgeMeter.UpdateMeter(resource.Q);
                }
                else if (resource.R.N.ToLower().Contains("talent"))
                {
                    _talentText.text = string.Empty + resource.Q;
                    _talentMeter.UpdateMeter(resource.Q);
                }
                else if (resource.R.N.ToLower().Contains("people"))
                {
                    _peopleText.text = string.Empty+ resource.Q;
                    _peopleMeter.UpdateMeter(resource.Q);
                }
                else if (resource.R.N.ToLower().Contains("natural"))
                {
                    _naturalText.text = string.Empty + resource.Q;
                    _naturalMeter.UpdateMeter(resource.Q);
                }
            }
        }

        public void FillBusinessConcluded()
        {
            // In the tutorial the panel never maximizes.
            if (PersistentData.Instance.IsTutorial)
            {
                return;
            }

            // While the insight card is showing nothing happens, including the slide and the
            // sound.
            if (!_insightCard.activeSelf)
            {
                _btnMinus.SetActive(true);
                _btnPlus.SetActive(false);
                _buttonMinimized.SetActive(false);
                _buttonMaximized.SetActive(true);

                transform.SetAsLastSibling();

                // With the choose-territory screen active, the buttons still swap and the panel
                // still slides open. The blockers stay off and the grid is not rebuilt, so the
                // previous rows remain.
                if (!_chooseTerritoryScreen.activeSelf)
                {
                    _blockWorld.SetActive(true);
                    _blockPanel.SetActive(true);
                    
                    transform.SetAsLastSibling();

                    // Walks the children backwards to remove the old rows. Destroy takes effect at
                    // the end of the frame, so the old rows remain children until then.
                    for (int i = _grid.childCount - 1; i >= 0; i--)
                    {
                        Destroy(_grid.GetChild(i).gameObject);
                    }

                    if (PersistentData.Instance.IsMultiplayer)
                    {
                        // Online, the territory stores card IDs. Each ID is resolved through the
                        // business deck, and LoadOnlineData runs before CompletedState and the
                        // online owner are read.
                        foreach (string businessCardID in _territoryReference.FinishedBusinessHereOnline)
                        {
                            BusinessCard businessCard = GameManager.Instance.BusinessDeck.GetCard(businessCardID) as BusinessCard;
                            businessCard.LoadOnlineData();

                            var newPrefabInfo = Instantiate(_prefabRowInfo);
                            newPrefabInfo.transform.SetParent(_grid);
                            // SetParent keeps the world transform by default, so the row's scale
                            // is set to the grid's scale explicitly.
                            newPrefabInfo.transform.localScale = _grid.localScale;

                            // Maps the completion state to a cell sprite: keep/made sustainable
                            // use the happy cells, and keep/made unsustainable use the sad cells.
                            // Any other state falls back to the keep-sad cell. The owner label is
                            // the online player's coloured name.
                            switch (businessCard.CompletedState)
                            {
                                case CompletedState.Keep_Sustainable:
                                    newPrefabInfo.GetComponent<RowTerritoryBusiness>().SetUpRow(businessCard.Name, GameManager.Instance.GetPlayerNameColoredOnline(businessCard.BusinessOwnerOnline.PId), _cellKeepHappy);
                                    break;
                                case CompletedState.Made_Sustainable:
                                    newPrefabInfo.GetComponent<RowTerritoryBusiness>().SetUpRow(businessCard.Name, GameManager.Instance.GetPlayerNameColoredOnline(businessCard.BusinessOwnerOnline.PId), _cellMadeHappy);
                                    break;
                                case CompletedState.Keep_Unsustainable:
                                    newPrefabInfo.GetComponent<RowTerritoryBusiness>().SetUpRow(businessCard.Name, GameManager.Instance.GetPlayerNameColoredOnline(businessCard.BusinessOwnerOnline.PId), _cellKeepSad);
                                    break;
                                case CompletedState.Made_Unsustainable:
                                    newPrefabInfo.GetComponent<RowTerritoryBusiness>().SetUpRow(businessCard.Name, GameManager.Instance.GetPlayerNameColoredOnline(businessCard.BusinessOwnerOnline.PId), _cellMadeSad);
                                    break;
                                default:
                                    newPrefabInfo.GetComponent<RowTerritoryBusiness>().SetUpRow(businessCard.Name, GameManager.Instance.GetPlayerNameColoredOnline(businessCard.BusinessOwnerOnline.PId), _cellKeepSad);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Offline, the territory holds the cards directly, and the owner shown is
                        // the name of the card owner's partner.
                        foreach (BusinessCard businessCard in _territoryReference.FinishedBusinessHereOffline)
                        {
                            var newPrefabInfo = Instantiate(_prefabRowInfo);
                            newPrefabInfo.transform.SetParent(_grid);
                            newPrefabInfo.transform.localScale = _grid.localScale;

                            switch (businessCard.CompletedState)
                            {
                                case CompletedState.Keep_Sustainable:
                                    newPrefabInfo.GetComponent<RowTerritoryBusiness>().SetUpRow(businessCard.Name, businessCard.BusinessOwner.Partner.Name, _cellKeepHappy);
                                    break;
                                case CompletedState.Made_Sustainable:
                                    newPrefabInfo.GetComponent<RowTerritoryBusiness>().SetUpRow(businessCard.Name, businessCard.BusinessOwner.Partner.Name, _cellMadeHappy);
                                    break;
                                case CompletedState.Keep_Unsustainable:
                                    newPrefabInfo.GetComponent<RowTerritoryBusiness>().SetUpRow(businessCard.Name, businessCard.BusinessOwner.Partner.Name, _cellKeepSad);
                                    break;
                                case CompletedState.Made_Unsustainable:
                                    newPrefabInfo.GetComponent<RowTerritoryBusiness>().SetUpRow(businessCard.Name, businessCard.BusinessOwner.Partner.Name, _cellMadeSad);
                                    break;
                                default:
                                    newPrefabInfo.GetComponent<RowTerritoryBusiness>().SetUpRow(businessCard.Name, businessCard.BusinessOwner.Partner.Name, _cellKeepSad);
                                    break;
                            }
                        }
                    }
                }

                // Plays the sound and slides the panel to the maximized anchor over 0.3s, whether
                // or not the grid was rebuilt.
                AudioController.Play("0048_switch_slide_3");
                iTween.MoveTo(_panel, _anchorMaximized.position, 0.3f);
            }
        }

        /// <summary>
        /// Undoes FillBusinessConcluded's button and blocker state and slides back to the minimized
        /// anchor. It has no tutorial or insight-card guard, and the grid rows stay in place.
        /// </summary>
        public void MinimizePanel()
        {
            _btnMinus.SetActive(false);
            _btnPlus.SetActive(true);
            _blockPanel.SetActive(false);
            _blockWorld.SetActive(false);
            _buttonMinimized.SetActive(true);
            _buttonMaximized.SetActive(false);

            AudioController.Play("0048_switch_slide_3");
            iTween.MoveTo(_panel, _anchorMinimized.position, 0.3f);
        }

        /// <summary>
        /// Hides the panel without moving it, so the panel keeps its current anchor position when
        /// shown again.
        /// </summary>
        public void DisableTerritoryPanel()
        {
            _panel.SetActive(false);
        }

        /// <summary>
        /// Shows the tutorial hand pointing at the panel; ClosePresentation hides it.
        /// </summary>
        public void PresentPanel()
        {
            _tutorialHand.SetActive(true);
        }

        public void ClosePresentation()
        {
            _tutorialHand.SetActive(false);
        }
    }
}
