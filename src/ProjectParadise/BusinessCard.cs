/*
 * Holds one business card's rules and live state: the resources it requires, its rewards, who
 * shares it, and how far along it is. Offline, partners are Player objects in a BusinessPartner;
 * online, they are player ids in a BusinessPartnerOnline. Init or InitOnline must run first: each
 * sets, for every required resource the owner's territory also has, a target amount
 * (ValueToFinishBusiness), then calls SetupRequiredValues to get what is still missing.
 * IsCompleted later compares the owner's territory against those targets. In multiplayer,
 * partners, required resources, turns taken and completion state are saved and loaded under the
 * card's _id through GameMultiplayerClient.
 */
namespace ProjectParadise
{
	using System.Collections.Generic;
	using System.Xml.Serialization;
	
	using UnityEngine;

	[System.Serializable]
	public class BusinessCard : BaseCard 
	{
		[SerializeField] protected CardDificulty _dificulty;
		[SerializeField] protected List<TerritoryResource> _requiredResources;
		[SerializeField] protected TerritoryResource _rewardResources;

		/// <summary>
		/// All three rewards default to 1. The two multipliers have public setters; GoldReward has
		/// none, so outside the inspector only Clone changes it.
		/// </summary>
		[SerializeField] protected int _entrepreneurRewardMultiply = 1;
		[SerializeField] protected int _investorRewardMultiply = 1;
		[SerializeField] protected int _goldReward = 1;

		/// <summary>
		/// These two values are only stored and returned through EntrepreneurValue and
		/// InvestorValue; nothing else in this class reads them.
		/// </summary>
		protected int _investorDiceValue;
		protected int _entrepreneurDiceValue;	

		protected BusinessPartner _partners; // Needed for offline, use the online one when creating the card from someone else

		protected BusinessPartnerOnline _partnersOnline;	// Needed for online.

		protected Sprite _icon;

		protected int _turnsTookToFinish;
		
		protected CompletedState _completedState;

		/// <summary>
		/// True once an online partner set exists, through InitOnline or LoadOnlineData. Offline
		/// Init never sets it.
		/// </summary>
		public bool Initialized {
			get
			{	
				return _partnersOnline != null;
			}
		}

		/// <summary>
		/// Init(Player) must have run first, because _partners is only created there.
		/// </summary>
		public List<PartnerData> Partners {
			get
			{
				return _partners.Partners;
			}
		}

		/// <summary>
		/// Needs _partnersOnline from InitOnline or from LoadOnlineData.
		/// </summary>
		public List<PartnerDataOnline> PartnersOnline {
			get
			{
				return _partnersOnline.P;
			}
		}

		public PartnerData BusinessOwner{
			get
			{
				return _partners.Owner;
			}
		}

		public PartnerDataOnline BusinessOwnerOnline{
			get
			{
				return _partnersOnline.O;
			}
		}

		public CardDificulty Dificulty
		{
			get
			{	
				return _dificulty;
			}
			set
			{
				_dificulty = value;
			}
		}

		public List<TerritoryResource> RequiredResources
		{
			get
			{
				// Lazily creates an empty list, so callers never get null. Init,
				// SetupRequiredValues and the InitOnline overloads read the field directly and
				// skip this.
				if(_requiredResources == null)
				{
					_requiredResources = new List<TerritoryResource>();
				}
				return _requiredResources;
			}
		}

		public TerritoryResource RewardResource
		{
			get{ return _rewardResources;}
			set{ _rewardResources = value;}
		}

		public int EntrepreneurRewardMultiply
		{
			get{ return _entrepreneurRewardMultiply;}
			set{ _entrepreneurRewardMultiply = value;}
		}

		public int InvestorRewardMultiply
		{
			get{ return _investorRewardMultiply;}
			set{ _investorRewardMultiply = value;}
		}

		public int GoldReward
		{
			get{ return _goldReward;}
		}

		public int EntrepreneurValue
		{
			get{ return _entrepreneurDiceValue;}
			set{ _entrepreneurDiceValue = value;}
		}

		public int InvestorValue
		{
			get{ return _investorDiceValue;}
			set{ _investorDiceValue = value;}
		}

		/// <summary>
		/// Reading Icon loads the sprite on first use. XmlIgnore leaves the sprite out of XML
		/// serialization.
		/// </summary>
		[XmlIgnore] 
		public Sprite Icon
		{
			get
			{
				LoadIcon();
				return _icon;
			}
		}

		public int TurnsTookToFinish
		{
			get{ return _turnsTookToFinish;}
			set{ _turnsTookToFinish = value;}
		}

		public CompletedState CompletedState
		{
			get
			{
				return _completedState;
			}
			set
			{
				_completedState = value;
			}
		}
		
		/// <summary>
		/// Sets the offline owner and the per-resource targets, resets progress, then loads the
		/// icon. Only required resources whose R.N matches a territory resource get a new
		/// ValueToFinishBusiness; the rest keep their old value.
		/// </summary>
		public void Init (Player p)
		{
			_partners = new BusinessPartner(p);
			foreach(TerritoryResource r in p.MyTerritory.Resources)
			{
				foreach(TerritoryResource requiredResource in _requiredResources)
				{
					if(requiredResource.R.N == r.R.N)
					{
						// Target = card quantity + what the territory already holds. For example,
						// Q 3 with a territory holding 4 gives 7. A sum above MAX_VALUE is capped
						// there.
						requiredResource.ValueToFinishBusiness = requiredResource.Q + r.Q;
						if(requiredResource.ValueToFinishBusiness>TerritoryResource.MAX_VALUE)
						{
							requiredResource.ValueToFinishBusiness = TerritoryResource.MAX_VALUE;
						}
					}
				}
			}

			_completedState = CompletedState.None;

			_turnsTookToFinish = 0;

			// Must come after the targets are set, because it subtracts the territory's current
			// amounts from them.
			SetupRequiredValues(p.MyTerritory);

			LoadIcon();
		}

		/// <summary>
		/// Cached: once a sprite is found, later calls return at once. Otherwise it tries the asset
		/// bundle under Id + "_negocio", then under the same name with a leading "0". For example,
		/// Id "12" tries "12_negocio", then "012_negocio".
		/// </summary>
		public void LoadIcon()
		{
			if(_icon != null) return;
			_icon = SingletonMonoBehaviour<PersistentData>.Instance.AssetBundleBusinessCard.LoadAsset (Id + "_negocio", typeof(Sprite)) as Sprite;
			if(_icon == null) //Check for old cards icon Sprite name
			{
				_icon = SingletonMonoBehaviour<PersistentData>.Instance.AssetBundleBusinessCard.LoadAsset ("0" + Id + "_negocio", typeof(Sprite)) as Sprite;
			}
		}

		/// <summary>
		/// TotalRequired is what the territory still lacks: ValueToFinishBusiness minus the
		/// territory's current amount. With the target 7 and a holding of 4, that is 3. It can be
		/// called again after the territory changes to refresh the remainder.
		/// </summary>
		public void SetupRequiredValues (Territory territory)
		{
			foreach(TerritoryResource r in territory.Resources)
			{
				foreach(TerritoryResource requiredResource in _requiredResources)
				{
					if(requiredResource.R.N == r.R.N)
					{
						requiredResource.TotalRequired =  requiredResource.ValueToFinishBusiness - r.Q;
					}
				}
			}
		}

		/// <summary>
		/// Online counterpart of Init. The owner is a player id, and that player's territory is
		/// found through GameMultiplayerClient and the game map. It does not reset
		/// _turnsTookToFinish.
		/// </summary>
		public void InitOnline (int playerId)
		{
			_partnersOnline = new BusinessPartnerOnline(playerId);

			Territory t = GameManager.Instance.GameMap.GetTerritory(GameMultiplayerClient.Instance.GetPlayerTerritory(playerId));

			foreach(TerritoryResource r in t.Resources)
			{
				foreach(TerritoryResource requiredResource in _requiredResources)
				{
					if(requiredResource.R.N == r.R.N)
					{
						requiredResource.ValueToFinishBusiness = requiredResource.Q + r.Q;
						if(requiredResource.ValueToFinishBusiness > TerritoryResource.MAX_VALUE)
						{
							requiredResource.ValueToFinishBusiness = TerritoryResource.MAX_VALUE;
						}
					}
				}
			}

			_completedState = CompletedState.None;

			SetupRequiredValues(t);
			
			// Online cards load their icon from Resources under "Business/", not from the asset
			// bundle. This replaces any cached sprite.
			_icon = Resources.Load<Sprite>("Business/"+Id+"_negocio");
		}

		/// <summary>
		/// Same as the other overload, but it uses the territory passed in instead of looking it
		/// up. It also leaves _completedState unchanged.
		/// </summary>
		public void InitOnline (int playerId, Territory territory)
		{
			_partnersOnline = new BusinessPartnerOnline(playerId);
			foreach(TerritoryResource r in territory.Resources)
			{
				foreach(TerritoryResource requiredResource in _requiredResources)
				{
					if(requiredResource.R.N == r.R.N)
					{
						requiredResource.ValueToFinishBusiness = requiredResource.Q + r.Q;
						if(requiredResource.ValueToFinishBusiness>TerritoryResource.MAX_VALUE)
						{
							requiredResource.ValueToFinishBusiness = TerritoryResource.MAX_VALUE;
						}
					}
				}
			}

			SetupRequiredValues(territory);

			_icon = Resources.Load<Sprite>("Business/"+Id+"_negocio");		
		}

		/// <summary>
		/// Delegates to BusinessPartner, which moves the shares from the owner to the partner.
		/// Requires Init(Player) to have run.
		/// </summary>
		public void AddPartner (Player newPartner, int entrepreneurPercent, int investorPercent)
		{
			_partners.AddPartner(newPartner, entrepreneurPercent, investorPercent);
		}

		public void AddPartnerOnline (int newPartnerId, int entrepreneurPercent, int investorPercent)
		{
			_partnersOnline.AddPartner(newPartnerId, entrepreneurPercent, investorPercent);
		}

		public void SortPartnersOnline ()
		{
			_partnersOnline.SortPartners();
		}

		public void SortPartners()
		{
			_partners.SortPartners();
		}

		/// <summary>
		/// Copies another card's definition. Difficulty, completion state, dice values and icon are
		/// not copied.
		/// </summary>
		public void Clone (BusinessCard bCard)
		{
			//Clone the required resources
			_requiredResources = new List<TerritoryResource>();

			foreach(TerritoryResource r in bCard._requiredResources)
			{
				// Each required resource is rebuilt from its R and Q only, so targets come from a
				// later Init or InitOnline.
				_requiredResources.Add(new TerritoryResource(r.R, r.Q));
			}

			_goldReward = bCard._goldReward;
			_rewardResources = bCard._rewardResources;
			_entrepreneurRewardMultiply = bCard._entrepreneurRewardMultiply;
			_investorRewardMultiply = bCard._investorRewardMultiply;
			// The same BusinessPartner object is assigned, so partner changes made through either
			// card show on both.
			_partners = bCard._partners;
			_id = bCard._id;
			Name = bCard.Name;
			Description = bCard.Description;
			_partnersOnline = bCard._partnersOnline;
			_turnsTookToFinish = bCard.TurnsTookToFinish;
		}

		public string GetPartnersName()
		{
			// Builds a comma-separated list of colored partner names. With no partners it returns
			// an empty string.
			string names = string.Empty;

			for(int i = 0; i < Partners.Count; i++)
			{

				if(i > 0)
				{
					names += ", ";
				}
				names += Partners[i].Partner.NameColored;
			}

			return names;
		}

		public string GetPartnersNameOnline()
		{
			string names = string.Empty;

			// Ids whose colored name comes back null are skipped. The comma goes after an entry
			// only when it is not the last index.
			for(int i = 0; i < PartnersOnline.Count; i++)
			{
				string playerNameColored = GameManager.Instance.GetPlayerNameColoredOnline(PartnersOnline[i].PId);
				if(playerNameColored != null)
				{
					names += playerNameColored;
					if(i < PartnersOnline.Count-1)
					{
						names += ", ";
					}
				}
			}

			return names;
		}

		/// <summary>
		/// Does nothing outside multiplayer. Writes four entries keyed by _id: partners, required
		/// resources, turns taken and completion state, each serialized with Utils.SerializeClass.
		/// </summary>
		public void SaveOnlineData()
		{
			if(!SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer) return;
			string partnersOnline = Utils.SerializeClass<BusinessPartnerOnline>(_partnersOnline, false);
			string requiredResources = Utils.SerializeClass<List<TerritoryResource>>(_requiredResources, false);
			string turnsTookToFinish = Utils.SerializeClass<int>(_turnsTookToFinish, false);

			GameMultiplayerClient.Instance.SaveBusinessCardData(_id, partnersOnline);
			GameMultiplayerClient.Instance.SaveBusinessCardRequiredInfo(_id, requiredResources);
			GameMultiplayerClient.Instance.SaveBusinessCardTurnsTookToFinish(_id, turnsTookToFinish);

			string completedState = Utils.SerializeClass<CompletedState>(_completedState, false);
			GameMultiplayerClient.Instance.SaveBusinessCardCompletedState(_id, completedState);
		}

		/// <summary>
		/// Does nothing outside multiplayer. Each field is replaced only when its stored string is
		/// non-empty, so anything not yet saved keeps its local value.
		/// </summary>
		public void LoadOnlineData()
		{
			if(!SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer) return;
			string partnersOnline = GameMultiplayerClient.Instance.LoadBusinessCardData(_id);
			string requiredResources = GameMultiplayerClient.Instance.LoadBusinessCardRequiredInfo(_id);
			string turnTookToFinish = GameMultiplayerClient.Instance.LoadBusinessCardTurnsTookToFinish(_id);

			if(!string.IsNullOrEmpty(partnersOnline))
			{
				_partnersOnline = Utils.DeserializeClass<BusinessPartnerOnline>(partnersOnline, false);
			}

			if(!string.IsNullOrEmpty(requiredResources))
			{
				_requiredResources = Utils.DeserializeClass<List<TerritoryResource>>(requiredResources, false);
			}
			
			if(!string.IsNullOrEmpty(turnTookToFinish))
			{
				_turnsTookToFinish = Utils.DeserializeClass<int>(turnTookToFinish, false);
			}

			string completedState = GameMultiplayerClient.Instance.LoadBusinessCardCompletedState(_id);
			if(!string.IsNullOrEmpty(completedState))
			{
				_completedState = Utils.DeserializeClass<CompletedState>(completedState, false);
			}
		}

		/// <summary>
		/// Uses the online check in multiplayer and the offline check otherwise.
		/// </summary>
		public bool IsCompleted()
		{
			if(SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
			{
				return IsCompletedOnline();
			} else
			{
				return IsCompletedOffline();
			}
		}

		/// <summary>
		/// Counts the required resources whose owner-territory amount is at or above
		/// ValueToFinishBusiness.
		/// </summary>
		private bool IsCompletedOffline()
		{
			int howMuch = 0;
			
			foreach(TerritoryResource r in BusinessOwner.Partner.MyTerritory.Resources)
			{
				foreach(TerritoryResource requiredResource in RequiredResources)
				{
					if(r.R.N == requiredResource.R.N)
					{
						if(r.Q >= requiredResource.ValueToFinishBusiness)
						{
							howMuch++;
						}
					}
				}
			}
			// Complete when that count reaches the number of required resources. For example, two
			// required and both met gives 2 >= 2, so true. An empty list gives 0 >= 0, which is
			// also true.
			return (howMuch >= RequiredResources.Count);

		}

		private bool IsCompletedOnline()
		{
			int howMuch = 0;

			// Reloads the stored card state first, so the targets and owner come from the server
			// copy rather than local values.
			LoadOnlineData();

			// The owner's territory is looked up by id, so the current online holdings are
			// compared.
			string territoryId = GameMultiplayerClient.Instance.GetPlayerTerritory(BusinessOwnerOnline.PId);

			Territory t = GameManager.Instance.GameMap.GetTerritory(territoryId);

			foreach(TerritoryResource r in t.Resources)
			{
				foreach(TerritoryResource requiredResource in RequiredResources)
				{
					if(r.R.N == requiredResource.R.N)
					{
						if(r.Q >= requiredResource.ValueToFinishBusiness)
						{
							howMuch++;
						}
					}
				}
			}
			return (howMuch >= RequiredResources.Count);
		}

	}
}
