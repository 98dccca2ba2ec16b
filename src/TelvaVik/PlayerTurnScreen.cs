/*
 * Shows a turn-announcement panel, slides it in to an anchor, holds it, slides it off, and then
 * hands control back through a caller-supplied callback. Either ShowPlayerTurn overload stores the
 * callback in _action and a player in _player, then starts an iTween move. That move's completion
 * calls ExitScreen by name, which waits two seconds and starts the exit move. The exit move's
 * completion calls SendResources, which picks the online, offline-human or CPU branch. Every
 * branch ends in WaitToNextAction and NextAction, which runs the callback once and hides the
 * panel, so ShowPlayerTurn must run before anything else here.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using Facebook.Unity;
using ProjectParadise;

namespace TelvaVik{

	public class PlayerTurnScreen : SingletonMonoBehaviour<PlayerTurnScreen>{
		#region Fields

		/// <summary>
		/// The element that both tweens move; activated on each show and deactivated in NextAction.
		/// </summary>
		[SerializeField] private GameObject _panel;
		[SerializeField] private Image _avatarImage  			= default(Image);
		[SerializeField] private Text _turn  					= default(Text);
		[SerializeField] private Text _resource1Text  			= default(Text);
		[SerializeField] private Text _resource2Text  			= default(Text);
		/// <summary>
		/// Shown together with the panel, and hidden again either when a human or online branch
		/// starts or in NextAction.
		/// </summary>
		[SerializeField] private GameObject _background  		= default(GameObject);
		[SerializeField] private Image _resource1  	 			= default(Image);
		[SerializeField] private Image _resource2  				= default(Image);

		/// <summary>
		/// Brought to the front of its siblings after the exit slide, in both the offline and
		/// online branches.
		/// </summary>
		[SerializeField] private GameObject _panelTerritory  	= default(GameObject);
		[SerializeField] private GameObject _panelTerritoryTechnology  	= default(GameObject);
		[SerializeField] private GameObject _panelTerritoryKnowledge  	= default(GameObject);
		[SerializeField] private GameObject _panelTerritoryTalent  		= default(GameObject);
		[SerializeField] private GameObject _panelTerritoryPeople  		= default(GameObject);
		[SerializeField] private GameObject _panelTerritoryNatural  	= default(GameObject);

		[SerializeField] private GameObject _valueObject  		= default(GameObject);
		[SerializeField]  private Canvas _canvas;

		/// <summary>
		/// The offline overload sets this to the given player; the online overload always sets it
		/// to the local player, whoever's turn it is.
		/// </summary>
		private Player _player;
		/// <summary>
		/// Stored only by the multiplayer overload.
		/// </summary>
		private int _playerId;

		[SerializeField] private GameObject _particle  			= default(GameObject);

		[SerializeField]  private Sprite _resourceTechnology;
		[SerializeField]  private Sprite _resourceNatural;
		[SerializeField]  private Sprite _resourceKnowledge;
		[SerializeField]  private Sprite _resourceTalent;
		[SerializeField]  private Sprite _resourcePeople;
		/// <summary>
		/// Containers for the first and second resource slots; each show hides both, and only the
		/// ResourcesImages variants turn them back on.
		/// </summary>
		[SerializeField]  private GameObject _back1;
		[SerializeField]  private GameObject _back2;
		/// <summary>
		/// World position that the panel slides to when shown.
		/// </summary>
		[SerializeField]  private GameObject _anchor;


		#endregion

		/// <summary>
		/// Run at most once per show, because NextAction clears it right after invoking it.
		/// </summary>
		private UnityAction _action;
		#region Methods

		private void Start () {
		}

		//Turn for singleplayer of all
		public void ShowPlayerTurn(Player player, UnityAction action)
		{
			// Cards are minimized and this object is made last sibling so the panel draws above
			// the other UI under the same parent.
			SingletonMonoBehaviour<CardsOffManager>.Instance.MinimizeAllCards();
			gameObject.transform.SetAsLastSibling();
			_panel.SetActive(true);
			_background.SetActive(true);
			_action = action;
			_player = player;
			// Falls back to avatar image 0 when the player has no picture.
			_avatarImage.sprite = _player.Picture != null ? _player.Picture : SingletonMonoBehaviour<ServerSideManager>.Instance.GetAvatarImage(0);
			_back1.SetActive(false);
			_back2.SetActive(false);

			// CPU players get their name formatted into the PlayerTurn text; in single-player
			// every non-CPU player sees the Yourturn text.
			if(_player.IsCPU)
			{
				_turn.text = string.Format(LanguageManager.LoadText("Gameplay","PlayerTurn"), _player.Name);
			}
			else
			{
				_turn.text = LanguageManager.LoadText("Gameplay","Yourturn");
			}

			AudioController.Play("0038_credit_card_pick_2");

			// The panel moves linearly to the anchor over 0.5 s, then iTween calls "ExitScreen" on
			// this object by name, so renaming that method silently breaks the chain.
			Hashtable _hashAnim = new Hashtable();//To animate the panel
			_hashAnim.Add("position", _anchor.transform.position);
			_hashAnim.Add("easetype","linear");
			_hashAnim.Add("time",0.5f);
			_hashAnim.Add("oncompletetarget",gameObject);
			_hashAnim.Add("oncomplete","ExitScreen");

			iTween.MoveTo(_panel.gameObject,_hashAnim);
		}

		//Turn for multiplayer
		public void ShowPlayerTurn(int playerID, UnityAction action)
		{
			SingletonMonoBehaviour<CardsOffManager>.Instance.MinimizeAllCards();
			gameObject.transform.SetAsLastSibling();
			_panel.SetActive(true);
			_background.SetActive(true);
			_action = action;

			_playerId = playerID;

			// The label depends on whether it is the local player's turn, not on playerID itself.
			if(GameMultiplayerClient.Instance.IsLocalPlayerTurn())
			{
				_turn.text = LanguageManager.LoadText("Gameplay","Yourturn");
			}
			else
			{
				_turn.text = string.Format(LanguageManager.LoadText("Gameplay","PlayerTurn"), GameManager.Instance.GetPlayerNameOnline(playerID));
			}

			_back1.SetActive(false);
			_back2.SetActive(false);

			int avatarID = GameMultiplayerClient.Instance.GetPlayerAvatarId(playerID);

			// Without a Facebook login the avatar comes from the avatar ID at once; in both cases
			// the GetPlayerPicture callback overwrites the sprite whenever it delivers a picture.
			if(!FB.IsLoggedIn)
			{
				_avatarImage.sprite = SingletonMonoBehaviour<ServerSideManager>.Instance.GetAvatarImage(avatarID);
			}

			GameManager.Instance.GetPlayerPicture(playerID, pic =>
			{
				_avatarImage.sprite = pic;
			});

			// Later steps that read _player, such as ApplyResources, therefore act on the local
			// player even when another player is taking the turn.
			_player = GameManager.Instance.LocalPlayer;//The player is the local

			Hashtable _hashAnim = new Hashtable();//To animate the panel
			_hashAnim.Add("position", _anchor.transform.position);
			_hashAnim.Add("easetype","linear");
			_hashAnim.Add("time",0.5f);
			_hashAnim.Add("oncompletetarget",gameObject);
			_hashAnim.Add("oncomplete","ExitScreen");

			iTween.MoveTo(_panel.gameObject,_hashAnim);
		}

		/// <summary>
		/// Reached through the show tween's oncomplete and starts the hold-then-exit sequence.
		/// </summary>
		public void ExitScreen()
		{
			StartCoroutine(WaitToExit());
		}

		//Animation to exit the panel of turn
		private IEnumerator WaitToExit()
		{
			// The panel holds at the anchor for 2 s. Timing runs 0.5 s in, 2 s hold, 0.5 s out,
			// then the branch delay, so an offline human turn reaches the callback after about 5
			// s.
			yield return new WaitForSeconds(2f);

			Hashtable _hashAnim = new Hashtable();//To animate the panel
			// This is a relative move of 2000 units left, and the position is not reset here; the
			// next show's MoveTo starts from wherever the panel was left.
			_hashAnim.Add("x", -2000);
			_hashAnim.Add("time",0.5f);
			_hashAnim.Add("easetype","linear");
			_hashAnim.Add("oncompletetarget",gameObject);
			// Like ExitScreen, SendResources is reached only by this name string.
			_hashAnim.Add("oncomplete","SendResources");

			iTween.MoveAdd(_panel.gameObject,_hashAnim);

			AudioController.Play("0038_credit_card_pick_2");
		}

		private void SendResources()
		{
			// Multiplayer always takes the online path; offline, human players take
			// SendResourcesOffline and CPU players take ApplyCPUResources.
			if(SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
			{
				SendResourcesOnline();
			}
			else
			{
				if(!_player.IsCPU)
					SendResourcesOffline();
				else
				{
					ApplyCPUResources();
				}
			}
		}

		private void ApplyCPUResources()
		{
			// A CPU player's required values are recomputed on every turn, not only in round zero,
			// and the callback follows after just 0.1 s. The background stays active on this path
			// until NextAction.
			_player.MyBusinessCard.SetupRequiredValues(_player.MyTerritory);
			StartCoroutine(WaitToNextAction(0.1f));
		}
		//Apply the resources in offline mode
		private void SendResourcesOffline()
		{
			_background.SetActive(false);
			_panelTerritory.transform.SetAsLastSibling();

			// First-round setup runs only outside the tutorial; in every other case this branch
			// just waits 2 s.
			if(GameManager.Instance.RoundNumber == 0 && !SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
			{
				
				_player.MyBusinessCard.SetupRequiredValues(_player.MyTerritory);
				SingletonMonoBehaviour<TerritoryPanel>.Instance.SetTerritoryPanelValues();
			}

			StartCoroutine(WaitToNextAction(2f));
		}

		//Apply the resources online
		private void SendResourcesOnline()
		{
			_background.SetActive(false);
			_panelTerritory.transform.SetAsLastSibling();

			// Round zero here skips the tutorial check and fills the territory panel before the
			// local player's business card is set up, which is the reverse of the offline order.
			if(GameManager.Instance.RoundNumber == 0)
			{
				SingletonMonoBehaviour<TerritoryPanel>.Instance.SetTerritoryPanelValues();
				GameManager.Instance.LocalPlayer.MyBusinessCard.SetupRequiredValues(GameManager.Instance.LocalPlayer.MyTerritory);
			}

			StartCoroutine(WaitToNextAction(1f));
		}

		//Apply resources
		private void ApplyResources(string resourceName, int resourceValue)
		{
			// Matches names case-insensitively and adds resourceValue to Q on every matching
			// entry. A negative value subtracts, and no match leaves the territory unchanged.
			foreach(TerritoryResource tr in _player.MyTerritory.Resources)
			{
				if(tr.R.N.ToLower() == resourceName.ToLower())
				{
					tr.Q = tr.Q + resourceValue;
				}
			}
		}

		private IEnumerator WaitToNextAction(float time)
		{
			yield return new WaitForSeconds(time);
			NextAction();
		}

		private void NextAction()
		{
			// A null callback is allowed; the panel is still hidden and the global view button
			// shown.
			if(_action != null)
			{
				_action();
			}

			_action = null;
			_panel.SetActive(false);
			_background.SetActive(false);
			SingletonMonoBehaviour<GUIManager>.Instance.ShowButtonGlobalView();
		}

		//Put the image of the resource
		private void ResourcesImages()
		{
			_back1.SetActive(false);
			_back2.SetActive(false);

			// Slot one takes the first positive resource in the fixed order technology, knowledge,
			// talent, people, natural. For example, technology 0, knowledge 3 and people 1 give
			// slot one knowledge and slot two people. With one positive resource only slot one
			// shows; with none, or during the tutorial, both stay hidden.
			string _resourceFirst = string.Empty;

			if(!SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
			{
				if(SingletonMonoBehaviour<PersistentData>.Instance.Avatar.TechnologyResource > 0)
				{
					_resourceFirst = "technology";
					
					_back1.SetActive(true);
					_resource1.sprite	= _resourceTechnology;
					_resource1Text.text	= LanguageManager.LoadText("General","Technology");
				}
				else if(SingletonMonoBehaviour<PersistentData>.Instance.Avatar.KnowledgeResource > 0)
				{
					_resourceFirst = "knowledge";
					
					_back1.SetActive(true);
					_resource1.sprite 	= _resourceKnowledge;
					_resource1Text.text 	= LanguageManager.LoadText("General","Knowledge");
				}
				else if(SingletonMonoBehaviour<PersistentData>.Instance.Avatar.TalentResource > 0)
				{
					_resourceFirst = "talent";
					
					_back1.SetActive(true);
					_resource1.sprite 	= _resourceTalent;
					_resource1Text.text 	= LanguageManager.LoadText("General","Talent");
				}
				else if(SingletonMonoBehaviour<PersistentData>.Instance.Avatar.PeopleResource > 0)
				{
					_resourceFirst = "people";
					
					_back1.SetActive(true);
					_resource1.sprite 	= _resourcePeople;
					_resource1Text.text 	= LanguageManager.LoadText("General","People");
				}
				else if(SingletonMonoBehaviour<PersistentData>.Instance.Avatar.NaturalResource > 0)
				{
					_resourceFirst = "natural";
					
					_back1.SetActive(true);
					_resource1.sprite 	= _resourceNatural;
					_resource1Text.text 	= LanguageManager.LoadText("General","Natural");
				}
				
				// The second chain walks the same order but skips the name chosen for slot one, so
				// the two slots never show the same resource.
				if(SingletonMonoBehaviour<PersistentData>.Instance.Avatar.TechnologyResource > 0 && _resourceFirst != "technology")
				{
					_back2.SetActive(true);
					_resource2.sprite 	= _resourceTechnology;
					_resource2Text.text 	= LanguageManager.LoadText("General","Technology");
				}
				else if(SingletonMonoBehaviour<PersistentData>.Instance.Avatar.KnowledgeResource > 0 && _resourceFirst != "knowledge")
				{
					_back2.SetActive(true);
					_resource2.sprite 	= _resourceKnowledge;
					_resource2Text.text 	= LanguageManager.LoadText("General","Knowledge");
				}
				else if(SingletonMonoBehaviour<PersistentData>.Instance.Avatar.TalentResource > 0 && _resourceFirst != "talent")
				{
					_back2.SetActive(true);
					_resource2.sprite 	= _resourceTalent;
					_resource2Text.text 	= LanguageManager.LoadText("General","Talent");
				}
				else if(SingletonMonoBehaviour<PersistentData>.Instance.Avatar.PeopleResource > 0 && _resourceFirst != "people")
				{
					_back2.SetActive(true);
					_resource2.sprite 	= _resourcePeople;
					_resource2Text.text 	= LanguageManager.LoadText("General","People");
				}
				else if(SingletonMonoBehaviour<PersistentData>.Instance.Avatar.NaturalResource > 0 && _resourceFirst != "natural")
				{
					_back2.SetActive(true);
					_resource2.sprite 	= _resourceNatural;
					_resource2Text.text 	= LanguageManager.LoadText("General","Natural");
				}
			}
		}

		/// <summary>
		/// Uses the same slot selection as ResourcesImages, but reads the given player's avatar
		/// bonus fields instead of the stored avatar's resource fields.
		/// </summary>
		private void ResourcesImagesCPU(Player player)
		{
			_back1.SetActive(false);
			_back2.SetActive(false);
			
			string _resourceFirst = string.Empty;
			
			if(!SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
			{
				if(player.Avatar.TechnologyBonus > 0)
				{
					_resourceFirst = "technology";
					
					_back1.SetActive(true);
					_resource1.sprite	= _resourceTechnology;
					_resource1Text.text	= LanguageManager.LoadText("General","Technology");
				}
				else if(player.Avatar.KnowledgeBonus > 0)
				{
					_resourceFirst = "knowledge";
					
					_back1.SetActive(true);
					_resource1.sprite 	= _resourceKnowledge;
					_resource1Text.text 	= LanguageManager.LoadText("General","Knowledge");
				}
				else if(player.Avatar.TalentBonus > 0)
				{
					_resourceFirst = "talent";
					
					_back1.SetActive(true);
					_resource1.sprite 	= _resourceTalent;
					_resource1Text.text 	= LanguageManager.LoadText("General","Talent");
				}
				else if (player.Avatar.PeopleBonus > 0)
				{
					_resourceFirst = "people";
					
					_back1.SetActive(true);
					_resource1.sprite 	= _resourcePeople;
					_resource1Text.text 	= LanguageManager.LoadText("General","People");
				}
				else if (player.Avatar.NaturalBonus > 0)
				{
					_resourceFirst = "natural";
					
					_back1.SetActive(true);
					_resource1.sprite 	= _resourceNatural;
					_resource1Text.text 	= LanguageManager.LoadText("General","Natural");
				}
				
				if(player.Avatar.TechnologyBonus > 0 && _resourceFirst != "technology")
				{
					_back2.SetActive(true);
					_resource2.sprite 	= _resourceTechnology;
					_resource2Text.text	= LanguageManager.LoadText("General","Technology");
				}
				else if(player.Avatar.KnowledgeBonus > 0 && _resourceFirst != "knowledge")
				{
					_back2.SetActive(true);
					_resource2.sprite 	= _resourceKnowledge;
					_resource2Text.text 	= LanguageManager.LoadText("General","Knowledge");
				}
				else if(player.Avatar.TalentBonus > 0 && _resourceFirst != "talent")
				{
					_back2.SetActive(true);
					_resource2.sprite 	= _resourceTalent;
					_resource2Text.text 	= LanguageManager.LoadText("General","Talent");
				}
				else if(player.Avatar.PeopleBonus > 0 && _resourceFirst != "people")
				{
					_back2.SetActive(true);
					_resource2.sprite 	= _resourcePeople;
					_resource2Text.text 	= LanguageManager.LoadText("General","People");
				}
				else if(player.Avatar.NaturalBonus > 0 && _resourceFirst != "natural")
				{
					_back2.SetActive(true);
					_resource2.sprite 	= _resourceNatural;
					_resource2Text.text 	= LanguageManager.LoadText("General","Natural");
				}
			}
		}
		//Put the images of resource for multiplayer
		private void ResourcesImagesOnline()
		{
			_back1.SetActive(false);
			_back2.SetActive(false);

			string _resourceFirst = string.Empty;

			// Looks up the avatar of whichever player is taking the turn, by ID through the
			// multiplayer client, rather than using _player or _playerId.
			int avatarID = GameMultiplayerClient.Instance.GetPlayerAvatarId(GameMultiplayerClient.Instance.PlayerPlayingTurnId());
			AvatarInfo _avatar = SingletonMonoBehaviour<ServerSideManager>.Instance.GetAvatar(avatarID);

			if(!SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
			{
				// From here on the slot selection matches ResourcesImagesCPU, applied to the
				// looked-up avatar's bonuses.
				if(_avatar.TechnologyBonus > 0)
				{
					_resourceFirst = "technology";

					_back1.SetActive(true);
					_resource1.sprite	= _resourceTechnology;
					_resource1Text.text	= LanguageManager.LoadText("General","Technology");
				}
				else if(_avatar.KnowledgeBonus > 0)
				{
					_resourceFirst = "knowledge";

					_back1.SetActive(true);
					_resource1.sprite 	= _resourceKnowledge;
					_resource1Text.text 	= LanguageManager.LoadText("General","Knowledge");
				}
				else if(_avatar.TalentBonus > 0)
				{
					_resourceFirst = "talent";

					_back1.SetActive(true);
					_resource1.sprite 	= _resourceTalent;
					_resource1Text.text 	= LanguageManager.LoadText("General","Talent");
				}
				else if (_avatar.PeopleBonus > 0)
				{
					_resourceFirst = "people";

					_back1.SetActive(true);
					_resource1.sprite 	= _resourcePeople;
					_resource1Text.text 	= LanguageManager.LoadText("General","People");
				}
				else if (_avatar.NaturalBonus > 0)
				{
					_resourceFirst = "natural";

					_back1.SetActive(true);
					_resource1.sprite 	= _resourceNatural;
					_resource1Text.text 	= LanguageManager.LoadText("General","Natural");
				}

				if(_avatar.TechnologyBonus > 0 && _resourceFirst != "technology")
				{
					_back2.SetActive(true);
					_resource2.sprite 	= _resourceTechnology;
					_resource2Text.text	= LanguageManager.LoadText("General","Technology");
				}
				else if(_avatar.KnowledgeBonus > 0 && _resourceFirst != "knowledge")
				{
					_back2.SetActive(true);
					_resource2.sprite 	= _resourceKnowledge;
					_resource2Text.text 	= LanguageManager.LoadText("General","Knowledge");
				}
				else if(_avatar.TalentBonus > 0 && _resourceFirst != "talent")
				{
					_back2.SetActive(true);
					_resource2.sprite 	= _resourceTalent;
					_resource2Text.text 	= LanguageManager.LoadText("General","Talent");
				}
				else if(_avatar.PeopleBonus > 0 && _resourceFirst != "people")
				{
					_back2.SetActive(true);
					_resource2.sprite 	= _resourcePeople;
					_resource2Text.text 	= LanguageManager.LoadText("General","People");
				}
				else if(_avatar.NaturalBonus > 0 && _resourceFirst != "natural")
				{
					_back2.SetActive(true);
					_resource2.sprite 	= _resourceNatural;
					_resource2Text.text 	= LanguageManager.LoadText("General","Natural");
				}
			}
		}

		//Get the Picture of Player
		void GetLargePicture(IGraphResult result) 
		{
			// A null texture leaves the current avatar sprite as it is. Otherwise the sprite is
			// the 320×320 region starting at the texture's lower-left corner, with its pivot at
			// (0,0).
			if(result.Texture != null) 
			{
				_avatarImage.sprite = Sprite.Create(result.Texture,new Rect(0,0,320,320), new Vector2());
			}
		}

		#endregion
	}
}
