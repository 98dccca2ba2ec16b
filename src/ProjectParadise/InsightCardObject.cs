/*
 * Shows an insight card's resources and delivers them by reward type. SetIsightCard fills one
 * icon, label and amount per resource by index. SendRewards stores the callback in _action and
 * starts one of three flows. ButtonAction stops any pending wait and starts the same flow at once.
 * Each flow flies icons toward their targets, adds each amount to TerritoryResource.Q on the
 * chosen territories, and refreshes the territory panel. In multiplayer, changed territories are
 * saved online. Every flow ends in NextActionInsight, which runs and clears _action.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine.Events;

namespace ProjectParadise
{
    /// <summary>
    /// Shows an insight card and plays its reward. The reward starts after a delay or when the
    /// close button is pressed. Icons fly to their targets and territory quantities rise. For every
    /// kind of reward, the callback passed to SendRewards runs at the end.
    /// </summary>
    public class InsightCardObject : MonoBehaviour
    {

        [SerializeField]
        private Text _descriptionText;
        /// <summary>
        /// _resourceImage, _valueArray and _nameArray are indexed by resource position, so each
        /// needs at least as many entries as the card has resources.
        /// </summary>
        [SerializeField]
        private Image[] _resourceImage;
        [SerializeField]
        private GameObject _sendResource;
        [SerializeField]
        private GameObject _panelTerritoryTechnology;
        [SerializeField]
        private GameObject _panelTerritoryKnowledge;
        [SerializeField]
        private GameObject _panelTerritoryTalent;
        [SerializeField]
        private GameObject _panelTerritoryPeople;
        [SerializeField]
        private GameObject _panelTerritoryNatural;
        [SerializeField]
        private Canvas _canvas;
        [SerializeField]
        private Sprite _resourceTechnology;
        [SerializeField]
        private Sprite _resourceNatural;
        [SerializeField]
        private Sprite _resourceKnowledge;
        [SerializeField]
        private Sprite _resourceTalent;
        [SerializeField]
        private Sprite _resourcePeople;
        [SerializeField]
        private Text[] _valueArray;
        [SerializeField]
        private Text[] _nameArray;
        [SerializeField]
        private GameObject _buttonClose;
        [SerializeField]
        private GameObject _panelTerritory;
        [SerializeField]
        private GameObject _playerCardsManager;
        [SerializeField]
        private Transform _selectCardScreen;

        /// <summary>
        /// Holds the callback from SendRewards. NextActionInsight clears it after calling it, so a
        /// later run finds nothing to call.
        /// </summary>
        UnityAction _action;

        private InsightCard _insight;

        /// <summary>
        /// Icons are only switched on here. Reset hides them between cards.
        /// </summary>
        public void SetIsightCard(InsightCard insight)
        {
            _insight = insight;
            _descriptionText.text = insight.Description;

            for (int r = 0; r < insight.Resources.Count; r++)
            {
                _resourceImage[r].gameObject.SetActive(true);

                // The type is chosen by a lower-cased substring of the resource name, tested in
                // this order. A name matching none keeps the icon's previous sprite and label but
                // still gets its amount.
                if (insight.Resources[r].R.N.ToLower().Contains("technology"))
                {
                    _resourceImage[r].GetComponent<Image>().sprite = _resourceTechnology;
                    _nameArray[r].text = LanguageManager.LoadText("General", "Technology");
                }
                else if (insight.Resources[r].R.N.ToLower().Contains("knowledge"))
                {
                    _resourceImage[r].GetComponent<Image>().sprite = _resourceKnowledge;
                    _nameArray[r].text = LanguageManager.LoadText("General", "Knowledge");
                }
                else if (insight.Resources[r].R.N.ToLower().Contains("talent"))
                {
                    _resourceImage[r].GetComponent<Image>().sprite = _resourceTalent;
                    _nameArray[r].text = LanguageManager.LoadText("General", "Talent");
                }
                else if (insight.Resources[r].R.N.ToLower().Contains("people"))
                {
                    _resourceImage[r].GetComponent<Image>().sprite = _resourcePeople;
                    _nameArray[r].text = LanguageManager.LoadText("General", "People");
                }
                else if (insight.Resources[r].R.N.ToLower().Contains("natural"))
                {
                    _resourceImage[r].GetComponent<Image>().sprite = _resourceNatural;
                    _nameArray[r].text = LanguageManager.LoadText("General", "Natural");
                }

                // For example, a resource with Q 3 shows "+3".
                _valueArray[r].text = "+" + _insight.Resources[r].Q;
            }
        }

        /// <summary>
        /// TERRITORYPANEL and ALLPLAYERS wait 10 seconds before delivering unless ButtonAction
        /// triggers them sooner. ALLTERRITORIES starts at once and hides the close button.
        /// </summary>
        public void SendRewards(UnityAction action)
        {
            _action = action;
            _buttonClose.SetActive(true);

            switch (_insight.RewardType)
            {
                case InsightCard.InsightTypeReward.TERRITORYPANEL:
                    StartCoroutine(WaitRewardToPanel());
                    break;
                case InsightCard.InsightTypeReward.ALLPLAYERS:
                    StartCoroutine(WaitoAllPlayers());
                    break;
                case InsightCard.InsightTypeReward.ALLTERRITORIES:
                    RewardToAllTerritories();
                    break;
            }
        }

        private void RewardToAllTerritories()
        {
            _buttonClose.SetActive(false);
            StartCoroutine(WaitToSendAllTerritories());
        }

        /// <summary>
        /// Handles one resource at a time with a 2-second gap. Each resource goes to all
        /// territories through TerritoryRewards, followed by a panel refresh and a sound. With two
        /// resources, the callback runs about 1 + 2 + 2 + 2 + 0.1 = 7.1 seconds after the start.
        /// </summary>
        private IEnumerator WaitToSendAllTerritories()
        {
            yield return new WaitForSeconds(1f);

            for (int r = 0; r < _insight.Resources.Count; r++)
            {
                SingletonMonoBehaviour<TerritoryRewards>.Instance.RewardToAllTerritory(_insight.Resources[r].R.N, _insight.Resources[r].Q);
                SingletonMonoBehaviour<TerritoryPanel>.Instance.SetTerritoryPanelValues();
                AudioController.Play("0019_a_time_low");
                yield return new WaitForSeconds(2f);
            }

            yield return new WaitForSeconds(2f);
            StartCoroutine(NextActionInsight());
        }

        private IEnumerator WaitoAllPlayers()
        {
            yield return new WaitForSeconds(10f);
            RewardToAllPlayers();
        }

        /// <summary>
        /// Stopping every coroutine on this object ends a pending 10-second wait before the
        /// transfer starts, so only one transfer runs.
        /// </summary>
        private void RewardToAllPlayers()
        {
            _buttonClose.SetActive(false);
            StopAllCoroutines();
            StartCoroutine(WaitToSendPlayerResource());
        }

        private IEnumerator WaitToSendPlayerResource()
        {
            // Brings these screens to the front in this order, so the territory panel ends up on
            // top of the others while icons fly.
            _selectCardScreen.SetAsLastSibling();
            _playerCardsManager.transform.SetAsLastSibling();
            _panelTerritory.transform.SetAsLastSibling();

            for (int r = 0; r < _insight.Resources.Count; r++)
            {
                // Only active player cards get an icon. Index 0 flies to the matching resource
                // slot of the territory panel, and other indexes fly to that player's card.
                for(int indexPlayer = 0; indexPlayer < SingletonMonoBehaviour<PlayersCardsManager>.Instance.ListCards.Count; indexPlayer++)
                {
                    if (SingletonMonoBehaviour<PlayersCardsManager>.Instance.ListCards[indexPlayer].gameObject.activeSelf)
                    { 
                    // Each icon starts at the position of the resource's own icon and is parented
                    // to the canvas.
                    GameObject reward = Instantiate(_sendResource, _resourceImage[r].transform.position, Quaternion.identity) as GameObject;
                    reward.transform.SetParent(_canvas.transform);

                    string spawnText = "+" + _insight.Resources[r].Q;

                    Vector3 panelPosition = new Vector3();
                    if (_insight.Resources[r].R.N.ToLower().Contains("technology"))
                    {
                        reward.GetComponent<Image>().sprite = _resourceTechnology;
                        panelPosition = SingletonMonoBehaviour<TerritoryPanel>.Instance.Technology.transform.position;
                    }
                    else if (_insight.Resources[r].R.N.ToLower().Contains("knowledge"))
                    {
                        reward.GetComponent<Image>().sprite = _resourceKnowledge;
                            panelPosition = SingletonMonoBehaviour<TerritoryPanel>.Instance.Knowledge.transform.position;
                    }
                    else if (_insight.Resources[r].R.N.ToLower().Contains("talent"))
                    {
                        reward.GetComponent<Image>().sprite = _resourceTalent;
                            panelPosition = SingletonMonoBehaviour<TerritoryPanel>.Instance.Talent.transform.position;
                        _nameArray[r].text = LanguageManager.LoadText("General", "Talent");
                    }
                    else if (_insight.Resources[r].R.N.ToLower().Contains("people"))
                    {
                        reward.GetComponent<Image>().sprite = _resourcePeople;
                            panelPosition = SingletonMonoBehaviour<TerritoryPanel>.Instance.People.transform.position;
                        }
                    else if (_insight.Resources[r].R.N.ToLower().Contains("natural"))
                    {
                        reward.GetComponent<Image>().sprite = _resourceNatural;
                            panelPosition = SingletonMonoBehaviour<TerritoryPanel>.Instance.Natural.transform.position;
                        }

                        if (indexPlayer != 0) //is the active opponent player
                        {
                            reward.GetComponent<CardSendResource>().Send(SingletonMonoBehaviour<PlayersCardsManager>.Instance.ListCards[indexPlayer].transform.position, 0, string.Empty + spawnText);
                        }
                        else
                        {
                            reward.GetComponent<CardSendResource>().Send(panelPosition, 3, string.Empty+spawnText);
                        }
                    }
                }

                // In multiplayer, each player in the room gets the amount on their territory,
                // found through the territory id stored for that player, and the territory is
                // saved online. The panel refresh comes 1 second later, plus the 1 second inside
                // ShowValue.
                if (PersistentData.Instance.IsMultiplayer)
                {
                    foreach (ExitGames.Client.Photon.LoadBalancing.Player p in GameMultiplayerClient.Instance.PlayersListInRoom())
                    {
                        string territoryId = GameMultiplayerClient.Instance.GetPlayerTerritory(p.ID);
                        Territory territory = GameManager.Instance.GameMap.GetTerritory(territoryId);
                        foreach (TerritoryResource resources in territory.Resources)
                        {
                            // Matching here is exact on lower-cased names, unlike the substring
                            // test used to pick icons.
                            if (resources.R.N.ToLower() == _insight.Resources[r].R.N.ToLower())
                            {
                                resources.Q += _insight.Resources[r].Q;
                            }
                        }
                        territory.SaveOnlineData();
                    }

                    yield return new WaitForSeconds(1f);
                    CallToShowValue();

                }
                else
                {
                    // Offline, every player in PlayersListOffline gets the amount, CPU players
                    // included. A panel refresh is queued for each matching entry, with no wait
                    // between resources.
                    List<Player> listPlayer = GameManager.Instance.PlayersListOffline;
                    foreach (Player playerIndex in listPlayer)
                    {
                        foreach (TerritoryResource resources in playerIndex.MyTerritory.Resources)
                        {
                            if (resources.R.N.ToLower() == _insight.Resources[r].R.N.ToLower())
                            {
                                resources.Q += _insight.Resources[r].Q;
                                CallToShowValue();
                            }
                        }
                    }
                }
            }
            // The callback runs about 4.1 seconds after the last resource is handled.
            yield return new WaitForSeconds(4f);
            StartCoroutine(NextActionInsight());
        }

        /// <summary>
        /// Waits 10 seconds unless ButtonAction stops this coroutine and starts RewardToPanel
        /// directly.
        /// </summary>
        private IEnumerator WaitRewardToPanel()
        {
            yield return new WaitForSeconds(10f);
            StartCoroutine(RewardToPanel());
        }

        /// <summary>
        /// Only one territory gains: the local player's in multiplayer, or that of the first
        /// non-CPU player in PlayersListOffline offline.
        /// </summary>
        private IEnumerator RewardToPanel()
        {
            _panelTerritory.transform.SetAsLastSibling();
            _buttonClose.SetActive(false);
            for (int r = 0; r < _insight.Resources.Count; r++)
            {

                GameObject reward = Instantiate(_sendResource, _resourceImage[r].transform.position, _resourceImage[r].transform.rotation) as GameObject;
                reward.transform.SetParent(_canvas.transform);

                string spawnText = "+" + _insight.Resources[r].Q;

                if (_insight.Resources[r].R.N.ToLower().Contains("technology"))
                {
                    reward.GetComponent<Image>().sprite = _resourceTechnology;
                    reward.GetComponent<CardSendResource>().Send(SingletonMonoBehaviour<TerritoryPanel>.Instance.Technology.transform.position, 3, string.Empty+spawnText);
                }
                else if (_insight.Resources[r].R.N.ToLower().Contains("knowledge"))
                {
                    reward.GetComponent<Image>().sprite = _resourceKnowledge;
                    reward.GetComponent<CardSendResource>().Send(SingletonMonoBehaviour<TerritoryPanel>.Instance.Knowledge.transform.position, 3, string.Empty+spawnText);
                }
                else if (_insight.Resources[r].R.N.ToLower().Contains("talent"))
                {
                    reward.GetComponent<Image>().sprite = _resourceTalent;
                    reward.GetComponent<CardSendResource>().Send(SingletonMonoBehaviour<TerritoryPanel>.Instance.Talent.transform.position, 3, string.Empty+spawnText);
                }
                else if (_insight.Resources[r].R.N.ToLower().Contains("people"))
                {
                    reward.GetComponent<Image>().sprite = _resourcePeople;
                    reward.GetComponent<CardSendResource>().Send(SingletonMonoBehaviour<TerritoryPanel>.Instance.People.transform.position, 3, string.Empty+spawnText);
                }
                else if (_insight.Resources[r].R.N.ToLower().Contains("natural"))
                {
                    reward.GetComponent<Image>().sprite = _resourceNatural;
                    reward.GetComponent<CardSendResource>().Send(SingletonMonoBehaviour<TerritoryPanel>.Instance.Natural.transform.position, 3, string.Empty+spawnText);
                }
                // Online, only the first entry with the same name is increased, and then the
                // territory is saved.
                if (PersistentData.Instance.IsMultiplayer)
                {
                    foreach (TerritoryResource resources in GameManager.Instance.LocalPlayer.MyTerritory.Resources)
                    {
                        if (resources.R.N.ToLower() == _insight.Resources[r].R.N.ToLower())
                        {
                            resources.Q += _insight.Resources[r].Q;
                            break;
                        }
                    }
                    GameManager.Instance.LocalPlayer.MyTerritory.SaveOnlineData();

                }
                else
                {
                    // Offline, every matching entry of the first human player is increased. The
                    // loop then stops, so later players are untouched.
                    foreach (var item in GameManager.Instance.PlayersListOffline)
                    {
                        if (item.IsCPU == false)
                        {
                            foreach (TerritoryResource resources in item.MyTerritory.Resources)
                            {
                                if (resources.R.N.ToLower() == _insight.Resources[r].R.N.ToLower())
                                {
                                    resources.Q += _insight.Resources[r].Q;
                                }
                            }
                            break;
                        }

                    }


                }
                // Each resource takes 1 second and the callback follows 2.1 seconds after the last
                // one. Three resources therefore finish about 5.1 seconds after this coroutine
                // starts.
                CallToShowValue();
                yield return new WaitForSeconds(1f);
            }

            yield return new WaitForSeconds(2f);

            StartCoroutine(NextActionInsight());
        }

        /// <summary>
        /// Skips the delay by stopping pending coroutines and starting the reward at once. For
        /// ALLTERRITORIES this restarts that flow from its first resource.
        /// </summary>
        public void ButtonAction()
        {
            StopAllCoroutines();
            _buttonClose.SetActive(false);

            switch (_insight.RewardType)
            {
                case InsightCard.InsightTypeReward.TERRITORYPANEL:
                    StartCoroutine(RewardToPanel());
                    break;
                case InsightCard.InsightTypeReward.ALLPLAYERS:
                    RewardToAllPlayers();
                    break;
                case InsightCard.InsightTypeReward.ALLTERRITORIES:
                    RewardToAllTerritories();
                    break;
            }
        }

        /// <summary>
        /// Hides the close button and every resource icon. Because SetIsightCard only turns icons
        /// on, this is what clears the icons a previous card left visible.
        /// </summary>
        public void Reset()
        {
            _buttonClose.SetActive(false);
            foreach (Image icon in _resourceImage)
            {
                icon.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Panel values refresh one second after the call. Each call starts its own delayed
        /// refresh.
        /// </summary>
        private void CallToShowValue()
        {
            StartCoroutine(ShowValue());
        }

        private IEnumerator ShowValue()
        {
            yield return new WaitForSeconds(1f);
            SingletonMonoBehaviour<TerritoryPanel>.Instance.SetTerritoryPanelValues();
        }

        /// <summary>
        /// This is the last step of every flow. After 0.1 seconds it hides the close button, runs
        /// the stored callback, and clears it.
        /// </summary>
        private IEnumerator NextActionInsight()
        {
            yield return new WaitForSeconds(0.1f);
            _buttonClose.SetActive(false);

            if (_action != null)
                _action();
            _action = null;
        }

        private IEnumerator NextAction(UnityAction action)
        {
            yield return new WaitForSeconds(0.1f);
            _buttonClose.SetActive(false);

            if (action != null)
                action();
            action = null;
        }
    }

}
