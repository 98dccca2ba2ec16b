/*
 * Runs the phase where each player claims a starting territory on the map before the game proper
 * begins. Offline, AllPlayerChoose walks indexPlayer through the players: CPUs pick at random, or
 * take fixed picks in the tutorial, while humans are waited on until SelectTerritory is called.
 * Each pick spawns an avatar pin, and NextAction then runs nextAction after a delay. Online,
 * OnlinePlayersChoose asks a server for the remaining selection time and counts it down,
 * auto-picking for the local player when it runs out. Both paths draw business and challenge cards
 * and show them before the pin is created.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectParadise
{
	public class ChooseTerritoryScreen : Screen
	{
		[SerializeField] private Camera cameraMap;
		[SerializeField] private Camera cameraDice;
		[SerializeField] private Collider boardDiceCollider;
		[SerializeField] private Text messagePanel;

		/// <summary>
		/// Position in GameManager's player order of the player currently choosing offline;
		/// advanced after each offline pick, and once it reaches PlayersCount the game starts.
		/// </summary>
		private int indexPlayer;

		#region Tutorial
		[SerializeField]
		private GameObject	_tutorialHand;
		#endregion

		/// <summary>
		/// Unowned territories, rebuilt by GetEmptyTerritories and pruned as picks are made; CPU
		/// and simulated picks draw from it at random.
		/// </summary>
		private List<Territory> listEmptyTerritories;
		/// <summary>
		/// The player whose pick is being handled; card draws and the pin's avatar and colour come
		/// from this player.
		/// </summary>
		private Player playerSelectTerritory;
		/// <summary>
		/// Continuation run by NextAction three seconds after a pin is created; it either loops the
		/// offline rotation or moves on to another screen.
		/// </summary>
		private UnityAction nextAction;
		/// <summary>
		/// Set once the current player's pick is underway, so repeated CPU coroutines or extra
		/// selection clicks do nothing.
		/// </summary>
		private bool selected;
		private bool selectingTerritory;
		private int playersCount;

		/// <summary>
		/// Seconds left for the online selection, counted down each frame by UpdateTimeout and
		/// overwritten by GetTimeout with the server's value.
		/// </summary>
		private float _timeout;
		private bool _runningTime;

		private bool _checkOnlinePlayerToSelectTerritoryRunning; 

		private bool _canSimulate;



		#region Components
		[SerializeField]
		private GameObject _particle;
		[SerializeField]
		private GameObject _buttonGlobalView;
		[SerializeField]
		private GameObject _timePanel;
		[SerializeField]
		private GameObject _blockWorld;
		[SerializeField]
		private Text _roomName;
		[SerializeField]
		private Text _selectTime;
		[SerializeField]
		private Text _playersSelectedNumber;

		[SerializeField]
		private GameObject		_arrow;
		[SerializeField]
		private Transform		_anchorArrow;
		#endregion

		private void OnEnable()
		{
			cameraDice.enabled = false;
			cameraMap.enabled  = true;
		}

		/// <summary>
		/// Shifts the arrow far off to one side so that the next MoveTo toward _anchorArrow slides
		/// it back into view.
		/// </summary>
		private void OnDisable()
		{
			_arrow.transform.Translate(-2000.0f, 0.0f, 0.0f);
		}

		/// <summary>
		/// Entry point for online selection. If the local player already owns a territory it goes
		/// straight to RankTurnScreen. Otherwise it opens the timer panel, sets up the prompt and
		/// starts both timeout coroutines, leaving the RankTurnScreen switch as the continuation
		/// that runs after the pick.
		/// </summary>
		public void OnlinePlayersChoose()
		{
			iTween.MoveTo(_arrow, _anchorArrow.position, 0.5f);
			playerSelectTerritory = FindObjectOfType<Player> ();
			// Clears every territory's local selection in the multiplayer client before the player
			// chooses again.
			foreach (Territory territory in GameManager.Instance.GameMap.TerritoryList)
			{
				GameMultiplayerClient.Instance.ResetLocalPlayerSelectedTerritory (territory.Id);
			}

			if (playerSelectTerritory.MyTerritory != null) {
				var screenRank = ScreenManager.Instance.GetScreenTypeOf(typeof(RankTurnScreen)) as RankTurnScreen;
				ScreenManager.Instance.ChangeScreen (screenRank);
				screenRank.InitMultiplayer ();
			} else {
				nextAction = delegate {
					var screenRank = ScreenManager.Instance.GetScreenTypeOf(typeof(RankTurnScreen)) as RankTurnScreen;
					ScreenManager.Instance.ChangeScreen (screenRank);
					screenRank.InitMultiplayer ();

				};

				_timePanel.SetActive (true);
				_roomName.text = Utils.GetRoomName (GameMultiplayerClient.Instance.CurrentRoomName);
				WaitOtherPlayersInfo.Instance.Close ();
				messagePanel.text = LanguageManager.LoadText ("Gameplay", "SelectYourTerritory");
				selected = false;
				GetEmptyTerritories ();
				selectingTerritory = true;
				boardDiceCollider.enabled = false;
				GUIManager.Instance.CloseChat ();
				GameManager.Instance.ButtonChat.SetActive (false);

				_playersSelectedNumber.text = string.Empty;

				// Five-minute fallback that holds until GetTimeout replaces it with the server's
				// value.
				_timeout = 300.0f;

				StartCoroutine (GetTimeout ());
				StartCoroutine (UpdateTimeout ());
			}
		}

		/// <summary>
		/// Posts the player id and room name to the server and copies back the timeout listed for
		/// this player. A transport error, a non-zero result code or a missing entry for the player
		/// restarts the coroutine, so it keeps requesting until it finds a matching entry.
		/// </summary>
		private IEnumerator GetTimeout()
		{
			var url = "https://game-server.example/game-data/index.php/games/checkterritorytimeoutinroom";

			//Authenticating
			WWWForm form = new WWWForm();
			form.AddField("fbid", PersistentData.Instance.PlayerID);
			form.AddField ("room_name", GameMultiplayerClient.Instance.CurrentRoomName);

			var headers = form.headers;
			// The request carries the current Facebook access token in a Token header.
			headers.Add("Token", Facebook.Unity.AccessToken.CurrentAccessToken.TokenString);
			WWW www = new WWW (url, form.data, headers);
			yield return www;
			bool tryAgain = false;

			if(string.IsNullOrEmpty(www.error))
			{
				var json = SimpleJSON.JSON.Parse(www.text);

				Debug.Log ("TESTE: Got Timeout " + json.ToString ());

				if(json["result"]["code"].AsInt == 0){

					var gotResult = false;

					// If several entries share the player's id, the last one read wins.
					for (var i = 0; i < json ["result"] ["data"].Count; i++) {

						if (json ["result"] ["data"] [i] ["fbid"].Value == PersistentData.Instance.PlayerID) {

							gotResult = true;
							_timeout = json ["result"] ["data"] [i] ["timeout"].AsInt;

						}

					}

					if (!gotResult) {

						tryAgain = true;

					}

				}else{

					tryAgain = true;
				}
			}else{

				tryAgain = true;

				Debug.LogError ("TESTE: Error on GetTimeout " + www.error);
			}

			www.Dispose();

			if(tryAgain){

				StartCoroutine (GetTimeout ());

			}

		}

		/// <summary>
		/// Counts down once per frame and shows mm:ss. For example 125.7 seconds gives (int)125.7 =
		/// 125, then 125/60 = 2 and 125%60 = 5, shown as "02:05". When the time is up, a pick is
		/// simulated for the local player.
		/// </summary>
		private IEnumerator UpdateTimeout()
		{
			while(_timeout > 0.0f){

				_timeout -= Time.deltaTime;

				// The cast binds before the division, so minutes and seconds both come from the
				// whole number of seconds.
				var min = (int)_timeout / 60;
				var sec = (int)_timeout % 60;

				_selectTime.text = string.Format ("{0:00}:{1:00}", min, sec);

				yield return 0;
			}

			StartCoroutine (SimulateSelectTerritoryAndCards (GameMultiplayerClient.Instance.LocalPlayerId));

		}

		/// <summary>
		/// Makes an automatic pick for a player whose timer ran out. It stops early if the player
		/// is unknown or already holds a territory, otherwise tries random empty territories until
		/// one is accepted. It then follows the same card-drawing and ready steps as
		/// SelectTerritory.
		/// </summary>
		private IEnumerator SimulateSelectTerritoryAndCards(int playerId)
		{
			var player = GameMultiplayerClient.Instance.FindPlayer(playerId);

			if (player == null) {

				yield break;

			}

			if (GameMultiplayerClient.Instance.GetPlayerTerritory (player.ID) != null) {

				yield break;

			}

			GetEmptyTerritories ();

			bool foundTerritory = false;

			Territory selectedTerritory = null;

			// Each attempt asks the multiplayer client to select the territory, waits a frame, and
			// keeps it only if CanBeChosen is then true; otherwise it waits another frame and
			// tries again.
			while (!foundTerritory) {

				selectedTerritory = listEmptyTerritories[UnityEngine.Random.Range(0, listEmptyTerritories.Count)];

				if (selectedTerritory.CanBeSelected) {

					GameMultiplayerClient.Instance.SelectTerriroty (selectedTerritory.Id, player.ID);
					yield return 0;

					if (selectedTerritory.CanBeChosen) {

						foundTerritory = true;

					}
						
				}

				yield return 0;
			}

			listEmptyTerritories.Remove(selectedTerritory);
			selectedTerritory.OwnerId = player.ID;

			GameMultiplayerClient.Instance.SetLocalPlayerTerritory (selectedTerritory.Id);

			string selectedBusinessCardId = GameManager.Instance.BusinessDeck.DrawBusinessCardOnline (playerSelectTerritory.Level);

			GameMultiplayerClient.Instance.SetLocalPlayerBusinessCard (selectedBusinessCardId);

			var playerChallengeId = GameMultiplayerClient.Instance.GetPlayerChallengeCard (GameMultiplayerClient.Instance.LocalPlayerId);

			// A new challenge card is drawn when the server has none for the player, or when the
			// held card is completed; otherwise the server's card is loaded into the player.
			if (playerChallengeId == null) {

				string selectedChallengeCardId = GameManager.Instance.ChallengeDeck.DrawCardOnline ();
				playerSelectTerritory.DrawChallengeCardOnline (selectedChallengeCardId);

			} else {

				if (playerSelectTerritory.MyChallengeCard == null) {

					playerSelectTerritory.DrawChallengeCardOnline (playerChallengeId);

				}

				if (playerSelectTerritory.MyChallengeCard.IsCompleted) {

					string selectedChallengeCardId = GameManager.Instance.ChallengeDeck.DrawCardOnline ();
					playerSelectTerritory.DrawChallengeCardOnline (selectedChallengeCardId);

				}
			}


			playerSelectTerritory.DrawBusinessCardOnline(selectedBusinessCardId);

			// Marks the local player ready and saves the territory before the cards are shown; the
			// pin is created only once the card screen calls back.
			GameMultiplayerClient.Instance.PlayerReady(GameMultiplayerClient.Instance.LocalPlayerId);
			selectedTerritory.SaveOnlineData ();

			var color = GameManager.Instance.GetPlayerColorOnline (GameMultiplayerClient.Instance.LocalPlayerId);

			TerritoryCardScreen.Instance.ShowBusinessCard(playerSelectTerritory.MyBusinessCard, playerSelectTerritory.MyChallengeCard, delegate {

				CreatePine (selectedTerritory, color);

			} );

		}

		/// <summary>
		/// Entry point for offline selection. It loads the player list from the server-side
		/// manager, resets indexPlayer to 0 and makes CheckPlayerToSelectTerritory the
		/// continuation, so each finished pick loops back to it.
		/// </summary>
		public void AllPlayerChoose()
		{
			iTween.MoveTo(_arrow, _anchorArrow.position, 0.5f);
			_buttonGlobalView.SetActive(!PersistentData.Instance.IsTutorial);
			ScreenManager.Instance.transform.SetAsLastSibling();
			_timePanel.SetActive (false);
			GameManager.Instance.SetPlayerList(ServerSideManager.Instance.listPlayers);
			indexPlayer = 0;
			GetEmptyTerritories();
			nextAction = CheckPlayerToSelectTerritory;
			nextAction();
		}

		/// <summary>
		/// Runs one selection for the given player and then calls action. If the player's current
		/// challenge card has just been completed, it is saved and celebrated first, and the
		/// selection starts only after the challenge panel closes.
		/// </summary>
		public void PlayerChoose(Player player, UnityAction action)
		{
			nextAction = action;
			playerSelectTerritory = player;
			if (player.MyChallengeCard != null && player.MyChallengeCard.CheckCompleted())
			{
				player.SaveChallenge(player.MyChallengeCard.Id);
				player.CheckChallengeComplete();
				ChallengeCongratulations.Instance.ShowChallengeCongratulations(
					delegate { ChallengeCardPanel.Instance.ShowIndividualChallenge(DoSelectTerritory); });
			}
			else
			{
				DoSelectTerritory();
			}
		}

		private void DoSelectTerritory()
		{
			iTween.MoveTo(_arrow, _anchorArrow.position, 0.5f);
			_blockWorld.SetActive (false);
			_timePanel.SetActive (false);
			ScreenManager.Instance.transform.SetAsLastSibling ();

			if(!PersistentData.Instance.IsTutorial){
				_buttonGlobalView.SetActive (true);
			}
				
			selected = false;
			gameObject.SetActive(true);
			GetEmptyTerritories();
			// A CPU waits 1.5 seconds here, against 1 second in the normal rotation.
			if (playerSelectTerritory.IsCPU)
				StartCoroutine(CPUChoose(1.5f));
			else
				PlayerSelectTerritory();
		}

		/// <summary>
		/// Rebuilds the list from scratch out of every territory without an owner, so picks made
		/// elsewhere are reflected.
		/// </summary>
		private void GetEmptyTerritories()
		{
			listEmptyTerritories = new List<Territory>();
			foreach (var t in GameManager.Instance.GameMap.TerritoryList)
				if (!t.HaveOwner)
					listEmptyTerritories.Add(t);
		}

		public void OpenTutorialHand()
		{
			if (PersistentData.Instance.IsTutorial)
			{
				_tutorialHand.SetActive (true);
			}
		}
		public void CloseTutorialHand()
		{
			_tutorialHand.SetActive(false);
		}

		/// <summary>
		/// Ends the phase once every player has picked: it disables the board collider, hides this
		/// screen and starts the game. Otherwise it hands the current player to the CPU coroutine
		/// or to the human prompt.
		/// </summary>
		private void CheckPlayerToSelectTerritory()
		{
			if (indexPlayer >= GameManager.Instance.PlayersCount)
			{
				boardDiceCollider.enabled = false;
				gameObject.SetActive(false);
				TerritoryPanel.Instance.Init();
				GameManager.Instance.StartGame();
				return;
			}

			_arrow.SetActive (true);
			playerSelectTerritory = GameManager.Instance.GetPlayer(indexPlayer);
			selected = false;
			if (playerSelectTerritory.IsCPU)
				StartCoroutine(CPUChoose(1f));
			else
				PlayerSelectTerritory();
		}

		/// <summary>
		/// For a human only the prompt is shown; the pick itself happens when SelectTerritory is
		/// called with a map selection.
		/// </summary>
		private void PlayerSelectTerritory()
		{
			if (selected)
				return;
			messagePanel.text = LanguageManager.LoadText("Gameplay", "SelectYourTerritory");
			boardDiceCollider.enabled = false;
		}

		private void CheckOnlinePlayerIndex()
		{
			GameMultiplayerClient.Instance.SetPlayerSelectTerritoryIndex(indexPlayer);
		}

		/// <summary>
		/// Commits the GameManager's selected territory to the current player. A null, owned or
		/// repeated selection is ignored, and before the game has started a territory that can't be
		/// chosen is refused with a popup.
		/// </summary>
		public void SelectTerritory()
		{
			if (GameManager.Instance.SelectedTerritory == null || 
				GameManager.Instance.SelectedTerritory.HaveOwner || 
				selected)
				return;

			if (!GameManager.Instance.SelectedTerritory.CanBeChosen && !GameManager.Instance.IsGameStarted)
			{
				Debug.LogError ("TESTE: " + GameManager.Instance.SelectedTerritory.Name + " CAN'T BE CHOSEN");
				PopUpManager.Instance.Open (string.Empty,
					LanguageManager.LoadText ("Popup", "TerritoryHaveOwner"), "Ok", PopupType.Generic);
				return;
			}

			AudioController.Play("0012_ui_equip_accessory");
			AudioController.Play("0024_ui_selection_20");

			// Kept so that, in multiplayer, a territory the player already held is released and
			// saved as unowned.
			var previousTerritory = playerSelectTerritory.MyTerritory;
			var selectedTerritory = GameManager.Instance.SelectedTerritory;
			listEmptyTerritories.Remove(selectedTerritory);
			selectedTerritory.TerrytoryOwner = playerSelectTerritory;
			// Online, the choice and the cards are synced through the multiplayer client and the
			// local player is marked ready. Offline, the cards are drawn locally and the selection
			// buttons are hidden.
			if (PersistentData.Instance.IsMultiplayer)
			{
				GameMultiplayerClient.Instance.SetLocalPlayerTerritory(selectedTerritory.Id);
				if (previousTerritory != null)
				{
					previousTerritory.TerrytoryOwner = null;
					previousTerritory.SaveOnlineData();
				}

				string selectedBusinessCardId = GameManager.Instance.BusinessDeck.DrawBusinessCardOnline (playerSelectTerritory.Level);
				GameMultiplayerClient.Instance.SetLocalPlayerBusinessCard (selectedBusinessCardId);

				var playerChallengeId = GameMultiplayerClient.Instance.GetPlayerChallengeCard (GameMultiplayerClient.Instance.LocalPlayerId);

				if (playerChallengeId == null) {

					string selectedChallengeCardId = GameManager.Instance.ChallengeDeck.DrawCardOnline ();
					playerSelectTerritory.DrawChallengeCardOnline (selectedChallengeCardId);

				} else if (playerSelectTerritory.MyChallengeCard == null) {
				
					playerSelectTerritory.DrawChallengeCardOnline (playerChallengeId);

				} else {

					playerSelectTerritory.MyChallengeCard.CheckCompleted();
					if (playerSelectTerritory.MyChallengeCard.IsCompleted) {
						string selectedChallengeCardId = GameManager.Instance.ChallengeDeck.DrawCardOnline ();
						playerSelectTerritory.DrawChallengeCardOnline (selectedChallengeCardId);
					}
				}
				playerSelectTerritory.DrawBusinessCardOnline(selectedBusinessCardId);

				GameMultiplayerClient.Instance.PlayerReady(GameMultiplayerClient.Instance.LocalPlayerId);
				selectedTerritory.SaveOnlineData ();

				var color = GameManager.Instance.GetPlayerColorOnline(GameMultiplayerClient.Instance.LocalPlayerId);

				TerritoryCardScreen.Instance.ShowBusinessCard(playerSelectTerritory.MyBusinessCard, playerSelectTerritory.MyChallengeCard, delegate {

					GameMultiplayerClient.Instance.LocalPlayerSelectedTerritory ();
					CreatePine (selectedTerritory, color);

				} );

				StopCoroutine (GetTimeout ());
				StopCoroutine (UpdateTimeout ());

			}
			else {
				GameManager.Instance.GameCamera.PanelTerritory.GetComponent<TerritoryPanel>().DisableTerritoryPanel();
				GameManager.Instance.GameCamera.SelectTerritoryButtons.SetActive(false);
				playerSelectTerritory.DrawBusinessCard();

				if (playerSelectTerritory.MyChallengeCard == null)
				{
					playerSelectTerritory.DrawChallengeCard();
				}
				else
				{
					playerSelectTerritory.MyChallengeCard.CheckCompleted();
					if (playerSelectTerritory.MyChallengeCard.IsCompleted)
					{
						playerSelectTerritory.DrawChallengeCard();
					}
				}

				TerritoryCardScreen.Instance.ShowBusinessCard(playerSelectTerritory.MyBusinessCard, playerSelectTerritory.MyChallengeCard, delegate {

					CreatePine (selectedTerritory, playerSelectTerritory.Color);

				});
			}

			CloseTutorialHand ();
			// Clears the map selection and re-enables the board collider for the next step.
			GameManager.Instance.SelectTerritory(null);
			boardDiceCollider.enabled = true;

			// Only offline play advances the rotation; online, each client picks only for its own
			// player.
			if (!PersistentData.Instance.IsMultiplayer) {

				indexPlayer++;

			}
		}

		/// <summary>
		/// Spawns the player's pin five units above the territory's spawn point and lets DownPine
		/// drop it after a delay. The pin gets its own copy of the material, tinted with the hex
		/// colour, and the continuation is scheduled.
		/// </summary>
		private void CreatePine(Territory territory, string color){

			StartCoroutine (PineParticle (territory.SpawnPoint));

			var avatar = Instantiate(playerSelectTerritory.Avatar.Pine) as Transform;
			avatar.SetParent(territory.SpawnPoint);
			avatar.transform.localPosition = new Vector3(0.0f, 5.0f, 0.0f);

			StartCoroutine(DownPine(avatar, territory));

			// Copying the material means tinting this pin leaves any other pin that shares the
			// source material unchanged.
			Material avatarMaterial = new Material(avatar.GetComponent<Renderer>().material);
			avatar.GetComponent<Renderer>().material = avatarMaterial;

			avatar.GetComponent<Renderer>().material.color = Utils.HexToColor(color);

			StartCoroutine(NextAction());

		}

		/// <summary>
		/// Picks for a CPU after the given delay. In the tutorial it takes whichever of Territory03
		/// or Territory07 comes first among the empty territories; otherwise it takes a random
		/// empty one. It builds the pin inline, waits one more second, advances indexPlayer and
		/// schedules the continuation.
		/// </summary>
		IEnumerator CPUChoose(float time)
		{
			if (!selected)
			{
				selected = true;
				messagePanel.text = playerSelectTerritory.NameColored + " " + LanguageManager.LoadText("Gameplay", "SelectingTerritory");
				yield return new WaitForSeconds(time);

				Territory selectedTerritory = null;

				if (PersistentData.Instance.IsTutorial) {

					foreach (Territory territory in listEmptyTerritories) {
						
						switch (territory.Id) {

						case "Territory03":

							selectedTerritory = territory;

							break;
						case "Territory07":

							selectedTerritory = territory;

							break;

						}

						if (selectedTerritory != null) {

							break;
						}

					}

				} else {

					selectedTerritory = listEmptyTerritories[UnityEngine.Random.Range(0, listEmptyTerritories.Count)];
				}

				AudioController.Play("0012_ui_equip_accessory");

				listEmptyTerritories.Remove(selectedTerritory);
				selectedTerritory.TerrytoryOwner = playerSelectTerritory;

				var avatar = Instantiate(playerSelectTerritory.Avatar.Pine) as Transform;
				avatar.SetParent(selectedTerritory.SpawnPoint);
				avatar.transform.localPosition = new Vector3(0.0f, 5.0f, 0.0f);

				StartCoroutine(DownPine(avatar, selectedTerritory));
				StartCoroutine (PineParticle(selectedTerritory.SpawnPoint));

				Material avatarMaterial = new Material(avatar.GetComponent<Renderer>().material);
				avatar.GetComponent<Renderer>().material = avatarMaterial;

				avatar.GetComponent<Renderer>().material.color = Utils.HexToColor(playerSelectTerritory.Color);

				yield return new WaitForSeconds(1.0f);
				indexPlayer++;
				StartCoroutine(NextAction());
			}
		}

		/// <summary>
		/// After 1.1 seconds, slides the pin down to the spawn point's height over 0.35 seconds.
		/// iTween then calls PunchPine on this object with the pin as its argument.
		/// </summary>
		private IEnumerator DownPine(Transform pine, Territory finalPosition)
		{
			yield return new WaitForSeconds(1.1f);
			Hashtable hashAnim = new Hashtable();
			hashAnim.Add("y", finalPosition.SpawnPoint.position.y);
			hashAnim.Add("time", 0.35f);
			hashAnim.Add("easetype", "linear");
			hashAnim.Add("oncompletetarget", gameObject);
			hashAnim.Add("oncompleteparams", pine);
			hashAnim.Add("oncomplete", "PunchPine");
			iTween.MoveTo(pine.gameObject, hashAnim);
		}

		private void PunchPine(Transform pine)
		{
			iTween.PunchScale(pine.gameObject, new Vector3(2.0f, 2.0f, 2.0f), 1.0f);
		}

		/// <summary>
		/// The particle appears 1.5 seconds in, just after the pin lands at 1.1 + 0.35 seconds,
		/// slightly offset from the spawn point.
		/// </summary>
		private IEnumerator PineParticle (Transform avatarTransform){

			yield return new WaitForSeconds(1.5f);

			var particle = Instantiate (_particle, avatarTransform.position, avatarTransform.rotation) as GameObject;
			particle.transform.Translate (0.0f, 0.3f, 0.2f);

		}

		/// <summary>
		/// The three-second wait lets the drop and the particle play before the next step starts; a
		/// null nextAction ends the chain.
		/// </summary>
		private IEnumerator NextAction()
		{
			yield return new WaitForSeconds(3f);
			if (nextAction != null)
				nextAction();
		}
	}
}
