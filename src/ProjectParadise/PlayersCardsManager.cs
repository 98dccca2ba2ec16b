/*
 * Keeps the row of player cards shown during a match in step with game state, both offline against
 * CPU players and online in a Photon room. Init binds players to cards, putting the local or human
 * player on the first card and everyone else on the following cards in list order. Most other
 * methods then find a card by its offline Player or its online player ID and switch its offer
 * button, turn indicator, status or notice texts. Offline branches read GameManager players and
 * offers; online branches query GameMultiplayerClient and reload business cards from online data
 * before testing completion. Init should run before the lookup methods, which match cards against
 * the players bound there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectParadise {
    /// <summary>
    /// Singleton owning the serialized card slots; slot 0 is reserved for the local or human
    /// player.
    /// </summary>
    public class PlayersCardsManager : SingletonMonoBehaviour<PlayersCardsManager> {

        /// <summary>
        /// Tutorial pointer that PresentPlayerInformation shows and DoClosePresentation hides.
        /// </summary>
        [SerializeField]
        private GameObject _tutorialHand;
        [SerializeField]
        private List<PlayerCard> _listCards = new List<PlayerCard>();

        public GameObject tutorialMakeOfferHand;

        /// <summary>
        /// Returns the serialized list itself rather than a copy, so changes made through it change
        /// the cards this manager iterates.
        /// </summary>
        public List<PlayerCard> ListCards {
            get {
                return _listCards;
            }
        }

        /// <summary>
        /// Closes every offer button first so no button state survives from before binding. Slot 0
        /// takes the local player; i counts the other slots from 1. Example online with ordered
        /// players [A, Local, B]: A goes to card 1, Local to card 0, B to card 2. The list needs at
        /// least as many cards as players.
        /// </summary>
        public void Init() {
            int i = 1;
            CloseAllOfferButtons();
            if (PersistentData.Instance.IsMultiplayer) {

                List<ExitGames.Client.Photon.LoadBalancing.Player> list = GameMultiplayerClient.Instance.PlayersListOrdered();
                foreach (var p in list) {
                    if (p == GameMultiplayerClient.Instance.LocalPlayer) {
                        _listCards[0].InitOnline(p);
                        _listCards[0].gameObject.SetActive(true);
                    } else {
                        _listCards[i].InitOnline(p);
                        _listCards[i].gameObject.SetActive(true);
                        i++;
                    }
                }
            } else {
                // Offline cards are not activated here; ShowMinimizedCards activates those with a
                // Player. k is each player's 1-based position in the offline list, passed whatever
                // slot the player lands in: with [CPU, Human, CPU] the human gets card 0 with k =
                // 2, and the CPUs get cards 1 and 2 with k = 1 and 3.
                List<Player> list = GameManager.Instance.PlayersListOffline;
                int k = 1;
                foreach (var p in list) {
                    if (!p.IsCPU) {
                        _listCards[0].Init(p, k);
                    } else {
                        _listCards[i].Init(p, k);
                        i++;
                    }
                    k++;
                }
            }
        }

        public void UpdateTalentValues() {
            foreach (var playerCard in _listCards) {
                playerCard.UpdateTalentValue();
            }
        }

        /// <summary>
        /// Activates and shows only cards bound to a player in the current mode and deactivates the
        /// rest, so unused slots disappear in smaller games.
        /// </summary>
        public void ShowMinimizedCards() {
            if (PersistentData.Instance.IsMultiplayer) {
                foreach (PlayerCard c in _listCards) {
                    if (c.PlayerOnline != null) {
                        c.gameObject.SetActive(true);
                        c.ShowCard();
                    } else {
                        c.gameObject.SetActive(false);
                    }
                }
            } else {
                foreach (PlayerCard c in _listCards) {
                    if (c.Player != null) {
                        c.gameObject.SetActive(true);
                        c.ShowCard();
                    } else {
                        c.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Hides every card except the first, which holds the local or human player.
        /// </summary>
        public void HideMinimizedCards() {
            for (int i = 0; i < _listCards.Count; i++) {
                if (i == 0) {
                    continue;
                }

                _listCards[i].GetComponent<PlayerCard>().Hide();
            }
        }

        /// <summary>
        /// Only the player whose turn it is gets make-offer buttons; for anyone else every offer
        /// button is closed.
        /// </summary>
        public void NewTurn() {
            if (PersistentData.Instance.IsMultiplayer) {
                if (GameMultiplayerClient.Instance.IsLocalPlayerTurn()) {
                    ResetOfferButton();
                } else {
                    CloseAllOfferButtons();
                }
            } else {
                if (GameManager.Instance.HumanPlayer.IsMyTurn) {
                    ResetOfferButton();
                } else {
                    CloseAllOfferButtons();
                }
            }
        }

        /// <summary>
        /// Restores make-offer buttons first, then turns the card of each offer's sender into a
        /// view-offer button showing whether recipient and sender would complete their business.
        /// Null entries are skipped and the inner loop stops at the first card whose Player is the
        /// sender. Returns at once in the tutorial, leaving that case to CheckOfferListTutorial.
        /// </summary>
        public void CheckOfferList(List<Offer> offerList) {
            if (PersistentData.Instance.IsTutorial)
                return;

            ResetOfferButton();
            foreach (Offer offer in offerList) {
                if (offer == null)
                    continue;
                foreach (PlayerCard pc in ListCards) {
                    if (offer.FromPlayer == pc.Player) {
                        // Both checks are asked of the recipient, once about itself and once about
                        // the sender.
                        bool playerCompletes = offer.ToPlayer.WillCompleteBusiness(offer, offer.ToPlayer);
                        bool otherPlayerCompletes = offer.ToPlayer.WillCompleteBusiness(offer, offer.FromPlayer);

                        pc.ViewOffer(playerCompletes, otherPlayerCompletes);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Online form: buttons are reset only on the local player's turn. For each offer the
        /// sender's business card and territory are fetched by name from the room, and the card's
        /// online data is loaded before the checks; the recipient side uses the local player's own
        /// business card and territory.
        /// </summary>
        public void CheckOfferList(List<OfferOnline> offerList) {
            if (GameMultiplayerClient.Instance.IsLocalPlayerTurn()) { ResetOfferButton(); }
            foreach (OfferOnline offer in offerList) {
                foreach (PlayerCard pc in ListCards) {
                    if (pc.PlayerOnline == null) continue;
                    if (offer.FromPlayerId == pc.PlayerOnline.ID) {
                        string bName = GameMultiplayerClient.Instance.GetPlayerBusinessCard(offer.FromPlayerId);
                        string tName = GameMultiplayerClient.Instance.GetPlayerTerritory(offer.FromPlayerId);

                        Territory t = GameManager.Instance.GameMap.GetTerritory(tName);
                        BusinessCard b = GameManager.Instance.BusinessDeck.GetCard(bName) as BusinessCard;
                        b.LoadOnlineData();

                        bool playerCompletes =
                            GameManager.Instance.LocalPlayer
                            .WillCompleteBusinessOnline(offer.ToPlayerId, offer,
                                GameManager.Instance.LocalPlayer.MyBusinessCard,
                                GameManager.Instance.LocalPlayer.MyTerritory);
                        bool otherPlayerCompletes =
                            GameManager.Instance.LocalPlayer
                            .WillCompleteBusinessOnline(offer.FromPlayerId, offer, b, t);

                        pc.ViewOffer(playerCompletes, otherPlayerCompletes);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same matching as the offline CheckOfferList but without the IsTutorial guard, so it
        /// still runs while the tutorial flag is set.
        /// </summary>
        public void CheckOfferListTutorial(List<Offer> offerList) {
            ResetOfferButton();
            foreach (Offer offer in offerList) {
                if (offer == null)
                    continue;
                foreach (PlayerCard pc in ListCards) {
                    if (offer.FromPlayer == pc.Player) {
                        bool playerCompletes = offer.ToPlayer.WillCompleteBusiness(offer, offer.ToPlayer);
                        bool otherPlayerCompletes = offer.ToPlayer.WillCompleteBusiness(offer, offer.FromPlayer);

                        pc.ViewOffer(playerCompletes, otherPlayerCompletes);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns cards to the make-offer state and closes them again if their business is
        /// complete (that check only acts online). Online, empty slots and players the local player
        /// has already sent an offer to are skipped, so their current state stays.
        /// </summary>
        private void ResetOfferButton() {
            foreach (PlayerCard pc in ListCards) {
                if (PersistentData.Instance.IsMultiplayer) {
                    if (pc.PlayerOnline == null) continue;
                    if (GameMultiplayerClient.Instance.LocalPlayerSentOfferTo(pc.PlayerOnline.ID))
                        continue;
                }

                // MakeOffer has to come before the completion check, or a completed player's
                // button would end up open.
                pc.MakeOffer();
                CloseButtonIfBusinessCompleted(pc);
            }
        }

        public void CloseAllOfferButtons() {
            foreach (PlayerCard pc in ListCards) {
                pc.CloseOfferButton();
            }
        }

        /// <summary>
        /// Closes only the first card bound to p.
        /// </summary>
        public void CloseOfferButton(Player p) {
            foreach (PlayerCard pc in ListCards) {
                if (pc.Player == p) {
                    pc.CloseOfferButton();
                    break;
                }
            }
        }

        /// <summary>
        /// Unlike CloseOfferButton, does not stop at the first match and opens every card bound to
        /// p.
        /// </summary>
        public void OpenOfferButton(Player p) {
            foreach (PlayerCard pc in ListCards) {
                if (pc.Player == p) {
                    pc.MakeOffer();
                }
            }
        }

        public void CloseOfferButton(int playerId) {
            foreach (PlayerCard pc in ListCards) {
                if (pc.PlayerOnline.ID == playerId) {
                    pc.CloseOfferButton();
                    break;
                }
            }
        }

        /// <summary>
        /// Does nothing when the room reports any state other than None for this player, so a
        /// player who has finished keeps the button closed.
        /// </summary>
        public void OpenMakeOfferButton(int playerId) {
            PlayerCompleteBusinessState completedBusiness = GameMultiplayerClient.Instance.GetPlayerCompletedBusinessState(playerId);
            if (completedBusiness != PlayerCompleteBusinessState.None) {
                return;
            }

            foreach (PlayerCard pc in ListCards) {

                if (pc.PlayerOnline == null)
                    continue;

                if (pc.PlayerOnline.ID == playerId) {
                    pc.MakeOffer();
                    break;
                }
            }

        }

        /// <summary>
        /// Turns one sender's card into a view-offer button with the same lookups and checks as the
        /// online CheckOfferList, but for a single offer and without resetting other cards.
        /// </summary>
        public void OpenViewOfferButton(OfferOnline offer) {

            foreach (PlayerCard pc in ListCards) {


                if (pc.PlayerOnline == null)
                    continue;

                if (offer.FromPlayerId == pc.PlayerOnline.ID) {
                    string bName = GameMultiplayerClient.Instance.GetPlayerBusinessCard(offer.FromPlayerId);
                    string tName = GameMultiplayerClient.Instance.GetPlayerTerritory(offer.FromPlayerId);

                    Territory t = GameManager.Instance.GameMap.GetTerritory(tName);
                    BusinessCard b = GameManager.Instance.BusinessDeck.GetCard(bName) as BusinessCard;
                    b.LoadOnlineData();

                    bool playerCompletes =
                        GameManager.Instance.LocalPlayer
                        .WillCompleteBusinessOnline(offer.ToPlayerId, offer,
                            GameManager.Instance.LocalPlayer.MyBusinessCard,
                            GameManager.Instance.LocalPlayer.MyTerritory);
                    bool otherPlayerCompletes =
                        GameManager.Instance.LocalPlayer
                        .WillCompleteBusinessOnline(offer.FromPlayerId, offer, b, t);

                    pc.ViewOffer(playerCompletes, otherPlayerCompletes);
                    break;
                }
            }
        }

        /// <summary>
        /// Reopens the make-offer button of the card with this ID and closes it again if its
        /// business is complete, without the already-sent-offer check ResetOfferButton() makes.
        /// </summary>
        public void ResetOfferButton(int playerId) {
            foreach (PlayerCard pc in ListCards) {
                if (pc.PlayerOnline == null)
                    continue;

                if (pc.PlayerOnline.ID == playerId) {
                    pc.MakeOffer();
                    CloseButtonIfBusinessCompleted(pc);
                    break;
                }
            }
        }

        /// <summary>
        /// Closes all offer buttons when it is not the local player's turn. Once the player whose
        /// turn it is has any completed state other than None the notice is skipped; otherwise the
        /// card of playerId shows the received-offer notification.
        /// </summary>
        public void ReceivedNewOffer(int playerId) {

            if (!GameMultiplayerClient.Instance.IsLocalPlayerTurn()) {
                CloseAllOfferButtons();
            }

            if (GameMultiplayerClient.Instance.GetPlayerCompletedBusinessState(GameMultiplayerClient.Instance.PlayerPlayingTurnId()) != PlayerCompleteBusinessState.None) {
                return;
            }

            foreach (PlayerCard pc in ListCards) {

                if (pc.PlayerOnline.ID == playerId) {
                    pc.ReceivedOfferNotification();
                    break;
                }
            }
        }

        public void OpenCompletedBusinessText(int playerId) {
            foreach (PlayerCard pc in ListCards) {
                if (pc.PlayerOnline.ID == playerId) {
                    pc.OpenCompletedBusinessText();
                    break;
                }
            }
        }

        public void CloseAllCompletedBusinessText() {
            foreach (PlayerCard pc in ListCards) {
                pc.CloseCompletedBusinessText();
            }
        }

        public void OpenSentOfferInfo(int playerId) {
            foreach (PlayerCard pc in ListCards) {
                if (pc.PlayerOnline.ID == playerId) {
                    pc.OpenSentOfferText();
                    break;
                }
            }
        }

        public void CloseSentOfferInfo(int playerId) {
            foreach (PlayerCard pc in ListCards) {
                if (pc.PlayerOnline.ID == playerId) {
                    pc.CloseSentOfferText();
                    break;
                }
            }
        }

        public void CloseAllSentOfferInfo() {
            foreach (PlayerCard pc in ListCards) {
                pc.CloseSentOfferText();
            }
        }

        /// <summary>
        /// Starts the tutorial presentation; ClosePresentation undoes each of these steps.
        /// </summary>
        public void PresentPlayerInformation() {
            _tutorialHand.SetActive(true);
            TerritoryPanel.Instance.PresentPanel();
            BusinessCardCompleteScreen.Instance.PresentBusinessCard();
        }

        public void CloseTurnIndicator() {
            foreach (PlayerCard pc in ListCards) {
                pc.CloseTurnIndicator();
            }
        }

        /// <summary>
        /// Clears each card's indicator before testing it, so only cards bound to p end up showing
        /// one.
        /// </summary>
        public void ShowTurnIndicator(Player p) {
            foreach (PlayerCard pc in ListCards) {
                pc.CloseTurnIndicator();
                if (pc.Player == p) {
                    pc.ShowTurnIndicator();
                }
            }
        }

        /// <summary>
        /// Indicators are cleared even on empty slots, before those slots are skipped.
        /// </summary>
        public void ShowTurnIndicator(int playerId) {
            foreach (PlayerCard pc in ListCards) {
                pc.CloseTurnIndicator();
                if (pc.PlayerOnline == null)
                    continue;
                if (pc.PlayerOnline.ID == playerId) {

                    pc.ShowTurnIndicator();
                }
            }
        }

        /// <summary>
        /// Does nothing offline.
        /// </summary>
        public void UpdatePlayersStatus() {
            if (!PersistentData.Instance.IsMultiplayer) return;

            foreach (PlayerCard pc in ListCards) {
                pc.UpdatePlayerStatus();
            }
        }

        public void UpdatePlayerOnline(int playerId) {
            if (!PersistentData.Instance.IsMultiplayer) return;

            foreach (PlayerCard pc in ListCards) {

                if (pc.PlayerOnline.ID == playerId) {
                    pc.UpdatePlayerOnline();
                    break;
                }
            }
        }

        public void UpdatePlayerOffline(int playerId) {
            if (!PersistentData.Instance.IsMultiplayer) return;

            foreach (PlayerCard pc in ListCards) {
                if (pc.PlayerOnline.ID == playerId) {
                    pc.UpdatePlayerOffline();
                    break;
                }
            }
        }

        /// <summary>
        /// Loads the business card the room names for this player and, if it is completed, closes
        /// the offer button and shows the completed text. Keeps scanning after a match. Returns at
        /// once offline, where CloseButtonIfBusinessCompletedOffline does this work.
        /// </summary>
        public void CloseButtonIfBusinessCompleted(int playerId) {
            if (!PersistentData.Instance.IsMultiplayer) return;

            foreach (PlayerCard pc in ListCards) {
                if (pc.PlayerOnline == null)
                    continue;
                if (pc.PlayerOnline.ID == playerId) {
                    BusinessCard busi = GameManager.Instance.BusinessDeck.GetCard(GameMultiplayerClient.Instance.GetPlayerBusinessCard(pc.PlayerOnline)) as BusinessCard;
                    // IsCompleted is evaluated only after the card has taken the room's data.
                    busi.LoadOnlineData();
                    if (busi.IsCompleted()) {
                        pc.CloseOfferButton();
                        pc.OpenCompletedBusinessText();
                    }
                }
            }
        }

        /// <summary>
        /// Same test for a given card; ResetOfferButton calls it after MakeOffer. The card is
        /// expected to be bound online.
        /// </summary>
        public void CloseButtonIfBusinessCompleted(PlayerCard pc) {
            if (!PersistentData.Instance.IsMultiplayer) return;

            BusinessCard busi = GameManager.Instance.BusinessDeck.GetCard(GameMultiplayerClient.Instance.GetPlayerBusinessCard(pc.PlayerOnline)) as BusinessCard;
            busi.LoadOnlineData();
            if (busi.IsCompleted()) {
                pc.CloseOfferButton();
                pc.OpenCompletedBusinessText();
            }

        }

        /// <summary>
        /// Offline reads each bound player's own business card directly, with no online data to
        /// load.
        /// </summary>
        public void CloseButtonIfBusinessCompletedOffline() {
            if (PersistentData.Instance.IsMultiplayer) return;

            foreach (PlayerCard pc in ListCards) {
                if (pc.Player == null) continue;
                if (pc.Player.MyBusinessCard.IsCompleted()) {
                    pc.CloseOfferButton();
                    pc.OpenCompletedBusinessText();
                }
            }
        }

        /// <summary>
        /// Applies the online completion test to every bound card.
        /// </summary>
        public void CloseButtonIfBusinessCompletedOnline() {
            if (!PersistentData.Instance.IsMultiplayer) return;

            foreach (PlayerCard pc in ListCards) {
                if (pc.PlayerOnline == null) continue;
                BusinessCard busi = GameManager.Instance.BusinessDeck.GetCard(GameMultiplayerClient.Instance.GetPlayerBusinessCard(pc.PlayerOnline)) as BusinessCard;
                busi.LoadOnlineData();
                if (busi.IsCompleted()) {
                    pc.CloseOfferButton();
                    pc.OpenCompletedBusinessText();
                }
            }
        }

        /// <summary>
        /// Waits three seconds in a coroutine, then removes the hand and presentation panels and
        /// only then starts the tutorial turn.
        /// </summary>
        public void ClosePresentation() {
            StartCoroutine(DoClosePresentation());
        }

        IEnumerator DoClosePresentation() {
            yield return new WaitForSeconds(3f);

            _tutorialHand.SetActive(false);
            TerritoryPanel.Instance.ClosePresentation();
            BusinessCardCompleteScreen.Instance.ClosePresentation();
            GameManager.Instance.TutorialStartTurn();
        }
    }
}
