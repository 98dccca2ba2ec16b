/*
 * Runs the Facebook session for the game. Init or a login button leads to FB.Init and then to the
 * login flow. A login is accepted only when all three requested read permissions are granted. The
 * first accepted login fetches the profile, stores it in PersistentData, and logs into the game
 * server and multiplayer client. It then starts the picture download and friend fetch. ClearFB
 * resets the cached profile and the hasLoggedIn guard so a later login runs that sequence again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SimpleJSON;

using Facebook.Unity;
using Facebook.MiniJSON;

namespace ProjectParadise {

	public class FBConnect : SingletonMonoBehaviour<FBConnect> {

		[SerializeField] Text playerNameLabel;
		[SerializeField] GameObject playerImage;
		[SerializeField] LoginButton loginButtonInitialScreen;
		public GameObject friendDataPrefab;
		public GameObject invitableFriendDataPrefab;

		private Dictionary<FriendContent, string> friendsDictionary = new Dictionary<FriendContent, string>();
		private List<FriendContent> friends = new List<FriendContent>();
		private List<FriendContent> friendsThatAlreadyPlay = new List<FriendContent>();
		
		private string playerID;
		private string playerName; //Name
		private string playerLanguage;
		private string playerEmail;
		private string friendsInvitationTokens = string.Empty;

		private string comparationString = string.Empty;
		private string roomName = string.Empty;
		/// <summary>
		/// Guards OnLoggedIn so the profile request and follow-up logins run only once per session
		/// until ClearFB or Init clears it.
		/// </summary>
		bool hasLoggedIn;

		public void ClearFB(){
			friendsDictionary.Clear ();
			friends.Clear();
			friendsThatAlreadyPlay.Clear();
			friendsInvitationTokens = string.Empty;
			playerID = string.Empty;
			playerName = string.Empty; //Name
			playerLanguage = string.Empty;
			playerEmail = string.Empty;
			comparationString = string.Empty;
			roomName = string.Empty;
			hasLoggedIn = false;
		}

		public List<FriendContent> FriendsThatAlreadyPlay{
			get{ return friendsThatAlreadyPlay;}
		}

		void Awake() {

		}

		/// <summary>
		/// When already logged in, the SDK init step is skipped and the flow goes straight to
		/// OnLoggedIn.
		/// </summary>
		public void Init(){
			if (!FB.IsLoggedIn) {
				FB.Init(OnInitComplete, OnHideUnity, null);
				this.hasLoggedIn = false;
			}else{
				OnLoggedIn();

			}
		}

		/// <summary>
		/// Without an existing session, FB.Init completion leads straight into the login dialog.
		/// </summary>
		private void OnInitComplete() {
			if (FB.IsLoggedIn) {
				OnLoggedIn();
			}else{
				CallFBLogin ();
			}
		}

		private void OnHideUnity(bool isGameShown) {

		}

		public void CallFBLogin() {
				if(!FB.IsLoggedIn){
					Prime31.FlurryAnalytics.logEvent ("[facebook] login");
					FB.LogInWithReadPermissions(new List<string>(){"public_profile", "email", "user_friends"}, FBLoginCallback);
				}
		}

		private void FBLoginCallback(ILoginResult result){

			// Expects a GameObject named "InitialScreen" carrying an InitialScreen component to
			// exist when the callback fires.
			InitialScreen initialScreen = GameObject.Find("InitialScreen").GetComponent<InitialScreen>();

			if (FB.IsLoggedIn) {
							
				int countPermissions = 0;
				// Counts each granted permission that is one of the three requested; the count
				// reaches 3 only when all of them were granted.
				foreach(string permission in AccessToken.CurrentAccessToken.Permissions)
				{
					Debug.Log(permission);
					
					if(permission == "user_friends" || permission == "public_profile" || permission == "email"){
						countPermissions = countPermissions + 1;
					}
				}

				if(countPermissions == 3){
					GameObject.Find("InitialScreen").GetComponent<InitialScreen>().CloseRefresh();
					initialScreen.Connecting.SetActive(true);
					initialScreen.LoadingRoom.SetActive(true);
					initialScreen.ShowPopup();
					OnLoggedIn();
				}else{
					// A partial grant is undone: the session is logged out and the app's granted
					// permissions are deleted through the Graph API, so the next login asks for
					// all three again.
					FB.LogOut();
					FB.API("me/permissions", HttpMethod.DELETE, FailPermissionsCallback);
					initialScreen.DoNotShowPopup();
					SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, "These Facebook permissions are mandatory: Public Profile, User Friends and Email. Please enable them to play online.", "Ok", PopupType.Generic);
				}

			} else {
				// A cancelled or failed login leaves the player on the single-player path with a
				// popup.
				initialScreen.DoNotShowPopup();
				SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "OnlySinglePlayer"), "Ok", PopupType.Generic);
			}
		}

	private void FailPermissionsCallback(IGraphResult result){
			Debug.Log("fail permission");
	}

		private void OnLoggedIn() {
		
			if (!hasLoggedIn) {
				hasLoggedIn = true;
				loginButtonInitialScreen.SetLogIn ();
				// The field list decides which keys FBUserDataCallback can read from the raw JSON.
				FB.API("me?fields=id,name,first_name,picture,email,gender", HttpMethod.GET, FBUserDataCallback);

			}
		}

		private void FBUserDataCallback(IGraphResult result) {

			// Shows the connecting indicators only in the main scene; initialScreen may be null in
			// other scenes, which the later GetData call checks.
			InitialScreen initialScreen = SingletonMonoBehaviour<ScreenManager>.Instance.GetScreenTypeOf(typeof(InitialScreen)) as InitialScreen;
			if(SceneManager.GetActiveScene().name == "01_Main_Scene"){
				initialScreen.Connecting.SetActive(true);
				initialScreen.LoadingRoom.SetActive(true);
			}

			Debug.Log("raw result: " + result.RawResult);

			var data = JSON.Parse(result.RawResult);

			var fbId      = data["id"].Value;
			var name      = data["name"].Value;
			var firstName = data["first_name"].Value;
			var picUrl    = data["picture"]["data"]["url"].Value;
			var email     = data["email"].Value;
			var gender    = data["gender"].Value;
			var language  = Application.systemLanguage.ToString ();

			// An empty email is swapped for a fixed placeholder before it is stored and sent to
			// the game server.
			if(email == null || email == string.Empty){
				email = "no@email-user.none";
			}
							
			SingletonMonoBehaviour<PersistentData>.Instance.SaveDeviceToken ("Android");
			SingletonMonoBehaviour<PersistentData>.Instance.SaveFacebookInfo (fbId, name, firstName, email, language, gender);
			NetworkConnection.Instance.Login (name, email, language, SingletonMonoBehaviour<PersistentData>.Instance.DeviceToken, gender);

			// The player picture is requested twice, here through the Graph API and below through
			// the profile URL; both write the same Image and PersistentData, so whichever finishes
			// last wins.
			FB.API("/me/picture?type=large", HttpMethod.GET, PlayerFBPicture);
							
			playerID = fbId;
			playerName = name;
			
			playerNameLabel.text = playerName;
			
			GameMultiplayerClient.Instance.Connect();			
			
			if(initialScreen != null){
				initialScreen.GetData();
			}
			
			// Runs after the profile is saved and the server login started, so the picture and
			// friend list are fetched for an identified player.
			StartCoroutine(DownloadPlayerFBPicture(picUrl, playerImage.gameObject));
			CallFBFriends();
			NotificationRegister notificationRegister = GameObject.Find("PushWoosh").GetComponent<NotificationRegister>();
			notificationRegister.RegisterPushTags();

		}
		
		public void CallFBFriends() {
			FB.API("me?fields=friends.fields(id,name,picture)", HttpMethod.GET, FBFriendsCallback);
		}
		private void FBFriendsCallback(IGraphResult result) {
			if (!string.IsNullOrEmpty (result.Error)) {
				Debug.Log ("TESTE: error getting friends, " + result.Error);
				return;
			}
			var data = JSON.Parse(result.RawResult);			
			// Friends come from friends.data in the response; only friends who also use the app
			// appear there.
			var arr = data["friends"]["data"].AsArray;			
			GetFriends(arr);
		}
		
		public void InviteFriends(int limit) {
			// limit is inserted as text into the field expansion, so it caps how many invitable
			// friends the Graph API returns.
			FB.API("me?fields=invitable_friends.limit(" + limit + "),devices", HttpMethod.GET, FBInviteFriendsDataCallback);
		}
		public void FBInviteFriendsDataCallback(IGraphResult result) {
			
			var data = JSON.Parse (result.RawResult);
			
			var arr = data ["invitable_friends"] ["data"].AsArray;
		}
		
		private void GetFriends(JSONArray arr) {

			// The shared friend list is emptied first, then refilled as each picture download
			// finishes, so its order follows download completion, not the response order.
			SingletonMonoBehaviour<PersistentData>.Instance.FbFriends.Clear();
						
			for (int i = 0; i < arr.Count; ++i) {
				StartCoroutine(DownloadFriendInfo(arr[i]["id"].Value, arr[i]["name"].Value, arr[i]["picture"]["data"]["url"].Value));
			}
		}				
		
		public void CallFBAppRequest() {
			string friends = string.Empty;
				
			// An empty friend list sends no request at all.
			if(this.friends.Count == 0){
				return;
			}else{						
				// Selected tokens are joined with commas; when the last friend is not selected a
				// trailing comma remains. Example: A and B selected and C not gives "tA,tB,", and
				// the split below drops the empty entry to send [tA, tB].
				for(int i=0 ; i < this.friends.Count; i++){
					if(this.friends[i].IsSelected){
						if(i == this.friends.Count - 1){
							friends = friends + this.friends[i].Token;
						}else{
							friends = friends + this.friends[i].Token + ",";
						}
					}
				}
			}
		
			FB.AppRequest (
				"Venha jogar o Deed - The Game", //message
				friends.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries), //recipient
				null, //data
				null,
				null,
				string.Empty,
				"Deed - The Game", //title
				OnAppRequestSent);
		}
		
		/// <summary>
		/// Opens the request dialog with a filter instead of a recipient list: recipients is JSON
		/// for ["app_non_users"], so only friends not yet using the app are offered. Empty
		/// excludeIds and maxRecipients become null, and an unparsable maxRecipients also leaves it
		/// null.
		/// </summary>
		public void CallFBAppRequestAsFriendSelector() {
			string title = "Deed - The Game";
			string message = "Venha jogar também!";
			string recipients = "[\"app_non_users\"]";
			string data = "{}";
			string excludeIds = string.Empty;
			string maxRecipients = string.Empty;
			
			
			int? maxRecipientsI = null;
			if (maxRecipients != "")
			{
				
				try
				{
					maxRecipientsI = int.Parse(maxRecipients);
				}
				catch (Exception)
				{
				}
			}
			
			string[] excludeIdsArr = excludeIds == "" ? null : excludeIds.Split(',');
			List<object> recipientsArr = null;
			if (!string.IsNullOrEmpty(recipients))
			{
				try
				{
					recipientsArr = Json.Deserialize(recipients) as List<object>;
				}
				catch
				{
					// Any failure to parse the recipients filter is raised as a generic exception,
					// so no request is sent.
					throw new Exception("JSON Parse error");
				}
			}
			
			
			
			
			FB.AppRequest(
				message,
				null,
				recipientsArr,
				excludeIdsArr,
				maxRecipientsI,
				data,
				title, // needed so it's clear what
				// these requests are about
				OnAppRequestSent);
		}
		
		private void OnAppRequestSent(IAppRequestResult result) {
			
		}
		
		public void CallFBLogout() {
			FB.LogOut();
			
		}
		
		public void SetFBPicture (){
			Image image = playerImage.gameObject. GetComponent<Image>();
			image.sprite = SingletonMonoBehaviour<PersistentData>.Instance.PlayerPicture;
		}
		
		/// <summary>
		/// The sprite spans the whole downloaded texture with its pivot at the bottom-left corner.
		/// </summary>
		IEnumerator DownloadFriendInfo (string id, string name, string url) {
			WWW www = new WWW(url);
			yield return www;
			Sprite pic = Sprite.Create (www.texture, new Rect (0,0, www.texture.width, www.texture.height), new Vector2 (0,0));
			SingletonMonoBehaviour<PersistentData>.Instance.FbFriends.Add(new FBFriend(id, name, pic));
		}

		IEnumerator DownloadFBPicture(string url, GameObject imageGO) {
			WWW www = new WWW(url);
			yield return www;
			Image fbPicture = imageGO.GetComponent<Image>();
			// Uses only a 50x50 region from the texture's bottom-left corner, whatever the
			// picture's size.
			fbPicture.sprite = Sprite.Create (www.texture, new Rect (0,0, 50, 50), new Vector2 (0,0));
		}

		IEnumerator DownloadPlayerFBPicture(string url, GameObject imageGO) {
			WWW www = new WWW(url);
			yield return www;
						
			// A download error is only logged; the sprite is still built from whatever texture the
			// request returned.
			if(!string.IsNullOrEmpty(www.error)){
				Debug.Log("WWW.error: " + www.error);
			}

			Image fbPicture = imageGO.GetComponent<Image>();
			fbPicture.sprite = Sprite.Create (www.texture, new Rect (0,0, www.texture.width, www.texture.height), new Vector2 (0,0));
			// The Image and the sprite are both stored in PersistentData so SetFBPicture can
			// restore the picture later.
			SingletonMonoBehaviour<PersistentData>.Instance.SaveImage(fbPicture);
			SingletonMonoBehaviour<PersistentData>.Instance.SavePlayerPicture(fbPicture.sprite);
			
		}

		void PlayerFBPicture (IGraphResult result){			
			// Responses without a texture are ignored, leaving the current picture in place.
			if(result.Texture != null){
				Image image = playerImage.GetComponent<Image>();				
				image.sprite = Sprite.Create (result.Texture, new Rect (0,0, result.Texture.width, result.Texture.height), new Vector2 (0,0));
				SingletonMonoBehaviour<PersistentData>.Instance.SaveImage(image);
				SingletonMonoBehaviour<PersistentData>.Instance.SavePlayerPicture(image.sprite);
				playerNameLabel.text = playerName;
			}			
		}	
		
		void Stop (){		
			// Stops every coroutine started by this component, including pending picture
			// downloads.
			StopAllCoroutines();
		}
	}
}

/// <summary>
/// Holds one friend's id, name and picture, built either with a ready sprite or with a picture
/// address to fetch later.
/// </summary>
public class FBFriend{
	private string _url;
	
	public FBFriend(string id, string name, Sprite pic){
		this.Id = id;
		this.Name = name;
		this.Picture = pic;
	}
	
	public FBFriend(string id, string name, string url){
		this.Id = id;
		this.Name = name;
		this._url = url;
	}
	
	public string Id { get; private set; }
	public string Name { get; private set; }
	public Sprite Picture { get; private set; }
	
	/// <summary>
	/// Must be run as a coroutine by the caller; it downloads only when no sprite is set yet, so a
	/// friend built with a sprite is never fetched again.
	/// </summary>
	public IEnumerator DownloadPic () {
		if(this.Picture == null){
			WWW www = new WWW(this._url);
			yield return www;
			this.Picture = Sprite.Create (www.texture, new Rect (0,0, www.texture.width, www.texture.height), new Vector2 (0,0));
		}
		
		yield return 0;
	}
	
	
}
