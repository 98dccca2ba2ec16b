using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    /// <summary>
    /// Kept across scenes. Holds the player's choices for the next match, the signed-in player's
    /// data, the downloaded card, XP and language data and the four asset bundles. The completed
    /// business list is also saved in PlayerPrefs, so the album keeps it between launches.
    /// </summary>
    public class PersistentData : SingletonMonoBehaviour<PersistentData>
    {
        /// <summary>
        /// Set in the inspector: when true the card and language downloads use the dev hosts.
        /// </summary>
        [SerializeField]
        private bool _developmentMode;

        private List<string> _completedBusiness = new List<string>();
        private Dictionary<string, Sprite> _pictures = new Dictionary<string, Sprite>();

        #region Match choices

        public bool IsMultiplayer { get; set; }
        public bool IsTutorial { get; set; }
        public bool CreatePrivateMatch { get; set; }
        public bool AnotherPlayers { get; set; }
        public bool Worldwide { get; set; }
        public bool WillLoad { get; set; }
        public bool AlreadyEnteredOnGameplay { get; set; }
        public bool JoinedDummyRoom { get; private set; }
        public string AcceptedInviteRoomName { get; set; }
        public string RoomName { get; private set; }
        public int NumberOfPlayers { get; private set; }
        public int NumberOfPlayersInvited { get; private set; }
        public GameTypeObject.GameType ChosenGameType { get; private set; } = GameTypeObject.GameType.MEDIUM;

        #endregion

        #region Avatar

        public int SelectedAvatarID { get; set; }
        public string AvatarName { get; set; }
        public Sprite AvatarPicture { get; set; }
        public Avatar Avatar { get; private set; }
        public Gender Gender { get; private set; }

        #endregion

        #region Player

        public string PlayerID { get; private set; }
        public string PlayerName { get; private set; }
        public string PlayerFirstName { get; private set; }
        public Sprite PlayerPicture { get; private set; }
        public string DeviceToken { get; private set; }
        public List<FBFriend> FbFriends { get; private set; } = new List<FBFriend>();

        /// <summary>
        /// Ids of the business cards bought in the album, as the server keeps them (comma
        /// separated, so empty entries can occur).
        /// </summary>
        public string[] BusinessBoughtList { get; private set; } = new string[0];
        public List<string> ChallengeCompletedList { get; set; } = new List<string>();

        public int TotalSustainableTerritories { get; set; }
        public int TotalUnsustainableTerritories { get; set; }
        public int PlayerTotalTalents { get; set; }
        public int PlayerDoneDeals { get; set; }
        public int InvestorPoints { get; set; }
        public int EntreprenourPoints { get; set; }
        public int ChallengePoints { get; set; }
        public int MultiplayerRoomsCreated { get; set; }

        #endregion

        #region Downloaded data

        public bool DevelopmentMode
        {
            get { return _developmentMode; }
        }

        public bool FirstLoad { get; set; }
        public bool GoBuyGold { get; set; }
        public string XpData { get; set; }
        public XpValues XpValues { get; set; }

        /// <summary>
        /// The decks of the current language. The per-language decks below are the ones
        /// CardsDownloader saved in PlayerPrefs.
        /// </summary>
        public string BusinessCardData { get; set; }
        public string InsightCardData { get; set; }
        public string ChallengeCardData { get; set; }

        public string BusinessCardDataEnglish
        {
            get { return PlayerPrefs.GetString(DatabaseConstants.BUSINESS_CARD_KEY_EN, string.Empty); }
        }

        public string BusinessCardDataPortuguese
        {
            get { return PlayerPrefs.GetString(DatabaseConstants.BUSINESS_CARD_KEY_PT, string.Empty); }
        }

        public string BusinessCardDataSpanish
        {
            get { return PlayerPrefs.GetString(DatabaseConstants.BUSINESS_CARD_KEY_ES, string.Empty); }
        }

        public string InsightCardDataEnglish
        {
            get { return PlayerPrefs.GetString(DatabaseConstants.INSIGHT_CARD_KEY_EN, string.Empty); }
        }

        public string InsightCardDataPortuguese
        {
            get { return PlayerPrefs.GetString(DatabaseConstants.INSIGHT_CARD_KEY_PT, string.Empty); }
        }

        public string InsightCardDataSpanish
        {
            get { return PlayerPrefs.GetString(DatabaseConstants.INSIGHT_CARD_KEY_ES, string.Empty); }
        }

        public string ChallengeCardDataEnglish
        {
            get { return PlayerPrefs.GetString(DatabaseConstants.CHALLENGE_CARD_KEY_EN, string.Empty); }
        }

        public string ChallengeCardDataPortuguese
        {
            get { return PlayerPrefs.GetString(DatabaseConstants.CHALLENGE_CARD_KEY_PT, string.Empty); }
        }

        public string ChallengeCardDataSpanish
        {
            get { return PlayerPrefs.GetString(DatabaseConstants.CHALLENGE_CARD_KEY_ES, string.Empty); }
        }

        /// <summary>
        /// The main menu art bundle.
        /// </summary>
        public AssetBundle AssetBundle { get; private set; }
        public AssetBundle AssetBundleGameplay { get; private set; }
        public AssetBundle AssetBundleBusinessCard { get; private set; }
        public AssetBundle AssetBundleMentor { get; private set; }

        #endregion

        protected override void Awake()
        {
            base.Awake();
            if (m_instance != this)
            {
                return;
            }

            transform.SetParent(null);
            DontDestroyOnLoad(gameObject);
            _completedBusiness = SplitList(PlayerPrefs.GetString(DatabaseConstants.COMPLETED_BUSINESS_LIST, string.Empty));
        }

        #region Match choices

        public void SetSingleplayer()
        {
            IsMultiplayer = false;
        }

        /// <summary>
        /// An online match is never the tutorial.
        /// </summary>
        public void SetMultiplayer()
        {
            IsMultiplayer = true;
            IsTutorial = false;
        }

        public void SaveRoomName(string roomName)
        {
            RoomName = roomName;
        }

        public void SaveNumberOfPlayers(int numberOfPlayers)
        {
            NumberOfPlayers = numberOfPlayers;
        }

        public void SaveGameTypeAndNumberOfPlayers(GameTypeObject.GameType gameType, int numberOfPlayers)
        {
            ChosenGameType = gameType;
            NumberOfPlayers = numberOfPlayers;
        }

        public void SaveNumberOfPlayersInvited(int numberOfPlayersInvited)
        {
            NumberOfPlayersInvited = numberOfPlayersInvited;
        }

        #endregion

        #region Avatar and player

        public void SaveAvatar(Avatar avatar)
        {
            Avatar = avatar;
        }

        public void SaveGender(Gender gender)
        {
            Gender = gender;
        }

        /// <summary>
        /// Nothing in the game reads the saved image back.
        /// </summary>
        public void SaveImage(Image image)
        {
        }

        public void SavePlayerPicture(Sprite picture)
        {
            PlayerPicture = picture;
        }

        public void SaveDeviceToken(string deviceToken)
        {
            DeviceToken = deviceToken;
        }

        /// <summary>
        /// Email, language and gender go to the server login directly; only the id and names are
        /// kept here.
        /// </summary>
        public void SaveFacebookInfo(string id, string name, string firstName, string email, string language, string gender)
        {
            PlayerID = id;
            PlayerName = name;
            PlayerFirstName = firstName;
        }

        /// <summary>
        /// Null when the id is not among the downloaded friends.
        /// </summary>
        public FBFriend GetFriendInfo(string id)
        {
            return FbFriends.Find(friend => friend.Id == id);
        }

        /// <summary>
        /// The picture of a friend or of the player comes from memory; any other account's
        /// picture is downloaded once and kept. A failed download calls back with null.
        /// </summary>
        public void GetPlayerPic(string fbid, Action<Sprite> callback)
        {
            FBFriend friend = GetFriendInfo(fbid);
            if (friend != null && friend.Picture != null)
            {
                callback(friend.Picture);
            }
            else if (fbid == PlayerID && PlayerPicture != null)
            {
                callback(PlayerPicture);
            }
            else if (_pictures.ContainsKey(fbid))
            {
                callback(_pictures[fbid]);
            }
            else
            {
                StartCoroutine(DownloadPlayerPic(fbid, callback));
            }
        }

        private IEnumerator DownloadPlayerPic(string fbid, Action<Sprite> callback)
        {
            WWW www = new WWW("https://graph.facebook.com/" + fbid + "/picture?type=large");
            yield return www;

            Sprite picture = null;
            if (string.IsNullOrEmpty(www.error))
            {
                picture = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0));
                _pictures[fbid] = picture;
            }
            www.Dispose();
            callback(picture);
        }

        #endregion

        #region Business

        /// <summary>
        /// Records a completed business once, in PlayerPrefs and, when signed in, on the server.
        /// </summary>
        public void AddBusinessCompleted(string id)
        {
            if (_completedBusiness.Contains(id))
            {
                return;
            }

            _completedBusiness.Add(id);
            string list = string.Join(",", _completedBusiness.ToArray());
            PlayerPrefs.SetString(DatabaseConstants.COMPLETED_BUSINESS_LIST, list);
            if (FB.IsLoggedIn)
            {
                NetworkConnection.Instance.SetDataConcludedBusiness(list);
            }
        }

        public bool IsBusinessCompleted(string id)
        {
            return _completedBusiness.Contains(id);
        }

        /// <summary>
        /// Adds the server's comma-separated list to the local one, so businesses completed
        /// before signing in are kept.
        /// </summary>
        public void LoadCompletedBusiness(string completedList)
        {
            foreach (string id in SplitList(completedList))
            {
                if (!_completedBusiness.Contains(id))
                {
                    _completedBusiness.Add(id);
                }
            }
            PlayerPrefs.SetString(DatabaseConstants.COMPLETED_BUSINESS_LIST, string.Join(",", _completedBusiness.ToArray()));
        }

        /// <summary>
        /// Replaces the bought list with the given comma-separated ids.
        /// </summary>
        public void GetBusinessBoughtList(string boughtList)
        {
            BusinessBoughtList = string.IsNullOrEmpty(boughtList) || boughtList == "null" ? new string[0] : boughtList.Split(',');
        }

        private static List<string> SplitList(string list)
        {
            List<string> ids = new List<string>();
            if (string.IsNullOrEmpty(list) || list == "null")
            {
                return ids;
            }

            foreach (string id in list.Split(','))
            {
                if (id != string.Empty)
                {
                    ids.Add(id);
                }
            }
            return ids;
        }

        #endregion

        #region Asset bundles

        /// <summary>
        /// The order is the download order of LoadingScreen: main menu, gameplay, business cards,
        /// mentor.
        /// </summary>
        public void SaveAssetBundle(AssetBundle main, AssetBundle gameplay, AssetBundle businessCard, AssetBundle mentor)
        {
            AssetBundle = main;
            AssetBundleGameplay = gameplay;
            AssetBundleBusinessCard = businessCard;
            AssetBundleMentor = mentor;
        }

        /// <summary>
        /// Unloads the bundles so the loading scene can download them again.
        /// </summary>
        public void ClearAssetBundleFromMemory()
        {
            foreach (AssetBundle bundle in new AssetBundle[] { AssetBundle, AssetBundleGameplay, AssetBundleBusinessCard, AssetBundleMentor })
            {
                if (bundle != null)
                {
                    bundle.Unload(true);
                }
            }
            AssetBundle = null;
            AssetBundleGameplay = null;
            AssetBundleBusinessCard = null;
            AssetBundleMentor = null;
        }

        /// <summary>
        /// Called by the loading overlay once the main menu's art is in place; nothing reads it.
        /// </summary>
        public void AlreadyLoadedMainScreen()
        {
        }

        #endregion
    }
}
