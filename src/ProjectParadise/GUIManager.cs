/*
 * Drives the in-game HUD and GUI windows: the top player-info bar, the turn timer label, chat and
 * game log, the offer and make-offer windows, the exchange and card-selection screens, and a few
 * buttons that depend on the tutorial. Other code reaches it through the singleton instance and
 * calls thin wrappers that forward to the serialized screen objects. CloseAll is the common reset:
 * every card-selection opener calls it first, and the countdown calls MinimizeAllCards on
 * CardsOffManager when it reaches zero, which ends in CloseAll. In multiplayer the game log is
 * reloaded from GameMultiplayerClient and written back around each new message, so the local view
 * and the client's copy stay the same.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TelvaVik;

namespace ProjectParadise
{
    // Management of all GUI windows
    public class GUIManager : SingletonMonoBehaviour<GUIManager>
    {
        [SerializeField]
        private PlayerInfoScreen _playerInfoScreen;
        [SerializeField]
        private OfferWindow _offerWindow;
        [SerializeField]
        private WorldScreen _worldScreen;
        [SerializeField]
        private Transform _receivedOffersGrid;
        [SerializeField]
        private MakeOfferScreen _makeOfferScreen;
        [SerializeField]
        private SelectCardScreen _selectCardScreen;
        [SerializeField]
        private ExchangeScreen _exchangeScreen;
        [SerializeField]
        private GameObject _gamePlayUI;
        [SerializeField]
        private GameObject _buttonWorldResources;
        [SerializeField]
        private GameObject _handShakeMessage;
        /// <summary>
        /// Objects switched on and off together by ShowGamePlayUIChooseTerritory and
        /// HideGamePlayUIChooseTerritory.
        /// </summary>
        [SerializeField]
        private List<GameObject> _listObjects;

        /// <summary>
        /// Last whole second shown in plain-seconds countdown mode. It starts at 0, so a first
        /// update of 0 seconds counts as unchanged and does not trigger the zero-time handling.
        /// </summary>
        private int _lastSecond;

        /// <summary>
        /// During the tutorial the end-turn, chat and world-resources buttons are hidden. The top
        /// bar always starts closed until ShowTopBar is called.
        /// </summary>
        private void Start()
        {
            GameManager.Instance.ButtonEndTurn.SetActive(!SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial);
            GameManager.Instance.ButtonChat.SetActive(!SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial);
            _buttonWorldResources.SetActive(!SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial);
            SingletonMonoBehaviour<GUIManager>.Instance.CloseTopBar();
        }

        public void ShowTopBar()
        {
            _playerInfoScreen.window.SetActive(true);
        }

        public void CloseTopBar()
        {
            _playerInfoScreen.window.SetActive(false);
        }

        /// <summary>
        /// World-space position of the gold label, read from its transform.
        /// </summary>
        public Vector3 GoldPosition
        {
            get { return _playerInfoScreen.goldText.transform.position; }
        }

        public void PlayerInfoScreenSetAsLastSibling()
        {
            _playerInfoScreen.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Uses activeSelf, so it reports the panel's own flag even when a parent object is
        /// inactive.
        /// </summary>
        public bool IsSelectCardScreenOpen
        {
            get
            {
                return _selectCardScreen.panel.activeSelf;
            }
        }

        /// <summary>
        /// Single-player games return here, so the local log is never replaced.
        /// </summary>
        public void LoadGameLog()
        {
            if (!SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
                return;

            string gameLog = GameMultiplayerClient.Instance.GetGameLog();
            _worldScreen.gameLog.SetData(gameLog);
        }

        public void SaveGameLog()
        {
            if (!SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
                return;

            GameMultiplayerClient.Instance.SetGameLog(_worldScreen.gameLog.GetData());
        }

        public void LoadGameChat()
        {
            _worldScreen.chat.Load();
        }

        public void CloseChat()
        {
            _worldScreen.chat.Close();
        }

        public void AddChatMessage(string message)
        {
            _worldScreen.chat.AddMessage(message);
        }

        /// <summary>
        /// Does nothing while the chat window is visible, since the player already sees the
        /// message. Otherwise it plays a sound, switches on the chat button's first child and
        /// punches the button's scale by 1.05 on each axis over 2 seconds.
        /// </summary>
        public void NewChatMessage()
        {
            if (_worldScreen.chat.gameObject.activeSelf)
                return;

            AudioController.Play("0024_ui_selection_02");
            GameManager.Instance.ButtonChat.transform.GetChild(0).gameObject.SetActive(true);
            Hashtable hash = new Hashtable();
            hash.Add("x", 1.05f);
            hash.Add("y", 1.05f);
            hash.Add("z", 1.05f);
            hash.Add("time", 2);
            iTween.PunchScale(GameManager.Instance.ButtonChat, hash);
        }

        /// <summary>
        /// Formats the turn timer in one of three modes chosen by the flags, and showHour takes
        /// priority over showMinutes. The int cast truncates fractions, so 59.9 shows as 59.
        /// </summary>
        public void UpdateTime(float timeInSeconds, bool showHour = false, bool showMinutes = true)
        {
            if (showHour)
            {
                // Example: 3725.9 becomes 3725. That gives 1 hour; 3725 % 3600 = 125, then 125 /
                // 60 = 2 minutes; and 5 seconds. The label shows "01:02:05".
                int hours =  (int)(timeInSeconds) / 3600;
                int minutes = (int)(timeInSeconds) % 3600 / 60;
                int seconds = (int)(timeInSeconds) % 60;

                _playerInfoScreen.turnTimeLabel.text = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
            }
            else if (showMinutes)
            {
                // Minutes are not capped: 125 seconds shows as "02:05", and 6000 seconds shows as
                // "100:00".
                int minutes = (int)(timeInSeconds) / 60;
                int seconds = (int)(timeInSeconds) % 60;

                _playerInfoScreen.turnTimeLabel.text = string.Format("{0:00}:{1:00}", minutes, seconds);
            }
            else
            {
                // Plain-seconds mode works as a final countdown. The punch animation and sound run
                // only on the first call of each new whole second, so calling this every frame
                // gives one effect per second.
                int seconds = (int)(timeInSeconds);
                if (seconds != _lastSecond)
                {
                    _playerInfoScreen.turnTimeLabel.text = string.Format("{0:00}", seconds);
                    iTween.PunchScale(_playerInfoScreen.turnTimeLabel.gameObject, new Vector3(6f, 6f, 1f), 0.8f);
                    AudioController.Play("0024_ui_selection_02");

                    // Reached when the shown value first changes to 0 or below. It minimizes every
                    // card and, through CardsOffManager, also closes the offer and exchange
                    // windows.
                    if (seconds <= 0)
                    {
                        CardsOffManager.Instance.MinimizeAllCards();
                    }
                }
                else
                {
                    // The second is the same as on the last call, so the text is rewritten without
                    // effects.
                    _playerInfoScreen.turnTimeLabel.text = string.Format("{0:00}", seconds);
                }

                _lastSecond = seconds;
            }
        }

        public void UpdateTurnInfo(int round, int maxRound)
        {
            _playerInfoScreen.turnInfoLabel.text = round + "/" + maxRound;
        }

        public void SetPlayerName(string name)
        {
            _playerInfoScreen.playerNameText.text = name;
        }

        public void SetGold(int gold)
        {
            _playerInfoScreen.goldText.text = gold + string.Empty;
        }

        public void SetPlayerLevel(int level)
        {
            _playerInfoScreen.levelText.text = string.Empty + level;
        }

        /// <summary>
        /// Float division gives the fill ratio: 30 of 120 XP fills 0.25. An xpToLevelUp of 0 yields
        /// NaN or infinity instead of an exception.
        /// </summary>
        public void UpdateXpBar(int xp, int xpToLevelUp)
        {
            _playerInfoScreen.playerXpBar.fillAmount = (float)xp / (float)xpToLevelUp;
            _playerInfoScreen.xpText.text = xp + "/" + xpToLevelUp;
        }

        public void SetPlayerPicture(Sprite pic)
        {
        }

        /// <summary>
        /// Reloads the log first, so in multiplayer the new message lands on top of the client's
        /// latest stored log, then writes the result back. In single player both calls return at
        /// once and only the local log changes.
        /// </summary>
        public void AddGameLogMessage(string xmlPath, params object[] param)
        {
            LoadGameLog();
            _worldScreen.gameLog.AddMessage(xmlPath, param);
            SaveGameLog();
        }

        public void OpenOffer(Offer offer, Sprite offerStateSprite)
        {
            // Moving the grid's parent to the last sibling draws the offer above the other UI
            // under the same parent before the window is filled in.
            _receivedOffersGrid.parent.SetAsLastSibling();
            _receivedOffersGrid.gameObject.SetActive(true);
            _offerWindow.Init(offer, offerStateSprite);
        }

        public void OpenOffer(OfferOnline offer, Sprite offerStateSprite)
        {
            _receivedOffersGrid.parent.SetAsLastSibling();
            _receivedOffersGrid.gameObject.SetActive(true);
            _offerWindow.InitOnline(offer, offerStateSprite);
        }

        public void CloseOfferWindow()
        {
            _receivedOffersGrid.gameObject.SetActive(false);
        }

        public void SetPlayerInfo(Sprite pic, string name, int level, int xp, int xpToLevelUp)
        {
            SetPlayerPicture(pic);
            SetPlayerLevel(level);
            SetPlayerName(name);
            UpdateXpBar(xp, xpToLevelUp);
        }

        public void SetPlayerInfo(string name, int level, int xp, int xpToLevelUp)
        {
            SetPlayerLevel(level);
            SetPlayerName(name);
            UpdateXpBar(xp, xpToLevelUp);
        }

        public void OpenCustomOfferScreen(Offer offer)
        {
            _makeOfferScreen.Open(offer, false);
        }

        /// <summary>
        /// Looks up the business cards of both the sending and the receiving player by alias and
        /// loads their online data before opening the make-offer screen. This overload always opens
        /// it in non-negotiating mode.
        /// </summary>
        public void OpenCustomOfferScreenOnline(OfferOnline offer)
        {
            string businessCardAlias = GameMultiplayerClient.Instance.GetPlayerBusinessCard(offer.FromPlayerId);
            BusinessCard businessCard = GameManager.Instance.BusinessDeck.GetCard(businessCardAlias) as BusinessCard;
            businessCard.LoadOnlineData();

            string territoryAlias = GameMultiplayerClient.Instance.GetPlayerTerritory(offer.FromPlayerId);
            Territory territory = GameManager.Instance.GameMap.GetTerritory(territoryAlias);

            businessCardAlias = GameMultiplayerClient.Instance.GetPlayerBusinessCard(offer.ToPlayerId);
            businessCard = GameManager.Instance.BusinessDeck.GetCard(businessCardAlias) as BusinessCard;
            businessCard.LoadOnlineData();

            territoryAlias = GameMultiplayerClient.Instance.GetPlayerTerritory(offer.ToPlayerId);
            Territory territoryTo = GameManager.Instance.GameMap.GetTerritory(territoryAlias);

            _makeOfferScreen.OpenOnline(offer, false);
        }

        /// <summary>
        /// Does the same preparation as the one-argument online overload, then passes the negotiate
        /// flag through.
        /// </summary>
        public void OpenCustomOfferScreenOnline(OfferOnline offer, bool negotiate)
        {
            string businessCardAlias = GameMultiplayerClient.Instance.GetPlayerBusinessCard(offer.FromPlayerId);
            BusinessCard businessCard = GameManager.Instance.BusinessDeck.GetCard(businessCardAlias) as BusinessCard;
            businessCard.LoadOnlineData();

            string territoryAlias = GameMultiplayerClient.Instance.GetPlayerTerritory(offer.FromPlayerId);
            Territory territory = GameManager.Instance.GameMap.GetTerritory(territoryAlias);

            businessCardAlias = GameMultiplayerClient.Instance.GetPlayerBusinessCard(offer.ToPlayerId);
            businessCard = GameManager.Instance.BusinessDeck.GetCard(businessCardAlias) as BusinessCard;
            businessCard.LoadOnlineData();

            _makeOfferScreen.OpenOnline(offer, negotiate);
        }

        /// <summary>
        /// Unlike the one-argument offline overload, this raises the make-offer screen to the top
        /// of its siblings before opening it.
        /// </summary>
        public void OpenCustomOfferScreen(Offer offer, bool negotiate)
        {
            _makeOfferScreen.transform.SetAsLastSibling();
            _makeOfferScreen.Open(offer, negotiate);
        }

        public void CloseMakeOfferScreen()
        {
            _makeOfferScreen.Close();
        }

        /// <summary>
        /// Deselects any territory by passing null, then closes the make-offer, received-offers and
        /// exchange windows. The card-selection screen, chat and top bar stay as they are.
        /// </summary>
        public void CloseAll()
        {
            GameManager.Instance.SelectTerritory(null);
            _makeOfferScreen.Close();
            _receivedOffersGrid.gameObject.SetActive(false);
            _exchangeScreen.Close();
        }

        /// <summary>
        /// Each card-selection opener closes the other windows first, so none stays open alongside
        /// the selection screen. The action is handed on to the selection screen.
        /// </summary>
        public void OpenSelectBusinessCardScreen(Player p, UnityAction action)
        {
            CloseAll();
            _selectCardScreen.OpenSelectBusinessCard(p, action);
        }

        public void OpenSelectInsightCardScreen(Player p, UnityAction action)
        {
            CloseAll();
            _selectCardScreen.OpenSelectInsightCard(p, action);
        }

        public void OpenSelectChallengeCardScreen(Player p, UnityAction action)
        {
            CloseAll();
            _selectCardScreen.SelectChallengeCard(p, action);
        }

        public void OpenSelectBusinessCardScreenOnline(Player p, UnityAction action)
        {
            CloseAll();
            _selectCardScreen.SelectBusinessCardInGameOnline(p, action);
        }

        public MakeOfferScreen MakeOfferWindow
        {
            get { return _makeOfferScreen; }
        }

        public SelectCardScreen SelectCardWindow
        {
            get { return _selectCardScreen; }
        }

        public Transform PlayerInfoScreen
        {
            get { return _playerInfoScreen.transform; }
        }

        public Transform WorldScreen
        {
            get { return _worldScreen.transform; }
        }

        public void InitBusinessCardButton(UnityAction action)
        {
            _worldScreen.businessCardButton.onClick.AddListener(action);
        }

        public void OpenExchangeScreen(Territory playerTerritory, Territory selectedTerritory)
        {
            _exchangeScreen.Open(playerTerritory, selectedTerritory);
        }

        /// <summary>
        /// Keeps the tutorial rule from Start: the world-resources button cannot be shown while the
        /// tutorial runs, though hiding it always works.
        /// </summary>
        public void ShowButtonGlobalView()
        {
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
                return;

            _buttonWorldResources.SetActive(true);
        }

        public void HideButtonGlobalView()
        {
            _buttonWorldResources.SetActive(false);
        }

        /// <summary>
        /// Turns on the gameplay UI and hides the handshake message in the same step.
        /// </summary>
        public void ShowGamePlayUI()
        {
            _gamePlayUI.SetActive(true);
            _handShakeMessage.SetActive(false);
        }

        public void ShowGamePlayUIChooseTerritory()
        {
            foreach (GameObject item in _listObjects)
            {
                item.SetActive(true);
            }
        }

        public void HideGamePlayUIChooseTerritory()
        {
            foreach (GameObject item in _listObjects)
            {
                item.SetActive(false);
            }
        }
    }
}
