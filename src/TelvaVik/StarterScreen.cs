/*
 * Pays out starter bonuses held in EnderCell entries, each pairing an id with a resource name and
 * a value. GetValidStartersResources maps a player's published id list to resource names.
 * SendTerritoryResources goes through each enabled cell: it flies an icon to the territory panel,
 * adds the value to matching territory resources and refreshes the panel. After the last cell it
 * waits, slides the panel away, and Close runs the stored action once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using ProjectParadise;

namespace TelvaVik
{
    public class StarterScreen : SingletonMonoBehaviour<StarterScreen>
    {
        [SerializeField] private GameObject _panelStarter = null;
        [SerializeField] private GameObject _talentObject = null;
        [SerializeField] private Canvas _canvas = null;
        [SerializeField] private Sprite _resourceTechnology = null;
        [SerializeField] private Sprite _resourceNatural = null;
        [SerializeField] private Sprite _resourceKnowledge = null;
        [SerializeField] private Sprite _resourceTalent = null;
        [SerializeField] private Sprite _resourcePeople = null;
        [SerializeField] private Transform _anchor = null;
        [SerializeField] private Transform _territoryPanel = null;
        [SerializeField] private GameObject _backgroundTerritory = null;
        private UnityEngine.Events.UnityAction _nextAction = null;
        /// <summary>
        /// Scene-assigned cells; only enabled ones pay out in SendTerritoryResources.
        /// </summary>
        private List<Ender> _listStarter = new List<Ender>();
        [SerializeField] private List<EnderCell> _listCell = new List<EnderCell>();
        /// <summary>
        /// Ids whose cells EnableStarters turns on outside the tutorial.
        /// </summary>
        private List<string> _listIds = new List<string>();

        /// <summary>
        /// Returns the distinct resource names of the cells whose ids appear in the player's
        /// published starter list. An empty or missing list gives an empty result, and ids matching
        /// no cell are skipped. Two ids that both give Talent yield Talent once.
        /// </summary>
        public List<string> GetValidStartersResources(int playerId)
        {
            List<string> idList = new List<string>();
            string serializedIdList = GameMultiplayerClient.Instance.GetPlayerStarter(playerId);

            if (!string.IsNullOrEmpty(serializedIdList))
            {
                List<string> enderIds = Utils.DeserializeClass<List<string>>(serializedIdList, false);

                foreach (string id in enderIds)
                {
                    foreach (EnderCell cell in _listCell)
                    {
                        if (cell.IdEnder == id)
                        {
                            if (!idList.Contains(cell.ResourceName))
                            {
                                idList.Add(cell.ResourceName);
                            }
                        }
                    }
                }
            }
            return idList;
        }

        private void Start()
        {
        }

        /// <summary>
        /// Stores the action and calls Close at once, so the background is hidden and the action
        /// runs right away and is then cleared.
        /// </summary>
        public void ShowStarterScreen(UnityEngine.Events.UnityAction action)
        {
            _nextAction = action;
            Close();
        }
        /// <summary>
        /// Starts with all cells disabled. The tutorial then enables only the first cell; otherwise
        /// each cell whose id is in _listIds is enabled.
        /// </summary>
        private void EnableStarters()
        {
            DisableStarters();

            if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
            {
                _listCell[0].EnableEnder();
            }
            else
            {
                foreach (string id in _listIds)
                {
                    foreach (EnderCell cell in _listCell)
                    {
                        if (cell.IdEnder == id)
                        {
                            cell.EnableEnder();
                        }
                    }
                }
            }
        }

        private void DisableStarters()
        {
            foreach (EnderCell cell in _listCell)
            {
                cell.DisableEnder();
            }
        }

        /// <summary>
        /// Tutorial entry point for the payout; CallSendResources starts the same coroutine only
        /// outside the tutorial.
        /// </summary>
        public void TutorialSendTerritoryResources()
        {
            StartCoroutine(SendTerritoryResources());
        }

        private void CallSendResources()
        {
            if (!SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
            {
                StartCoroutine(SendTerritoryResources());
            }
        }

        /// <summary>
        /// Waits 2 seconds, then pays out one enabled cell every 0.8 seconds.
        /// </summary>
        private IEnumerator SendTerritoryResources()
        {
            yield return new WaitForSeconds(2f);

            foreach (EnderCell cell in _listCell)
            {
                if (cell.IsEnabledEnder)
                {
                    GameObject resource = Instantiate(_talentObject, cell.IconReource.transform.position, cell.IconReource.transform.rotation) as GameObject;
                    resource.transform.SetParent(_canvas.transform);
                    AudioController.Play("0038_wire_whoosh");

                    // The icon and target are chosen by a case-insensitive substring of the
                    // resource name, checked in this order. A name that matches none keeps the
                    // prefab's sprite and is not sent, though its value is still added below.
                    if (cell.ResourceName.ToLower().Contains("technology"))
                    {
                        resource.GetComponent<Image>().sprite = _resourceTechnology;
                        resource.GetComponent<CardSendResource>().Send(TerritoryPanel.Instance.Technology.transform.position, 3, "+" + cell.ValueEnder);
                    }
                    else if (cell.ResourceName.ToLower().Contains("knowledge"))
                    {
                        resource.GetComponent<Image>().sprite = _resourceKnowledge;
                        resource.GetComponent<CardSendResource>().Send(TerritoryPanel.Instance.Knowledge.transform.position, 3, "+" + cell.ValueEnder);
                    }
                    else if (cell.ResourceName.ToLower().Contains("talent"))
                    {
                        resource.GetComponent<Image>().sprite = _resourceTalent;
                        resource.GetComponent<CardSendResource>().Send(TerritoryPanel.Instance.Talent.transform.position, 3, "+" + cell.ValueEnder);
                    }
                    else if (cell.ResourceName.ToLower().Contains("people"))
                    {
                        resource.GetComponent<Image>().sprite = _resourcePeople;
                        resource.GetComponent<CardSendResource>().Send(TerritoryPanel.Instance.People.transform.position, 3, "+" + cell.ValueEnder);
                    }
                    else if (cell.ResourceName.ToLower().Contains("natural"))
                    {
                        resource.GetComponent<Image>().sprite = _resourceNatural;
                        resource.GetComponent<CardSendResource>().Send(TerritoryPanel.Instance.Natural.transform.position, 3, "+" + cell.ValueEnder);
                    }

                    // In multiplayer the value is added only while the room is Playing, to the
                    // local player's territory, which is loaded from and saved back to the online
                    // data. Offline, it is added to the matching resource of every offline
                    // player's territory.
                    if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
                    {
                        if (GameMultiplayerClient.Instance.GetRoomState() == RoomState.Playing)
                        {
                            string territoryId = GameMultiplayerClient.Instance.GetPlayerTerritory(GameMultiplayerClient.Instance.LocalPlayerId);
                            Territory territory = GameManager.Instance.GameMap.GetTerritory(territoryId);
                            territory.LoadOnlineData();

                            foreach (TerritoryResource res in territory.Resources)
                            {
                                // Resources are matched on the whole name, ignoring case.
                                if (res.R.N.ToLower() == cell.ResourceName.ToLower())
                                {
                                    res.Q += cell.ValueEnder;
                                }
                            }

                            territory.SaveOnlineData();
                        }
                    }
                    else
                    {
                        List<Player> listPlayer = GameManager.Instance.PlayersListOffline;

                        foreach (Player playerIndex in listPlayer)
                        {
                            foreach (TerritoryResource res in playerIndex.MyTerritory.Resources)
                            {
                                if (res.R.N.ToLower() == cell.ResourceName.ToLower())
                                {
                                    res.Q += cell.ValueEnder;
                                }
                            }
                        }
                    }
                    // The panel is refreshed 0.79 seconds later, just before the next cell's 0.8
                    // second step.
                    CallToShowValue();
                    yield return new WaitForSeconds(0.8f);
                }
            }

            // Offline, the human player's business card requirements are worked out again from the
            // updated territory.
            if (!SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                GameManager.Instance.HumanPlayer.MyBusinessCard.SetupRequiredValues(GameManager.Instance.HumanPlayer.MyTerritory);
            }

            StartCoroutine(WaitToNextAction());
        }

        void CallToShowValue()
        {
            StartCoroutine(ShowValue());
        }

        IEnumerator ShowValue()
        {
            yield return new WaitForSeconds(0.79f);
            TerritoryPanel.Instance.SetTerritoryPanelValues();
        }

        /// <summary>
        /// After 3 seconds, slides the starter panel to a local y of -4000 and lets Close run when
        /// it arrives.
        /// </summary>
        IEnumerator WaitToNextAction()
        {
            yield return new WaitForSeconds(3f);
            Hashtable animationProperties = new Hashtable();
            animationProperties.Add("oncompletetarget", gameObject);
            animationProperties.Add("oncomplete", "Close");
            animationProperties.Add("y", -4000);
            animationProperties.Add("islocal", true);
            animationProperties.Add("time", 0.5f);

            iTween.MoveTo(_panelStarter, animationProperties);
            AudioController.Play("0038_credit_card_pick_2");
        }

        /// <summary>
        /// Hides the territory background and runs the stored action once; clearing it afterwards
        /// makes a repeat Close do nothing.
        /// </summary>
        private void Close()
        {
            _backgroundTerritory.SetActive(false);

            if (_nextAction != null)
            {
                _nextAction();
            }
            _nextAction = null;
        }
    }
}
