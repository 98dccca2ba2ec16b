/*
 * Represents one participant in a turn-based trading and business board game, either a human or a
 * CPU (the PlayerCPU subclass). It holds the player's talent, gold, XP, territory, business and
 * challenge cards, and the offers the player has received. There are two parallel paths: offline
 * and tutorial play works with Offer objects and Player references, while multiplayer works with
 * OfferOnline records and integer player ids, and keeps shared state in GameMultiplayerClient.
 * Accepting an offer runs a chain of callbacks: checks, value transfer, resource animations in
 * both directions, then CheckBusinessCompleted. A completed business starts a longer chain through
 * dice, insight card, territory choice, level-up and ContinueGame, and online each stage is
 * recorded with SetPlayerCompletedBusinessState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon.LoadBalancing;
using Facebook.Unity;
using Prime31;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using LanteNo;
using SimpleJSON;

namespace ProjectParadise
{
    /// <summary>
    /// Shared base for human players and PlayerCPU. Many methods branch on IsCPU, which is only set
    /// in Start, so those branches treat the player as human until Unity has called Start.
    /// </summary>
    public class Player : BaseGameEntity
    {
        /// <summary>
        /// Offers received in offline and tutorial play. Entries can be null, because MakeNoOffer
        /// sends null through ReceiveOffer, so every loop over this list skips null entries.
        /// </summary>
        protected List<Offer> _receivedOffers;
        /// <summary>
        /// Local copy of the offers the multiplayer room holds for this player. It is rebuilt from
        /// GameMultiplayerClient at turn start, by ResetOffersListOnline and by
        /// CheckOffersListOnline. Entries are matched by FromPlayerId everywhere.
        /// </summary>
        protected List<OfferOnline> _receivedOffersOnline;
        /// <summary>
        /// Used only by Init, which serializes this freshly created empty list into the room on a
        /// first join.
        /// </summary>
        protected List<OfferOnline> _acceptedOffersOnline;
        protected Territory _territory;
        protected BusinessCard _myBusinessCard;
        protected ChallengeCard _myChallengeCard;
        /// <summary>
        /// Offline play keeps completed cards as objects, and their counts feed GetTotalPoints. The
        /// online lists below keep only card ids, because they are serialized to strings in the
        /// room state.
        /// </summary>
        protected List<BusinessCard> _completedBusinessCards;
        protected List<ChallengeCard> _completedChallengeCards;
        protected List<string> _completedBusinessCardsOnline;
        protected List<string> _completedChallengeCardsOnline;
        /// <summary>
        /// Hard currency. It stays 0 for CPUs, since AddGold returns early for them.
        /// </summary>
        protected int _gold;
        /// <summary>
        /// Set in the Unity inspector. Only humans call _xp.Init, and ApplyCompletedBusinessValues
        /// checks it for null before use.
        /// </summary>
        [SerializeField]
        protected PlayerXp _xp;
        /// <summary>
        /// The offer being accepted. It must stay set for the whole accept chain
        /// (AcceptPendingOffer, ReceiveResources, SendResources, CheckBusinessCompleted), because
        /// those methods read it instead of taking a parameter. ContinueGame clears the offline
        /// one.
        /// </summary>
        protected Offer _pendingOffer;
        protected OfferOnline _pendingOfferOnline;
        protected int _talent;
        protected int _turnNumber;
        /// <summary>
        /// Number of completed businesses whose territory was sustainable when the back-territory
        /// screen ran. It scales the final score in GetTotalPoints and is mirrored into the room
        /// online.
        /// </summary>
        protected int _sustainableTerritories;
        private string _color;
        private int _numberofTurnsWithoutCompleteBusiness;
        private bool _completedBusiness;
        /// <summary>
        /// Read through RejectedGoodOffer, which resets it, so each true value is reported once.
        /// </summary>
        private bool _rejectedGoodOffer;
        private AvatarInfo _avatar;
        /// <summary>
        /// Set when this player accepts an online offer. CheckBusinessCompleted then sends the
        /// acceptance notice to the offering player once, after the resource animations, and clears
        /// it. StartTurnOnline also clears it.
        /// </summary>
        private bool _offerAccepted;

        /// <summary>
        /// Whether the territory was sustainable when it was taken. GetCompletedBusinessState and
        /// SelectNewTeritory compare it with the territory's current state to tell whether a
        /// business changed it.
        /// </summary>
        private bool _getTerritorySustainable;
        /// <summary>
        /// Makes sure the common-challenge reward is offered once. GotCommonChallengeReward sets
        /// it, and in multiplayer it is also stored in, and reloaded from, the room.
        /// </summary>
        private bool _gotCommonChallengeReward;

        /// <summary>
        /// True from the moment an offer is accepted until CheckBusinessCompleted runs, which
        /// covers the time the resource animations play.
        /// </summary>
        private bool _acceptedOfferResourcesExchange;

        public string Name { get; protected set; }
        public int Talent
        {
            get { return _talent; }
            // Negative values are clamped to 0. Unlike AddTalent, this setter neither syncs to the
            // room nor refreshes the talent UI.
            set { 
				_talent = value;
				if (_talent < 0) {
                    _talent = 0;
                }
			}
        }
        public Territory MyTerritory
        {
            get { return _territory; }
            set
            {
				// Clears the owner reference on the territory being replaced. Setting the new
				// territory's owner is left to the caller.
				if (_territory != null)
				{
					_territory.TerrytoryOwner = null;
				}
                _territory = value;
                // Only a human's territory panel is refreshed. The null check covers the time
                // before the panel singleton exists.
                if (!IsCPU && TerritoryPanel.Instance != null)
                {
                    TerritoryPanel.Instance.SetTerritoryPanelValues();
                }
            }
        }

        public AvatarInfo Avatar
        {
            get { return _avatar; }
        }

        public BusinessCard MyBusinessCard
        {
            get { return _myBusinessCard; }
        }

        public ChallengeCard MyChallengeCard
        {
            get { return _myChallengeCard; }
        }

        public List<BusinessCard> CompletedBusiness
        {
            get { return _completedBusinessCards; }
        }
		public List<ChallengeCard> CompletedChallenges
		{
			get { return _completedChallengeCards; }
		}

        public List<string> CompletedBusinessOnline
        {
            get { 
                // Reloads from the room on every read and replaces the local list. Any ids added
                // locally but not yet written with SaveCompletedBusiness are lost by a read.
                LoadCompletedBusiness();
                return _completedBusinessCardsOnline; 
            }
        }
        public List<string> CompletedChallengesOnline
        {
            get 
            { 
                // Same reload-on-read behaviour as CompletedBusinessOnline, for challenge ids and
                // SaveCompletedChallenges.
                LoadCompletedChallenges();
                return _completedChallengeCardsOnline; 
            }
        }
        public int Gold { get { return _gold; } }
        public int TurnNumber { get { return _turnNumber; } }
        /// <summary>
        /// Reference equality with GameManager's turn owner. The multiplayer code paths use
        /// GameMultiplayerClient.IsLocalPlayerTurn instead.
        /// </summary>
        public bool IsMyTurn { get { return this == GameManager.Instance.PlayerTurn; } }

        public bool IsCPU { get; protected set; }
        public string Id { get; protected set; }
		public Sprite Picture { get; protected set; }
        public string Color
        {
            get { return _color; }
            set { _color = value; }
        }
        public string NameColored
        {
            // Rich-text color tag built around the name. _color is a hex string without '#': color
            // "FF0000" and name "Ana" give <color=#FF0000>Ana</color>.
            get { return "<color=#" + _color + ">" + Name + "</color>"; }
        }
        public int Level { get { return _xp.Level; } }
        public int SustainableTerritories {get{return _sustainableTerritories;}}
        /// <summary>
        /// Read-once: returns the flag and resets it, so a second read in a row returns false.
        /// </summary>
        public bool RejectedGoodOffer { get { bool rejected = _rejectedGoodOffer; _rejectedGoodOffer = false; return rejected; } }
        public bool AcceptedOfferResourcesExchange { get { return _acceptedOfferResourcesExchange; } }

        /// <summary>
        /// Set by the offline branch of BusinessCompleted and reset at the start of each StartTurn.
        /// </summary>
        public bool AlreadyCompletedBusinessThisTurn { get; protected set; }

        protected void Start()
        {
            // Depends on the runtime type, so a PlayerCPU component reports true once Start has
            // run.
            IsCPU = this is PlayerCPU;
        }

        public void Init()
        {
            // A CPU gets a fresh business card at once. DrawChallengeCard returns early for CPUs,
            // so no challenge card is drawn for them.
            if (IsCPU)
            {
                _gold = 0;
                gameObject.name = "CPU (" + Name + ")";
                DrawBusinessCard();
                DrawChallengeCard();
            }
            else
            {
                // Humans initialise XP, take gold from the Database hard-currency store, and show
                // it in the GUI.
                _xp.Init();
                _gold = Database.Instance.GetHardCurrency();
                GUIManager.Instance.SetGold(_gold);
                gameObject.name = "Player (" + Name + ")";
            }
            // The offer and completed-business lists are recreated on every Init, which drops
            // earlier entries. The completed-challenge lists are created only if they are missing,
            // so they survive a repeated Init.
            _sustainableTerritories = 0;
            _receivedOffers = new List<Offer>();
            _receivedOffersOnline = new List<OfferOnline>();
            _completedBusinessCards = new List<BusinessCard>();
            _completedBusinessCardsOnline = new List<string>();
            _acceptedOffersOnline = new List<OfferOnline>();
			if (_completedChallengeCards == null)
			{
				_completedChallengeCards = new List<ChallengeCard>();
			}
            if (_completedChallengeCardsOnline == null)
            {
                _completedChallengeCardsOnline = new List<string>();
            }
            // Online, the avatar, common-challenge flag, name, color, territory, talent and
            // completed-business list come from the room, keyed by LocalPlayerId. This overrides
            // the name and color passed to Setup.
            if (PersistentData.Instance.IsMultiplayer)
            {
                if (_avatar == null)
                {
                    _avatar = ServerSideManager.Instance.GetAvatar(GameMultiplayerClient.Instance.GetPlayerAvatarId(GameMultiplayerClient.Instance.LocalPlayerId));
                }
                _gotCommonChallengeReward = GameMultiplayerClient.Instance.GetLocalPlayerGotCommonChallenge();
                // Publishes the local level to the room so other clients can read it.
                GameMultiplayerClient.Instance.SetLocalPlayerLevel(_xp.Level);
                Name = PersistentData.Instance.PlayerName;
                _color = GameManager.Instance.GetPlayerColorOnline(GameMultiplayerClient.Instance.LocalPlayerId);
                LoadOnlineTerritory();
                LoadTalent();
                LoadCompletedBusiness();

                // Only a first join seeds the room with the (empty) accepted-offer list. A rejoin
                // keeps the entry already stored there.
                if (!GameMultiplayerClient.Instance.Rejoined)
                {
                    string list = Utils.SerializeClass<List<OfferOnline>>(_acceptedOffersOnline);
                    GameMultiplayerClient.Instance.SetLocalPlayerAcceptedOfferList(list);
                }
                // Assigning through MyTerritory, rather than the field, also refreshes the
                // territory panel.
                if (_territory == null)
                {
                    
                    string id = GameMultiplayerClient.Instance.GetPlayerTerritory(GameMultiplayerClient.Instance.LocalPlayerId);
                    if (!string.IsNullOrEmpty(id))
                    {
                        MyTerritory = GameManager.Instance.GameMap.GetTerritory(id);
                    }
                }
                // An existing business card is re-initialised against the local player id so that
                // it uses the room's data.
                if (_myBusinessCard != null)
                {
                    _myBusinessCard.InitOnline(GameMultiplayerClient.Instance.LocalPlayerId);
                }

                // Online, the sustainability baseline is read back from the room instead of from
                // the territory's current state.
                _getTerritorySustainable = GameMultiplayerClient.Instance.LocalPlayerGetTerritorySustainable();
            }
            else
            {
                if (_myBusinessCard != null)
                {
                    _myBusinessCard.Init(this);
                }
                _gotCommonChallengeReward = false;
                // Offline, the baseline is the territory's state at Init, so _territory must
                // already be assigned before Init runs.
                _getTerritorySustainable = _territory.IsSustainable;
            }
        }
        
        /// <summary>
        /// Copies identity and starting values only. Lists and cards are untouched, so Init is
        /// still needed afterwards.
        /// </summary>
        public void Setup(Sprite pic, string id, string name, int turn, int talent, string color, AvatarInfo avatar)
        {
            Picture = pic;
            Id = id;
            Name = name;
            _turnNumber = turn;
            _talent = talent;
            _color = color;
            _avatar = avatar;
        }
        /// <summary>
        /// Same as the overload above, but leaves Picture unchanged.
        /// </summary>
        public void Setup(string id, string name, int turn, int talent, string color, AvatarInfo avatar)
        {
            Id = id;
            Name = name;
            _turnNumber = turn;
            _talent = talent;
            _color = color;
            _avatar = avatar;
        }

        /// <summary>
        /// Lazy loader that does nothing if a card is already held, outside multiplayer, or when
        /// the room has no card id. Otherwise it uses the card returned by the deck as is, without
        /// the Clone step that DrawBusinessCard and DrawBusinessCardOnline perform, and loads its
        /// online data into it.
        /// </summary>
        public void LoadOnlineBusinessCard()
        {
            if (_myBusinessCard != null)
            {
                return;
            }
            if (!PersistentData.Instance.IsMultiplayer)
            {
                return;
            }
            string id = GameMultiplayerClient.Instance.GetPlayerBusinessCard(GameMultiplayerClient.Instance.LocalPlayerId);
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            _myBusinessCard = (BusinessCard)GameManager.Instance.BusinessDeck.GetCard(id);
            _myBusinessCard.LoadOnlineData();

        }

        /// <summary>
        /// Lazy loader with the same guards as LoadOnlineBusinessCard. It assigns the field
        /// directly, so the territory panel is not refreshed.
        /// </summary>
        public void LoadOnlineTerritory()
        {
            if (_territory != null)
            {
                return;
            }
            if (!PersistentData.Instance.IsMultiplayer)
            {
                return;
            }
            string id = GameMultiplayerClient.Instance.GetPlayerTerritory(GameMultiplayerClient.Instance.LocalPlayerId);
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            _territory = GameManager.Instance.GameMap.GetTerritory(id);
        }
        
        /// <summary>
        /// Lazy loader with the same guards. Unlike the business card, no online data is loaded
        /// into the challenge card.
        /// </summary>
        public void LoadOnlineChallengeCard()
        {
            if (_myChallengeCard != null)
            {
                return;
            }
            if (!PersistentData.Instance.IsMultiplayer)
            {
                return;
            }
            string id = GameMultiplayerClient.Instance.GetPlayerChallengeCard(GameMultiplayerClient.Instance.LocalPlayerId);
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            _myChallengeCard = (ChallengeCard)GameManager.Instance.ChallengeDeck.GetCard(id);

        }

        /// <summary>
        /// Replaces the local id list with the room's serialized list. If the room has no list
        /// (null), the result is an empty list. There is no multiplayer check here, and the
        /// CompletedBusinessOnline getter calls it on every read.
        /// </summary>
        public void LoadCompletedBusiness()
        {
            string completedList = GameMultiplayerClient.Instance.GetLocalPlayerCompletedBusinessList();
            _completedBusinessCardsOnline = new List<string>();
            if (completedList != null)
            {
                _completedBusinessCardsOnline = Utils.DeserializeClass < List<string> >(completedList);
            }
        }

        /// <summary>
        /// Writes the whole list back as one serialized string. Any local Add must be followed by
        /// this before the next LoadCompletedBusiness, which would otherwise overwrite the
        /// addition.
        /// </summary>
        public void SaveCompletedBusiness()
        {
            GameMultiplayerClient.Instance.SetLocalPlayerCompletedBusinessList(Utils.SerializeClass<List<string>>(_completedBusinessCardsOnline));
        }

        /// <summary>
        /// Challenge counterpart of LoadCompletedBusiness: room list or empty list, replacing the
        /// local one.
        /// </summary>
        public void LoadCompletedChallenges()
        {
            string completedList = GameMultiplayerClient.Instance.GetLocalPlayerCompletedChallengeList();
            _completedChallengeCardsOnline = new List<string>();
            if (completedList != null)
            {
                _completedChallengeCardsOnline = Utils.DeserializeClass < List<string> >(completedList);
            }
        }

        /// <summary>
        /// Writes the whole completed-challenge id list back to the room.
        /// </summary>
        public void SaveCompletedChallenges()
        {
            GameMultiplayerClient.Instance.SetLocalPlayerCompletedChallengeList(Utils.SerializeClass<List<string>>(_completedChallengeCardsOnline));
        }

        public void TutorialCheckOffers()
        {
            PlayersCardsManager.Instance.CheckOfferListTutorial(_receivedOffers);    
        }

        /// <summary>
        /// Stores the offer even when it is null (the "no offer" from MakeNoOffer). A CPU then
        /// analyses its list through an ANALYZE_ALL_OFFERS message carrying its own ID. A human's
        /// offer buttons are refreshed, except in the tutorial, which has its own check.
        /// </summary>
        public void ReceiveOffer(Offer offer)
        {
            _receivedOffers.Add(offer);
            if (IsCPU)
            {
                if (offer != null)
                {
                    LanteNo.MessageDispatcher.Instance().DispatchMessage(0, -1, this.ID, MessageType.ANALYZE_ALL_OFFERS, null);
                }
                else
                {
                    LanteNo.MessageDispatcher.Instance().DispatchMessage(0, -1, this.ID, MessageType.ANALYZE_ALL_OFFERS, null);
                }
            }
            else
            {
                if (!PersistentData.Instance.IsTutorial)
                {
                    PlayersCardsManager.Instance.CheckOfferList(_receivedOffers);
                }
            }
        }
        /// <summary>
        /// Humans refresh the offer panel only on their own turn. CPUs are asked to re-check their
        /// list through a CHECK_OFFER_LIST message.
        /// </summary>
        public void RemoveOffer(Offer offer)
        {
            _receivedOffers.Remove(offer);
            if (!IsCPU)
            {
                if (IsMyTurn)
                {
                    PlayersCardsManager.Instance.CheckOfferList(_receivedOffers);
                }
            }
            else
            {
                LanteNo.MessageDispatcher.Instance().DispatchMessage(0, -1, this.ID, MessageType.CHECK_OFFER_LIST, null);
            }
        }

        /// <summary>
        /// Offers are identified by their sender's id, both in the room and locally. A null offer
        /// does nothing.
        /// </summary>
        public void RemoveOfferOnline(OfferOnline offer)
        {
            if (offer == null)
            {
                return;
            }
            GameMultiplayerClient.Instance.LocalPlayerRemoveOffer(offer.FromPlayerId);
            // Only the first offer from the same sender is removed. The break must follow the
            // Remove, because continuing to enumerate a List<T> after modifying it throws
            // InvalidOperationException.
            foreach (var receivedOffer in _receivedOffersOnline)
            {
                if (offer.FromPlayerId == receivedOffer.FromPlayerId)
                {
                    _receivedOffersOnline.Remove(receivedOffer);
                    break;
                }
            }
            PlayersCardsManager.Instance.ResetOfferButton(offer.FromPlayerId);
        }

        

        /// <summary>
        /// Recomputes the card's remaining requirements from the territory and shows them on the
        /// minimized card. It saves the card to the room before checking completion, so other
        /// clients see the new values even when BusinessCompleted then starts.
        /// </summary>
        public void DidExchange()
        {
            GUIManager.Instance.ShowButtonGlobalView();
            _myBusinessCard.SetupRequiredValues(_territory);
            BusinessCardCompleteScreen.Instance.FillMinimizedCard(_myBusinessCard);
            _myBusinessCard.SaveOnlineData();
            if (_myBusinessCard.IsCompleted())
            {
                BusinessCompleted();
            }
        }

        /// <summary>
        /// Entry point of the business-completion sequence, split between multiplayer and offline.
        /// Both paths log the completion, drop pending offers, compute XP, record the card as
        /// completed on the territory, pause the game, and lead into the entrepreneur dice. Humans
        /// go through the handshake animation and HandShakeFinished, while an offline CPU goes
        /// straight to RollEntrepreneurDice from a popup.
        /// </summary>
        public void BusinessCompleted()
        {
            // Analytics, server stats and achievements are recorded only for human players outside
            // the tutorial.
            if (!IsCPU && !PersistentData.Instance.IsTutorial)
            {
                FlurryAnalytics.logEvent("[gameplay] Concluir negócio");
                if (FB.IsLoggedIn)
                {
                    // Server counter update by read-then-write: the stored done_deals value is
                    // fetched and value + 1 is sent as a string, so 4 becomes "5". Nothing is
                    // written unless the response's result code is 0.
                    NetworkConnection.Instance.GetData(PersistentData.Instance.PlayerID, (data) => {
                        var rootNode = JSON.Parse(data);
                        if (rootNode["result"]["code"].AsInt == 0)
                        {
                            int cDone = rootNode["result"]["data"][0]["done_deals"].AsInt;
                            string append = (cDone + 1).ToString();
                            NetworkConnection.Instance.SetDataDoneDeal(append);
                        }
                    });
                }


                GameAchievements.BusinessComplete();
            }

            // The end-turn button and all offer widgets are hidden before the sequence starts, on
            // every client that reaches this method.
            GameManager.Instance.ButtonEndTurn.SetActive(false);
            
            PlayersCardsManager.Instance.CloseAllOfferButtons();
            PlayersCardsManager.Instance.CloseAllCompletedBusinessText();
            PlayersCardsManager.Instance.CloseAllSentOfferInfo();

            if (PersistentData.Instance.IsMultiplayer)
            {
                // Online, only the client whose turn it is runs the rest of the sequence. Other
                // clients return after hiding the widgets.
                if (!GameMultiplayerClient.Instance.IsLocalPlayerTurn())
                {
                    return;
                }

                GUIManager.Instance.CloseChat();
                GameManager.Instance.ButtonChat.SetActive(false);
                GUIManager.Instance.HideButtonGlobalView();
                // Partners are collected by player id and notified before time is paused.
                var partnersIds = new List<int>();
                foreach (var p in _myBusinessCard.PartnersOnline)
                {
                    partnersIds.Add(p.PId);
                }
                GameMultiplayerClient.Instance.SendCompletedBusinessNotificationToPartners(partnersIds);
                GameManager.Instance.PauseTime = true;

                AudioController.Play("Ovation-Sample_Artist-1061486511");

                // Pending offers are dropped locally, and other clients are told to hide their
                // offer buttons for this player.
                _receivedOffersOnline.Clear();

                GameMultiplayerClient.Instance.PostHideOfferButonNotification();

                // The log text depends on whether the business has partners. The same LogData is
                // shown locally and broadcast, so every client's log matches.
                if (_myBusinessCard.PartnersOnline.Count > 0)
                {
                    GUIManager.Instance.AddGameLogMessage("LogMessage/BusinessCompleted", 
                                                          GameManager.Instance.GetPlayerNameColoredOnline(GameMultiplayerClient.Instance.LocalPlayerId), 
                                                          _myBusinessCard.GetPartnersNameOnline());

                    GameMultiplayerClient.Instance.PostBroadcastNotification(new LogData("LogMessage/BusinessCompleted", 
                                                          GameManager.Instance.GetPlayerNameColoredOnline(GameMultiplayerClient.Instance.LocalPlayerId), 
                                                          _myBusinessCard.GetPartnersNameOnline()));
                }
                else
                {
                    GUIManager.Instance.AddGameLogMessage("LogMessage/BusinessCompletedNoPartners", 
                                                          GameManager.Instance.GetPlayerNameColoredOnline(GameMultiplayerClient.Instance.LocalPlayerId));
                    GameMultiplayerClient.Instance.PostBroadcastNotification(new LogData("LogMessage/BusinessCompletedNoPartners", 
                                                          GameManager.Instance.GetPlayerNameColoredOnline(GameMultiplayerClient.Instance.LocalPlayerId)));
                }

                

                // XP is computed from the owner's EP/IP shares before the partner list is sorted.
                // The card id is then recorded in the local list, the persistent stats and the
                // territory.
                ApplyCompletedBusinessValuesOnline();
                _myBusinessCard.SortPartnersOnline();

                _completedBusinessCardsOnline.Add(_myBusinessCard.Id);
                PersistentData.Instance.AddBusinessCompleted(_myBusinessCard.Id);
                _territory.AddFinishBusinessOnline(_myBusinessCard.Id);


                    
                    
                // Handshake first, then HandShakeFinished. Setting the room state away from None
                // makes other clients' StartTurnOnline show a completed-business notice instead of
                // offer buttons. The id list is saved last, after the local Add above.
                CongratulationsBusiness.Instance.ShowHandShake(HandShakeFinished);
                GameMultiplayerClient.Instance.SetPlayerCompletedBusinessState(GameMultiplayerClient.Instance.LocalPlayer, PlayerCompleteBusinessState.Roll_Enrepreneur_Dice);
                SaveCompletedBusiness();
            }
            else
            {   

                // Offline branch. StartTurn resets this flag at the next turn.
                AlreadyCompletedBusinessThisTurn = true;

                AudioController.Play("Ovation-Sample_Artist-1061486511");

                if (_myBusinessCard.Partners.Count > 0)
                {
                    GUIManager.Instance.AddGameLogMessage("LogMessage/BusinessCompleted", NameColored, _myBusinessCard.GetPartnersName());
                }
                else
                {
                    GUIManager.Instance.AddGameLogMessage("LogMessage/BusinessCompletedNoPartners", NameColored);
                }
                // Pending offers are dropped, partners sorted, and XP computed from the owner's
                // shares before the card is stored as completed. The completed list feeds
                // GetTotalPoints for CPUs too.
                _receivedOffers.Clear();
                _myBusinessCard.SortPartners();
                ApplyCompletedBusinessValues();
                _completedBusinessCards.Add(_myBusinessCard);
                // Only humans count toward the persistent completed-business statistics.
                if (!IsCPU)
                {
                    PersistentData.Instance.AddBusinessCompleted(_myBusinessCard.Id);
                }
                _territory.AddFinishedBusiness(_myBusinessCard);

                // A CPU's completion is announced in a popup whose confirmation rolls the
                // entrepreneur dice directly. The business is also marked on the territory on the
                // map, which the human path does not do here.
                if (IsCPU)
                {
                    GameManager.Instance.PauseTime = true;
                    _territory.SetBusinessOnMap(true);
                    Action payout = RollEntrepreneurDice;
                    PopUpManager.Instance.Open(string.Empty, string.Format(LanguageManager.LoadText("Popup", "CpuCompletedBusiness"), NameColored), payout, "Ok", PopupType.Generic);
                    
                }
                else
                {
                    
                    // The human path hides the global view, sets _completedBusiness, pauses time
                    // and closes all panels before the handshake. The sequence continues through
                    // HandShakeFinished.
                    GUIManager.Instance.HideButtonGlobalView();
                    _completedBusiness = true;
                    GameManager.Instance.PauseTime = true;

                    GUIManager.Instance.CloseAll();
                    
                    CongratulationsBusiness.Instance.ShowHandShake(HandShakeFinished);

                }
            }
        }

        /// <summary>
        /// Counts the change locally first. When the Facebook SDK reports a login, it also
        /// increments the server's unsustainable_territories counter by fetch-and-add-one, like the
        /// other stat updates.
        /// </summary>
        private void SaveMadeUnsustainableTerritory()
        {
            PersistentData.Instance.TotalUnsustainableTerritories++;
            if (!FB.IsLoggedIn)
            {
                return;
            }
            NetworkConnection.Instance.GetData(PersistentData.Instance.PlayerID, (data) => {
                var rootNode = JSON.Parse(data);
                if (rootNode["result"]["code"].AsInt == 0)
                {
                    int cDone = rootNode["result"]["data"][0]["unsustainable_territories"].AsInt;
                    string append = (cDone + 1).ToString();
                    NetworkConnection.Instance.SetUnsusainableTerriotories(append);
                }
            });
        }

        /// <summary>
        /// Compares sustainability at acquisition (_getTerritorySustainable) with the current
        /// state. For example, not sustainable then but sustainable now gives Made_Sustainable.
        /// Calling this for the Made_Unsustainable case also increments the unsustainable-territory
        /// statistics, so each call counts again.
        /// </summary>
        public CompletedState GetCompletedBusinessState()
        {
            if (_getTerritorySustainable && _territory.IsSustainable)
            {
                return CompletedState.Keep_Sustainable;
            }
            else if (!_getTerritorySustainable && !_territory.IsSustainable)
            {
                return CompletedState.Keep_Unsustainable;
            }
            else if (!_getTerritorySustainable && _territory.IsSustainable)
            {   
                return CompletedState.Made_Sustainable;
            }
            else if (_getTerritorySustainable && !_territory.IsSustainable)
            {
                SaveMadeUnsustainableTerritory();
                return CompletedState.Made_Unsustainable;
            }
            return CompletedState.None;
        }

        /// <summary>
        /// Uses the state already stored on the card rather than recomputing it. Made_Sustainable
        /// gives +200 talent, Made_Unsustainable gives -100, Keep_Sustainable gives +100, and
        /// Keep_Unsustainable gives nothing. AddTalent clamps at 0, so a player with 60 talent ends
        /// at 0 after -100.
        /// </summary>
        public void SetCompletedBusinessStateBonus()
        {
            switch (_myBusinessCard.CompletedState)
            {
                case CompletedState.Made_Sustainable:
                    AddTalent(200);
                    break;
                case CompletedState.Made_Unsustainable:
                    AddTalent(-100);
                    break;
                case CompletedState.Keep_Sustainable:
                    AddTalent(100);
                    break;
                case CompletedState.Keep_Unsustainable:
                    break;
            }
        }

        /// <summary>
        /// Online check run when this player (the receiver) accepts. Fp is what the offering player
        /// receives, so it is what this player gives up: the owner's EP/IP shares must cover the
        /// shares asked, talent must cover the talent asked, and each held resource must cover the
        /// quantity asked of it. Card and territory are loaded lazily first, because they may not
        /// be in memory yet online.
        /// </summary>
        protected bool CanAcceptOfferOnline(OfferOnline offerToAccept)
        {
            LoadOnlineBusinessCard();
            LoadOnlineTerritory();
            // Either share being asked beyond what the owner holds fails the check. There is no
            // IsCPU test here, so every failure shows a popup.
            if (offerToAccept.Fp.Ep > _myBusinessCard.BusinessOwnerOnline.EP ||
                offerToAccept.Fp.Ip > _myBusinessCard.BusinessOwnerOnline.IP)
            {
                PopUpManager.Instance.Open(string.Empty, string.Format(LanguageManager.LoadText("Popup", "NoBusinessPercentage"), _myBusinessCard.BusinessOwnerOnline.EP,
                                                                       _myBusinessCard.BusinessOwnerOnline.IP), "Ok", PopupType.Generic);
                return false;
            }


            if (offerToAccept.Fp.T > _talent)
            {
                PopUpManager.Instance.Open(string.Empty, string.Format(LanguageManager.LoadText("Popup", "NoResource"), LanguageManager.LoadText("General", "Talent")), "Ok", PopupType.Generic);
                return false;
            }

            // Only resources the territory lists are checked. For example, holding 5 water with 7
            // asked gives 5 - 7 < 0 and rejects. A resource asked but absent from the territory
            // passes this loop.
            foreach (var tr in _territory.Resources)
            {
                foreach (var resAsked in offerToAccept.Fp.R)
                {
                    if (tr.R.N == resAsked.R.N && (tr.Q - resAsked.Q) < 0)
                    {
                        PopUpManager.Instance.Open(string.Empty, string.Format(LanguageManager.LoadText("Popup", "NoResource"), 
                                                                               LanguageManager.LoadText("General", resAsked.R.N)), "Ok", PopupType.Generic);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Offline counterpart using Offer fields. A null offer (the "no offer" placeholder) fails
        /// without a popup. CPUs get no popup on the share and resource checks, but the talent
        /// check shows its popup for every player.
        /// </summary>
        protected bool CanAcceptOffer(Offer offerToAccept)
        {
            if (offerToAccept == null)
            {
                return false;
            }
            if (offerToAccept.EntrepreneurPercentAsked > _myBusinessCard.BusinessOwner.EntrepreneurPercentage ||
                offerToAccept.InvestorPercentAsked > _myBusinessCard.BusinessOwner.InvestorPercentage)
            {
                if (!IsCPU)
                {
                    PopUpManager.Instance.Open(string.Empty, string.Format(LanguageManager.LoadText("Popup", "NoBusinessPercentage"), _myBusinessCard.BusinessOwner.EntrepreneurPercentage,
                                                                           _myBusinessCard.BusinessOwner.InvestorPercentage), "Ok", PopupType.Generic);
                }
                return false;
            }


            if (offerToAccept.TalentAsked > _talent)
            {

                PopUpManager.Instance.Open(string.Empty, string.Format(LanguageManager.LoadText("Popup", "NoResource"), LanguageManager.LoadText("General", "Talent")), "Ok", PopupType.Generic);
                return false;
            }

            foreach (var tr in _territory.Resources)
            {
                foreach (var resAsked in offerToAccept.ResourcesAsked)
                {
                    if (tr.R.N == resAsked.R.N && (tr.Q - resAsked.Q) < 0)
                    {
                        
                        if (!IsCPU)
                        {
                            PopUpManager.Instance.Open(string.Empty, string.Format(LanguageManager.LoadText("Popup", "NoResource"), LanguageManager.LoadText("General", resAsked.R.N)), "Ok", PopupType.Generic);
                        }
                        return false;
                    }
                }
            }         
            return true;
        }

        /// <summary>
        /// Blocks deals that would leave the owner with less than 1 of both shares. For example,
        /// owning EP 3 / IP 2 and being asked 3 / 2 leaves 0 / 0. Keeping at least 1 of either
        /// share passes. Without completion the deal is refused. With completion the player must
        /// confirm in a popup, and this method returns false so the caller does not accept twice.
        /// </summary>
        protected bool CanContinueOnline(OfferOnline offerToAccept)
        {
            LoadOnlineBusinessCard();
            LoadOnlineTerritory();

            bool willCompleteBusiness = WillCompleteBusinessOnline(GameMultiplayerClient.Instance.LocalPlayerId, offerToAccept, _myBusinessCard, _territory);
            if (_myBusinessCard.BusinessOwnerOnline.EP - offerToAccept.Fp.Ep < 1 && 
                _myBusinessCard.BusinessOwnerOnline.IP - offerToAccept.Fp.Ip < 1 &&
                !willCompleteBusiness)
            {

                PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "AcceptAndNoCompleted"), "Ok", PopupType.Generic);
                return false;
            }
            if (_myBusinessCard.BusinessOwnerOnline.EP - offerToAccept.Fp.Ep < 1 &&
                _myBusinessCard.BusinessOwnerOnline.IP - offerToAccept.Fp.Ip < 1 &&
                willCompleteBusiness)
            {
                // The second popup button does nothing, so declining leaves the offer pending.
                Action click = () =>
                {
                    
                };
                // Yes accepts through AcceptPendingOfferOnline, which still reads
                // _pendingOfferOnline set by AcceptOfferOnline.
                Action payout = AcceptPendingOfferOnline;
                PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "AcceptAndComplete"), payout, 
                                           LanguageManager.LoadText("General", "Yes"), click,
                                           PopupType.Generic);

                return false;
            }
            return  true;
        }

        /// <summary>
        /// Predicts whether accepting completes card, counting required resources that would be
        /// met. Already-met requirements count directly. Otherwise, for the receiver (ToPlayerId),
        /// the net gain of a resource is the offered quantity in Tp minus the asked quantity of the
        /// same name in Fp. For the sender (FromPlayerId), the two lists swap roles. Example: 5
        /// wood needed, 3 held, 4 offered, 1 asked gives net 3, and 3 + 3 = 6 &gt;= 5 counts. An id
        /// matching neither side counts nothing.
        /// </summary>
        public bool WillCompleteBusinessOnline(int playerId, OfferOnline offerToAccept, BusinessCard card, Territory territory)
        {
            int requiredsMatch = 0;

            if (playerId == offerToAccept.ToPlayerId)
            {
                foreach (var myResource in territory.Resources)
                {
                    foreach (var requiredResource in card.RequiredResources)
                    {
                        
                        if (myResource.R.N != requiredResource.R.N)
                        {
                            //veio resource diferente, continue
                        }
                        else
                        {
                            if (myResource.Q >= requiredResource.ValueToFinishBusiness)
                            {
                                requiredsMatch++;
                            }
                            else
                            {
                                foreach (var offered in offerToAccept.Tp.R)
                                {
                                    if (offered.R.N != requiredResource.R.N)
                                    {
                                        
                                    }
                                    else
                                    {
                                        int netAmount = offered.Q;
                                        foreach (var asked in offerToAccept.Fp.R)
                                        {
                                            if (asked.R.N == offered.R.N)
                                            {
                                                
                                                // Only a positive asked quantity reduces the gain.
                                                // The break means only the first asked entry with
                                                // that name is used.
                                                if (asked.Q > 0)
                                                {
                                                    netAmount -= asked.Q;
                                                }
                                                
                                                break;
                                            }
                                        }
                                        if ((netAmount + myResource.Q) >= requiredResource.ValueToFinishBusiness)
                                        {
                                            requiredsMatch++;
                                        }
                                    }
                                }
                                    
                            }
                        }
                    }
                }
            }else if(playerId == offerToAccept.FromPlayerId)
            {
                foreach (var myResource in territory.Resources)
                {
                    foreach (var requiredResource in card.RequiredResources)
                    {
                        //verificar se eu tenho já na quantidade
                        if (myResource.R.N != requiredResource.R.N)
                        {
                            //veio resource diferente, continue
                        }
                        else
                        {
                            // Sender side: what it asks for (Fp) is its gain, reduced by what it
                            // offers (Tp) of the same resource.
                            if (myResource.Q >= requiredResource.ValueToFinishBusiness)
                            {
                                requiredsMatch++;
                            }
                            else
                            {
                                foreach (var asked in offerToAccept.Fp.R)
                                {
                                    if (asked.R.N != requiredResource.R.N)
                                    {
                                        //veio resource diferente, continue
                                    }
                                    else
                                    {
                                        int netAmount = asked.Q;
                                        foreach (var offered in offerToAccept.Tp.R)
                                        {
                                            if (asked.R.N == offered.R.N)
                                            {
                                                //add offer, remove ask
                                                if (offered.Q > 0)
                                                {
                                                    netAmount -= offered.Q;
                                                }
                                                break;
                                            }
                                        }

                                        if ((netAmount + myResource.Q) >= requiredResource.ValueToFinishBusiness)
                                        {
                                            requiredsMatch++;
                                        }
                                    }
                                }
                                
                            }

                        }

                    }
                }

            }
            // True once at least as many matches as required resources were found. A card with no
            // requirements always returns true.
            return requiredsMatch >= card.RequiredResources.Count;
        }


        /// <summary>
        /// Offline counterpart working on the given player's own territory and card. The receiver
        /// (ToPlayer) gains ResourcesOffered less ResourcesAsked, and the offerer (FromPlayer)
        /// gains ResourcesAsked less ResourcesOffered. The net-gain rule and the example are the
        /// same as in WillCompleteBusinessOnline.
        /// </summary>
        public bool WillCompleteBusiness(Offer offerToAccept, Player p)
        {
            int requiredsMatch = 0;

            if (p == offerToAccept.ToPlayer)
            {
                foreach (var myResource in p.MyTerritory.Resources)
                {
                    foreach (var requiredResource in p.MyBusinessCard.RequiredResources)
                    {
                        //verificar se eu tenho já na quantidade
                        if (myResource.R.N != requiredResource.R.N)
                        {
                            //veio resource diferente, continue
                        }
                        else
                        {
                            if (myResource.Q >= requiredResource.ValueToFinishBusiness)
                            {
                                requiredsMatch++;
                            }
                            else
                            {
                                foreach (var offered in offerToAccept.ResourcesOffered)
                                {
                                    if (offered.R.N != requiredResource.R.N)
                                    {
                                        //veio resource diferente, continue
                                    }
                                    else
                                    {
                                        int netAmount = offered.Q;
                                        foreach (var asked in offerToAccept.ResourcesAsked)
                                        {
                                            if (asked.R.N == offered.R.N)
                                            {
                                                //add offer, remove ask
                                                if (asked.Q > 0)
                                                {
                                                    netAmount -= asked.Q;
                                                }
                                                break;
                                            }
                                        }
                                        if ((netAmount + myResource.Q) >= requiredResource.ValueToFinishBusiness)
                                        {
                                            requiredsMatch++;
                                        }
                                    }
                                }
                                    
                            }
                        }
                    }
                }
            }
            else if (p == offerToAccept.FromPlayer)
            {
                foreach (var myResource in p.MyTerritory.Resources)
                {
                    foreach (var requiredResource in p.MyBusinessCard.RequiredResources)
                    {
                        //verificar se eu tenho já na quantidade
                        if (myResource.R.N != requiredResource.R.N)
                        {
                            //veio resource diferente, continue
                        }
                        else
                        {
                            if (myResource.Q >= requiredResource.ValueToFinishBusiness)
                            {
                                requiredsMatch++;
                            }
                            else
                            {
                                foreach (var asked in offerToAccept.ResourcesAsked)
                                {
                                    if (asked.R.N != requiredResource.R.N)
                                    {
                                        //veio resource diferente, continue
                                    }
                                    else
                                    {
                                        int netAmount = asked.Q;
                                        foreach (var offered in offerToAccept.ResourcesOffered)
                                        {
                                            if (asked.R.N == offered.R.N)
                                            {
                                                //add offer, remove ask
                                                if (offered.Q > 0)
                                                {
                                                    netAmount -= offered.Q;
                                                }
                                                break;
                                            }
                                        }
                                        if ((netAmount + myResource.Q) >= requiredResource.ValueToFinishBusiness)
                                        {
                                            requiredsMatch++;
                                        }
                                    }
                                }
                               
                            }

                        }

                    }
                }
            }
            // Compared against the requirement count of the card being checked, so partial
            // progress returns false.
            return requiredsMatch >= p.MyBusinessCard.RequiredResources.Count;
        }
        
        /// <summary>
        /// Offline version of the last-shares guard in CanContinueOnline. A CPU gets no popup in
        /// either case and returns false, so a CPU never accepts, through AcceptOffer, a deal that
        /// leaves it with less than 1 of both shares.
        /// </summary>
        protected bool CanContinue(Offer offerToAccept)
        {
            bool willCompleteBusiness = WillCompleteBusiness(offerToAccept, this);
            if (_myBusinessCard.BusinessOwner.EntrepreneurPercentage - offerToAccept.EntrepreneurPercentAsked < 1 && 
                _myBusinessCard.BusinessOwner.InvestorPercentage - offerToAccept.InvestorPercentAsked < 1 &&
                !willCompleteBusiness)
            {
                
                if (!IsCPU)
                {
                    PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "AcceptAndNoCompleted"), "Ok", PopupType.Generic);
                }
                return false;
            }
            if (_myBusinessCard.BusinessOwner.EntrepreneurPercentage - offerToAccept.EntrepreneurPercentAsked < 1 && 
                _myBusinessCard.BusinessOwner.InvestorPercentage - offerToAccept.InvestorPercentAsked < 1 &&
                willCompleteBusiness)
            {
                if (!IsCPU)
                {
                    Action click = () =>
                    {
                        
                    };
                    // Yes runs AcceptPendingOffer with the _pendingOffer stored by AcceptOffer.
                    // The other button leaves the offer pending.
                    Action payout = AcceptPendingOffer;

                    PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "AcceptAndComplete"), payout, 
                                               LanguageManager.LoadText("General", "Yes"), click,
                                               PopupType.Generic);
                }
                return false;

            }
            return true;
        }

       /// <summary>
       /// _pendingOffer is stored before validation, so the confirmation popup raised in
       /// CanContinue can accept it later through AcceptPendingOffer.
       /// </summary>
       public void AcceptOffer(Offer offerToAccept)
        {

            _pendingOffer = offerToAccept;
            if (!CanAcceptOffer(offerToAccept))
            {
                return;
            }
            if (!CanContinue(offerToAccept))
            {
                return;
            }
            AcceptPendingOffer();
        }

        /// <summary>
        /// Runs on the accepting player (the offer's ToPlayer). It applies the deal to both
        /// players, closes the GUI, then leads into the resource animations through a popup or
        /// mentor tip, depending on who is human.
        /// </summary>
        protected void AcceptPendingOffer()
        {
            OtherCardsManager.Instance.Hide();
            GUIManager.Instance.AddGameLogMessage("LogMessage/OfferAccepted", NameColored, _pendingOffer.FromPlayer.NameColored);
            _acceptedOfferResourcesExchange = true;
            ApplyAcceptedOfferValues(_pendingOffer);
            // ApplyAcceptedOfferValues recomputes only this player's requirements, so the offering
            // player's card is recomputed here.
            _pendingOffer.FromPlayer.MyBusinessCard.SetupRequiredValues(_pendingOffer.FromPlayer.MyTerritory);

                GUIManager.Instance.CloseAll();

            
            // The tutorial uses a mentor tip. A human offerer sees an acceptance popup. A deal
            // between two CPUs shows a log-style popup. A CPU offerer with a human acceptor skips
            // straight to the animation. Every branch ends in ReceiveResources.
            if (PersistentData.Instance.IsTutorial)
            {
                
                MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "OfferAccepted"), 0, ReceiveResources, MentorType.HAPPY);
            }
            else
            {
                if (!_pendingOffer.FromPlayer.IsCPU)
                {
                    PopUpManager.Instance.Open(string.Empty, string.Format(LanguageManager.LoadText("Popup", "OfferAccept"), NameColored), ReceiveResources, "Ok", PopupType.Generic);
                }
                else if (_pendingOffer.ToPlayer.IsCPU)
                {
                        PopUpManager.Instance.Open(string.Empty, 
                                                string.Format(LanguageManager.LoadText("LogMessage", "OfferAccepted"), 
                                                _pendingOffer.ToPlayer.NameColored,
                                                _pendingOffer.FromPlayer.NameColored), ReceiveResources, "Ok", PopupType.Generic);
                    
                    
                }
                else
                {
                    ReceiveResources();
                    
                    
                }
                
            }
            // The minimized card shown belongs to the human side: the offerer's card when a CPU
            // accepts a human's offer, the player's own card when a human accepts. A deal between
            // two CPUs updates nothing.
            if (IsCPU)
            {
                if (!_pendingOffer.FromPlayer.IsCPU)
                {
                    BusinessCardCompleteScreen.Instance.FillMinimizedCard(_pendingOffer.FromPlayer.MyBusinessCard);
                }
            }
            else
            {
                BusinessCardCompleteScreen.Instance.FillMinimizedCard(_myBusinessCard);
            }
        }

        /// <summary>
        /// First half of the exchange animation. Offered resources fly from the offerer's territory
        /// to this player's, then SendResources runs. If nothing is offered, it goes on at once.
        /// The dice collider is enabled for the animation, and CheckBusinessCompleted disables it
        /// again.
        /// </summary>
        protected void ReceiveResources()
        {
            GUIManager.Instance.HideButtonGlobalView();
            DiceManager.Instance.EnableDiceCollider();
            if (PersistentData.Instance.IsMultiplayer)
            {
                PlayersCardsManager.Instance.CloseButtonIfBusinessCompleted(_pendingOfferOnline.FromPlayerId);

                if (_pendingOfferOnline.Tp.R.Count < 1)
                {
                    SendResources();
                }
                else
                {
                    // Resources are keyed by name and only the first entry per name is animated,
                    // because Dictionary.Add throws on a duplicate key.
                    var dataResources = new Dictionary<string, int>();
                    foreach (var tr in _pendingOfferOnline.Tp.R)
                    {
                        if (dataResources.ContainsKey(tr.R.N))
                        {
                            continue;
                        }
                        dataResources.Add(tr.R.N, tr.Q);
                    }

                    // The offerer's territory is found by OwnerId. If no territory matches, the
                    // animation starts from Vector3.zero.
                    Vector3 fromPos = Vector3.zero;
                    foreach (var t in GameManager.Instance.GameMap.TerritoryList)
                    {
                        if (t.OwnerId == _pendingOfferOnline.FromPlayerId)
                        {
                            fromPos = t.SpawnPoint.position;
                            break;
                        }
                    }
                    SendResourcesManager.Instance.SendSequenceResource(dataResources, 
                                                                   fromPos, 
                                                                   _territory.SpawnPoint.position, 
                                                                   SendResources);
                }
            }
            else
            {
                PlayersCardsManager.Instance.CloseButtonIfBusinessCompletedOffline();
                if (_pendingOffer.ResourcesOffered.Count < 1)
                {
                    SendResources();
                }
                else
                {

                    var dataResources = new Dictionary<string, int>();
                    foreach (var tr in _pendingOffer.ResourcesOffered)
                    {
                        if (dataResources.ContainsKey(tr.R.N))
                        {
                            continue;
                        }
                        dataResources.Add(tr.R.N, tr.Q);
                    }
                    SendResourcesManager.Instance.SendSequenceResource(dataResources, 
                                                                   _pendingOffer.FromPlayer.MyTerritory.SpawnPoint.position, 
                                                                   _pendingOffer.ToPlayer.MyTerritory.SpawnPoint.position, 
                                                                   SendResources);
                }
            }
        }

        /// <summary>
        /// Second half of the animation. Asked resources fly from this player's territory to the
        /// offerer's, and CheckBusinessCompleted runs afterwards, or at once if nothing was asked.
        /// </summary>
        protected void SendResources()
        {
            if (PersistentData.Instance.IsMultiplayer)
            {
                if (_pendingOfferOnline.Fp.R.Count < 1)
                {
                    CheckBusinessCompleted();
                }
                else
                {
                    var dataResources = new Dictionary<string, int>();
                    foreach (var tr in _pendingOfferOnline.Fp.R)
                    {
                        if (dataResources.ContainsKey(tr.R.N))
                        {
                            continue;
                        }
                        dataResources.Add(tr.R.N, tr.Q);
                    }

                    Vector3 fromPos = Vector3.zero;
                    foreach (var t in GameManager.Instance.GameMap.TerritoryList)
                    {
                        if (t.OwnerId == _pendingOfferOnline.FromPlayerId)
                        {
                            fromPos = t.SpawnPoint.position;
                            break;
                        }
                    }
                    SendResourcesManager.Instance.SendSequenceResource(dataResources, 
                                                                   _territory.SpawnPoint.position, 
                                                                   fromPos, 
                                                                   CheckBusinessCompleted);
                }
            }
            else
            {
                if (_pendingOffer.ResourcesAsked.Count < 1)
                {
                    CheckBusinessCompleted();
                }
                else
                {
                    var dataResources = new Dictionary<string, int>();
                    foreach (var tr in _pendingOffer.ResourcesAsked)
                    {
                        if (dataResources.ContainsKey(tr.R.N))
                        {
                            continue;
                        }
                        dataResources.Add(tr.R.N, tr.Q);
                    }
                    SendResourcesManager.Instance.SendSequenceResource(dataResources, 
                                                                   _pendingOffer.ToPlayer.MyTerritory.SpawnPoint.position, 
                                                                   _pendingOffer.FromPlayer.MyTerritory.SpawnPoint.position, 
                                                                   CheckBusinessCompleted);
                }
            }
        }
        
        /// <summary>
        /// Runs after every accepted exchange and decides whether the completion sequence starts.
        /// It also resets the exchange flag, so AcceptedOfferResourcesExchange is false from here
        /// on.
        /// </summary>
        public void CheckBusinessCompleted()
        {
            _acceptedOfferResourcesExchange = false;
            // In the tutorial only the human completes a business. A CPU forwards the check to the
            // human player.
            if (PersistentData.Instance.IsTutorial)
            {
                if (GameManager.Instance.HumanPlayer == this)
                {
                    BusinessCompleted();
                }
                else
                {
                    GameManager.Instance.HumanPlayer.CheckBusinessCompleted();
                }
            }else if (PersistentData.Instance.IsMultiplayer)
            {   
                
                // Notifies the offering player once per accepted offer, with this player's colored
                // name as the message argument.
                if (_offerAccepted)
                {
                    _offerAccepted = false;
                    GameMultiplayerClient.Instance.PostAcceptedOfferNotification(_pendingOfferOnline.FromPlayerId, 
                                                                             new LogData("Popup/OfferAccept", 
                                                                                         GameManager.Instance.GetPlayerNameColoredOnline(GameMultiplayerClient.Instance.LocalPlayerId)));
                }
                    
                if (_myBusinessCard.IsCompleted())
                {
                    // A completed business starts only on the local player's turn. Off turn, this
                    // method just returns.
                    if (!GameMultiplayerClient.Instance.IsLocalPlayerTurn())
                    {
                        return;
                    }

                    GUIManager.Instance.HideButtonGlobalView();
                    BusinessCompleted();
                }
                else
                {
                    // Not completed: the offer is removed, offer buttons are refreshed, and a CPU
                    // whose turn it is ends the turn.
                    DiceManager.Instance.DisableDiceCollider();
                    RemoveOfferOnline(_pendingOfferOnline);
                    UpdateButtons();

                    GUIManager.Instance.ShowButtonGlobalView();

                    if (IsCPU && IsMyTurn)
                    {
                        GameManager.Instance.EndTurn();
                    }
                }
            }
            else
            {
                
                if (_myBusinessCard.IsCompleted())
                {
                    // Offline, an off-turn completion only disables the dice collider. The
                    // completion starts on this player's own turn.
                    if (!IsMyTurn)
                    {
                        DiceManager.Instance.DisableDiceCollider();
                        return;
                    }

                    GUIManager.Instance.HideButtonGlobalView();
                    BusinessCompleted();
                }
                else
                {
                    DiceManager.Instance.DisableDiceCollider();
                    RemoveOffer(_pendingOffer);

                    // When the accepting player is not on turn, the turn owner runs the same
                    // check, so its completion is also evaluated after the exchange.
                    if (!IsMyTurn)
                    {   
                        GameManager.Instance.PlayerTurn.CheckBusinessCompleted();
                    }
                    GUIManager.Instance.ShowButtonGlobalView();


                    if (IsCPU && IsMyTurn)
                    {
                        GameManager.Instance.EndTurn();
                    }
                    
                }
            }
        }

        /// <summary>
        /// Called when the handshake animation ends. It restores the gameplay UI and shows the
        /// completed card, then continues to OpenEntrepreneurMentor.
        /// </summary>
        private void HandShakeFinished()
        {
            GUIManager.Instance.ShowGamePlayUI();
            BusinessCardCompleteScreen.Instance.OpenCompletedBusiness(_myBusinessCard, 5.0f, OpenEntrepreneurMentor);
        }

        /// <summary>
        /// Both variants continue to RollEntrepreneurDice when the tip is closed. The tutorial uses
        /// its own text and mentor type.
        /// </summary>
        public void OpenEntrepreneurMentor()
        {
            if (PersistentData.Instance.IsTutorial)
            {
                MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "EntrepreneurBonus"), 0, RollEntrepreneurDice, MentorType.NORMAL);
            }
            else
            {
                MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "CompleteBusiness", "BusinessCompleted"), 20, RollEntrepreneurDice, MentorType.HAPPY);
            }
        }

        /// <summary>
        /// Online counterpart of AcceptOffer. _pendingOfferOnline is stored first, so
        /// CanContinueOnline's confirmation popup can accept later.
        /// </summary>
        public void AcceptOfferOnline(OfferOnline offerToAccept)
        {

            _pendingOfferOnline = offerToAccept;
            if (!CanAcceptOfferOnline(offerToAccept))
            {
                return;
            }
            if (!CanContinueOnline(offerToAccept))
            {
                return;
            }
            AcceptPendingOfferOnline();
        }

        /// <summary>
        /// Sets _offerAccepted so CheckBusinessCompleted notifies the offerer after the animations.
        /// The offer is removed from the room and the local list before ReceiveResources, which
        /// still reads the _pendingOfferOnline field.
        /// </summary>
        protected void AcceptPendingOfferOnline()
        {
            PlayersCardsManager.Instance.ResetOfferButton(_pendingOfferOnline.FromPlayerId);
            GUIManager.Instance.HideButtonGlobalView();
            _offerAccepted = true;
            string to = GameManager.Instance.GetPlayerNameColoredOnline(_pendingOfferOnline.FromPlayerId);
            GUIManager.Instance.AddGameLogMessage("LogMessage/OfferAccepted", GameManager.Instance.GetPlayerNameColoredOnline(GameMultiplayerClient.Instance.LocalPlayerId), to);
            _acceptedOfferResourcesExchange = true;
            ApplyAcceptedOfferValuesOnline(_pendingOfferOnline);
            
            _myBusinessCard.SetupRequiredValues(_territory);
            BusinessCardCompleteScreen.Instance.FillMinimizedCard(_myBusinessCard);
            RemoveOfferOnline(_pendingOfferOnline);
            GUIManager.Instance.CloseAll();
            ReceiveResources();

        }
        
        /// <summary>
        /// Starts the choice of a new territory at the end of a completion sequence. The screen's
        /// callback is SelectedTerritory.
        /// </summary>
        public void SelectNewTeritory()
        {
            GUIManager.Instance.HideGamePlayUIChooseTerritory();

            // A human whose territory was unsustainable when taken but is sustainable now has it
            // counted: lifetime total, server counter (fetch-and-add-one), platform leaderboard
            // score when the local user is authenticated, and achievement.
            if (!IsCPU && !_getTerritorySustainable && _territory.IsSustainable)
            {
                PersistentData.Instance.TotalSustainableTerritories++;
                if (FB.IsLoggedIn)
                {
                    
                    NetworkConnection.Instance.GetData(PersistentData.Instance.PlayerID, (data) => {
                        var rootNode = JSON.Parse(data);
                        if (rootNode["result"]["code"].AsInt == 0)
                        {
                            int cDone = rootNode["result"]["data"][0]["sustainable_territories"].AsInt;
                            string append = (cDone + 1).ToString();
                            NetworkConnection.Instance.SetSusainableTerriotories(append);
                        }
                    });
                }

                if (UnityEngine.Social.localUser.authenticated)
                {
                    // The leaderboard callback ignores the result, so a failed report is not
                    // retried.
                    UnityEngine.Social.ReportScore(PersistentData.Instance.TotalSustainableTerritories, 
                                                   "YOUR_LEADERBOARD_ID", (bool success) => {
                    });
                }

                GameAchievements.TerritorySustainable();
            }
            // Online, the room state moves to Select_New_Territory, and chat is closed and hidden
            // while choosing.
            if (PersistentData.Instance.IsMultiplayer)
            {
                GameMultiplayerClient.Instance.SetPlayerCompletedBusinessState(GameMultiplayerClient.Instance.LocalPlayer, PlayerCompleteBusinessState.Select_New_Territory);
                GUIManager.Instance.CloseChat();
                GameManager.Instance.ButtonChat.SetActive(false);
            }
            else if (!IsCPU)
            {
                GUIManager.Instance.CloseTopBar();
            }
            GUIManager.Instance.CloseAll();
            
            GameManager.Instance.SelectTerritoryScreen.PlayerChoose(this, SelectedTerritory);
        }
        
        /// <summary>
        /// Both variants continue to ShowLevelUp once a card has been chosen.
        /// </summary>
        public void SelectBusinessCard()
        {
            if (PersistentData.Instance.IsMultiplayer)
            {
                GUIManager.Instance.OpenSelectBusinessCardScreenOnline(this, ShowLevelUp);
            }
            else
            {
                GUIManager.Instance.OpenSelectBusinessCardScreen(this, ShowLevelUp);
            }
        }

        /// <summary>
        /// After a challenge card is chosen, offers the common-challenge reward if the common
        /// challenge is complete and this player has not yet received it.
        /// </summary>
        private void SelectChallengeCard()
        {
            GUIManager.Instance.OpenSelectChallengeCardScreen(this, () => 
            {
                if (GameManager.Instance.CommonChallengeCompleted() && !_gotCommonChallengeReward)
                {
                    MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Gameplay", "CommomChallengeCompleted"), 20, () => {
                        GameAchievements.WorldSustainable();
						ChallengeCardPanel.Instance.ShowCommonChallenge(GotCommonChallengeReward);
					}, MentorType.HAPPY);
                   
                }
            });
             
        }

        /// <summary>
        /// Marks the common-challenge reward as received so later turns skip it. Online it is
        /// stored in the room, which Init and Rejoined read back.
        /// </summary>
        private void GotCommonChallengeReward()
        {   
            _gotCommonChallengeReward = true;
            if (PersistentData.Instance.IsMultiplayer)
            {
                GameMultiplayerClient.Instance.SetLocalPlayerGotCommonChallenge();
            }
        }

        /// <summary>
        /// Online, the room state moves to Apply_Xp before the level-up screen. Both variants end
        /// in ContinueGame.
        /// </summary>
        public void ShowLevelUp()
        {
            if (PersistentData.Instance.IsMultiplayer)
            {
                GameMultiplayerClient.Instance.SetPlayerCompletedBusinessState(GameMultiplayerClient.Instance.LocalPlayer, PlayerCompleteBusinessState.Apply_Xp);
                LevelUpScreen.Instance.ShowLevelUpScreen(GameMultiplayerClient.Instance.LocalPlayerId, ContinueGame);
            }
            else
            {
                LevelUpScreen.Instance.ShowLevelUpScreen(this, ContinueGame);
            }
        }

        private void ShowEndChallengeScreen()
        {
        }

        /// <summary>
        /// A CPU rolls locally. UnityEngine.Random.Range with int arguments excludes the maximum,
        /// so Range(1, 7) gives 1 to 6. A human rolls through the dice UI, which calls
        /// SetEntrepreneurReward with its result.
        /// </summary>
        private void RollEntrepreneurDice()
        {
            GUIManager.Instance.CloseAll();
            if (IsCPU)
            {
                int val = UnityEngine.Random.Range(1, 7);
                SetEntrepreneurReward(val);
            }
            else
            {
                DiceManager.Instance.RollDice(SetEntrepreneurReward);
                AudioController.Play("0028_slot_machine_ui_30");
                AudioController.Play("0031_pinball_machine_foley_butten_06", 1.0f, 0.3f);
            }
            
        }

        /// <summary>
        /// Same rolling rule as RollEntrepreneurDice, ending in SetInvestorReward.
        /// </summary>
        private void RollInvestorDice()
        {
            GUIManager.Instance.CloseAll();
            if (IsCPU)
            {
                int val = UnityEngine.Random.Range(1, 7);
                SetInvestorReward(val);
            }
            else
            {
                DiceManager.Instance.RollDice(SetInvestorReward);
                AudioController.Play("0028_slot_machine_ui_30");
                AudioController.Play("0031_pinball_machine_foley_butten_06", 1.0f, 0.3f);
            }
        
        }

        /// <summary>
        /// Last step of the completion sequence. Online, it resets the room's completion state and
        /// selected card to empty, unpauses and ends the turn. Offline, it unpauses, lets
        /// GameManager check other players' completions, and clears _pendingOffer, which ends the
        /// accept chain.
        /// </summary>
        private void ContinueGame()
        {
            if (PersistentData.Instance.IsMultiplayer)
            {
                GameMultiplayerClient.Instance.SetPlayerCompletedBusinessState(GameMultiplayerClient.Instance.LocalPlayer, PlayerCompleteBusinessState.None);
                GameMultiplayerClient.Instance.SetPlayerSelectedBusinessCard(GameMultiplayerClient.Instance.LocalPlayer, string.Empty);
                GameManager.Instance.PauseTime = false;
                GUIManager.Instance.CloseAll();
                GameManager.Instance.EndTurn();
            }
            else
            {
                GameManager.Instance.PauseTime = false;
                GUIManager.Instance.CloseAll();
                GameManager.Instance.CheckCompletedBusinessPlayers(IsMyTurn);
                _pendingOffer = null;
            }
        }

        /// <summary>
        /// Callback of the territory-selection screen. The new territory's sustainability becomes
        /// the baseline for the next GetCompletedBusinessState, and is stored in the room online.
        /// </summary>
        private void SelectedTerritory()
        {
            GameManager.Instance.SelectTerritoryScreen.gameObject.SetActive(false);
            GUIManager.Instance.ShowGamePlayUIChooseTerritory();
            _getTerritorySustainable = _territory.IsSustainable;

            if (PersistentData.Instance.IsMultiplayer)
            {
                GameMultiplayerClient.Instance.SetLocalPlayerGetTerritorySustainable(_getTerritorySustainable);
            }
            Debug.LogWarning("TESTE: GET TERRITORY SUSTAINABLE: " + _getTerritorySustainable);

            // A CPU draws its next business card and continues at once. A human sees the top bar
            // and the level-up screen.
            if (IsCPU)
            {
                DrawBusinessCard();
                ContinueGame();
            }
            else
            {   
                GUIManager.Instance.ShowTopBar();
                ShowLevelUp();
            }

        }

        /// <summary>
        /// Applies an offline deal to both players. This player gains TalentOffered, and the
        /// offerer gains TalentAsked. Each business card gets the other player as partner: this
        /// card with the shares asked, the offerer's card with the shares offered. Resources move
        /// both ways. For example, 2 water offered and 3 wood asked gives this territory +2 water
        /// and -3 wood, and the offerer's territory -2 water and +3 wood.
        /// </summary>
        protected void ApplyAcceptedOfferValues(Offer acceptedOfer)
        {
            AddTalent(acceptedOfer.TalentOffered);
            acceptedOfer.FromPlayer.AddTalent(acceptedOfer.TalentAsked);
            PlayersCardsManager.Instance.UpdateTalentValues();

            _myBusinessCard.AddPartner(acceptedOfer.FromPlayer, acceptedOfer.EntrepreneurPercentAsked, acceptedOfer.InvestorPercentAsked);
            acceptedOfer.FromPlayer.MyBusinessCard.AddPartner(this, acceptedOfer.EntrepreneurPercentOffered, acceptedOfer.InvestorPercentOffered);

            // Only resources a territory already lists are adjusted. The break stops after the
            // first matching offer entry for each territory resource.
            foreach (var myResource in _territory.Resources)
            {
                foreach (var resourceOffered in acceptedOfer.ResourcesOffered)
                {
                    if (myResource.R.N == resourceOffered.R.N)
                    {
                        myResource.Q += resourceOffered.Q;
                        break;
                    }
                }
            }
            foreach (var fromPlayerResource in acceptedOfer.FromPlayer.MyTerritory.Resources)
            {
                foreach (var resourceOffered in acceptedOfer.ResourcesOffered)
                {
                    if (fromPlayerResource.R.N == resourceOffered.R.N)
                    {
                        fromPlayerResource.Q -= resourceOffered.Q;
                        break;
                    }
                }
            }
            foreach (var myResource in _territory.Resources)
            {
                foreach (var resourceAsked in acceptedOfer.ResourcesAsked)
                {
                    if (myResource.R.N == resourceAsked.R.N)
                    {
                        myResource.Q -= resourceAsked.Q;
                        break;
                    }
                }
            }
            foreach (var fromPlayerResource in acceptedOfer.FromPlayer.MyTerritory.Resources)
            {
                foreach (var resourceAsked in acceptedOfer.ResourcesAsked)
                {
                    if (fromPlayerResource.R.N == resourceAsked.R.N)
                    {
                        fromPlayerResource.Q += resourceAsked.Q;
                        break;
                    }
                }
            }

            // Only this player's requirements are recomputed here. AcceptPendingOffer recomputes
            // the offerer's.
            _myBusinessCard.SetupRequiredValues(_territory);
        }

        /// <summary>
        /// Online version of the transfer, by player id. Tp is what this player receives and Fp is
        /// what the offerer receives. The offerer's talent is changed by read-modify-write in the
        /// room. The offerer's card and territory are fetched from the deck and map, changed, and
        /// saved back with SaveOnlineData, so other clients can load the result.
        /// </summary>
        protected void ApplyAcceptedOfferValuesOnline(OfferOnline acceptedOffer)
        {
            AddTalent(acceptedOffer.Tp.T);
            int talent = GameMultiplayerClient.Instance.GetPlayerTalent(acceptedOffer.FromPlayerId);
            talent += acceptedOffer.Fp.T;
            GameMultiplayerClient.Instance.SetPlayerTalent(acceptedOffer.FromPlayerId, talent);
            PlayersCardsManager.Instance.UpdateTalentValues();
            // Tells the other clients to reload talent after both talent values have been written.
            GameMultiplayerClient.Instance.SendLoadTalentMessage();
            LoadOnlineBusinessCard();
            LoadOnlineTerritory();
            _myBusinessCard.AddPartnerOnline(acceptedOffer.FromPlayerId, acceptedOffer.Fp.Ep, acceptedOffer.Fp.Ip);
            string fromPlayerBusinessCardId = GameMultiplayerClient.Instance.GetPlayerBusinessCard(acceptedOffer.FromPlayerId);
            var fromPlayerBusiness = (BusinessCard) GameManager.Instance.BusinessDeck.GetCard(fromPlayerBusinessCardId);
            fromPlayerBusiness.LoadOnlineData();
            fromPlayerBusiness.AddPartnerOnline(acceptedOffer.ToPlayerId, acceptedOffer.Tp.Ep, acceptedOffer.Tp.Ip);

            string fromPlayerTerritoryId = GameMultiplayerClient.Instance.GetPlayerTerritory(acceptedOffer.FromPlayerId);
            var fromPlayerTerritory = GameManager.Instance.GameMap.GetTerritory(fromPlayerTerritoryId);
            // Resources: this territory gains Tp and loses Fp, and the offerer's territory loses
            // Tp and gains Fp. For example, Tp 2 water and Fp 3 wood gives here +2 water / -3 wood
            // and there -2 water / +3 wood.
            foreach (var myResource in _territory.Resources)
            {
                foreach (var resourceOffered in acceptedOffer.Tp.R)
                {
                    if (myResource.R.N == resourceOffered.R.N)
                    {
                        myResource.Q += resourceOffered.Q;
                        break;
                    }
                }
            }

            foreach (var myResource in _territory.Resources)
            {
                foreach (var resourceOffered in acceptedOffer.Fp.R)
                {
                    if (myResource.R.N == resourceOffered.R.N)
                    {
                        myResource.Q -= resourceOffered.Q;
                        break;
                    }
                }
            }

            foreach (var fromTerritory in fromPlayerTerritory.Resources)
            {
                foreach (var resourceOffered in acceptedOffer.Tp.R)
                {
                    if (fromTerritory.R.N == resourceOffered.R.N)
                    {
                        fromTerritory.Q -= resourceOffered.Q;
                        break;
                    }
                }
            }
            foreach (var fromTerritory in fromPlayerTerritory.Resources)
            {
                foreach (var resourceOffered in acceptedOffer.Fp.R)
                {
                    if (fromTerritory.R.N == resourceOffered.R.N)
                    {
                        fromTerritory.Q += resourceOffered.Q;
                        break;
                    }
                }
            }

            // Both territories are saved before the cards' requirements are recomputed from them
            // and saved in turn.
            fromPlayerTerritory.SaveOnlineData();
            _territory.SaveOnlineData();

            _myBusinessCard.SetupRequiredValues(_territory);
            _myBusinessCard.SaveOnlineData();

            fromPlayerBusiness.SetupRequiredValues(fromPlayerTerritory);
            fromPlayerBusiness.SaveOnlineData();
        }

        /// <summary>
        /// A CPU tells the human that his offer is rejected in a popup; closed, if given, runs
        /// when the human closes it.
        /// </summary>
        public void RejectOffer(Offer offerToReject, Action closed = null)
        {
            // The popup appears only when a CPU rejects a non-null offer from a human. The offer
            // is removed from the list in every case.
            if (IsCPU && offerToReject != null && !offerToReject.FromPlayer.IsCPU)
            {
                PopUpManager.Instance.Open(string.Empty, string.Format(LanguageManager.LoadText("Popup", "OfferRejected"), NameColored), closed, LanguageManager.LoadText("General", "Ok"), PopupType.Generic);
            }
            RemoveOffer(offerToReject);
        }

        /// <summary>
        /// Notifies the offerer with the receiver's colored name, removes the offer from the room
        /// and the local list, and refreshes the offer buttons.
        /// </summary>
        public void RejectOfferOnline(OfferOnline offerToReject)
        {
            string to = GameManager.Instance.GetPlayerNameColoredOnline(offerToReject.ToPlayerId);
            GameMultiplayerClient.Instance.PostRejectedOfferNotification(offerToReject.FromPlayerId, 
                                                                         new LogData("Popup/OfferRejected", to));
            RemoveOfferOnline(offerToReject);
            UpdateButtons();
        }

        /// <summary>
        /// On the local turn, the buttons reflect received offers. Off turn, only the make-offer
        /// button toward the turn player is shown.
        /// </summary>
        public void UpdateButtons()
        {
            if (GameMultiplayerClient.Instance.IsLocalPlayerTurn())
            {
                PlayersCardsManager.Instance.CheckOfferList(_receivedOffersOnline);
            }
            else
            {
                PlayersCardsManager.Instance.OpenMakeOfferButton(GameMultiplayerClient.Instance.PlayerPlayingTurnId());
            }
        }

        /// <summary>
        /// Adds no XP itself. It stores the XP computed from the owner's shares in
        /// PersistentData.XpValues.CompletedBusiness, and ApplyBusinessXp applies it later.
        /// </summary>
        protected void ApplyCompletedBusinessValues()
        {
           	
            
            if (_xp != null)
            {
                
                PersistentData.Instance.XpValues.CompletedBusiness = Utils.CalculateCompletedBusinessXp(_myBusinessCard, 
                                                                                                    _myBusinessCard.BusinessOwner.EntrepreneurPercentage,
                                                                                                    _myBusinessCard.BusinessOwner.InvestorPercentage);
            }
        }

        /// <summary>
        /// Online, the computed XP is also stored in the room, because ApplyBusinessXp reads it
        /// from there in multiplayer.
        /// </summary>
        protected void ApplyCompletedBusinessValuesOnline()
        {
            if (_xp != null)
            {
                PersistentData.Instance.XpValues.CompletedBusiness = Utils.CalculateCompletedBusinessXp(
                                                                                                        _myBusinessCard, 
                                                                                                        _myBusinessCard.BusinessOwnerOnline.EP,
                                                                                                        _myBusinessCard.BusinessOwnerOnline.IP);
                GameMultiplayerClient.Instance.SetLocalPlayerCompletedBusinessXp(PersistentData.Instance.XpValues.CompletedBusiness);
            }
        }
        

        /// <summary>
        /// Adds and clamps: any total below 1 becomes 0, so 30 + (-50) = -20 becomes 0. Online,
        /// every change is written to the room and other clients are told to reload. Passing
        /// canUpdate false skips the UI refresh. The reward code does this while the card counts as
        /// completed, and ShowValue refreshes later.
        /// </summary>
        public void AddTalent(int val, bool canUpdate = true)
        {
            _talent += val;
			if (_talent < 1) {
				_talent = 0;
			}
            if (PersistentData.Instance.IsMultiplayer)
            {
                GameMultiplayerClient.Instance.SetLocalPlayerTalent(_talent);
                GameMultiplayerClient.Instance.SendLoadTalentMessage();
            }

            if (canUpdate)
            {
                PlayersCardsManager.Instance.UpdateTalentValues();
            }
        }

        /// <summary>
        /// CPUs never change gold. For humans, the new total is persisted as hard currency before
        /// the GUI is updated. There is no lower bound.
        /// </summary>
        public void AddGold(int val)
        {
            if (IsCPU)
            {
                return;
            }
            _gold += val;
            Database.Instance.SetHardCurrency(_gold);
            GUIManager.Instance.SetGold(_gold);
        }

        /// <summary>
        /// Applies the XP stored earlier by ApplyCompletedBusinessValues (offline) or
        /// ApplyCompletedBusinessValuesOnline (room). CPUs gain no XP.
        /// </summary>
        public void ApplyBusinessXp()
        {
            if (IsCPU)
            {
                return;
            }
            int value = 0;
            if (PersistentData.Instance.IsMultiplayer)
            {
                value = GameMultiplayerClient.Instance.GetLocalPlayerCompletedBusinessXp();
            }
            else
            {
                value = PersistentData.Instance.XpValues.CompletedBusiness;
            }
            _xp.AddXp(value);
        }

        /// <summary>
        /// Read-once: a level-up reported here resets the XP flag and writes a log line, so it is
        /// reported once.
        /// </summary>
        public bool LeveledUp()
        {
            bool lev = _xp.LeveledUp;
            if (lev)
            {
                _xp.LeveledUp = false;
                if (PersistentData.Instance.IsMultiplayer)
                {
                    GUIManager.Instance.AddGameLogMessage("LogMessage/LevelUp", GameManager.Instance.GetPlayerNameColoredOnline(GameMultiplayerClient.Instance.LocalPlayerId));
                }
                else
                {
                    GUIManager.Instance.AddGameLogMessage("LogMessage/LevelUp", NameColored);
                }
            }
            return lev;
        }
        
        /// <summary>
        /// After the popup is confirmed, spawns a PercentageObject at the sending player's card and
        /// sends it toward the first card in ListCards, labelled with the talent gain. For example,
        /// talents 12 shows "+12". Cards without an online player are skipped.
        /// </summary>
        public void ShowPartnershipFeedback(int fromPlayerId, int talents)
        {
            string message = string.Format(LanguageManager.LoadText("Popup", "PartnershipMessage"), GameManager.Instance.GetPlayerNameColoredOnline(fromPlayerId));
            Action onFinish = () => {
                foreach (var playerCard in PlayersCardsManager.Instance.ListCards)
                {
                    if (playerCard.PlayerOnline == null)
                    {
                        continue;
                    }
                    if (playerCard.PlayerOnline.ID == fromPlayerId)
                    {
                        
                        GameObject card = Instantiate(BusinessCardCompleteScreen.Instance.PercentageObject, 
                                                      playerCard.transform.position, 
                                                      playerCard.transform.rotation) as GameObject;
                        card.transform.SetParent(BusinessCardCompleteScreen.Instance.CanvasTransform);
                        string val = "+" + talents;
                        card.GetComponent<CardSendResource>().Send(PlayersCardsManager.Instance.ListCards[0].transform.position, 1, val);
                                                                                               
                        break;
                    }
                }
            };
            PopUpManager.Instance.Open(string.Empty, message, onFinish, LanguageManager.LoadText("General", "Ok"), PopupType.Generic);
        
        }

        /// <summary>
        /// reward = the card's entrepreneur multiplier × die value, so multiplier 3 with a 4 gives
        /// 12. Each shareholder's part is computed by Utils.GetBonusValue from the reward and their
        /// EP or entrepreneur percentage, with a floor of 1 talent. Partners with a share below 1
        /// get nothing.
        /// </summary>
        private void SetEntrepreneurReward(int val)
        {
            int reward = _myBusinessCard.EntrepreneurRewardMultiply * val;
            _myBusinessCard.EntrepreneurValue = val;
            if (PersistentData.Instance.IsMultiplayer)
            {
                var playersId = new List<int>();
                var playersRewards = new List<int>();
                var messages = new List<string>();
                // messages and values are parallel lists: entry i of values holds the format
                // arguments for entry i of messages. They travel together in one LogData.
                var values = new List<object[]>();
                int bonusMain = Utils.GetBonusValue(reward, _myBusinessCard.BusinessOwnerOnline.EP);
                if (bonusMain < 1)
                {
                    bonusMain = 1;
                }
                messages.Add("BonusNotification/EntrepreneurBonus/DiceValue");
                object[] mainData0 = { GameManager.Instance.GetPlayerNameColoredOnline(GameMultiplayerClient.Instance.LocalPlayerId), val };
                values.Add(mainData0);

                messages.Add("BonusNotification/EntrepreneurBonus/TotalValue");
                object[] mainData1 = { _myBusinessCard.EntrepreneurRewardMultiply, val, reward };
                values.Add(mainData1);

                messages.Add("BonusNotification/EntrepreneurBonus/PlayerValue");
                object[] mainData2 = { GameManager.Instance.GetPlayerNameColoredOnline(GameMultiplayerClient.Instance.LocalPlayerId), 
                                       _myBusinessCard.BusinessOwnerOnline.EP, bonusMain };
                values.Add(mainData2);


                // Online, the owner always takes a share-based bonus, even without partners. The
                // UI refresh is skipped while the card counts as completed.
                AddTalent(bonusMain, !_myBusinessCard.IsCompleted());
                foreach (var partner in _myBusinessCard.PartnersOnline)
                {
                    if (partner.EP < 1)
                    {
                        continue;
                    }
                    int bonus = Utils.GetBonusValue(reward, partner.EP);
                    if (bonus < 1)
                    {
                        bonus = 1;
                    }
                    // A partner's talent is updated by read-modify-write in the room. That
                    // partner's entrepreneur points on the server are increased by one, keyed by
                    // their Facebook id.
                    int playerTalent = bonus + GameMultiplayerClient.Instance.GetPlayerTalent(partner.PId);
                    GameMultiplayerClient.Instance.SetPlayerTalent(partner.PId, playerTalent);
                    string partnerName = GameManager.Instance.GetPlayerNameColoredOnline(partner.PId);
                    playersId.Add(partner.PId);
                    playersRewards.Add(bonus);

                    messages.Add("BonusNotification/EntrepreneurBonus/PlayerValue");
                    object[] partnerData = { partnerName, partner.EP, bonus };
                    values.Add(partnerData);

                    var facebookId = GameMultiplayerClient.Instance.GetPlayerFacebookId(partner.PId);
                    NetworkConnection.Instance.GetData(facebookId, (data) => {
                        var rootNode = JSON.Parse(data);
                        if (rootNode["result"]["code"].AsInt == 0)
                        {
                            int cDone = rootNode["result"]["data"][0]["entreprenour_points"].AsInt;
                            int append = cDone + 1;
                            Debug.Log("SET ENTREP. TO PARTNER id " + partner.PId + " POINTS: " + append);
                            NetworkConnection.Instance.SetDataEntrepreneur(facebookId, append);
                        }
                    });
                }

                

                
                // One reload message after all room talent writes, then a single broadcast of
                // every reward. The room state moves to Roll_Investor_Dice.
                GameMultiplayerClient.Instance.SendLoadTalentMessage();

                GameMultiplayerClient.Instance.PostBusinessDiceValue(playersId, playersRewards, 
                                                                     new LogData("General/EntrepreneurProfit", messages, values));
                BusinessCardCompleteScreen.Instance.OpenCompletedBusiness(_myBusinessCard, 6.0f, OpenInvestorMentor);
                GameMultiplayerClient.Instance.SetPlayerCompletedBusinessState(GameMultiplayerClient.Instance.LocalPlayer, PlayerCompleteBusinessState.Roll_Investor_Dice);
            }
            else
            {
                // Offline without partners, the owner receives the full reward. With partners,
                // everyone is paid by share as above.
                int countP =  _myBusinessCard.Partners.Count;
                if (countP < 1)
                {
                    AddTalent(reward, !_myBusinessCard.IsCompleted());
                }
                else
                {
                    int bonus = Utils.GetBonusValue(reward, _myBusinessCard.BusinessOwner.EntrepreneurPercentage);
                    if (bonus < 1)
                    {
                        bonus = 1;
                    }
                    AddTalent(bonus, !_myBusinessCard.IsCompleted());

                    foreach (var partner in _myBusinessCard.Partners)
                    {
                        if (partner.EntrepreneurPercentage < 1)
                        {
                            continue;
                        }
                        bonus = Utils.GetBonusValue(reward, partner.EntrepreneurPercentage);
                        if (bonus < 1)
                        {
                            bonus = 1;
                        }
                        // For a human partner, the server entrepreneur points of the locally
                        // stored PlayerID are increased, and only when the Facebook SDK reports a
                        // login.
                        if (!partner.Partner.IsCPU)
                        {
                            if (FB.IsLoggedIn)
                            {
                                NetworkConnection.Instance.GetData(PersistentData.Instance.PlayerID, (data) => {
                                    var rootNode = JSON.Parse(data);
                                    if (rootNode["result"]["code"].AsInt == 0)
                                    {
                                        int cDone = rootNode["result"]["data"][0]["entreprenour_points"].AsInt;
                                        int append = cDone + 1;
                                        NetworkConnection.Instance.SetDataEntrepreneur(PersistentData.Instance.PlayerID, append);
                                    }
                                });
                            }
                        }
                        partner.Partner.AddTalent(bonus, !_myBusinessCard.IsCompleted());
                    }
                }
                // A CPU's result appears in a popup that leads into RollInvestorDice. A human sees
                // the completed card, which leads into OpenInvestorMentor.
                if (IsCPU == true)
                {
                    PopUpManager.Instance.Open(LanguageManager.LoadText("General", "EntrepreneurProfit"), string.Format(LanguageManager.LoadText("Popup", "CpuEntrepreneurBonus"),
                                                                                                       _myBusinessCard.EntrepreneurRewardMultiply,
                                                                                                       val, reward, NameColored), RollInvestorDice, "Ok", PopupType.Generic);
                }
                else
                {
                    BusinessCardCompleteScreen.Instance.OpenCompletedBusiness(_myBusinessCard, 6.0f, OpenInvestorMentor);
                }
            }
            // Both paths schedule the delayed talent refresh, which covers the updates skipped
            // with canUpdate false.
            StartCoroutine(ShowValue());
            
        }

        /// <summary>
        /// Refreshes the talent values after a 4.8-second WaitForSeconds, giving the reward display
        /// time to play first.
        /// </summary>
        private IEnumerator ShowValue()
        {
            yield return new WaitForSeconds(4.8f);
            PlayersCardsManager.Instance.UpdateTalentValues();
            
        }

        /// <summary>
        /// Both variants continue to RollInvestorDice when the tip is closed.
        /// </summary>
        public void OpenInvestorMentor()
        {
            if (PersistentData.Instance.IsTutorial)
            {
                MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "InvestorBonus"), 0, RollInvestorDice, MentorType.NORMAL);
            }
            else
            {
                MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "CompleteBusiness", "DiceInvestorBonus"), 20, RollInvestorDice, MentorType.HAPPY);
            }
        }

        /// <summary>
        /// Investor counterpart of SetEntrepreneurReward: reward = investor multiplier × die value,
        /// split by IP or investor percentage with the same floor of 1. Online, it ends in the
        /// Get_Insight_Card state and ShowInsightCard.
        /// </summary>
        private void SetInvestorReward(int val)
        {
            int reward = _myBusinessCard.InvestorRewardMultiply * val;
            _myBusinessCard.InvestorValue = val;
            if (PersistentData.Instance.IsMultiplayer)
            {
                var playersId = new List<int>();
                var playersRewards = new List<int>();
                var messages = new List<string>();
                var values = new List<object[]>();
                
                int bonus = Utils.GetBonusValue(reward, _myBusinessCard.BusinessOwnerOnline.IP);
                if (bonus < 1)
                {
                    bonus = 1;
                }

                messages.Add("BonusNotification/InvestorBonus/DiceValue");
                object[] mainData0 = { GameManager.Instance.GetPlayerNameColoredOnline(GameMultiplayerClient.Instance.LocalPlayerId), val };
                values.Add(mainData0);

                messages.Add("BonusNotification/InvestorBonus/TotalValue");
                object[] mainData1 = { _myBusinessCard.InvestorRewardMultiply, val, reward };
                values.Add(mainData1);

                messages.Add("BonusNotification/InvestorBonus/PlayerValue");
                object[] mainData2 = { GameManager.Instance.GetPlayerNameColoredOnline(GameMultiplayerClient.Instance.LocalPlayerId), 
                                       _myBusinessCard.BusinessOwnerOnline.IP, bonus };
                values.Add(mainData2);


                AddTalent(bonus, !_myBusinessCard.IsCompleted());
                foreach (var partner in _myBusinessCard.PartnersOnline)
                {
                    if (partner.IP < 1)
                    {
                        continue;
                    }
                    int bonusPartner = Utils.GetBonusValue(reward, partner.IP);
                    if (bonusPartner < 1)
                    {
                        bonusPartner = 1;
                    }

                    int playerTalent = bonusPartner + GameMultiplayerClient.Instance.GetPlayerTalent(partner.PId);
                    GameMultiplayerClient.Instance.SetPlayerTalent(partner.PId, playerTalent);
                    playersId.Add(partner.PId);
                    playersRewards.Add(bonusPartner);
                    string partnerName = GameManager.Instance.GetPlayerNameColoredOnline(partner.PId);
                    messages.Add("BonusNotification/InvestorBonus/PlayerValue");
                    object[] partnerData = { partnerName, partner.IP, bonusPartner };
                    values.Add(partnerData);

                    var facebookId = GameMultiplayerClient.Instance.GetPlayerFacebookId(partner.PId);
                    NetworkConnection.Instance.GetData(facebookId, (data) => {
                        var rootNode = JSON.Parse(data);
                        if (rootNode["result"]["code"].AsInt == 0)
                        {
                            int cDone = rootNode["result"]["data"][0]["investor_points"].AsInt;
                            int append = cDone + 1;
                            NetworkConnection.Instance.SetDataInvestor(facebookId, append);
                        }
                    });
                }
                // The dice are disabled here, since this is the last roll of the completion
                // sequence.
                DiceManager.Instance.Disable();
                GameMultiplayerClient.Instance.SendLoadTalentMessage();

                GameMultiplayerClient.Instance.PostBusinessDiceValue(playersId, playersRewards, 
                                                                     new LogData("General/InvestorProfit", messages, values));
                BusinessCardCompleteScreen.Instance.OpenCompletedBusiness(_myBusinessCard, ShowInsightCard);
                GameMultiplayerClient.Instance.SetPlayerCompletedBusinessState(GameMultiplayerClient.Instance.LocalPlayer, PlayerCompleteBusinessState.Get_Insight_Card);
            }
            else
            {
                int countP =  _myBusinessCard.Partners.Count;
                if (countP < 1)
                {
                    AddTalent(reward, !_myBusinessCard.IsCompleted());
                }
                else
                {
                    int bonus = Utils.GetBonusValue(reward, _myBusinessCard.BusinessOwner.InvestorPercentage);
                    if (bonus < 1)
                    {
                        bonus = 1;
                    }
                    AddTalent(bonus, !_myBusinessCard.IsCompleted());
                    foreach (var partner in _myBusinessCard.Partners)
                    {
                        if (partner.InvestorPercentage < 1)
                        {
                            continue;
                        }
                        bonus = Utils.GetBonusValue(reward, partner.InvestorPercentage);
                        if (bonus < 1)
                        {
                            bonus = 1;
                        }
                        if (!partner.Partner.IsCPU)
                        {
                            if (FB.IsLoggedIn)
                            {
                                NetworkConnection.Instance.GetData(PersistentData.Instance.PlayerID, (data) => {
                                    var rootNode = JSON.Parse(data);
                                    if (rootNode["result"]["code"].AsInt == 0)
                                    {
                                        int cDone = rootNode["result"]["data"][0]["investor_points"].AsInt;
                                        int append = cDone + 1;
                                        NetworkConnection.Instance.SetDataInvestor(PersistentData.Instance.PlayerID, append);
                                    }
                                });
                            }
                        }
                        partner.Partner.AddTalent(bonus, !_myBusinessCard.IsCompleted());
                    }
                }

                DiceManager.Instance.Disable();

                // A CPU's result popup leads to SelectNewTeritory, skipping the insight card. A
                // human goes to the insight card through CallInsight.
                if (IsCPU == true)
                {


                    PopUpManager.Instance.Open(LanguageManager.LoadText("General", "InvestorProfit"), string.Format(LanguageManager.LoadText("Popup", "CpuInvestorBonus"),
                                                                                                      _myBusinessCard.InvestorRewardMultiply,
                                                                                                      val, reward, NameColored), SelectNewTeritory, "Ok", PopupType.Generic);
                }
                else
                {
                    CallInsight();
                }
            }
            StartCoroutine(ShowValue());
        }

        private void CallInsight()
        {
            StartCoroutine(WaitToInsight());
        }

        /// <summary>
        /// Opens the completed card with ShowInsightCard as continuation. The tutorial puts a
        /// mentor tip between the two.
        /// </summary>
        private IEnumerator WaitToInsight()
        {
            if (PersistentData.Instance.IsTutorial)
            {
                BusinessCardCompleteScreen.Instance.OpenCompletedBusiness(_myBusinessCard, () => {
                    MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "InsightCard"), 0, ShowInsightCard, MentorType.NORMAL);
                });
            }
            else
            {
                BusinessCardCompleteScreen.Instance.OpenCompletedBusiness(_myBusinessCard, ShowInsightCard);
            }
            
            yield return new WaitForSeconds(2.0f);
        }

        /// <summary>
        /// The insight-card screen continues to ShowBackTerritory.
        /// </summary>
        public void ShowInsightCard()
        {
            GUIManager.Instance.OpenSelectInsightCardScreen(this, ShowBackTerritory);
        }

        /// <summary>
        /// Online, clears the room's insight-card entry before showing the enders screen. Closing
        /// it continues to ShowBackTerritory.
        /// </summary>
        public void OpenEndersScreen()
        {
            if (PersistentData.Instance.IsMultiplayer)
            {
                GameMultiplayerClient.Instance.SetPlayerInsightCard(GameMultiplayerClient.Instance.LocalPlayer, string.Empty);
            }
            EndersScreen.Instance.ShowEndersScreen(ShowBackTerritory);
        }

        /// <summary>
        /// Online, clears the insight card and records the Back_Territory state. A territory that
        /// is sustainable at this point counts toward _sustainableTerritories. The back-territory
        /// screen then continues to SelectNewTeritory.
        /// </summary>
        public void ShowBackTerritory()
        {
            if (PersistentData.Instance.IsMultiplayer)
            {
                GameMultiplayerClient.Instance.SetPlayerInsightCard(GameMultiplayerClient.Instance.LocalPlayer, string.Empty);
                GameMultiplayerClient.Instance.SetPlayerCompletedBusinessState(GameMultiplayerClient.Instance.LocalPlayer, PlayerCompleteBusinessState.Back_Territory);
            }
            if (_territory.IsSustainable)
            {
                AddSustainableTerritoryOnCompleteBusiness();
            }

            BackTerritory.Instance.Init(SelectNewTeritory);

        }

        /// <summary>
        /// Creates a new BusinessCard ScriptableObject and clones the drawn card into it, so the
        /// player edits its own instance. The tutorial draws fixed cards. Humans otherwise draw
        /// according to their XP level, and CPUs draw at random from the deck.
        /// </summary>
        public void DrawBusinessCard()
        {
			_myBusinessCard = ScriptableObject.CreateInstance<BusinessCard>();
            if (IsCPU)
            {
                if (PersistentData.Instance.IsTutorial)
                {
                    _myBusinessCard.Clone(GameManager.Instance.BusinessDeck.DrawCard(27) as BusinessCard);
                }
                else
                {
                    _myBusinessCard.Clone(GameManager.Instance.BusinessDeck.DrawCard() as BusinessCard);
                }
                
            }
            else
            {
                if (PersistentData.Instance.IsTutorial)
                {
                    _myBusinessCard.Clone(GameManager.Instance.BusinessDeck.DrawCard(24) as BusinessCard);
                }
                else
                {
                    _myBusinessCard.Clone(GameManager.Instance.BusinessDeck.DrawBusinessCard(_xp.Level));
                }
            }
            _myBusinessCard.Init(this);
            // Before the game has started, the card is only initialised. A human's minimized card
            // is updated afterwards, unless the card-selection screen is open.
            if (!GameManager.Instance.IsGameStarted)
            {
                return;
            }
            if (!IsCPU && !GUIManager.Instance.IsSelectCardScreenOpen)
            {
                BusinessCardCompleteScreen.Instance.FillMinimizedCard(_myBusinessCard);
            }
        }
        
        /// <summary>
        /// CPUs hold no challenge card. A human's card is drawn according to the game duration.
        /// </summary>
        public void DrawChallengeCard()
        {
            if (IsCPU)
            {
                return;
            }
            _myChallengeCard = GameManager.Instance.ChallengeDeck.DrawChallengeCard(GameManager.Instance.GameDuration);
        }

        /// <summary>
        /// Sets the local card and records the id in the room under the local player id.
        /// </summary>
        public void DrawChallengeCardOnline(string id)
        {
            _myChallengeCard = GameManager.Instance.ChallengeDeck.GetCard(id) as ChallengeCard;
            GameMultiplayerClient.Instance.SetPlayerChallengeCard(GameMultiplayerClient.Instance.LocalPlayerId, id);
        }

        /// <summary>
        /// Clones the deck card into a new instance and loads its room data. The card is
        /// initialised and saved only when the room holds no initialised state for it yet, so
        /// existing progress is kept.
        /// </summary>
        public void DrawBusinessCardOnline(string id)
        {
			_myBusinessCard = ScriptableObject.CreateInstance<BusinessCard>();
            _myBusinessCard.Clone(GameManager.Instance.BusinessDeck.GetCard(id) as BusinessCard);
            _myBusinessCard.LoadOnlineData();
            
            if (!_myBusinessCard.Initialized)
            {
                _myBusinessCard.InitOnline(GameMultiplayerClient.Instance.LocalPlayerId);
                _myBusinessCard.SaveOnlineData();
            }
        }

        public void ClearOffersList()
        {
            _receivedOffers.Clear();
        }

        /// <summary>
        /// The server keeps completed challenge ids as one comma-separated string, where the
        /// literal "null" (any case) means none. An id is appended only if missing: "A,B" plus C
        /// becomes "A,B,C", and B again writes nothing. Without a Facebook SDK login nothing is
        /// saved.
        /// </summary>
        public void SaveChallenge(string challengeId)
        {
            if (!FB.IsLoggedIn)
            {
                return;
            }
            NetworkConnection.Instance.GetData(PersistentData.Instance.PlayerID, (data) => {
                var rootNode = JSON.Parse(data);
                if (rootNode["result"]["code"].AsInt == 0)
                {
                    string cDone = rootNode["result"]["data"][0]["concluded_challenge_cards"].Value;
                    if (cDone.ToLower() == "null")
                    {
                        cDone = challengeId;
                    }
                    else
                    {
                        string[] cList = cDone.Split(',');
                        bool exists = false;
                        foreach (var c in cList)
                        {
                            if (c == challengeId)
                            {
                                exists = true;
                                break;
                            }
                        }
                        if (exists)
                        {
                            return;
                        }
                        cDone = cDone + "," + challengeId;
                    }
                    NetworkConnection.Instance.SetCompletedChallengesData(PersistentData.Instance.PlayerID, cDone);

                }
            });
        }
        
        /// <summary>
        /// Offline turn start, run for every player. The log line is written only for the turn
        /// owner, and every player's completion flag is reset.
        /// </summary>
        public void StartTurn()
        {
            if (IsMyTurn)
            {
                GUIManager.Instance.AddGameLogMessage("LogMessage/TurnInfo", NameColored);
            }
            AlreadyCompletedBusinessThisTurn = false;
            // A CPU runs its turn logic only on its own turn, but every CPU receives the
            // MAKE_OFFER message, on or off turn.
            if (IsCPU)
            {
                if (IsMyTurn)
                {
                    (this as PlayerCPU).CPUStartTurn();
                }
                LanteNo.MessageDispatcher.Instance().DispatchMessage(0, -1, this.ID, MessageType.MAKE_OFFER, null);
            }else
            {
                BusinessCardCompleteScreen.Instance.FillMinimizedCard(_myBusinessCard);
                DiceManager.Instance.DisableDiceCollider();
                // The tutorial returns here, skipping challenge handling as well as the exchange
                // panel and offer-button setup below.
                if (PersistentData.Instance.IsTutorial)
                {
                    return;
                }
                else if (_myChallengeCard.CheckCompleted())
                {
                    // A completed challenge is sent to the server on each turn it remains
                    // complete. SaveChallenge ignores ids already stored.
                    SaveChallenge(_myChallengeCard.Id);
                    // A challenge already in the completed list gets only the mentor tip. A new
                    // one is added through CheckChallengeComplete, then celebrated and shown on
                    // the challenge panel.
                    if(_completedChallengeCards.Contains(_myChallengeCard))
                    {
                        
                        MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Gameplay", "ChallengeCompleted"), 20, MentorType.HAPPY);

                    }else
                    {   
                        
                        MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Gameplay", "ChallengeCompleted"), 20, () => {
                            
                            CheckChallengeComplete();
                            ChallengeCongratulations.Instance.ShowChallengeCongratulations(() => {
                                
								ChallengeCardPanel.Instance.ShowIndividualChallenge();
							});

						}, MentorType.HAPPY);
                    }    	
                }
                else if (GameManager.Instance.CommonChallengeCompleted() && !_gotCommonChallengeReward)
                {
                    // The common-challenge reward is offered only while _gotCommonChallengeReward
                    // is false. GotCommonChallengeReward sets it once the panel reports the
                    // reward.
                    MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Gameplay", "CommomChallengeCompleted"), 20, () => {
                        
						GameAchievements.WorldSustainable();

                        ChallengeCongratulations.Instance.ShowChallengeCongratulations(() => {
                            
							ChallengeCardPanel.Instance.ShowCommonChallenge(GotCommonChallengeReward);
						
						});
                        
                    }, MentorType.HAPPY);
                }


                // The exchange panel is enabled only on this player's own turn. Off turn, this
                // player gets an offer button toward the turn player.
                GameManager.Instance.SetExchangePanel(IsMyTurn);
				
				if (!IsMyTurn) {
                    PlayersCardsManager.Instance.OpenOfferButton(GameManager.Instance.PlayerTurn);
				}


            }
        }

        /// <summary>
        /// Replaces the local offers with the room's list. Unlike CheckOffersListOnline, an empty
        /// room list empties the local list.
        /// </summary>
        private void ResetOffersListOnline()
        {
            _receivedOffersOnline.Clear();
            List<OfferOnline> list = GameMultiplayerClient.Instance.LocalPlayerGetOffers();
            if (list.Count > 0)
            {
                foreach (var off in list)
                {
                    _receivedOffersOnline.Add(off);
                }
                
            }
        }

        /// <summary>
        /// Multiplayer turn start. Card, territory and challenge card are loaded from the room when
        /// missing, then challenge progress is checked. The offer widgets are rebuilt from the room
        /// for the current turn owner.
        /// </summary>
        public void StartTurnOnline()
        {
			if (_receivedOffersOnline == null) {
				_receivedOffersOnline = new List<OfferOnline>();
			}

            _offerAccepted = false;
            // The deck's card is used without cloning, and its room data is loaded into it.
            if (_myBusinessCard == null)
            {
                string id = GameMultiplayerClient.Instance.GetPlayerBusinessCard(GameMultiplayerClient.Instance.LocalPlayer);
                _myBusinessCard = (BusinessCard)GameManager.Instance.BusinessDeck.GetCard(id);
                _myBusinessCard.LoadOnlineData();

            }
            // Requirements are recomputed only when the territory is loaded here, since they
            // depend on the territory's resources.
            if (_territory == null)
            {
                string id = GameMultiplayerClient.Instance.GetPlayerTerritory(GameMultiplayerClient.Instance.LocalPlayerId);
                _territory = GameManager.Instance.GameMap.GetTerritory(id);
                _myBusinessCard.SetupRequiredValues(_territory);
            }

            if (_myChallengeCard == null)
            {
                string id = GameMultiplayerClient.Instance.GetPlayerChallengeCard(GameMultiplayerClient.Instance.LocalPlayerId);
                _myChallengeCard = (ChallengeCard)GameManager.Instance.ChallengeDeck.GetCard(id);
            }

            // CheckCompleted updates the card's completion state, and IsCompleted is read right
            // after.
            _myChallengeCard.CheckCompleted();
            if (_myChallengeCard.IsCompleted)
            {
                SaveChallenge(_myChallengeCard.Id);
                // Already-recorded ids get only the tip. CheckChallengeComplete records a new id
                // in the room list.
                if(_completedChallengeCardsOnline.Contains(_myChallengeCard.Id))
                {               
                    MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Gameplay", "ChallengeCompleted"), 20, MentorType.HAPPY);

                }else
                {   
                    
                    MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Gameplay", "ChallengeCompleted"), 20, () => {
                        
                        CheckChallengeComplete();
                        ChallengeCongratulations.Instance.ShowChallengeCongratulations(() => {
                            
                            ChallengeCardPanel.Instance.ShowIndividualChallenge();
                        });

                    }, MentorType.HAPPY);
                }              
            }
            else if (GameManager.Instance.CommonChallengeCompleted() && !_gotCommonChallengeReward)
            {
                MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Gameplay", "CommomChallengeCompleted"), 20, () => {
                    GameAchievements.WorldSustainable();
                    ChallengeCongratulations.Instance.ShowChallengeCongratulations(() => {
                        ChallengeCardPanel.Instance.ShowCommonChallenge(GotCommonChallengeReward);
                    });
                    
                }, MentorType.HAPPY);
            }
            GUIManager.Instance.ShowTopBar();
            PlayersCardsManager.Instance.CloseAllCompletedBusinessText();
            PlayersCardsManager.Instance.CloseAllSentOfferInfo();
            PlayersCardsManager.Instance.CloseAllOfferButtons();
            BusinessCardCompleteScreen.Instance.FillMinimizedCard(_myBusinessCard);
            DiceManager.Instance.DisableDiceCollider();
            // The local offers are refreshed from the room before any offer widget below reads
            // them.
            ResetOffersListOnline();
            
            GameManager.Instance.ButtonChat.SetActive(true);

            if (GameMultiplayerClient.Instance.IsLocalPlayerTurn())
            {
                GameManager.Instance.ButtonEndTurn.SetActive(true);
                PlayersCardsManager.Instance.CheckOfferList(_receivedOffersOnline);
                // These are Photon room players, not this class. Each one's ID is passed as the
                // player id. For every player the local player has already sent an offer to, the
                // offer button becomes sent-offer info.
                List<ExitGames.Client.Photon.LoadBalancing.Player> localPlayers = GameMultiplayerClient.Instance.PlayersListInRoom();
                foreach (var p in localPlayers)
                {
                    if (GameMultiplayerClient.Instance.LocalPlayerSentOfferTo(p.ID))
                    {
                        PlayersCardsManager.Instance.CloseOfferButton(p.ID);
                        PlayersCardsManager.Instance.OpenSentOfferInfo(p.ID);
                    }
                }
            }
            else
            {
                GameManager.Instance.SetExchangePanel(false);
                GameManager.Instance.ButtonEndTurn.SetActive(false);

                // While the turn owner is inside a completion sequence (state not None), only a
                // completed-business notice is shown. Otherwise there are three cases: the turn
                // owner's offer to this player can be viewed, an offer already sent to them shows
                // as sent, or a make-offer button appears.
                var forTurnState = GameMultiplayerClient.Instance.GetPlayerCompletedBusinessState(GameMultiplayerClient.Instance.PlayerPlayingTurnId());
                if (forTurnState != PlayerCompleteBusinessState.None)
                {
                    PlayersCardsManager.Instance.CloseAllOfferButtons();
                    PlayersCardsManager.Instance.OpenCompletedBusinessText(GameMultiplayerClient.Instance.PlayerPlayingTurnId());
                }
                else
                {
                    OfferOnline offer = OfferFromPlayerTurn(GameMultiplayerClient.Instance.PlayerPlayingTurnId());
                    if (offer == null)
                    {
                        if (GameMultiplayerClient.Instance.LocalPlayerSentOfferTo(GameMultiplayerClient.Instance.PlayerPlayingTurnId()))
                        {
                            PlayersCardsManager.Instance.OpenSentOfferInfo(GameMultiplayerClient.Instance.PlayerPlayingTurnId());
                        }
                        else
                        {
                            PlayersCardsManager.Instance.OpenMakeOfferButton(GameMultiplayerClient.Instance.PlayerPlayingTurnId());
                        }
                        
                    
                    }
                    else
                    {
                        
                        PlayersCardsManager.Instance.OpenViewOfferButton(offer);
                    
                    }
                }
            }

        }

        /// <summary>
        /// Clears received offers both locally and in the room.
        /// </summary>
        public void EndTurn()
        {
            _receivedOffersOnline.Clear();
            GameMultiplayerClient.Instance.LocalPlayerClearOffers();
        }

        /// <summary>
        /// Sends null to the turn player. ReceiveOffer stores it and still triggers the CPU's
        /// analysis or the human's offer-list check.
        /// </summary>
        public void MakeNoOffer()
        {
            GameManager.Instance.PlayerTurn.ReceiveOffer(null);
        }

        /// <summary>
        /// Opens the custom-offer screen with a new offer from this player to the current turn
        /// player.
        /// </summary>
        void MakeCustomOffer()
        {
            GUIManager.Instance.CloseAll();
            GUIManager.Instance.OpenCustomOfferScreen(new Offer(this, GameManager.Instance.PlayerTurn));
        }

        /// <summary>
        /// Offers are only possible when one side is on turn. The screen does not open if p already
        /// has an offer in this player's received list.
        /// </summary>
        public void MakeOfferToPlayer(Player p)
        {
            if (!IsMyTurn && !p.IsMyTurn)
            {
                return;
            }
            foreach (var offer in _receivedOffers)
            {
                if (offer == null)
                {
                    continue;
                }
                if (offer.FromPlayer == p)
                {
                    PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "AlreadyMadeOffer"), "Ok", PopupType.Generic);
                    return;
                }
            }
            GUIManager.Instance.CloseAll();
            GUIManager.Instance.OpenCustomOfferScreen(new Offer(this, p));
        }

        /// <summary>
        /// Multiplayer version: allowed on the local turn or toward the turn player. It refuses
        /// when an offer from playerId is already in the received list.
        /// </summary>
        public void MakeOfferToPlayer(int playerId)
        {
			if (!PersistentData.Instance.IsMultiplayer) {
				return;
			}
            if (!GameMultiplayerClient.Instance.IsLocalPlayerTurn() && 
                GameMultiplayerClient.Instance.PlayerPlayingTurnId() != playerId)
            {
                return;
            }
            foreach (var offer in _receivedOffersOnline)
            {
                if (offer.FromPlayerId == playerId)
                {
                    PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "AlreadyReceivedOffer"), "Ok", PopupType.Generic);
                    return;
                }
            }
            GUIManager.Instance.CloseAll();
            GUIManager.Instance.OpenCustomOfferScreenOnline(new OfferOnline(GameMultiplayerClient.Instance.LocalPlayerId, playerId));
        }

        /// <summary>
        /// Opens the online offer screen addressed to the turn player, with no turn or duplicate
        /// checks.
        /// </summary>
        public void MakeCustomOfferOnline()
        {
            GUIManager.Instance.OpenCustomOfferScreenOnline(new OfferOnline(GameMultiplayerClient.Instance.LocalPlayerId, GameMultiplayerClient.Instance.PlayerPlayingTurnId()));
        }

        /// <summary>
        /// The local list is replaced only when the room has at least one offer. An empty room list
        /// leaves local entries in place before the buttons are refreshed.
        /// </summary>
        public void CheckOffersListOnline()
        {
            List<OfferOnline> list = GameMultiplayerClient.Instance.LocalPlayerGetOffers();
            if (list.Count > 0)
            {
                _receivedOffersOnline.Clear();
                foreach (var off in list)
                {
                    _receivedOffersOnline.Add(off);
                }
                
            }
            PlayersCardsManager.Instance.CheckOfferList(_receivedOffersOnline);
        }

        /// <summary>
        /// Returns the first received offer from the given sender, or null if there is none.
        /// </summary>
        OfferOnline OfferFromPlayerTurn(int playerId)
        {
                foreach (var offer in _receivedOffersOnline)
                {
                    if (offer.FromPlayerId == playerId)
                    {
                        return offer;
                    }
                }

            return null;
        }

        /// <summary>
        /// True if any received offer comes from the given sender.
        /// </summary>
        public bool HaveOfferFromPlayer(int playerId)
        {
            foreach (var offer in _receivedOffersOnline)
            {
                if (offer.FromPlayerId == playerId)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Loads card and territory only if they are missing, then refreshes the minimized card.
        /// The loaders do nothing for values already held.
        /// </summary>
        public void OfferOnlineAccepted()
        {
            LoadOnlineTerritory();
            LoadOnlineBusinessCard();
            BusinessCardCompleteScreen.Instance.FillMinimizedCard(_myBusinessCard);
        }
        public void LoadEntrepreneurBonus()
        {
        }
        public void LoadInvestorBonus()
        {
        }
        /// <summary>
        /// Adds the room's talent bonus through AddTalent, so the result is clamped and synced back
        /// to the room.
        /// </summary>
        public void LoadTalentBonus()
        {
            int bonus = GameMultiplayerClient.Instance.GetTalentBonus();
            AddTalent(bonus);
        }

        /// <summary>
        /// Adds the room's XP bonus directly to the XP object.
        /// </summary>
        public void LoadXpBonus()
        {
            int bonus = GameMultiplayerClient.Instance.GetXpBonus();
            _xp.AddXp(bonus);
        }

        /// <summary>
        /// Takes a completed-business id left in the room for this player, adds it to the list,
        /// saves the list, and sets the room entry to null so it is not added twice. An empty entry
        /// does nothing.
        /// </summary>
        public void LoadCompletedBusinessOnline()
        {
            if (!PersistentData.Instance.IsMultiplayer)
            {
                return;
            }


            string completedBusiness = GameMultiplayerClient.Instance.GetCompletedBusinessCard();
            if (string.IsNullOrEmpty(completedBusiness))
            {
                return;
            }
            _completedBusinessCardsOnline.Add(completedBusiness);
            SaveCompletedBusiness();
            GameMultiplayerClient.Instance.SetCompletedBusinessCard(GameMultiplayerClient.Instance.LocalPlayerId, null);
        }

        /// <summary>
        /// Overwrites talent from the room without clamping, syncing or a UI refresh.
        /// </summary>
        public void LoadTalent()
        {
            _talent = GameMultiplayerClient.Instance.GetPlayerTalent(GameMultiplayerClient.Instance.LocalPlayerId);
        }

        public void CheckOffersListOffline()
        {
            PlayersCardsManager.Instance.CheckOfferList(_receivedOffersOnline);
        }
        
        /// <summary>
        /// Opens the first non-null received offer from p, if there is one.
        /// </summary>
        public void OpenOfferFromPlayer(Player p, Sprite offerStateSprite)
        {
            foreach (var offer in _receivedOffers)
            {
                if (offer == null)
                {
                    continue;
                }
                if (offer.FromPlayer == p)
                {
                    GUIManager.Instance.OpenOffer(offer, offerStateSprite);
                    break;
                }
            }
        }

        /// <summary>
        /// Opens the first received online offer from the given id, if there is one.
        /// </summary>
        public void OpenOfferFromPlayer(int playerId, Sprite offerStateSprite)
        {
            foreach (var offer in _receivedOffersOnline)
            {
                if (offer.FromPlayerId == playerId)
                {
                    GUIManager.Instance.OpenOffer(offer, offerStateSprite);
                    break;
                }
            }
        }

        public void OpenBusinessCard()
        {
            BusinessCardCompleteScreen.Instance.OpenCompletedBusiness(_myBusinessCard);
        }

        /// <summary>
        /// Drops all received offers in both modes. The room's copy is not touched here.
        /// </summary>
        public void GameEnded()
        {
            _receivedOffers.Clear();
            _receivedOffersOnline.Clear();
        }
        
        /// <summary>
        /// Assigns a territory when none is recorded. It picks one at random among territories
        /// without an owner, so at least one must be free. Range(0, Count) with ints gives indexes
        /// 0 to Count-1. Ownership is set on the territory and in the room, an avatar pin in the
        /// player's color is placed at its spawn point, and the territory is saved.
        /// </summary>
        public void NullTerritoryHandle()
        {

            if (_territory != null)
            {
                return;
            }
            List<Territory> territoryAvailable = new List<Territory>();
            foreach (var t in GameManager.Instance.GameMap.TerritoryList)
            {
                if (!t.HaveOwner)
                {
                    territoryAvailable.Add(t);
                }
            }
            _territory = territoryAvailable[UnityEngine.Random.Range(0, territoryAvailable.Count)];
            _territory.OwnerId = GameMultiplayerClient.Instance.LocalPlayerId;
            UnityEngine.Transform pineOriginal = ServerSideManager.Instance.GetAvatarPine(GameMultiplayerClient.Instance.GetPlayerAvatarId(GameMultiplayerClient.Instance.LocalPlayerId));
            UnityEngine.Transform pine = UnityEngine.Object.Instantiate<UnityEngine.Transform>(pineOriginal);
            string color = GameManager.Instance.GetPlayerColorOnline(GameMultiplayerClient.Instance.LocalPlayerId);
            // Utils.HexToColor turns the stored hex color string into a Color for the pin's
            // material.
            pine.GetComponent<Renderer>().material.color = Utils.HexToColor(color);
            

            GameMultiplayerClient.Instance.SetPlayerTerritory(GameMultiplayerClient.Instance.LocalPlayerId, _territory.Id);
            pine.SetParent(_territory.SpawnPoint);
            pine.localPosition = Vector3.zero;
            _territory.SaveOnlineData();
        }

        /// <summary>
        /// Ensures a territory first, because InitOnline needs it. Then, if no card is held, draws
        /// a card id for the player's level, records it in the room, initialises the deck's card
        /// for the local player and saves it.
        /// </summary>
        public void NullBusinessHandle()
        {
            if (_territory == null)
            {
                NullTerritoryHandle();
            }
            if (_myBusinessCard != null)
            {
                return;
            }
            string businessId = GameManager.Instance.BusinessDeck.DrawBusinessCardOnline(Level);
            GameMultiplayerClient.Instance.SetLocalPlayerBusinessCard(businessId);
            var businessCard = GameManager.Instance.BusinessDeck.GetCard(businessId) as BusinessCard;

            businessCard.InitOnline(GameMultiplayerClient.Instance.LocalPlayerId, _territory);

            businessCard.SaveOnlineData();
            _myBusinessCard = businessCard;
        }

        /// <summary>
        /// If no challenge card is held, draws one by id, keeps the deck's card and records the id
        /// in the room.
        /// </summary>
        public void NullChallengeHandle()
        {
            if (_myChallengeCard != null)
            {
                return;
            }
            string challengeId = GameManager.Instance.ChallengeDeck.DrawCardOnline();
            _myChallengeCard = GameManager.Instance.ChallengeDeck.GetCard(challengeId) as ChallengeCard;
            GameMultiplayerClient.Instance.SetLocalPlayerChallengeCard(challengeId);
        }
        /// <summary>
        /// Rebuilds local state after rejoining a room. Talent and the sustainable count are read
        /// first. Territory, business card and challenge card come from the room, or from the
        /// Null*Handle methods when the room has none, and bonuses and offers are reloaded before
        /// the UI is refreshed.
        /// </summary>
        public void Rejoined()
        {
            
            _talent = GameMultiplayerClient.Instance.GetPlayerTalent(GameMultiplayerClient.Instance.LocalPlayerId);
            _sustainableTerritories = GameMultiplayerClient.Instance.GetSustainableTerritories(GameMultiplayerClient.Instance.LocalPlayerId);
            
            string territoryId = GameMultiplayerClient.Instance.GetPlayerTerritory(GameMultiplayerClient.Instance.LocalPlayerId);
            if (string.IsNullOrEmpty(territoryId))
            {
                NullTerritoryHandle();
            }
            else
            {
                _territory = GameManager.Instance.GameMap.GetTerritory(territoryId);
            }

            string businessId = GameMultiplayerClient.Instance.GetPlayerBusinessCard(GameMultiplayerClient.Instance.LocalPlayer);
            if (string.IsNullOrEmpty(businessId))
            {
                NullBusinessHandle();
            }
            else
            {
                _myBusinessCard = (BusinessCard)GameManager.Instance.BusinessDeck.GetCard(businessId);
                _myBusinessCard.LoadOnlineData();
            }
            _gotCommonChallengeReward = GameMultiplayerClient.Instance.GetLocalPlayerGotCommonChallenge();
            // Needs both territory and card, which the branches above guarantee.
            _myBusinessCard.SetupRequiredValues(_territory);
            
            string challengeId = GameMultiplayerClient.Instance.GetPlayerChallengeCard(GameMultiplayerClient.Instance.LocalPlayerId);
            if (string.IsNullOrEmpty(challengeId))
            {
                NullChallengeHandle();
            }
            else
            {
                _myChallengeCard = (ChallengeCard)GameManager.Instance.ChallengeDeck.GetCard(challengeId);
            }

            // The completed list is reloaded from the room again by LoadCompletedBusiness right
            // after.
            string list = GameMultiplayerClient.Instance.GetLocalPlayerCompletedBusinessList();
            if (!string.IsNullOrEmpty(list))
            {
                _completedBusinessCardsOnline = Utils.DeserializeClass < List<string> >(list);
            }
            LoadCompletedBusiness();
            LoadCompletedChallenges();
            // Bonuses go through AddTalent and AddXp, so they add to the talent value read above.
            LoadTalentBonus();
            LoadXpBonus();
            // The offer list is recreated here and refilled from the room by CheckOffersListOnline
            // at the end.
            _receivedOffersOnline = new List<OfferOnline>();
            PlayersCardsManager.Instance.Init();
            GUIManager.Instance.LoadGameLog();

            TerritoryPanel.Instance.SetTerritoryPanelValues();

            CheckOffersListOnline();
        }

        /// <summary>
        /// Records the current challenge card as completed. Nothing happens without a card, or if
        /// the card is not completed.
        /// </summary>
        public void CheckChallengeComplete()
        {
            if (_myChallengeCard == null)
            {
                return;
            }
            if (!_myChallengeCard.IsCompleted)
            {
                return;
            }
			// Online: the id goes into the room list, which is saved, and the room's challenge
			// entry is set to null. The local player's server challenge_points are increased by
			// one, keyed by their Facebook id.
			if (PersistentData.Instance.IsMultiplayer)
			{
                if (_completedChallengeCardsOnline == null)
                {
                    _completedChallengeCardsOnline = new List<string>();
                }
                
                _completedChallengeCardsOnline.Add(_myChallengeCard.Id);
                SaveCompletedChallenges();
                GameMultiplayerClient.Instance.SetLocalPlayerChallengeCard(null);

                var facebookId = GameMultiplayerClient.Instance.GetPlayerFacebookId(GameMultiplayerClient.Instance.LocalPlayer.ID);
                NetworkConnection.Instance.GetData(facebookId, (data) => {
                    var rootNode = JSON.Parse(data);
                    if (rootNode["result"]["code"].AsInt == 0)
                    {
                        int cDone = rootNode["result"]["data"][0]["challenge_points"].AsInt;
                        int append = cDone + 1;
                        NetworkConnection.Instance.SetDataChallenge(facebookId, append);
                    }
                });
            }
            else
            {
                // Offline: the card object goes into the completed list, which feeds
                // GetTotalPoints. challenge_points on the server are increased only when the
                // Facebook SDK reports a login.
                if (_completedChallengeCards == null)
                {
                    _completedChallengeCards = new List<ChallengeCard>();
                }
            	_completedChallengeCards.Add(_myChallengeCard);

            	if (FB.IsLoggedIn)
            	{
                	NetworkConnection.Instance.GetData(PersistentData.Instance.PlayerID, (data) => {
	                    var rootNode = JSON.Parse(data);
	                    if (rootNode["result"]["code"].AsInt == 0)
	                    {
	                        int cDone = rootNode["result"]["data"][0]["challenge_points"].AsInt;
	                        int append = cDone + 1;
	                        NetworkConnection.Instance.SetDataChallenge(PersistentData.Instance.PlayerID, append);
	                    }
                	});


            	}
			}
            // Only humans earn the achievement, in both modes.
            if (!IsCPU)
            {
                GameAchievements.ChallengeComplete();
            }

        }


        /// <summary>
        /// Called from ShowBackTerritory when the territory is sustainable at that point. Online,
        /// the new count is also written to the room.
        /// </summary>
        private void AddSustainableTerritoryOnCompleteBusiness()
        {
            _sustainableTerritories++;
            if (PersistentData.Instance.IsMultiplayer)
            {
                GameMultiplayerClient.Instance.SetSustainableTerritories(GameMultiplayerClient.Instance.LocalPlayerId, _sustainableTerritories);
            }
        }

        /// <summary>
        /// Brings the local player up to date with changes made in the room while it was away.
        /// LoadCompletedBusiness runs before LoadCompletedBusinessOnline, so the waiting id is
        /// appended to the current room list before that list is saved back.
        /// </summary>
        public void BusinessCompletedWhileOffline()
        {
            LoadCompletedBusiness();
            LoadCompletedChallenges();
            LoadTalentBonus();
            LoadXpBonus();
            LoadCompletedBusinessOnline();
            string territoryId = GameMultiplayerClient.Instance.GetPlayerTerritory(GameMultiplayerClient.Instance.LocalPlayerId);
            if (string.IsNullOrEmpty(territoryId))
            {
                NullTerritoryHandle();
            }
            else
            {
                _territory = GameManager.Instance.GameMap.GetTerritory(territoryId);
            }

            string businessId = GameMultiplayerClient.Instance.GetPlayerBusinessCard(GameMultiplayerClient.Instance.LocalPlayer);
            if (string.IsNullOrEmpty(businessId))
            {
                NullBusinessHandle();
            }
            else
            {
                _myBusinessCard = (BusinessCard)GameManager.Instance.BusinessDeck.GetCard(businessId);
                _myBusinessCard.LoadOnlineData();
            }


            TerritoryPanel.Instance.SetTerritoryPanelValues();
            BusinessCardCompleteScreen.Instance.FillMinimizedCard(_myBusinessCard);

        }
        

        /// <summary>
        /// Offline score only; multiplayer returns 0. Each completed business and challenge is
        /// worth 100, plus talent, and each sustainable territory adds 10% of that base. For
        /// example, 2 businesses, 1 challenge and 150 talent give 450, and 3 sustainable
        /// territories add 0.3 × 450 = 135, for a total of 585 after rounding.
        /// </summary>
        public int GetTotalPoints()
        {
            if (PersistentData.Instance.IsMultiplayer)
            {
                return 0;
            }

            float intTotal = _completedBusinessCards.Count * 100 + Talent + _completedChallengeCards.Count * 100;
            float floatTotal = _sustainableTerritories * 0.1f * intTotal;
            return Mathf.RoundToInt(intTotal + floatTotal);
        }
    }
}
