/*
 * A panel for trading resources between the player's territory and a selected one at a fixed rate
 * of GameManager.ExchangeValue. Open stores both territories and fills the labels. Lock then loads
 * each controller's maxima from the territories' quantities and the player's talent, and
 * ResetValues zeroes the choices and redraws the meters. Deal requires the sum of My values times
 * the rate to equal the sum of Other values. It then moves the amounts between the territories,
 * saves them, and starts an animation chain that flies the received amounts and then the sent
 * amounts before calling DidExchange. Close removes drag copies and forgets both territories.
 */
using System.Collections.Generic;
using DG.Tweening;
using ExitGames.Client.Photon.LoadBalancing;
using ProjectParadise;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectParadise {
    public class ExchangeScreen : MonoBehaviour {
        [SerializeField] private CustomOfferController[] _resourceControllers;
        [SerializeField] private CustomOfferController _playerTalent;
        [SerializeField] private GameObject _panel;
        [SerializeField] private Text
            _exchangeText;

        [SerializeField] private Text
            _playerName;

        [SerializeField] private Text
            _territoryName;

        [SerializeField] private Image
            _playerColor;

        private Territory _playerTerritory;
        private Territory _selectedTerritory;

        /// <summary>
        /// These are filled by Deal and read later by ReceiveResource and the SendResources
        /// callback, keyed by resource name.
        /// </summary>
        private Dictionary<string, int>
            _sendResources;

        private Dictionary<string, int>
            _receiveResources;

        /// <summary>
        /// Copied in Deal because Close clears both territories before the animation callbacks run.
        /// </summary>
        private Vector3 _playerTerritoryPosition;
        private Vector3 _selectedTerritoryPosition;

        private void Start() {
            Init();
            Close();
        }

        private void Init() {
            if (GameManager.Instance.GameResources.Length != _resourceControllers.Length) {
                return;
            }
        }

        /// <summary>
        /// Inside the loop, each required resource that doesn't match updates the meter against
        /// MyMaxValue. A match updates it against ValueToFinishBusiness and stops. If the card has
        /// no required resources, the meter is left untouched.
        /// </summary>
        private void ResetValues() {
            for (int i = 0; i < _resourceControllers.Length; i++) {
                _resourceControllers[i].MyValue = 0;
                _resourceControllers[i].OtherValue = 0;
            }

            _playerTalent.MyValue = 0;
            _playerTalent.OtherValue = 0;

            BusinessCard myBusinessCard = null;
            if (PersistentData.Instance.IsMultiplayer) myBusinessCard = GameManager.Instance.LocalPlayer.MyBusinessCard;
            else myBusinessCard = GameManager.Instance.HumanPlayer.MyBusinessCard;

            // This relies on Lock having just set MyMaxValue, and on the values zeroed above.
            for (int i = 0; i < _resourceControllers.Length; i++) {
                foreach (TerritoryResource resource in myBusinessCard.RequiredResources) {
                    if (resource.R.N == _resourceControllers[i].resource.N) {
                        _resourceControllers[i].MyMeter.UpdateMeter(_resourceControllers[i].MyMaxValue + _resourceControllers[i].MyValue, resource.ValueToFinishBusiness);
                        break;
                    }

                    _resourceControllers[i].MyMeter.UpdateMeter(_resourceControllers[i].MyMaxValue + _resourceControllers[i].MyValue, _resourceControllers[i].MyMaxValue);
                }
            }
        }

        private void Lock() {
            for (int i = 0; i < _resourceControllers.Length; i++) {
                // Names are compared case-insensitively. MyMaxValue comes from the player's
                // territory and OtherMaxValue from the selected one.
                foreach (TerritoryResource r in _playerTerritory.Resources) {
                    if (r.R.N.ToLower() == _resourceControllers[i].resource.N.ToLower()) {
                        _resourceControllers[i].MyMaxValue = r.Q;
                    }
                }

                foreach (TerritoryResource r in _selectedTerritory.Resources) {
                    if (r.R.N.ToLower() == _resourceControllers[i].resource.N.ToLower()) {
                        _resourceControllers[i].OtherMaxValue = r.Q;
                        _resourceControllers[i].OtherMeter.UpdateMeter(_resourceControllers[i].OtherMaxValue + _resourceControllers[i].OtherValue, _resourceControllers[i].OtherMaxValue);
                    }
                }
            }

            Player player = PersistentData.Instance.IsMultiplayer ? GameManager.Instance.LocalPlayer : GameManager.Instance.HumanPlayer;
            _playerTalent.MyMaxValue = player.Talent;
            _playerTalent.OtherMaxValue = 0;

            // This must come after the maxima are set, because ResetValues draws the meters from
            // MyMaxValue.
            ResetValues();
        }

        public void Open(Territory playerTerritory, Territory selectedTerritory) {
            transform.SetAsLastSibling();

            _panel.SetActive(true);

            _playerTerritory = playerTerritory;
            _selectedTerritory = selectedTerritory;

            _exchangeText.text = "x" + GameManager.Instance.ExchangeValue;

            _territoryName.text = selectedTerritory.Name;

            if (PersistentData.Instance.IsMultiplayer) {
                _playerName.text = GameMultiplayerClient.Instance.GetPlayerAvatarName(GameMultiplayerClient.Instance.LocalPlayer) + "\n(" + playerTerritory.Name + ")";
                _playerColor.color = Utils.HexToColor(GameManager.Instance.GetPlayerColorOnline(GameMultiplayerClient.Instance.LocalPlayerId));
            }
            else {
                _playerName.text = GameManager.Instance.HumanPlayer.Name + "\n(" + playerTerritory.Name + ")";
                _playerColor.color = Utils.HexToColor(GameManager.Instance.HumanPlayer.Color);
            }

            Lock();
        }

        public void Deal() {
            int totalIOffer = 0;
            int totalITakeOffer = 0;

            // Only positive amounts count, so zero or negative controller values are ignored.
            if (_playerTalent.MyValue > 0) {
                totalIOffer += _playerTalent.MyValue;
            }

            if (_playerTalent.OtherValue > 0) {
                totalITakeOffer += _playerTalent.OtherValue;
            }

            for (int i = 0; i < _resourceControllers.Length; i++) {
                if (_resourceControllers[i].OtherValue > 0) {
                    totalITakeOffer += _resourceControllers[i].OtherValue;
                }

                if (_resourceControllers[i].MyValue > 0) {
                    totalIOffer += _resourceControllers[i].MyValue;
                }
            }

            // For example, with rate 3 and My values totalling 2, the Other values must total
            // exactly 6. A total of 5 gives balance 1 and the first popup, while 7 gives -1 and
            // the second. Either popup returns before anything changes.
            int balance = totalIOffer * GameManager.Instance.ExchangeValue - totalITakeOffer;

            if (balance > 0) {
                PopUpManager.Instance.Open(string.Empty, string.Format(LanguageManager.LoadText("Popup", "ExchangeOfferMore"), balance), "Ok", PopupType.Generic);
                return;
            }

            if (balance < 0) {
                PopUpManager.Instance.Open(string.Empty, string.Format(LanguageManager.LoadText("Popup", "ExchangeToMuch"), Mathf.Abs(balance)), "Ok", PopupType.Generic);
                return;
            }

            Player player = PersistentData.Instance.IsMultiplayer ? GameManager.Instance.LocalPlayer : GameManager.Instance.HumanPlayer;
            player.AddTalent(_playerTalent.MyValue, true);

            _receiveResources = new Dictionary<string, int>();
            _sendResources = new Dictionary<string, int>();

            _playerTerritoryPosition = _playerTerritory.SpawnPoint.position;
            _selectedTerritoryPosition = _selectedTerritory.SpawnPoint.position;

            // The talent's Other amount is added to the selected territory's resource with the
            // talent's name and recorded as sent.
            if (_playerTalent.OtherValue > 0) {
                _sendResources.Add(_playerTalent.resource.N, _playerTalent.OtherValue);

                foreach (TerritoryResource resource in _selectedTerritory.Resources) {
                    if (_playerTalent.resource.N == resource.R.N) {
                        resource.Q += _playerTalent.OtherValue;
                    }
                }
            }

            for (int i = 0; i < _resourceControllers.Length; i++) {
                // Other amounts leave the player's territory and go to the selected one. The
                // ContainsKey check skips a name already recorded, such as the talent's.
                if (_resourceControllers[i].OtherValue > 0) {
                    foreach (TerritoryResource resource in _playerTerritory.Resources) {
                        if (_resourceControllers[i].resource.N == resource.R.N) {
                            resource.Q -= _resourceControllers[i].OtherValue;

                            if (!_sendResources.ContainsKey(resource.R.N)) {
                                _sendResources.Add(resource.R.N, _resourceControllers[i].OtherValue);
                            }
                        }
                    }

                    foreach (TerritoryResource resource in _selectedTerritory.Resources) {
                        if (_resourceControllers[i].resource.N == resource.R.N) {
                            resource.Q += _resourceControllers[i].OtherValue;
                        }
                    }
                }

                // My amounts leave the selected territory, go to the player's territory and are
                // recorded as received.
                if (_resourceControllers[i].MyValue > 0) {
                    foreach (TerritoryResource resource in _selectedTerritory.Resources) {
                        if (_resourceControllers[i].resource.N == resource.R.N) {
                            resource.Q -= _resourceControllers[i].MyValue;
                        }
                    }

                    foreach (TerritoryResource resource in _playerTerritory.Resources) {
                        if (_resourceControllers[i].resource.N == resource.R.N) {
                            resource.Q += _resourceControllers[i].MyValue;
                            _receiveResources.Add(resource.R.N, _resourceControllers[i].MyValue);
                        }
                    }
                }
            }

            // Both territories are saved before the multiplayer message names them, so other
            // clients load the updated data.
            _playerTerritory.SaveOnlineData();
            _selectedTerritory.SaveOnlineData();

            if (PersistentData.Instance.IsMultiplayer) {
                GameMultiplayerClient.Instance.SendLoadTerritoryMessage(new List<string>() {_playerTerritory.Id, _selectedTerritory.Id});
            }
            
            GUIManager.Instance.CloseAll();
            GUIManager.Instance.HideButtonGlobalView();
            // Close runs right after this and nulls the territories, which is why the chain uses
            // the stored positions and dictionaries.
            ReceiveResource();
            Close();
        }

        /// <summary>
        /// First flies received amounts from the selected spawn point to the player's. When that
        /// finishes it calls SendResources for the reverse flight.
        /// </summary>
        private void ReceiveResource() {
            SendResourcesManager.Instance.SendSequenceResource(_receiveResources, _selectedTerritoryPosition, _playerTerritoryPosition,
                SendResources
            );
        }

        private void SendResources() {
            if (PersistentData.Instance.IsMultiplayer) {
                SendResourcesManager.Instance.SendSequenceResource(_sendResources, _playerTerritoryPosition, _selectedTerritoryPosition,
                    GameManager.Instance.LocalPlayer.DidExchange
                );
            }
            else {
                // Offline the final callback belongs to the player whose turn it is. In
                // multiplayer it belongs to the local player.
                SendResourcesManager.Instance.SendSequenceResource(_sendResources, _playerTerritoryPosition, _selectedTerritoryPosition, GameManager.Instance.PlayerTurn.DidExchange);
            }
        }

        public void Close() {
            // Destroys the floating copy of every DragOfferResource in the scene, so an unfinished
            // drag leaves nothing on the canvas.
            DragOfferResource[] draggers = GameObject.FindObjectsOfType<DragOfferResource>();

            foreach (DragOfferResource dragger in draggers) {
                dragger.Close();
            }

            if (_panel.activeSelf) _panel.SetActive(false);

            // The panel is inactive by this point on every call, so both territories are always
            // cleared.
            if (!_panel.activeSelf) {
                _playerTerritory = null;
                _selectedTerritory = null;
            }
        }
		
		public void ShowTip(){
			// Shows the exchange tip text through MentorManager as a TIP.
			MentorManager.Instance.OpenMentorTip(LanguageManager.LoadText("GameTip", "Gameplay", "ExchangeTip"), 20, MentorType.TIP);
		}
		
    }
}
