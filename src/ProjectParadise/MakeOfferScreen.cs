/*
 * Runs a trade screen where the local player builds an offer to another player from business
 * ownership percentages, talent and territory resources, in offline, online and tutorial games.
 * Open or OpenOnline copies the incoming offer. A Lock step then sets each controller's limits
 * from both players' holdings, and SetOfferValues or SetOfferValuesOnline reset the controllers
 * and, when renegotiating, refill them from the copy. MakeOffer reads the controllers back into
 * the copy, checks that something is both given and asked, and delivers it locally or sends it
 * serialized through the server client. The tutorial uses a timed chain of coroutines that unlocks
 * controls step by step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using Prime31;

namespace ProjectParadise
{
	/// <summary>
	/// Each CustomOfferController holds a pair: MyValue for the sender's side and OtherValue for
	/// the receiver's side, each capped by its own max value. For percentages and resources a
	/// transfer is stored as opposite signs, so an offered 10% investor share shows as MyValue -10
	/// and OtherValue 10. A positive MyValue is what the sender asks for, and a positive OtherValue
	/// is what it gives.
	/// </summary>
	public class MakeOfferScreen : MonoBehaviour 
	{
		[SerializeField]
		private GameObject _screenObject = null;

		[SerializeField]
		private CustomOfferController _askedEntrepreneurController = null;
		[SerializeField]
		private CustomOfferController _askedInvestorController = null;

		[SerializeField]
		private CustomOfferController _offeredEntrepreneurController = null;
		[SerializeField]
		private CustomOfferController _offeredInvestorController = null;

		[SerializeField]
		private CustomOfferController _talentController = null;

		/// <summary>
		/// One controller per game resource, matched against territory, business and offer
		/// resources by comparing resource.N strings.
		/// </summary>
		[SerializeField]
		private CustomOfferController[] _resourceControllers = null;

		/// <summary>
		/// _customOffer is the editable copy made in Open. _originalOffer is the instance the
		/// sender held, and it is removed from the sender once the copy is sent.
		/// </summary>
		private Offer _customOffer = null;
		private Offer _originalOffer = null;

		/// <summary>
		/// Online pair of the above; the original is removed from the local player only when
		/// renegotiating.
		/// </summary>
		private OfferOnline _customOfferOnline = null;
		private OfferOnline _originalOfferOnline = null;

		/// <summary>
		/// Filled by LockOnline with the sender's business card, already loaded with online data,
		/// and its territory; the _to fields hold the same for the receiver.
		/// </summary>
		private BusinessCard _fromCard = null;
		private Territory _fromTerritory = null;

		private BusinessCard _toCard = null;
		private Territory _toTerritory = null;

		/// <summary>
		/// Gates MakeOffer in the tutorial. Open clears it and DoPresentResourceMovement sets it,
		/// so the submit button does nothing until the guided steps reach resource movement.
		/// </summary>
		private bool _enableMakeOffer = false;

		#region "tutorial"

		[SerializeField]
		private GameObject _tutorialHandTop = null;
		[SerializeField]
		private GameObject _tutorialHandBottom = null;
		[SerializeField]
		private GameObject _tutorialResourceHandMovement = null;
		[SerializeField]
		private GameObject _tutorialBusinessHandMovement = null;
		[SerializeField]
		private GameObject _tutorialSubmitHand = null;
		[SerializeField]
		private GameObject _tutorialHandRequired = null;

		#endregion

		[SerializeField]
		private Image _myBusinessFrame = null;
		[SerializeField]
		private Image _otherBusinessFrame = null;

		[SerializeField]
		private Text _myName = null;
		[SerializeField]
		private Text _otherName = null;

		/// <summary>
		/// Visibility comes from the child panel, not from this component's own GameObject, which
		/// Start forces active.
		/// </summary>
		public bool IsOpen
		{
			get
			{
				return _screenObject.activeSelf;
			}
		}

		/// <summary>
		/// StartCoroutine needs an active GameObject, so this object stays active while
		/// _screenObject alone controls what is shown.
		/// </summary>
		private void Start()
		{
			gameObject.SetActive(true);

			Init();
		}

		private void Init()
		{
			if (GameManager.Instance.GameResources.Length != _resourceControllers.Length)
			{
				return;
			}
		}

		/// <summary>
		/// Zeroes every controller's values and redraws each resource meter from its caps. It must
		/// run after a Lock step, because the meters read MyMaxValue and OtherMaxValue. In the
		/// tutorial it returns at once, which is why LockTutorial zeroes values and draws meters
		/// itself.
		/// </summary>
		public void ResetValues()
		{
			if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial) 
			{
				return;
			}

			AudioController.Play("0024_ui_feedback_12");

			_offeredEntrepreneurController.MyValue = 0;
			_offeredEntrepreneurController.OtherValue = 0;

			_offeredInvestorController.MyValue = 0;
			_offeredInvestorController.OtherValue = 0;

			_askedEntrepreneurController.MyValue = 0;
			_askedEntrepreneurController.OtherValue = 0;

			_askedInvestorController.MyValue = 0;
			_askedInvestorController.OtherValue = 0;

			_talentController.MyValue = 0;
			_talentController.OtherValue = 0;
				
			BusinessCard myBusiness = null;
			BusinessCard otherBusiness = null;

			// Multiplayer resolves both business cards by player id through the server client and
			// loads their online data, reading _customOfferOnline. Offline takes the cards from
			// the players on _customOffer. The matching Open call must therefore have run first.
			if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
			{
				myBusiness = (BusinessCard)GameManager.Instance.BusinessDeck.GetCard(GameMultiplayerClient.Instance.GetPlayerBusinessCard(_customOfferOnline.FromPlayerId));
				otherBusiness = (BusinessCard)GameManager.Instance.BusinessDeck.GetCard(GameMultiplayerClient.Instance.GetPlayerBusinessCard(_customOfferOnline.ToPlayerId));

				myBusiness.LoadOnlineData();
				otherBusiness.LoadOnlineData();
			}
			else
			{
				myBusiness = _customOffer.FromPlayer.MyBusinessCard;
				otherBusiness = _customOffer.ToPlayer.MyBusinessCard;
			}

			for (int i = 0; i < _resourceControllers.Length; i++)
			{
				_resourceControllers[i].MyValue = 0;
				_resourceControllers[i].OtherValue = 0;

				// The meter's second argument is the business's required amount for this resource
				// when RequiredResources lists it, and the current cap otherwise. The else branch
				// writes on every non-matching entry and the break stops at a match, so the last
				// write wins: a cap of 120 with a required 300 gives (120, 300), and no match
				// gives (120, 120). An empty RequiredResources leaves the meter untouched. Values
				// are zero here, so the first argument equals the cap.
				foreach (TerritoryResource requiredResource in myBusiness.RequiredResources)
				{
					if (requiredResource.R.N == _resourceControllers[i].resource.N)
					{
						_resourceControllers[i].MyMeter.UpdateMeter(_resourceControllers[i].MyMaxValue + _resourceControllers[i].MyValue, requiredResource.ValueToFinishBusiness);
						break;
					}
					else
					{
						_resourceControllers[i].MyMeter.UpdateMeter(_resourceControllers[i].MyMaxValue + _resourceControllers[i].MyValue, _resourceControllers[i].MyMaxValue);
					}
				}

				// Same rule for the receiver's meter, using the receiver's business card.
				foreach (TerritoryResource requiredResource in otherBusiness.RequiredResources)
				{
					if (requiredResource.R.N == _resourceControllers[i].resource.N)
					{
						_resourceControllers[i].OtherMeter.UpdateMeter(_resourceControllers[i].OtherMaxValue + _resourceControllers[i].OtherValue, requiredResource.ValueToFinishBusiness);
						break;
					}
					else
					{
						_resourceControllers[i].OtherMeter.UpdateMeter(_resourceControllers[i].OtherMaxValue + _resourceControllers[i].OtherValue, _resourceControllers[i].OtherMaxValue);
					}
				}
			}
		}

		/// <summary>
		/// Sets each controller's caps from what each side actually holds. The sender can give up
		/// to its own entrepreneur and investor percentages and can ask for up to the receiver's
		/// percentages. Talents cap each side, and resource caps come from each territory's
		/// quantities. The caps must be in place before SetOfferValues, because its ResetValues
		/// draws the meters from them.
		/// </summary>
		private void Lock(bool offerNegotiation)
		{
			_offeredEntrepreneurController.MyMaxValue = _customOffer.FromPlayer.MyBusinessCard.BusinessOwner.EntrepreneurPercentage;
			_offeredEntrepreneurController.OtherMaxValue = 0;

			_offeredInvestorController.MyMaxValue = _customOffer.FromPlayer.MyBusinessCard.BusinessOwner.InvestorPercentage;
			_offeredInvestorController.OtherMaxValue = 0;

			_askedEntrepreneurController.MyMaxValue = 0;
			_askedEntrepreneurController.OtherMaxValue = _customOffer.ToPlayer.MyBusinessCard.BusinessOwner.EntrepreneurPercentage;

			_askedInvestorController.MyMaxValue = 0;
			_askedInvestorController.OtherMaxValue = _customOffer.ToPlayer.MyBusinessCard.BusinessOwner.InvestorPercentage;

			_talentController.MyMaxValue = _customOffer.FromPlayer.Talent;
			_talentController.OtherMaxValue = _customOffer.ToPlayer.Talent;

			// Caps are looked up by resource name and every match overwrites, so if a territory
			// lists a resource twice, the last entry wins.
			for (int i = 0; i < _resourceControllers.Length; i++)
			{
				foreach (TerritoryResource r in _customOffer.FromPlayer.MyTerritory.Resources)
				{
					if (r.R.N == _resourceControllers[i].resource.N)
					{
						_resourceControllers[i].MyMaxValue = r.Q;
					}
				}

				foreach (TerritoryResource r in _customOffer.ToPlayer.MyTerritory.Resources)
				{
					if (r.R.N == _resourceControllers[i].resource.N)
					{
						_resourceControllers[i].OtherMaxValue = r.Q;
					}
				}
			}

			SetOfferValues(offerNegotiation);
		}

		/// <summary>
		/// Online version of Lock. The server client supplies each player's business card id,
		/// territory id and talent, and each card loads its online data before its EP and IP are
		/// read as percentage caps. It ends in SetOfferValuesOnline, whose ResetValues also reads
		/// _customOfferOnline.
		/// </summary>
		private void LockOnline(bool offerNegotiation)
		{
			string businessCardFrom = GameMultiplayerClient.Instance.GetPlayerBusinessCard(_customOfferOnline.FromPlayerId);
			_fromCard = (BusinessCard)GameManager.Instance.BusinessDeck.GetCard(businessCardFrom);
			_fromCard.LoadOnlineData();

			string territoryCardFrom = GameMultiplayerClient.Instance.GetPlayerTerritory(_customOfferOnline.FromPlayerId);
			_fromTerritory = GameManager.Instance.GameMap.GetTerritory(territoryCardFrom);

			string businessCardTo = GameMultiplayerClient.Instance.GetPlayerBusinessCard(_customOfferOnline.ToPlayerId);
			_toCard = (BusinessCard)GameManager.Instance.BusinessDeck.GetCard(businessCardTo);
			_toCard.LoadOnlineData();

			string territoryCardTo = GameMultiplayerClient.Instance.GetPlayerTerritory(_customOfferOnline.ToPlayerId);
			_toTerritory = GameManager.Instance.GameMap.GetTerritory(territoryCardTo);

			_offeredEntrepreneurController.MyMaxValue = _fromCard.BusinessOwnerOnline.EP;
			_offeredEntrepreneurController.OtherMaxValue = 0;

			_offeredInvestorController.MyMaxValue = _fromCard.BusinessOwnerOnline.IP;
			_offeredInvestorController.OtherMaxValue = 0;

			_askedEntrepreneurController.MyMaxValue = 0;
			_askedEntrepreneurController.OtherMaxValue = _toCard.BusinessOwnerOnline.EP;

			_askedInvestorController.MyMaxValue = 0;
			_askedInvestorController.OtherMaxValue = _toCard.BusinessOwnerOnline.IP;

			int fromTalents = GameMultiplayerClient.Instance.GetPlayerTalent(_customOfferOnline.FromPlayerId);
			int toTalents = GameMultiplayerClient.Instance.GetPlayerTalent(_customOfferOnline.ToPlayerId);

			_talentController.MyMaxValue = fromTalents;
			_talentController.OtherMaxValue = toTalents;

			for (int i = 0; i < _resourceControllers.Length; i++)
			{
				foreach (TerritoryResource r in _fromTerritory.Resources)
				{
					if (r.R.N == _resourceControllers[i].resource.N)
					{
						_resourceControllers[i].MyMaxValue = r.Q;
					}
				}

				foreach (TerritoryResource r in _toTerritory.Resources)
				{
					if (r.R.N == _resourceControllers[i].resource.N)
					{
						_resourceControllers[i].OtherMaxValue = r.Q;
					}
				}
			}

			SetOfferValuesOnline(offerNegotiation);
		}

		/// <summary>
		/// Tutorial setup with fixed caps: only the sender's investor share can move, up to 20, and
		/// the talent and entrepreneur caps are 0. Controllers are opened with CanBeUpdated before
		/// their values are written and closed again at the end, so nothing moves until later
		/// tutorial steps reopen specific controllers. ResetValues skips itself in the tutorial, so
		/// zeroing and meter drawing happen here.
		/// </summary>
		private void LockTutorial()
		{
			_offeredEntrepreneurController.CanBeUpdated = true;
			_offeredInvestorController.CanBeUpdated = true;
			_askedEntrepreneurController.CanBeUpdated = true;
			_askedInvestorController.CanBeUpdated = true;

			_offeredEntrepreneurController.MyMaxValue = 0;
			_offeredEntrepreneurController.OtherMaxValue = 0;

			_offeredInvestorController.MyMaxValue = 20;
			_offeredInvestorController.OtherMaxValue = 0;

			_askedEntrepreneurController.MyMaxValue = 0;
			_askedEntrepreneurController.OtherMaxValue = 0;

			_askedInvestorController.MyMaxValue = 0;
			_askedInvestorController.OtherMaxValue = 0;

			_offeredEntrepreneurController.MyValue = 0;
			_offeredEntrepreneurController.OtherValue = 0;

			_offeredInvestorController.MyValue = 0;
			_offeredInvestorController.OtherValue = 0;

			_askedEntrepreneurController.MyValue = 0;
			_askedEntrepreneurController.OtherValue = 0;

			_askedInvestorController.MyValue = 0;
			_askedInvestorController.OtherValue = 0;

			_talentController.MyMaxValue = 0;
			_talentController.OtherMaxValue = 0;

			_talentController.MyValue = 0;
			_talentController.OtherValue = 0;

			// Resource caps come from both territories; then the values are zeroed and the
			// controller is closed again.
			for (int i = 0; i < _resourceControllers.Length; i++)
			{
				_resourceControllers[i].CanBeUpdated = true;

				foreach (TerritoryResource r in _customOffer.FromPlayer.MyTerritory.Resources)
				{
					if (r.R.N == _resourceControllers[i].resource.N)
					{
						_resourceControllers[i].MyMaxValue = r.Q;
					}
				}

				foreach (TerritoryResource r in _customOffer.ToPlayer.MyTerritory.Resources)
				{
					if (r.R.N == _resourceControllers[i].resource.N)
					{
						_resourceControllers[i].OtherMaxValue = r.Q;
					}
				}

				_resourceControllers[i].MyValue = 0;
				_resourceControllers[i].OtherValue = 0;

				_resourceControllers[i].CanBeUpdated = false;
			}

			// Same meter rule as ResetValues: the required amount when the business lists this
			// resource, otherwise the current cap.
			for (int i = 0; i < _resourceControllers.Length; i++)
			{
				foreach (TerritoryResource requiredResource in _customOffer.FromPlayer.MyBusinessCard.RequiredResources)
				{
					if (requiredResource.R.N == _resourceControllers[i].resource.N)
					{
						_resourceControllers[i].MyMeter.UpdateMeter(_resourceControllers[i].MyMaxValue + _resourceControllers[i].MyValue, requiredResource.ValueToFinishBusiness);
						break;
					}
					else
					{
						_resourceControllers[i].MyMeter.UpdateMeter(_resourceControllers[i].MyMaxValue + _resourceControllers[i].MyValue, _resourceControllers[i].MyMaxValue);
					}
				}

				foreach (TerritoryResource requiredResource in _customOffer.ToPlayer.MyBusinessCard.RequiredResources)
				{
					if (requiredResource.R.N == _resourceControllers[i].resource.N)
					{
						_resourceControllers[i].OtherMeter.UpdateMeter(_resourceControllers[i].OtherMaxValue + _resourceControllers[i].OtherValue, requiredResource.ValueToFinishBusiness);
						break;
					}
					else
					{
						_resourceControllers[i].OtherMeter.UpdateMeter(_resourceControllers[i].OtherMaxValue + _resourceControllers[i].OtherValue, _resourceControllers[i].OtherMaxValue);
					}
				}
			}

			// Locks the percentage and talent controllers. DoPresentResourceMovement and
			// WaitFinishResources reopen only the ones the current step needs.
			_offeredEntrepreneurController.CanBeUpdated = false;
			_offeredInvestorController.CanBeUpdated = false;
			_askedEntrepreneurController.CanBeUpdated = false;
			_askedInvestorController.CanBeUpdated = false;
			_talentController.CanBeUpdated = false;
		}

		/// <summary>
		/// Always resets first. With offerNegotiation it loads the copied offer's terms into the
		/// controllers as sign pairs: for example, 15% entrepreneur asked gives MyValue 15 and
		/// OtherValue -15. Talent is the exception: the asked and offered amounts go into MyValue
		/// and OtherValue directly, both positive.
		/// </summary>
		private void SetOfferValues(bool offerNegotiation)
		{
			ResetValues();

			if (offerNegotiation)
			{
				_offeredEntrepreneurController.MyValue = -_customOffer.EntrepreneurPercentOffered;
				_offeredEntrepreneurController.OtherValue = _customOffer.EntrepreneurPercentOffered;

				_offeredInvestorController.MyValue = -_customOffer.InvestorPercentOffered;
				_offeredInvestorController.OtherValue = _customOffer.InvestorPercentOffered;

				_askedEntrepreneurController.MyValue = _customOffer.EntrepreneurPercentAsked;
				_askedEntrepreneurController.OtherValue = -_customOffer.EntrepreneurPercentAsked;

				_askedInvestorController.MyValue = _customOffer.InvestorPercentAsked;
				_askedInvestorController.OtherValue = -_customOffer.InvestorPercentAsked;

				_talentController.MyValue = _customOffer.TalentAsked;
				_talentController.OtherValue = _customOffer.TalentOffered;

				for (int i = 0; i < _resourceControllers.Length; i++)
				{
					foreach (TerritoryResource resource in _customOffer.ResourcesAsked)
					{
						if (resource.R.N == _resourceControllers[i].resource.N)
						{
							_resourceControllers[i].MyValue = resource.Q;
							_resourceControllers[i].OtherValue = -resource.Q;
						}
					}

					// Offered resources are applied after asked ones, so a resource listed on both
					// sides ends up showing the offered amount.
					foreach (TerritoryResource resource in _customOffer.ResourcesOffered)
					{
						if (resource.R.N == _resourceControllers[i].resource.N)
						{
							_resourceControllers[i].OtherValue = resource.Q;
							_resourceControllers[i].MyValue = -resource.Q;
						}
					}
				}
			}
		}

		/// <summary>
		/// Online counterpart. Fp holds what the sender receives and Tp what it gives, matching how
		/// MakeOfferOnline writes them.
		/// </summary>
		private void SetOfferValuesOnline(bool offerNegotiation)
		{
			ResetValues();

			if (offerNegotiation)
			{
				_offeredEntrepreneurController.MyValue = -_customOfferOnline.Tp.Ep;
				_offeredEntrepreneurController.OtherValue = _customOfferOnline.Tp.Ep;

				_offeredInvestorController.MyValue = -_customOfferOnline.Tp.Ip;
				_offeredInvestorController.OtherValue = _customOfferOnline.Tp.Ip;

				_askedEntrepreneurController.MyValue = _customOfferOnline.Fp.Ep;
				_askedEntrepreneurController.OtherValue = -_customOfferOnline.Fp.Ep;

				_askedInvestorController.MyValue = _customOfferOnline.Fp.Ip;
				_askedInvestorController.OtherValue = -_customOfferOnline.Fp.Ip;

				_talentController.MyValue = _customOfferOnline.Fp.T;
				_talentController.OtherValue = _customOfferOnline.Tp.T;

				for (int i = 0; i < _resourceControllers.Length; i++)
				{
					foreach (TerritoryResource resource in _customOfferOnline.Fp.R)
					{
						if (resource.R.N == _resourceControllers[i].resource.N)
						{
							_resourceControllers[i].MyValue = resource.Q;
							_resourceControllers[i].OtherValue = -resource.Q;
						}
					}

					foreach (TerritoryResource resource in _customOfferOnline.Tp.R)
					{
						if (resource.R.N == _resourceControllers[i].resource.N)
						{
							_resourceControllers[i].OtherValue = resource.Q;
							_resourceControllers[i].MyValue = -resource.Q;
						}
					}
				}
			}
		}

		/// <summary>
		/// Submit handler. In the tutorial it proceeds only once _enableMakeOffer is set. Otherwise
		/// it logs an analytics event, plays feedback and chooses the online or offline path from
		/// PersistentData.
		/// </summary>
		public void MakeOffer()
		{
			if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
			{
				if (!_enableMakeOffer)
				{
					return;
				}

				MakeTutorialOffer();
			}
			else
			{
				FlurryAnalytics.logEvent("[gameplay] Custom offer");

				AudioController.Play("0024_ui_feedback_13");

				if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
				{
					MakeOfferOnline();
				}
				else
				{
					MakeOfferOffline();
				}
			}
		}

		/// <summary>
		/// Checks the tutorial goal before submitting. Any people or knowledge controller, matched
		/// by lowercase name, with MyValue under 300 brings back the resource tip, and the offered
		/// investor share must be exactly 20. On success the screen and every offer button close,
		/// and the offer itself is built only when the mentor tip calls TutorialOfferMade.
		/// </summary>
		private void MakeTutorialOffer()
		{
			for (int i = 0; i < _resourceControllers.Length; i++)
			{
				if (_resourceControllers[i].resource.N.ToLower().Contains("knowledge") || _resourceControllers[i].resource.N.ToLower().Contains("people"))
				{
					if (_resourceControllers[i].MyValue < 300)
					{
						SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "OfferScreenResourceMovement"),
						                                                             0f, MentorType.TIP);
	                    return;
					}
				}
			}

			if (_offeredInvestorController.OtherValue != 20)
			{
				SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "OfferInvestor"), 
				                                                             0f, MentorType.TIP);
	            return;
			}

			Close();
			SingletonMonoBehaviour<PlayersCardsManager>.Instance.CloseAllOfferButtons();
            SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "OfferMade"),
                                                                         0f, TutorialOfferMade, MentorType.TIP);
		}

		/// <summary>
		/// Copies positive controller values into the copy's resource lists, sets the percentages
		/// to the investor share alone, and passes the offer from sender to receiver. The
		/// IsTutorial check makes the tip callback do nothing if it fires outside the tutorial.
		/// </summary>
		private void TutorialOfferMade()
		{
			if (!SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
			{
				return;
			}

			foreach (CustomOfferController controller in _resourceControllers)
			{
				if (controller.MyValue > 0)
				{
					_customOffer.ResourcesAsked.Add(new TerritoryResource(controller.resource, controller.MyValue));
				}

				if (controller.OtherValue > 0)
				{
					_customOffer.ResourcesOffered.Add(new TerritoryResource(controller.resource, controller.OtherValue));
				}
			}

			_customOffer.EntrepreneurPercentAsked = 0;
			_customOffer.InvestorPercentAsked = 0;

			_customOffer.EntrepreneurPercentOffered = 0;
			_customOffer.InvestorPercentOffered = _offeredInvestorController.OtherValue;

			_customOffer.FromPlayer.RemoveOffer(_originalOffer);

			_customOffer.ToPlayer.ReceiveOffer(_customOffer);
		}

		/// <summary>
		/// Rebuilds the copy's resource lists from positive controller values, then rejects an
		/// offer that gives nothing or asks nothing. For example, offering 10% investor while
		/// asking for no resource, percentage or talent fails the second check and shows
		/// AskedNothing, leaving the screen open. Only after both checks pass are the percentages
		/// and talent written, the screen closed, the original removed from the sender and the copy
		/// delivered to the receiver.
		/// </summary>
		private void MakeOfferOffline()
		{
			bool hasAnyResouceAsked = false;
			bool hasAnyResouceOfferedd = false;

			// Cleared first so the lists mirror only the current controller values. The rebuild
			// happens before validation, so a rejected attempt still leaves them matching the
			// controllers.
			_customOffer.ResourcesAsked.Clear();
			_customOffer.ResourcesOffered.Clear();

			foreach (CustomOfferController controller in _resourceControllers)
			{
				if (controller.MyValue > 0)
				{
					_customOffer.ResourcesAsked.Add(new TerritoryResource(controller.resource, controller.MyValue));
					hasAnyResouceAsked = true;
				}

				if (controller.OtherValue > 0)
				{
					_customOffer.ResourcesOffered.Add(new TerritoryResource(controller.resource, controller.OtherValue));
					hasAnyResouceOfferedd = true;
				}
			}

			// Values below 1 count as nothing, and talent alone is enough to make a side
			// non-empty.
			if((_offeredEntrepreneurController.OtherValue < 1 && _offeredInvestorController.OtherValue < 1) && !hasAnyResouceOfferedd && _talentController.OtherValue < 1)
			{
				SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "OfferedNothing"), "Ok", PopupType.Generic);
				return;
			}

			if((_askedEntrepreneurController.MyValue < 1 && _askedInvestorController.MyValue < 1) && !hasAnyResouceAsked && _talentController.MyValue < 1)
			{
				SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "AskedNothing"), "Ok", PopupType.Generic);
				return;
			}

			_customOffer.EntrepreneurPercentAsked = _askedEntrepreneurController.MyValue;
			_customOffer.InvestorPercentAsked = _askedInvestorController.MyValue;

			_customOffer.EntrepreneurPercentOffered = _offeredEntrepreneurController.OtherValue;
			_customOffer.InvestorPercentOffered = _offeredInvestorController.OtherValue;

			_customOffer.TalentAsked = _talentController.MyValue;
			_customOffer.TalentOffered = _talentController.OtherValue;

			SingletonMonoBehaviour<GUIManager>.Instance.CloseMakeOfferScreen();
			SingletonMonoBehaviour<PlayersCardsManager>.Instance.CloseOfferButton(_customOffer.ToPlayer);

			Close();

			_customOffer.FromPlayer.RemoveOffer(_originalOffer);

			_customOffer.ToPlayer.ReceiveOffer(_customOffer);
		}

		/// <summary>
		/// Refuses while the player whose turn it is has a business completion state other than
		/// None. It also refuses a fresh, non-negotiated offer when the local player already holds
		/// an offer from the target player. Both cases show a popup whose OK runs Close, and both
		/// close the offer window. The rest mirrors MakeOfferOffline on Fp and Tp, then serializes
		/// the copy and sends it with both player ids.
		/// </summary>
		private void MakeOfferOnline()
		{
			PlayerCompleteBusinessState businessCompleted = GameMultiplayerClient.Instance.GetPlayerCompletedBusinessState(GameMultiplayerClient.Instance.PlayerPlayingTurnId());

			if (businessCompleted != PlayerCompleteBusinessState.None)
			{
				SingletonMonoBehaviour<PopUpManager>.Instance.Open(LanguageManager.LoadText("General", "Wait"), LanguageManager.LoadText("Popup", "PlayerCompletedBusinessWait"), Close, LanguageManager.LoadText("General", "Ok"), PopupType.Generic);
				SingletonMonoBehaviour<GUIManager>.Instance.CloseOfferWindow();

				return;
			}

			if(!_customOfferOnline.IsNegotiating && GameManager.Instance.LocalPlayer.HaveOfferFromPlayer(_customOfferOnline.ToPlayerId))
			{
				SingletonMonoBehaviour<PopUpManager>.Instance.Open(LanguageManager.LoadText("General", "Wait"), LanguageManager.LoadText("Popup", "HaveOfferFromPlayer"), Close, LanguageManager.LoadText("General", "Ok"), PopupType.Generic);
				SingletonMonoBehaviour<GUIManager>.Instance.CloseOfferWindow();

				return;
			}

			bool hasAnyResouceAsked = false;
			bool hasAnyResouceOfferedd = false;

			_customOfferOnline.Fp.R.Clear();
			_customOfferOnline.Tp.R.Clear();

			foreach (CustomOfferController controller in _resourceControllers)
			{
				if (controller.MyValue > 0)
				{
					_customOfferOnline.Fp.R.Add(new TerritoryResource(controller.resource, controller.MyValue));
					hasAnyResouceAsked = true;
				}

				if (controller.OtherValue > 0)
				{
					_customOfferOnline.Tp.R.Add(new TerritoryResource(controller.resource, controller.OtherValue));
					hasAnyResouceOfferedd = true;
				}
			}

			if((_offeredEntrepreneurController.OtherValue < 1 && _offeredInvestorController.OtherValue < 1) && !hasAnyResouceOfferedd && _talentController.OtherValue < 1)
			{
				SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "OfferedNothing"), "Ok", PopupType.Generic);
				return;
			}

			if((_askedEntrepreneurController.MyValue < 1 && _askedInvestorController.MyValue < 1) && !hasAnyResouceAsked && _talentController.MyValue < 1)
			{
				SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "AskedNothing"), "Ok", PopupType.Generic);
				return;
			}

			_customOfferOnline.Fp.Ep = _askedEntrepreneurController.MyValue;
			_customOfferOnline.Fp.Ip = _askedInvestorController.MyValue;

			_customOfferOnline.Tp.Ep = _offeredEntrepreneurController.OtherValue;
			_customOfferOnline.Tp.Ip = _offeredInvestorController.OtherValue;

			_customOfferOnline.Fp.T = _talentController.MyValue;
			_customOfferOnline.Tp.T = _talentController.OtherValue;

			// Only a renegotiation replaces a received offer, so only then is the original removed
			// from the local player before the new one goes out.
			if (_customOfferOnline.IsNegotiating)
			{
				GameManager.Instance.LocalPlayer.RemoveOfferOnline(_originalOfferOnline);
			}

			string serializedOffer = Utils.SerializeClass<OfferOnline>(_customOfferOnline, false);

			GameMultiplayerClient.Instance.SendOffer(_customOfferOnline.FromPlayerId, _customOfferOnline.ToPlayerId, serializedOffer);

			// After sending, the screen and the offer button for that player close, and the
			// sent-offer info for that player is shown.
			SingletonMonoBehaviour<GUIManager>.Instance.CloseMakeOfferScreen();
			SingletonMonoBehaviour<PlayersCardsManager>.Instance.CloseOfferButton(_customOfferOnline.ToPlayerId);
			SingletonMonoBehaviour<PlayersCardsManager>.Instance.OpenSentOfferInfo(_customOfferOnline.ToPlayerId);

			Close();
		}

		/// <summary>
		/// Moves the panel to the front, since Unity draws later siblings on top. It works on a
		/// Clone so edits stay off the original until submit, and for a negotiation it applies
		/// Switch to the copy before filling. The tutorial path locks fixed values, disables submit
		/// and advances the tutorial step, skipping the colour frames. Otherwise the frames take
		/// the player colours and Lock loads the caps.
		/// </summary>
		public void Open(Offer offer, bool offerNegotiation = false)
		{
			transform.SetAsLastSibling();

			_screenObject.SetActive(true);

			_customOffer = offer.Clone();
			_originalOffer = offer;

			if (offerNegotiation)
			{
				Debug.LogWarning("Original Offer: " + _customOffer.ToString());
                _customOffer.Switch();
				Debug.LogWarning("Renegotiate Offer: " + _customOffer.ToString());
			}

			_otherName.text = _customOffer.ToPlayer.Name + "\n(" + _customOffer.ToPlayer.MyTerritory.Name + ")";
			// The left label uses the human player rather than the offer's FromPlayer.
			_myName.text = GameManager.Instance.HumanPlayer.Name + "\n(" + GameManager.Instance.HumanPlayer.MyTerritory.Name + ")";

			if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
			{
				LockTutorial();

				_enableMakeOffer = false;

				Tutorial.Instance.ChangeStepTo(Tutorial.TutorialSteps.Make_Offer_Screen);
				return;
			}
			else
			{
				_myBusinessFrame.color = Utils.HexToColor(_customOffer.FromPlayer.Color);
				_otherBusinessFrame.color = Utils.HexToColor(_customOffer.ToPlayer.Color);

				Lock(offerNegotiation);
			}
		}

		/// <summary>
		/// Starts the tutorial chain. Each Do coroutine waits a fixed delay (1, 3, 3, then 5
		/// seconds), opens a mentor tip whose callback starts the next step, and swaps which hand
		/// hint is shown.
		/// </summary>
		public void PresentTopItems()
		{
			StartCoroutine(DoPresentTopItems());
		}

		private IEnumerator DoPresentTopItems()
		{
			yield return new WaitForSeconds(1f);

			SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "OfferScreenTop"), 0f, PresentBottomItems, MentorType.TIP);

			_tutorialHandTop.SetActive(true);
		}

		public void PresentBottomItems()
		{
			StartCoroutine(DoPresentBottomItems());
		}

		private IEnumerator DoPresentBottomItems()
		{
			yield return new WaitForSeconds(3f);

			SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "OfferScreenBottom"), 0f, PresentRequiredResources, MentorType.TIP);

			_tutorialHandBottom.SetActive(true);
			_tutorialHandTop.SetActive(false);
		}

		public void PresentRequiredResources()
		{
			StartCoroutine(DoPresentRequiredResources());
		}

		private IEnumerator DoPresentRequiredResources()
		{
			yield return new WaitForSeconds(3f);

			SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "PresentRequiredResources"), 0f, PresentResourceMovement, MentorType.TIP);

			_tutorialHandBottom.SetActive(false);
			_tutorialHandRequired.SetActive(true);
		}

		public void PresentResourceMovement()
		{
			StartCoroutine(DoPresentResourceMovement());
		}

		/// <summary>
		/// Last timed step: unlocks only the people and knowledge controllers, enables submit and
		/// starts polling for them to be filled.
		/// </summary>
		private IEnumerator DoPresentResourceMovement()
		{
			yield return new WaitForSeconds(5f);

			SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "OfferScreenResourceMovement"), 0f, MentorType.TIP);

			_tutorialHandRequired.SetActive(false);
			_tutorialResourceHandMovement.SetActive(true);
			_enableMakeOffer = true;

			for (int i = 0; i < _resourceControllers.Length; i++)
			{
				if (_resourceControllers[i].resource.N.ToLower().Contains("people") || _resourceControllers[i].resource.N.ToLower().Contains("knowledge"))
				{
					_resourceControllers[i].CanBeUpdated = true;
				}
			}

			StartCoroutine(WaitFinishResources());
		}

		/// <summary>
		/// Polls once per frame, recounting from zero each time. A people or knowledge controller
		/// counts as complete when its value plus cap reaches the business's required amount for
		/// that resource, and it is then locked. More than one completion ends the loop, for
		/// example when both resources reach their targets. The investor controller is then
		/// unlocked for the next step.
		/// </summary>
		private IEnumerator WaitFinishResources()
		{
			bool canContinue = false;

			while (!canContinue)
			{
				int completed = 0;

				for (int i = 0; i < _resourceControllers.Length; i++)
				{
					if (_resourceControllers[i].resource.N.ToLower().Contains("people") || _resourceControllers[i].resource.N.ToLower().Contains("knowledge"))
					{
						foreach (TerritoryResource resource in _customOffer.FromPlayer.MyBusinessCard.RequiredResources)
						{
							if (resource.R.N == _resourceControllers[i].resource.N && _resourceControllers[i].MyValue + _resourceControllers[i].MyMaxValue >= resource.ValueToFinishBusiness)
							{
								_resourceControllers[i].CanBeUpdated = false;
								completed++;
							}
						}
					}
				}

				if (completed > 1)
				{
					canContinue = true;
				}

				yield return 0;
			}

			_tutorialResourceHandMovement.SetActive(false);
			_tutorialBusinessHandMovement.SetActive(true);

			_offeredInvestorController.CanBeUpdated = true;

			SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("Mentor", "Tutorial", "OfferScreenBusinessMovement"), 0f, MentorType.TIP);

			StartCoroutine(WaitFinishInvestor());
		}

		/// <summary>
		/// Waits frame by frame until the offered investor share reaches 20, the tutorial cap, then
		/// points at the submit button.
		/// </summary>
		private IEnumerator WaitFinishInvestor()
		{
			while (_offeredInvestorController.OtherValue < 20)
			{
				yield return 0;
			}

			_tutorialBusinessHandMovement.SetActive(false);
			_tutorialSubmitHand.SetActive(true);
		}

		/// <summary>
		/// Online counterpart of Open. It copies the offer into a new OfferOnline, optionally
		/// switches it, and looks up both territories and names by player id through the server
		/// client. It then colours the frames from the Fp and Tp player ids and hands off to
		/// LockOnline. There is no tutorial path here.
		/// </summary>
		public void OpenOnline(OfferOnline offer, bool offerNegotiation = false)
		{
			transform.SetAsLastSibling();

			_screenObject.SetActive(true);

			_customOfferOnline = new OfferOnline();
			_customOfferOnline.Clone(offer);
			_originalOfferOnline = offer;

			if (offerNegotiation)
			{
				_customOfferOnline.Switch();
			}

			Territory localPlayerTerritory = GameManager.Instance.GameMap.GetTerritory(GameMultiplayerClient.Instance.GetPlayerTerritory(GameMultiplayerClient.Instance.LocalPlayerId));

			Territory otherPlayerTerritory = GameManager.Instance.GameMap.GetTerritory(GameMultiplayerClient.Instance.GetPlayerTerritory(_customOfferOnline.ToPlayerId));

			_otherName.text = GameManager.Instance.GetPlayerNameOnline(_customOfferOnline.ToPlayerId) + "\n(" + otherPlayerTerritory.Name + ")";
			_myName.text = GameManager.Instance.GetPlayerNameOnline(GameMultiplayerClient.Instance.LocalPlayerId) + "\n(" + localPlayerTerritory.Name + ")";

			_myBusinessFrame.color = Utils.HexToColor(GameManager.Instance.GetPlayerColorOnline(_customOfferOnline.Fp.PId));
			_otherBusinessFrame.color = Utils.HexToColor(GameManager.Instance.GetPlayerColorOnline(_customOfferOnline.Tp.PId));

			LockOnline(offerNegotiation);
		}

		/// <summary>
		/// Closes every DragOfferResource in the scene, not only this screen's children, before
		/// hiding the panel; the component's own GameObject stays active.
		/// </summary>
		public void Close()
		{
			DragOfferResource[] dragNDropables = FindObjectsOfType<DragOfferResource>();

			foreach (DragOfferResource dropable in dragNDropables)
			{
				dropable.Close();
			}

			_screenObject.SetActive(false);
		}

		/// <summary>
		/// Back and ShowTip are ignored during the tutorial, leaving the guided sequence in control
		/// of the screen.
		/// </summary>
		public void Back()
		{
			if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
			{
				return;
			}

			Close();
		}

		public void ShowTip()
		{
			if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
			{
				return;
			}

			SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("GameTip", "Gameplay", "MakeOfferTip"), 20f, MentorType.TIP);
		}
	}
}
