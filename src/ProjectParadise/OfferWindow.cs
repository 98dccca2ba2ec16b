/*
 * Drives the window that shows an incoming offer and lets the local player accept, reject or
 * counter it. Init (single player, Offer) or InitOnline (multiplayer, OfferOnline) stores the
 * offer, resets every controller, puts the offered terms on the My side and the asked terms on the
 * Other side, sets the pictures and rebinds the three buttons. Each button handler then checks
 * PersistentData.IsMultiplayer to pick which stored offer to act on, so the matching Init must
 * have run first. The _clicked flag stops repeated clicks from acting on the same offer twice.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class OfferWindow : MonoBehaviour
    {
        [SerializeField]
        private CustomOfferController[] _resourcesControllers;
        [SerializeField]
        private CustomOfferController _entrepreneurController, _investorController, _talentController;

        [SerializeField]
        private Button _acceptButton, _rejectButton, _negotiateButton;

        [SerializeField]
        private Text _fromPlayerName;

        [SerializeField]
        private Image _myPic, _otherPic, _offerState;

        [HideInInspector]
        public Offer offer;

        [HideInInspector]
        public OfferOnline offerOnline;

        /// <summary>
        /// Set by the first handler that gets past its guard, and cleared only by Init or
        /// InitOnline.
        /// </summary>
        bool _clicked = false;

        public void Init(Offer newOffer, Sprite offerStateSprite)
        {
            // A null offer leaves the window as it was, including its old offer and button
            // bindings.
            if (newOffer == null)
                return;

            _clicked = false;
            _fromPlayerName.text = string.Format(LanguageManager.LoadText("Gameplay", "FromPlayerOffer"), newOffer.FromPlayer.Name);
            offer = newOffer;
            // Resetting before filling makes every controller the offer does not mention show 0
            // instead of the previous offer's values.
            ResetControllers();

            // Each resource is compared with every controller by R.N against the controller's
            // resource.N, so a resource with no matching controller is skipped, and if the same N
            // appears twice in the list, the later quantity wins.
            foreach (TerritoryResource tr in newOffer.ResourcesOffered)
            {
                foreach (CustomOfferController coc in _resourcesControllers)
                {
                    if (tr.R.N == coc.resource.N)
                    {
                        coc.MyValue = tr.Q;
                        coc.MyMeter.UpdateMeter(tr.Q);
                    }
                }
            }

            // Asked resources go to the Other side of the same controllers, so one controller can
            // show both a given and a requested quantity.
            foreach (TerritoryResource tr in newOffer.ResourcesAsked)
            {
                foreach (CustomOfferController coc in _resourcesControllers)
                {
                    if (tr.R.N == coc.resource.N)
                    {
                        coc.OtherValue = tr.Q;
                        coc.OtherMeter.UpdateMeter(tr.Q);
                    }
                }
            }

            _investorController.MyValue = newOffer.InvestorPercentOffered;
            _investorController.OtherValue = newOffer.InvestorPercentAsked;

            _entrepreneurController.MyValue = newOffer.EntrepreneurPercentOffered;
            _entrepreneurController.OtherValue = newOffer.EntrepreneurPercentAsked;

            _talentController.OtherValue = newOffer.TalentAsked;
            _talentController.MyValue = newOffer.TalentOffered;

            // The window is laid out from the recipient's point of view: ToPlayer is shown as "my"
            // picture and FromPlayer as the other party.
            _myPic.sprite = newOffer.ToPlayer.Picture;
            _otherPic.sprite = newOffer.FromPlayer.Picture;
            _offerState.sprite = offerStateSprite;

            // Clearing listeners first stops repeated Init calls from stacking handlers, which
            // would otherwise run an action several times per click.
            _acceptButton.onClick.RemoveAllListeners();
            _negotiateButton.onClick.RemoveAllListeners();
            _rejectButton.onClick.RemoveAllListeners();
            _acceptButton.onClick.AddListener(AcceptOffer);
            _rejectButton.onClick.AddListener(RejectOffer);
            _negotiateButton.onClick.AddListener(NegotiateOffer);

            // Runs after all values are set and covers every controller, including talent.
            SetIconsDisable();
        }

        public void InitOnline(OfferOnline newOffer, Sprite offerStateSprite)
        {
            if (newOffer == null)
                return;
            _clicked = false;
            _fromPlayerName.text = string.Format(LanguageManager.LoadText("Gameplay", "FromPlayerOffer"), GameManager.Instance.GetPlayerNameOnline(newOffer.FromPlayerId));
            offerOnline = newOffer;
            ResetControllers();

            // Tp fills the My side and Fp the Other side, matching the way Init uses the offered
            // and asked halves.
            foreach (TerritoryResource tr in newOffer.Tp.R)
            {
                foreach (CustomOfferController coc in _resourcesControllers)
                {
                    if (tr.R.N == coc.resource.N)
                    {
                        coc.MyValue = tr.Q;
                        coc.MyMeter.UpdateMeter(tr.Q);
                    }
                }
            }

            foreach (TerritoryResource tr in newOffer.Fp.R)
            {
                foreach (CustomOfferController coc in _resourcesControllers)
                {
                    if (tr.R.N == coc.resource.N)
                    {
                        coc.OtherValue = tr.Q;
                        coc.OtherMeter.UpdateMeter(tr.Q);
                    }
                }
            }

            // The sprites are assigned only when GameManager runs these callbacks, not directly in
            // this method's sequence of steps.
            GameManager.Instance.GetPlayerPicture(newOffer.ToPlayerId, (pic) =>
            {
                _myPic.sprite = pic;
            });

            GameManager.Instance.GetPlayerPicture(newOffer.FromPlayerId, (pic) =>
            {
                _otherPic.sprite = pic;
            });
            _offerState.sprite = offerStateSprite;

            _investorController.MyValue = newOffer.Tp.Ip;
            _investorController.OtherValue = newOffer.Fp.Ip;

            _entrepreneurController.MyValue = newOffer.Tp.Ep;
            _entrepreneurController.OtherValue = newOffer.Fp.Ep;

            _talentController.OtherValue = newOffer.Fp.T;
            _talentController.MyValue = newOffer.Tp.T;
            // Negative talent values are shown as 0; for example, an Fp.T of -5 leaves OtherValue
            // at 0. The single-player Init has no such clamp.
            if (_talentController.MyValue < 0)
                _talentController.MyValue = 0;

            if (_talentController.OtherValue < 0)
                _talentController.OtherValue = 0;
            
            _acceptButton.onClick.RemoveAllListeners();
            _negotiateButton.onClick.RemoveAllListeners();
            _rejectButton.onClick.RemoveAllListeners();
            _acceptButton.onClick.AddListener(AcceptOffer);
            _rejectButton.onClick.AddListener(RejectOffer);
            _negotiateButton.onClick.AddListener(NegotiateOffer);

            SetIconsDisable();
        }


        /// <summary>
        /// Raises every controller's maximum to 100000 before zeroing values, so no controller
        /// keeps a maximum from an earlier use. Talent controllers only get new maxima here,
        /// because both Init methods overwrite their values afterwards.
        /// </summary>
        public void ResetControllers()
        {
            _investorController.MyMaxValue = 100000;
            _investorController.OtherMaxValue = 100000;
            _entrepreneurController.MyMaxValue = 100000;
            _entrepreneurController.OtherMaxValue = 100000;

            _investorController.MyValue = 0;
            _investorController.OtherValue = 0;
            _entrepreneurController.MyValue = 0;
            _entrepreneurController.OtherValue = 0;

            _talentController.MyMaxValue = 100000;
            _talentController.OtherMaxValue = 100000;

            foreach (CustomOfferController coc in _resourcesControllers)
            {
                coc.MyMaxValue = 100000;
                coc.OtherMaxValue = 100000;
                coc.MyValue = 0;
                coc.OtherValue = 0;
                // Meters are zeroed explicitly, in step with the Init methods, which call
                // UpdateMeter after setting each resource value.
                coc.MyMeter.UpdateMeter(0);
                coc.OtherMeter.UpdateMeter(0);
            }
        }

        private void SetIconsDisable()
        {
            foreach (CustomOfferController coc in _resourcesControllers)
            {
                coc.SetMyValueDisable();
                coc.SetOtherValueDisable();
            }
            _entrepreneurController.SetMyValueDisable();
            _entrepreneurController.SetOtherValueDisable();
            _investorController.SetMyValueDisable();
            _investorController.SetOtherValueDisable();
            _talentController.SetMyValueDisable();
            _talentController.SetOtherValueDisable();
        }

        /// <summary>
        /// Marks the window as used before acting, so a second click, or a later Reject or
        /// Negotiate click, does nothing until the next Init, apart from Negotiate's multiplayer
        /// wait check.
        /// </summary>
        public void AcceptOffer()
        {
            if (_clicked)
                return;
            AudioController.Play("0024_ui_feedback_13");
            _clicked = true;
            // In multiplayer, acceptance is refused while the player whose turn it is has a
            // completed-business state other than None. The window still closes and _clicked stays
            // true, so this instance needs a new Init before it takes input again.
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                PlayerCompleteBusinessState playerState = GameMultiplayerClient.Instance.GetPlayerCompletedBusinessState(GameMultiplayerClient.Instance.PlayerPlayingTurnId());
                if (playerState != PlayerCompleteBusinessState.None)
                {
                    SingletonMonoBehaviour<PopUpManager>.Instance.Open(LanguageManager.LoadText("General", "Wait"), LanguageManager.LoadText("Popup", "PlayerCompletedBusinessWait"), LanguageManager.LoadText("General", "Ok"), PopupType.Generic);
                    SingletonMonoBehaviour<GUIManager>.Instance.CloseOfferWindow();
                    return;
                }
                // Online, the local player accepts the stored OfferOnline; offline, the offer's
                // ToPlayer accepts, which matches the window showing ToPlayer as the local side.
                GameManager.Instance.LocalPlayer.AcceptOfferOnline(offerOnline);
            }
            else
            {
                offer.ToPlayer.AcceptOffer(offer);
            }
            SingletonMonoBehaviour<GUIManager>.Instance.CloseOfferWindow();
        }

        /// <summary>
        /// Unlike AcceptOffer and NegotiateOffer, rejecting is never blocked by the turn player's
        /// business state.
        /// </summary>
        public void RejectOffer()
        {
            if (_clicked)
                return;
            AudioController.Play("0024_ui_feedback_12");
            _clicked = true;
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                GameManager.Instance.LocalPlayer.RejectOfferOnline(offerOnline);
            }
            else
            {
                offer.ToPlayer.RejectOffer(offer);
            }
            SingletonMonoBehaviour<GUIManager>.Instance.CloseOfferWindow();
        }

        /// <summary>
        /// The multiplayer wait check comes before the _clicked guard, so the wait popup can still
        /// appear after another button has been pressed.
        /// </summary>
        public void NegotiateOffer()
        {
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                PlayerCompleteBusinessState playerState = GameMultiplayerClient.Instance.GetPlayerCompletedBusinessState(GameMultiplayerClient.Instance.PlayerPlayingTurnId());
                if (playerState != PlayerCompleteBusinessState.None)
                {
                    SingletonMonoBehaviour<PopUpManager>.Instance.Open(LanguageManager.LoadText("General", "Wait"), LanguageManager.LoadText("Popup", "PlayerCompletedBusinessWait"), LanguageManager.LoadText("General", "Ok"), PopupType.Generic);
                    SingletonMonoBehaviour<GUIManager>.Instance.CloseOfferWindow();
                    return;
                }
            }
            if (_clicked)
                return;
            AudioController.Play("0024_ui_feedback_13");
            _clicked = true;
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                // The stored offer is handed to the custom offer screen as it is, and this window
                // closes right after, so the counter-offer is edited on that screen.
                SingletonMonoBehaviour<GUIManager>.Instance.OpenCustomOfferScreenOnline(offerOnline, true);
            }
            else
            {
                SingletonMonoBehaviour<GUIManager>.Instance.OpenCustomOfferScreen(offer, true);
            }
            SingletonMonoBehaviour<GUIManager>.Instance.CloseOfferWindow();
        }


    }
}
