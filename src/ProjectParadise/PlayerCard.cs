/*
 * Drives one player's card in the game HUD. It fills the name, avatar, frame colour, talent and
 * turn order either from a local Player (single-player or tutorial) or from a networked Photon
 * player. It slides and scales the card between a minimized and a maximized anchor with iTween. In
 * most methods the PersistentData multiplayer flag decides which of the two player references is
 * read, so the matching Init or InitOnline has to run first. The offer button switches between two
 * modes: MakeOffer wires it to MakeNewOffer, and ViewOffer picks a finish icon and wires it to
 * OpenOffer; each click then hands off to GameManager's local or human player.
 */
using ExitGames.Client.Photon.LoadBalancing;
using Facebook.Unity;
using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectParadise
{
	public class PlayerCard : MonoBehaviour 
	{
		/// <summary>
		/// World positions the card tweens to; Init, InitOnline, ShowCard and ClosePlayerCard all
		/// move to _anchorMinimized, and OpenPlayerCard moves to _anchorMaximized.
		/// </summary>
		[SerializeField] private Transform _anchorMaximized;
		[SerializeField] private Transform _anchorMinimized;
		[SerializeField] private GameObject _maximizedGroup;
		[SerializeField] private GameObject _minimizedGroup;
        /// <summary>
        /// Scale applied by ClosePlayerCard; OpenPlayerCard brings the card back to (1,1,1).
        /// </summary>
        [SerializeField] private Vector3 _minimizedScale;

        [SerializeField] private Text _namePlayerMinimized;
        [SerializeField] private Text _valueTalent;
	    
        [SerializeField] private Image _frameMinimized;
	    [SerializeField] private Image _avatarImage;

	    [SerializeField] private Image _statusImage;

	    [SerializeField] private Button _offerButton;

        [SerializeField] private OtherPlayerBusinessPartners _otherPartners;

	    /// <summary>
	    /// Sprites shown on _finishBusinessIcon: ViewOffer picks one of the first four from its two
	    /// flags, and MakeOffer sets _makeOfferIcon; OpenOffer passes whichever is showing to the
	    /// player that opens the offer.
	    /// </summary>
	    [SerializeField] private Sprite _humanFinishIcon;
        [SerializeField] private Sprite _cpuFinishIcon;
        [SerializeField] private Sprite _bothFinishIcon;
        [SerializeField] private Sprite _noneFinish;
        [SerializeField] private Sprite _makeOfferIcon;
        [SerializeField] private Image _finishBusinessIcon;

        [SerializeField] private GameObject _turnIndicator;

        /// <summary>
        /// Tints for _statusImage, used only in multiplayer.
        /// </summary>
        [SerializeField] private Color _onlineColor;
        [SerializeField] private Color _offlineColor;

	    /// <summary>
	    /// While either of these panels is active, OpenOtherPlayerInfos and ShowMaximizedCard do
	    /// nothing.
	    /// </summary>
	    [SerializeField] private GameObject _businessCardMaximized;
        [SerializeField] private GameObject _panelSelectCards;

        /// <summary>
        /// Init sets only _player and InitOnline sets only _playerOnline, so the other reference
        /// keeps its earlier value (null on a card that was never set up).
        /// </summary>
        private Player _player;
		private ExitGames.Client.Photon.LoadBalancing.Player _playerOnline;

	    [SerializeField] private Text _turnNumber;

	    [SerializeField]
	    private GameObject _completedBusinessInfo;
        [SerializeField]
        private GameObject _sentOfferInfo;

        public Player Player
        {
            get { return _player; }
        }

        public ExitGames.Client.Photon.LoadBalancing.Player PlayerOnline
	    {
            get { return _playerOnline; }
	    }

	    /// <summary>
	    /// Sets up the card for a local player: a human gets the avatar stored in PersistentData,
	    /// while a CPU gets its own Picture. The frame is tinted from the player's hex colour
	    /// string, the card tweens to its minimized anchor over half a second, and the
	    /// completed-business and status markers are hidden.
	    /// </summary>
	    public void Init(Player player)
	    {
            // Try to reset the make offer button in case it is locked.
            MakeOffer();

            gameObject.SetActive(true);

	        _player = player;

	        if (!_player.IsCPU)
	        {
		        _avatarImage.GetComponent<Image>().sprite = SingletonMonoBehaviour<PersistentData>.Instance.AvatarPicture;
	        }
	        else
	        {
		        _avatarImage.GetComponent<Image>().sprite = _player.Picture; 
	        }

	        _namePlayerMinimized.text = _player.Name;
            _frameMinimized.color = Utils.HexToColor(player.Color);

	        _valueTalent.text = _player.Talent.ToString();

	        iTween.MoveTo(gameObject, _anchorMinimized.position, 0.5f);

            if (_completedBusinessInfo != null) _completedBusinessInfo.SetActive(false);

	        if (_statusImage != null) _statusImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Works like Init(Player) and also writes counterPlayerTurn into _turnNumber when that
        /// field is assigned. For a human it takes the picture from PersistentData when Facebook is
        /// logged in; otherwise it uses the stored avatar, or ServerSideManager avatar 0 when that
        /// avatar is null.
        /// </summary>
        public void Init(Player player,int counterPlayerTurn)
        {
            // Try to reset the make offer button in case it is locked.
            MakeOffer();

            gameObject.SetActive(true);

            _player = player;

            if (!_player.IsCPU)
            {
                if (FB.IsLoggedIn)
                {
                    _namePlayerMinimized.text = SingletonMonoBehaviour<PersistentData>.Instance.PlayerName;
                    _avatarImage.GetComponent<Image>().sprite = SingletonMonoBehaviour<PersistentData>.Instance.PlayerPicture;
                }
                else
                {
                    _avatarImage.GetComponent<Image>().sprite = SingletonMonoBehaviour<PersistentData>.Instance.AvatarPicture != null ? SingletonMonoBehaviour<PersistentData>.Instance.AvatarPicture : SingletonMonoBehaviour<ServerSideManager>.Instance.GetAvatarImage(0);
                    _namePlayerMinimized.text = _player.Name;
                }

                
            }
            else
            {
                _avatarImage.GetComponent<Image>().sprite = _player.Picture;
            }
            
            // This runs for every player type, so the card always ends up showing _player.Name,
            // including after the Facebook branch wrote PlayerName.
            _namePlayerMinimized.text = _player.Name;
            _frameMinimized.color = Utils.HexToColor(player.Color);

            _valueTalent.text = _player.Talent.ToString();

            if (_turnNumber != null)
            {
                // Concatenating with string.Empty turns the int into text, e.g. 3 becomes "3".
                _turnNumber.text = string.Empty + counterPlayerTurn;
            }

            iTween.MoveTo(gameObject, _anchorMinimized.position, 0.5f);

            if (_completedBusinessInfo != null) _completedBusinessInfo.SetActive(false);

            if (_statusImage != null) _statusImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Sets up the card from a Photon player: name, talent and turn order come from
        /// GameMultiplayerClient, and the colour comes from GameManager, each looked up by player
        /// ID. The avatar is set inside the callback given to GetPlayerPicture, whenever that
        /// callback runs.
        /// </summary>
        public void InitOnline(ExitGames.Client.Photon.LoadBalancing.Player player)
	    {
	        _playerOnline = player;

		    _namePlayerMinimized.text = GameMultiplayerClient.Instance.GetPlayerAvatarName(_playerOnline);

            _frameMinimized.color = Utils.HexToColor(GameManager.Instance.GetPlayerColorOnline(_playerOnline.ID));

	        GameManager.Instance.GetPlayerPicture(player.ID, (pic =>
	        {
		        _avatarImage.sprite = pic;
	        }));

	        _valueTalent.text = GameMultiplayerClient.Instance.GetPlayerTalent(_playerOnline.ID) + string.Empty;

            if (_turnNumber != null)
            {
                _turnNumber.text = GameMultiplayerClient.Instance.GetPlayerOrder(player.ID) + string.Empty;
            }

            // Placing the card on the anchor first means the tween that follows starts there
            // rather than from the card's previous position.
            gameObject.transform.position = _anchorMinimized.position;
	        iTween.MoveTo(gameObject, _anchorMinimized.position, 0.5f);

            if (_completedBusinessInfo != null) _completedBusinessInfo.SetActive(false);

            if (_statusImage != null) _statusImage.gameObject.SetActive(false);

            // The status check needs _playerOnline, which is assigned above.
            UpdatePlayerStatus();
	    }

        /// <summary>
        /// Colours the status dot using GameMultiplayerClient's online check. Like
        /// UpdatePlayerOnline and UpdatePlayerOffline, it returns without change outside
        /// multiplayer, when there is no status image, or before InitOnline has set _playerOnline.
        /// </summary>
        public void UpdatePlayerStatus()
	    {
	        if (!SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer || _statusImage == null ||
	            _playerOnline == null) return;
            
            _statusImage.gameObject.SetActive(true);
            _statusImage.color = (GameMultiplayerClient.Instance.IsPlayerOnline(_playerOnline) ? _onlineColor : _offlineColor);
	    }

	    public void UpdatePlayerOnline()
	    {
		    if (!SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer || _statusImage == null ||
		        _playerOnline == null) return;

		    _statusImage.gameObject.SetActive(true);
		    _statusImage.color = _onlineColor;
	    }

	    public void UpdatePlayerOffline()
	    {
		    if (!SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer || _statusImage == null ||
		        _playerOnline == null) return;

		    _statusImage.gameObject.SetActive(true);
		    _statusImage.color = _offlineColor;
	    }

        /// <summary>
        /// Reads talent from the network client in multiplayer and from _player otherwise; each
        /// path skips silently when its player reference is null.
        /// </summary>
        public void UpdateTalentValue()
        {
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                UpdateTalentValueOnline();            
            }
            else
	        {
		        UpdateTalentValueOffline();
	        }
        }

        private void UpdateTalentValueOnline()
	    {
		    if (_playerOnline != null)
		    {
			    _valueTalent.text = GameMultiplayerClient.Instance.GetPlayerTalent(_playerOnline.ID) + string.Empty;
		    }
	    }

	    private void UpdateTalentValueOffline()
	    {
		    if (_player != null)
		    {
			    _valueTalent.text = _player.Talent + string.Empty;
		    }
	    }

        /// <summary>
        /// Swaps to the maximized group and tweens to the maximized anchor at full scale in 0.1 s;
        /// ClosePlayerCard does the reverse.
        /// </summary>
        public void OpenPlayerCard()
		{
			AudioController.Play("0048_switch_slide_3");

            _minimizedGroup.SetActive(false);
            _maximizedGroup.SetActive(true);

            iTween.MoveTo(gameObject, _anchorMaximized.position, 0.1f);
            iTween.ScaleTo(gameObject, new Vector3(1, 1, 1), 0.1f);
		}

		public void ClosePlayerCard()
		{
            _minimizedGroup.SetActive(true);
            _maximizedGroup.SetActive(false);

            iTween.ScaleTo(gameObject, _minimizedScale, 0.1f);
            iTween.MoveTo(gameObject, _anchorMinimized.position, 0.1f);
			
			AudioController.Play("0048_switch_slide_3");
		}

        /// <summary>
        /// Unlike UpdateTalentValue, this has no null check, so it requires the matching Init or
        /// InitOnline to have run for the current mode.
        /// </summary>
        public void SetTalentText()
	    {
	        if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
				_valueTalent.text = string.Empty + GameMultiplayerClient.Instance.GetPlayerTalent(_playerOnline.ID);
		    else
				_valueTalent.text = string.Empty + _player.Talent;
	    }

		/// <summary>
		/// Ignored in the tutorial and while the business card or card-selection panel is open.
		/// Otherwise it opens OtherCardsManager for the player reference that fits the mode and
		/// then sets its hide button.
		/// </summary>
		public void OpenOtherPlayerInfos()
		{
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
		        return;

			if (!_businessCardMaximized.activeSelf && !_panelSelectCards.activeSelf)
			{
				AudioController.Play("0048_switch_slide_3");

		        if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
		        {
					SingletonMonoBehaviour<OtherCardsManager>.Instance.Show(_playerOnline);
		        }
		        else
		        {
					SingletonMonoBehaviour<OtherCardsManager>.Instance.Show(_player);
				}

	            SingletonMonoBehaviour<OtherCardsManager>.Instance.SetButtonHide();
			}
        }

	    /// <summary>
	    /// Does nothing on a card that holds no player of either kind.
	    /// </summary>
	    public void ShowCard()
	    {
		    if (_player == null && _playerOnline == null) return;

			iTween.MoveTo(gameObject, _anchorMinimized.position, 0.3f);
	    }

	    /// <summary>
	    /// Moves the card 500 units along x over 0.3 s. When the move finishes, iTween calls
	    /// HideCard on this object by name, so that method name must stay as written.
	    /// </summary>
	    public void Hide()
	    {
		    var hash = new Hashtable();
		    hash.Add("x", 500f);
		    hash.Add("time", 0.3f);
		    hash.Add("oncompletetarget", gameObject);
		    hash.Add("oncomplete", "HideCard");

		    iTween.MoveAdd(gameObject, hash);
	    }

	    /// <summary>
	    /// Runs as the iTween oncomplete message from Hide: it deactivates this card, re-enables
	    /// OtherCardsManager's player card and hides its button.
	    /// </summary>
	    void HideCard()
	    {
			gameObject.SetActive(false);
		    SingletonMonoBehaviour<OtherCardsManager>.Instance.PlayerCard.SetActive(true);
		    SingletonMonoBehaviour<OtherCardsManager>.Instance.HideButton();
		}

	    /// <summary>
	    /// Uses the same panel guard as OpenOtherPlayerInfos, then fills the partner list with the
	    /// online or offline fill method for the current mode.
	    /// </summary>
	    public void ShowMaximizedCard()
	    {
		    if (!_businessCardMaximized.activeSelf && !_panelSelectCards.activeSelf)
		    {
			    if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
			    {
				    _otherPartners.FillTransactionsOnline(_playerOnline);
			    }
			    else
			    {
				    _otherPartners.FillTransactionsOffline(_player);
			    }

			    AudioController.Play("0048_switch_slide_3");
		    }
        }

	    /// <summary>
	    /// Switches the button to show an incoming offer, with the icon telling who finished
	    /// business; for example, playerFinish true and cpuFinish false gives _humanFinishIcon.
	    /// Listeners are cleared before OpenOffer is added, so a click fires only that handler.
	    /// </summary>
	    public void ViewOffer(bool playerFinish, bool cpuFinish)
        {
	        if (_offerButton == null) return;

	        if (_finishBusinessIcon != null)
	        {
		        _finishBusinessIcon.gameObject.SetActive(true);

		        if (playerFinish && cpuFinish)
		        {
			        _finishBusinessIcon.sprite = _bothFinishIcon;
		        } else if (playerFinish)
		        {
			        _finishBusinessIcon.sprite = _humanFinishIcon;
		        } else if (cpuFinish)
		        {
			        _finishBusinessIcon.sprite = _cpuFinishIcon;
		        }
		        else
		        {
			        _finishBusinessIcon.sprite = _noneFinish;
		        }
	        }

            _offerButton.gameObject.SetActive(true);

            if (_completedBusinessInfo != null) _completedBusinessInfo.SetActive(false);

            _offerButton.onClick.RemoveAllListeners();
            _offerButton.onClick.AddListener(OpenOffer);

            AudioController.Play("0045_cash_register_9");
        }

        /// <summary>
        /// Switches the button back to making a new offer. In multiplayer it returns early unless
        /// this card has an online player and the turn belongs to the local player or to this
        /// card's player.
        /// </summary>
        public void MakeOffer()
		{
		    if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
		    {
			    if (_playerOnline == null) return;

			   if(GameMultiplayerClient.Instance.PlayerPlayingTurnId() != GameMultiplayerClient.Instance.LocalPlayerId &&
					GameMultiplayerClient.Instance.PlayerPlayingTurnId() != _playerOnline.ID) return;
		    }

		    if (_offerButton == null) return;

		    if (_completedBusinessInfo != null) _completedBusinessInfo.SetActive(false);

            _offerButton.gameObject.SetActive(true);
            // Replaces any finish icon that ViewOffer set.
            _finishBusinessIcon.sprite = _makeOfferIcon;

            _offerButton.onClick.RemoveAllListeners();
            _offerButton.onClick.AddListener(MakeNewOffer);
		}

        /// <summary>
        /// Hands the offering player and the icon currently shown to the local player (multiplayer)
        /// or the human player, then closes the make-offer screen; it does nothing in the tutorial.
        /// </summary>
        private void OpenOffer()
        {
	        if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
				return;

	        if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
	        {
				GameManager.Instance.LocalPlayer.OpenOfferFromPlayer(_playerOnline.ID, _finishBusinessIcon.sprite);
	        }
	        else
	        {
				GameManager.Instance.HumanPlayer.OpenOfferFromPlayer(_player, _finishBusinessIcon.sprite);
	        }

			SingletonMonoBehaviour<GUIManager>.Instance.CloseMakeOfferScreen();
		}

        /// <summary>
        /// Ignored while the make-offer window is already open. In the tutorial it also clears the
        /// mentor tip and the pointing hand. In multiplayer it refuses with a wait popup when the
        /// target's completed-business state is anything other than None.
        /// </summary>
        private void MakeNewOffer()
		{
		    if (SingletonMonoBehaviour<GUIManager>.Instance.MakeOfferWindow.IsOpen)
		        return;

		    if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
		    {
			    SingletonMonoBehaviour<MentorManager>.Instance.CloseMentorTip();
			    SingletonMonoBehaviour<PlayersCardsManager>.Instance.tutorialMakeOfferHand.SetActive(false);
				
			    GameManager.Instance.HumanPlayer.MakeOfferToPlayer(_player);
		    } else if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
		    {
			    var playerState = GameMultiplayerClient.Instance.GetPlayerCompletedBusinessState(_playerOnline);
			    if (playerState != PlayerCompleteBusinessState.None)
			    {
				    SingletonMonoBehaviour<PopUpManager>.Instance.Open(LanguageManager.LoadText("General", "Wait"),
					    LanguageManager.LoadText("Popup", "PlayerCompletedBusinessWait"),
					    LanguageManager.LoadText("General", "Ok"), PopupType.Generic);
					// The offer window is closed on the refusal path as well, before returning.
					SingletonMonoBehaviour<GUIManager>.Instance.CloseOfferWindow();
				    return;
			    }

				GameManager.Instance.LocalPlayer.MakeOfferToPlayer(_playerOnline.ID);
		    }
		    else
		    {
				GameManager.Instance.HumanPlayer.MakeOfferToPlayer(_player);
		    }

			SingletonMonoBehaviour<GUIManager>.Instance.CloseOfferWindow();
        }

        public void OpenCompletedBusinessText()
        {
            if (_completedBusinessInfo != null) _completedBusinessInfo.SetActive(true);
        }

        public void CloseCompletedBusinessText()
        {
            if (_completedBusinessInfo != null) _completedBusinessInfo.SetActive(false);
        }

        public void OpenSentOfferText()
        {
            if (_sentOfferInfo != null) _sentOfferInfo.SetActive(true);
        }

        public void CloseSentOfferText()
        {
            if (_sentOfferInfo != null) _sentOfferInfo.SetActive(false);
        }

		/// <summary>
		/// Advances the tutorial to the make-offer screen step, then opens an offer to _player.
		/// </summary>
		void TutorialOffer()
		{
			Tutorial.Instance.ChangeStepTo(Tutorial.TutorialSteps.Make_Offer_Screen);
			GameManager.Instance.HumanPlayer.MakeOfferToPlayer(_player);
		}

	    /// <summary>
	    /// Punches the offer button's scale by 1.2 on each axis for 3 seconds to draw attention to
	    /// a new offer.
	    /// </summary>
	    public void ReceivedOfferNotification()
	    {
		    Hashtable hash = new Hashtable();
		    hash.Add("x", 1.2f);
		    hash.Add("y", 1.2f);
		    hash.Add("z", 1.2f);
		    hash.Add("time", 3);

		    iTween.PunchScale(_offerButton.gameObject, hash);
	    }

	    /// <summary>
	    /// Waits three seconds, the same length as the punch, then stops any iTween running on the
	    /// offer button.
	    /// </summary>
	    private IEnumerator StopNotificationAnimation()
	    {
		    yield return new WaitForSeconds(3f);

		    iTween.Stop(_offerButton.gameObject);
	    }

	    public void CloseOfferButton()
	    {
		    // A card without an offer button is left unchanged.
		    if (_offerButton == null) return;

		    _offerButton.gameObject.SetActive(false);
	    }

	    public void ShowTurnIndicator()
	    {
            // The turn indicator is optional; both indicator methods skip when it is unassigned.
            if (_turnIndicator != null)
		        _turnIndicator.SetActive(true);
	    }

	    public void CloseTurnIndicator()
        {
            if (_turnIndicator != null)
                _turnIndicator.SetActive(false);
        }
    }
}
