using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ProjectParadise
{
    /// <summary>
    /// The game's Photon client. It creates turn-based rooms (kept while players are away), reads
    /// the player's saved games from the GetGameList web call, and hands each game event raised by
    /// GameMultiplayerClient on another client to the code that shows or reloads its effect here.
    /// Gameplay events that arrive outside the gameplay scene (cached events on a rejoin) wait
    /// until the scene's GameManager exists.
    /// </summary>
    public class TurnbasedClient : LoadBalancingClient
    {
        private const string GET_GAME_LIST = "GetGameList";

        public delegate void GetRoomListCallback();

        /// <summary>
        /// Called once the saved games have been read from a GetGameList answer.
        /// </summary>
        public GetRoomListCallback OnGetRoomList;

        /// <summary>
        /// Set while a room this client created is being joined, so the join spends a life instead
        /// of loading the gameplay scene.
        /// </summary>
        public bool IsCreatingRoom;

        private string _newRoomName = string.Empty;
        private List<SavedGameInfo> _savedGames = new List<SavedGameInfo>();

        /// <summary>
        /// Name of the room last asked for by CreateTurbasedRoom.
        /// </summary>
        public string NewRoomName
        {
            get { return _newRoomName; }
        }

        /// <summary>
        /// The rooms this player belongs to, as the last GetGameList answer listed them.
        /// </summary>
        public List<SavedGameInfo> SavedGames
        {
            get { return _savedGames; }
        }

        /// <summary>
        /// Asks for a room for maxPlayers players that stays open while its players are away. A
        /// room hidden from the lobby is a private match. Returns whether the request was sent.
        /// </summary>
        public bool CreateTurbasedRoom(string roomName, int maxPlayers, bool isVisible)
        {
            _newRoomName = roomName;

            RoomOptions options = new RoomOptions();
            options.MaxPlayers = (byte)maxPlayers;
            options.IsVisible = isVisible;
            options.PlayerTtl = int.MaxValue;
            options.EmptyRoomTtl = int.MaxValue;
            options.CleanupCacheOnLeave = false;
            options.CustomRoomProperties = new Hashtable();
            options.CustomRoomProperties.Add(GameMultiplayerClient.ROOM_TYPE, isVisible ? "Public" : "Private");

            IsCreatingRoom = true;
            if (!OpCreateRoom(roomName, options, TypedLobby.Default))
            {
                IsCreatingRoom = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Joins an existing room by name as a new player. Returns whether the request was sent.
        /// </summary>
        public bool EnterGame(string roomName)
        {
            IsCreatingRoom = false;
            return OpJoinRoom(roomName);
        }

        public override void OnOperationResponse(OperationResponse operationResponse)
        {
            base.OnOperationResponse(operationResponse);

            // A room joined only to decline its invitation (GameMultiplayerClient.EnterRoomAndAbandon)
            // is left for good at once.
            if (operationResponse.OperationCode == OperationCode.JoinGame && operationResponse.ReturnCode == ErrorCode.Ok && GameMultiplayerClient.Instance.AbandonRoom)
            {
                GameMultiplayerClient.Instance.AbandonRoom = false;
                OpLeaveRoom(false);
                return;
            }

            if (operationResponse.OperationCode != OperationCode.WebRpc || operationResponse.ReturnCode != ErrorCode.Ok)
            {
                return;
            }

            if ((operationResponse[ParameterCode.UriPath] as string) == GET_GAME_LIST)
            {
                ReadSavedGames(operationResponse[ParameterCode.WebRpcParameters] as IDictionary);
                if (OnGetRoomList != null)
                {
                    OnGetRoomList();
                }
            }
        }

        public override void OnEvent(EventData photonEvent)
        {
            base.OnEvent(photonEvent);

            Hashtable content = photonEvent.CustomData as Hashtable;
            switch (photonEvent.Code)
            {
                case 101:
                    HandOn(() => ReceiveNotification(content));
                    break;
                case 102:
                    HandOn(() => GameManager.Instance.StartCoroutine(GameManager.Instance.CheckTurnStatus()));
                    break;
                case 103:
                    HandOn(() => LoadTerritories(content));
                    break;
                case 104:
                    HandOn(() => ReceiveOffer(content));
                    break;
                case 106:
                    HandOn(() => ReceiveOfflineCompletedBusiness(content));
                    break;
                case 107:
                    HandOn(LoadTalent);
                    break;
                case 108:
                    HandOn(() => GUIManager.Instance.LoadGameLog());
                    break;
                case 109:
                    HandOn(OpenEndGameScreen);
                    break;
                case 110:
                    // The master ended the match and left; the others leave it too.
                    GameMultiplayerClient.Instance.AbandonCurrentRoom();
                    break;
                case 113:
                    HandOn(() => ReceiveOfferAnswer(content, true));
                    break;
                case 114:
                    HandOn(() => ReceiveOfferAnswer(content, false));
                    break;
                case 115:
                    HandOn(() => GameManager.Instance.PauseTime = GameMultiplayerClient.Instance.GetPause());
                    break;
                case 116:
                    HandOn(() => PlayersCardsManager.Instance.CloseButtonIfBusinessCompletedOnline());
                    break;
                case 117:
                    HandOn(() => PlayersCardsManager.Instance.UpdatePlayerOnline((int)content["pid"]));
                    break;
                case 118:
                    HandOn(LoadChat);
                    break;
                case 119:
                    HandOn(() => AddChatMessage((string)content["message"]));
                    break;
                case 120:
                    HandOn(() => ReceiveBusinessDiceValue(content));
                    break;
            }
        }

        /// <summary>
        /// Each entry of the answer is a room name with this player's actor number in it and the
        /// room's properties, as GameMultiplayerClient.SaveGameInfo stores them.
        /// </summary>
        private void ReadSavedGames(IDictionary games)
        {
            _savedGames.Clear();
            if (games == null)
            {
                return;
            }

            foreach (DictionaryEntry game in games)
            {
                IDictionary values = game.Value as IDictionary;
                if (values == null)
                {
                    continue;
                }
                IDictionary properties = values["Properties"] as IDictionary ?? new Hashtable();

                SavedGameInfo info = new SavedGameInfo();
                info.RoomName = (string)game.Key;
                info.ActorId = Convert.ToInt32(values["ActorNr"]);
                info.PlayerName = properties[GameMultiplayerClient.PLAYING_PLAYER_NAME_KEY] as string;
                info.FBID = properties[GameMultiplayerClient.PLAYING_PLAYER_FACEBOOK_ID_KEY] as string;
                info.PlayerAvatarId = Convert.ToInt32(properties[GameMultiplayerClient.PLAYING_AVATAR_ID_KEY]);
                info.PlayerTalent = Convert.ToString(properties[GameMultiplayerClient.PLAYING_PLAYER_TALENT_KEY]);
                info.PlayersInRoom = Convert.ToString(properties[GameMultiplayerClient.PLAYERS_IN_ROOM_KEY]);
                info.MaxPlayers = Convert.ToString(properties[GameMultiplayerClient.MAX_PLAYERS_KEY]);
                info.GameEnded = properties[GameMultiplayerClient.GAME_ENDED_KEY] is bool && (bool)properties[GameMultiplayerClient.GAME_ENDED_KEY];
                info.IsPrivate = (properties[GameMultiplayerClient.ROOM_TYPE] as string) == "Private";
                if (properties[GameMultiplayerClient.ROUND_KEY] != null)
                {
                    // Shown as on the gameplay screen: the round counted from 1, then the maximum.
                    info.Turn = (Convert.ToInt32(properties[GameMultiplayerClient.ROUND_KEY]) + 1) + "/" + Convert.ToString(properties[GameMultiplayerClient.MAX_ROUND_KEY]);
                }
                _savedGames.Add(info);
            }
        }

        private void HandOn(Action action)
        {
            if (GameManager.Instance != null)
            {
                action();
                return;
            }
            GameMultiplayerClient.Instance.StartCoroutine(WaitForGameplay(action));
        }

        private IEnumerator WaitForGameplay(Action action)
        {
            while (GameManager.Instance == null)
            {
                yield return null;
            }
            action();
        }

        private bool IsForLocalPlayer(Hashtable content, string key)
        {
            return (int)content[key] == LocalPlayer.ID;
        }

        /// <summary>
        /// A notification for everyone (target -1) or for this player is shown as a popup.
        /// </summary>
        private void ReceiveNotification(Hashtable content)
        {
            int target = (int)content["tpid"];
            if (target != -1 && target != LocalPlayer.ID)
            {
                return;
            }
            ShowNotification((string)content[GameMultiplayerClient.NOTIFICATIONS_KEY]);
        }

        private void ShowNotification(string data)
        {
            LogData notification = Utils.DeserializeClass<LogData>(data);
            string title = notification.Title ?? string.Empty;
            PopUpManager.Instance.Open(title, notification.Message, LanguageManager.LoadText("General", "Ok"), PopupType.Generic);
        }

        private void LoadTerritories(Hashtable content)
        {
            List<string> territoriesId = Utils.DeserializeClass<List<string>>((string)content[GameMultiplayerClient.LOAD_TERRITORY_KEY]);
            foreach (string territoryId in territoriesId)
            {
                GameManager.Instance.GameMap.GetTerritory(territoryId).LoadOnlineData();
            }
        }

        private void ReceiveOffer(Hashtable content)
        {
            if (!IsForLocalPlayer(content, "tid"))
            {
                return;
            }
            GameManager.Instance.LocalPlayer.CheckOffersListOnline();
            PlayersCardsManager.Instance.ReceivedNewOffer((int)content["fpi"]);
        }

        /// <summary>
        /// This player's business was completed for them by the turn owner's client.
        /// </summary>
        private void ReceiveOfflineCompletedBusiness(Hashtable content)
        {
            if (!IsForLocalPlayer(content, "tid"))
            {
                return;
            }
            GameManager.Instance.LocalPlayer.BusinessCompletedWhileOffline();
            ShowNotification((string)content["message"]);
        }

        private void LoadTalent()
        {
            GameManager.Instance.LocalPlayer.LoadTalent();
            PlayersCardsManager.Instance.UpdateTalentValues();
        }

        /// <summary>
        /// The other clients show the end of the match without raising it again.
        /// </summary>
        private void OpenEndGameScreen()
        {
            GUIManager.Instance.CloseAll();
            GameManager.Instance.LocalPlayer.GameEnded();
            RankingTalent.Instance.ShowRankingTalent();
        }

        /// <summary>
        /// The answer to an offer this player sent: an accepted offer changed this player's
        /// territory and business card, a rejected one lets the player offer again.
        /// </summary>
        private void ReceiveOfferAnswer(Hashtable content, bool accepted)
        {
            if (!IsForLocalPlayer(content, "tpid"))
            {
                return;
            }
            int fromPlayerId = (int)content["fpid"];
            PlayersCardsManager.Instance.CloseSentOfferInfo(fromPlayerId);
            if (accepted)
            {
                GameManager.Instance.LocalPlayer.OfferOnlineAccepted();
            }
            else
            {
                PlayersCardsManager.Instance.ResetOfferButton(fromPlayerId);
            }
            ShowNotification((string)content[GameMultiplayerClient.NOTIFICATIONS_KEY]);
        }

        private void LoadChat()
        {
            GUIManager.Instance.LoadGameChat();
            GUIManager.Instance.NewChatMessage();
        }

        /// <summary>
        /// A chat line sent to this client as the lowest-id player: it is added, saved for the
        /// room, and the others are told to reload the chat.
        /// </summary>
        private void AddChatMessage(string message)
        {
            GUIManager.Instance.AddChatMessage(message);
            GUIManager.Instance.NewChatMessage();
        }

        /// <summary>
        /// The dice result of a completed business is shown to everyone; each partner named in it
        /// also sees the talent it received.
        /// </summary>
        private void ReceiveBusinessDiceValue(Hashtable content)
        {
            ShowNotification((string)content[GameMultiplayerClient.NOTIFICATIONS_KEY]);

            List<int> partnersId = Utils.DeserializeClass<List<int>>((string)content[GameMultiplayerClient.NOTIFICATIONS_KEY + "_ids"]);
            List<int> partnersTalents = Utils.DeserializeClass<List<int>>((string)content[GameMultiplayerClient.NOTIFICATIONS_KEY + "_talents"]);
            int index = partnersId.IndexOf(LocalPlayer.ID);
            if (index >= 0)
            {
                GameManager.Instance.LocalPlayer.ShowPartnershipFeedback((int)content["fpid"], partnersTalents[index]);
            }
        }
    }
}
