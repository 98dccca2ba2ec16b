/*
 * Wraps the game server's HTTP calls. Most public methods build a WWWForm, usually keyed by the
 * Facebook user id of the current access token, and pass it to Communicator.Instance.SendRequest
 * along with an endpoint path and a string callback. Callers either supply their own
 * Action<string> or get one of the private handlers below. Those handlers parse the reply with
 * SimpleJSON and treat result.code 0 as success, and several show a connection-problem popup
 * otherwise. Most profile values sent to users/setdata go through Encryption.EncryptString first,
 * and GetDataCallback copies the fetched profile back into PlayerPrefs, Database and
 * PersistentData. UseLife, CheckLifeTimeout and their handlers share the PlayerPrefs lives count
 * and decide which timeout InitialScreen shows.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using SimpleJSON;
using Facebook.Unity;
using ProjectParadise;

public class NetworkConnection
{
    /// <summary>
    /// Sole instance, created on first read of Instance; the private constructor leaves Instance as
    /// the only way to obtain one.
    /// </summary>
    private static NetworkConnection instance;
    private static System.Action<string> sl;
    private static System.Action<string> sm;

    /// <summary>
    /// The player's group on the external server, sent as groupId when listing its students.
    /// Empty until set.
    /// </summary>
    public string NameGroup = string.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="NetworkConnection"/> class.
    /// </summary>
    private NetworkConnection()
    {
    }

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static NetworkConnection Instance
    {
        get
        {
            // Created lazily on the first read, so every later read returns the same object and
            // any NameGroup value set on it persists.
            if (instance == null)
            {
                instance = new NetworkConnection();
            }
            return instance;
        }
    }

    /// <summary>
    /// Logins the specified name, email, language, device and gender.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="email">Email.</param>
    /// <param name="language">Language.</param>
    /// <param name="device">Device.</param>
    /// <param name="gender">Gender.</param>
    public void Login(string name, string email, string language, string device, string gender)
    {
        Debug.Log("fbid:" + AccessToken.CurrentAccessToken.UserId + " name:" + name + " email: " + email + " language: " + language + " device: " + device + " gender: " + gender);

        WWWForm parameters = new WWWForm();
        // Methods that read AccessToken.CurrentAccessToken.UserId need a Facebook session with a
        // current token, since UserId is read from that token; GetItens and GetAllUsers instead
        // check FB.IsLoggedIn and fall back to an empty id.
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("name", name);
        parameters.AddField("email", email);
        parameters.AddField("language", language);
        parameters.AddField("device", device);
        parameters.AddField("gender", gender);

        // The reply goes to LoginCallback, which only acts when the server reports success with a
        // positive day_streak.
        Communicator.Instance.SendRequest("users/login", LoginCallback, parameters);
    }

    /// <summary>
    /// Sets the data XP.
    /// </summary>
    /// <param name="xp">Xp.</param>
    public void SetDataXP(string xp)
    {
        // The server receives the encrypted string, not the raw XP text, so whatever reads this
        // field back must undo the same encryption.
        xp = Encryption.EncryptString(xp);

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("xp", xp);

        Communicator.Instance.SendRequest("users/setdata", SetDataXPCallback, parameters);
    }

    /// <summary>
    /// Sets the susainable terriotories.
    /// </summary>
    /// <param name="sustainableTerritories">Sustainable territories.</param>
    public void SetSusainableTerriotories(string sustainableTerritories)
    {
        sustainableTerritories = Encryption.EncryptString(sustainableTerritories);

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("sustainable_territories", sustainableTerritories);

        // All of these profile setters share the users/setdata endpoint; each one sends the id
        // plus a single named field, so the field name decides which stat is updated.
        Communicator.Instance.SendRequest("users/setdata", SetSustainableTerriotoriesCallback, parameters);
    }

    public void SetUnsusainableTerriotories(string unsustainableTerritories)
    {
        unsustainableTerritories = Encryption.EncryptString(unsustainableTerritories);

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("unsustainable_territories", unsustainableTerritories);

        // The empty delegate discards the reply, so a failed update here raises no popup, unlike
        // the sustainable-territories call above.
        Communicator.Instance.SendRequest("users/setdata", delegate (string callback) { }, parameters);
    }

    public void SetItem(string itemID)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("item_code", itemID);

        // Uses its own endpoint, users/setitem, and sends the item code without encryption.
        Communicator.Instance.SendRequest("users/setitem", SetDataItemCallback, parameters);
    }

    /// <summary>
    /// Sets the data level.
    /// </summary>
    /// <param name="level">Level.</param>
    public void SetDataLevel(string level)
    {
        level = Encryption.EncryptString(level);

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("level", level);

        Communicator.Instance.SendRequest("users/setdata", SetDataLevelCallback, parameters);
    }

    public void SetBusinessBought(string bsuinessBought)
    {
        bsuinessBought = Encryption.EncryptString(bsuinessBought);

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("bought_biz_cards", bsuinessBought);

        Communicator.Instance.SendRequest("users/setdata", SetBusinessBoughtCallback, parameters);
    }

    public void SetDataTalent(int talentPoints)
    {
        // The int is turned into its decimal text before encryption; for example 12 becomes "12",
        // which is then encrypted.
        string points = Encryption.EncryptString(talentPoints.ToString());

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("talent_points", points);

        Communicator.Instance.SendRequest("users/setdata", SetDataTalentCallback, parameters);
    }

    /// <summary>
    /// Overload for an explicit player id instead of the current token, so it can run without a
    /// logged-in session of that player.
    /// </summary>
    public void SetDataTalent(string fbid, int talentPoints)
    {
        string points = Encryption.EncryptString(talentPoints.ToString());

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", fbid);
        parameters.AddField("talent_points", points);

        // SetDataTalentCallback has an empty body, so the outcome of this request is never
        // checked.
        Communicator.Instance.SendRequest("users/setdata", SetDataTalentCallback, parameters);
    }

    /// <summary>
    /// Same pattern as the talent setters, under the entreprenour_points field; the spelling of the
    /// field name is what goes on the wire.
    /// </summary>
    public void SetDataEntrepreneur(string fbid, int entreprenourPoints)
    {
        string points = Encryption.EncryptString(entreprenourPoints.ToString());

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", fbid);
        parameters.AddField("entreprenour_points", points);

        Communicator.Instance.SendRequest("users/setdata", SetDataEntrepreneurCallback, parameters);
    }

    public void SetDataInvestor(string fbid, int investorPoints)
    {
        string points = Encryption.EncryptString(investorPoints.ToString());

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", fbid);
        parameters.AddField("investor_points", points);

        Communicator.Instance.SendRequest("users/setdata", SetDataInvestorCallback, parameters);
    }

    public void SetDataChallenge(string fbid, int challengePoints)
    {
        string points = Encryption.EncryptString(challengePoints.ToString());
        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", fbid);
        parameters.AddField("challenge_points", points);

        Communicator.Instance.SendRequest("users/setdata", SetDataChallengeCallback, parameters);
    }

    public void SetCompletedChallengesData(string fbid, string challengeString)
    {
        challengeString = Encryption.EncryptString(challengeString);

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", fbid);
        parameters.AddField("concluded_challenge_cards", challengeString);

        // Reply discarded; the completed challenge list travels as one encrypted string that
        // GetDataCallback later splits on commas.
        Communicator.Instance.SendRequest("users/setdata", delegate (string callback) { }, parameters);
    }

    public void SetDataDoneDeal(string doneDeal)
    {
        doneDeal = Encryption.EncryptString(doneDeal);

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("done_deals", doneDeal);

        Communicator.Instance.SendRequest("users/setdata", SetDataDoneDealCallback, parameters);
    }

    public void SetDataLives(string lives)
    {
        lives = Encryption.EncryptString(lives);

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("life", lives);

        // The reply is routed to SetDataDoneDealCallback, whose body is empty, so the lives update
        // is sent without any check of its result.
        Communicator.Instance.SendRequest("users/setdata", SetDataDoneDealCallback, parameters);
    }


    public void SetDataGold(string gold)
    {
        Debug.Log("TESTE SetDataGold: " + gold);

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        // Gold is sent as plain text, unlike the encrypted fields of the other setdata calls.
        parameters.AddField("gold", gold);

        Communicator.Instance.SendRequest("users/setdata", SetDataGoldCallback, parameters);
    }


    public void SetDataConcludedBusiness(string cards)
    {
        Debug.Log(cards);
        // The two log lines show the same cards value before and after encryption.
        cards = Encryption.EncryptString(cards);
        Debug.Log(cards);

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("concluded_biz_cards", cards);

        Communicator.Instance.SendRequest("users/setdata", SetDataConcludedBizCallback, parameters);
    }

    /// <summary>
    /// Gets the data.
    /// </summary>
    public void GetData()
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);

        // This overload applies the fetched profile through GetDataCallback; the overloads below
        // hand the raw reply to the caller and store nothing here.
        Communicator.Instance.SendRequest("users/getdata", GetDataCallback, parameters);
    }

    public void GetData(Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);

        Communicator.Instance.SendRequest("users/getdata", callback, parameters);
    }

    public void GetData(string fbid, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", fbid);

        // Lets a caller fetch another player's profile by id; the reply has the same shape
        // GetDataCallback reads.
        Communicator.Instance.SendRequest("users/getdata", callback, parameters);
    }

    public void CheckLifeTimeout()
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);

        // CheckLifeTimeoutCallback turns the reply into the lives count and the next refill
        // timeout.
        Communicator.Instance.SendRequest("users/checklifetimeout", CheckLifeTimeoutCallback, parameters);
    }

    public void ResetLifeTimeout(Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);

        // The caller's callback gets the raw reply; no local lives value is touched here.
        Communicator.Instance.SendRequest("users/resetlife", callback, parameters);
    }

    public void GetItens(Action<string> callback)
    {
        string fbid = string.Empty;

        // Without a session the request still goes out, with an empty fbid field.
        if (FB.IsLoggedIn)
        {
            fbid = AccessToken.CurrentAccessToken.UserId;
        }

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", fbid);

        Communicator.Instance.SendRequest("users/getitems", callback, parameters);
    }

    public void UseLife()
    {
        // With 3 lives or fewer the server is asked to spend one, and the scene changes only from
        // UseLifeCallback; with more than 3 a life is spent locally, for example 5 becomes 4, and
        // no request is sent.
        if(PlayerPrefs.GetInt(DatabaseConstants.LIVES) <= 3)
        {
            WWWForm parameters = new WWWForm();
            parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);

            Communicator.Instance.SendRequest("users/uselife", UseLifeCallback, parameters);
        }
        else
        {
            PlayerPrefs.SetInt(DatabaseConstants.LIVES, PlayerPrefs.GetInt(DatabaseConstants.LIVES) - 1);
            // In the local branch the gameplay scene loads at once, with no server confirmation.
            SceneManager.LoadScene("02_Gameplay_Scene");
        }
    }

    public void GetAllUsers(Action<string> callback)
    {
        string fbid = string.Empty;

        if (FB.IsLoggedIn)
        {
            fbid = AccessToken.CurrentAccessToken.UserId;
        }

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", fbid);

        // Same empty-id fallback as GetItens when no Facebook session exists.
        Communicator.Instance.SendRequest("users/listinvitableusers", callback, parameters);
    }

    public void PlayerCanChooseTerritory(string fbid, string roomName, Action<string> callback)
    {
        Debug.Log("TESTE: PlayerCanChooseTerritory");

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", fbid);
        parameters.AddField("room_name", roomName);

        Communicator.Instance.SendRequest("users/choosingterritoryinroom", callback, parameters);
    }

    public void ChooseTerritoryTimeout(string fbid, string roomName, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", fbid);
        parameters.AddField("room_name", roomName);

        // This overload posts to the games/ path with an fbid, while the single-argument overload
        // below posts to a users/ path with only the room name.
        Communicator.Instance.SendRequest("games/checkterritorytimeoutinroom", callback, parameters);

    }

    public void ChooseTerritoryTimeout(string roomName, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("room_name", roomName);

        Communicator.Instance.SendRequest("users/checkterritorytimeoutinroom", callback, parameters);
    }

    public void CreateGame(string roomName, int maxTurn, int totalInvited, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("room_name", roomName);
        // The int overloads of AddField send the numbers as text form fields.
        parameters.AddField("max_turns", maxTurn);
        parameters.AddField("total_invited", totalInvited);

        Communicator.Instance.SendRequest("games/creategame", callback, parameters);
    }

    public void EnterGame(string roomName, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("room_name", roomName);

        // The endpoint path is mixed-case, unlike the other paths here, and must be kept exactly
        // as written.
        Communicator.Instance.SendRequest("games/enterGameAndDontRemoveFromInvites", callback, parameters);
    }

    public void RemoveInvitation(string userId, string roomName, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("user_id", userId);
        parameters.AddField("room_name", roomName);

        Communicator.Instance.SendRequest("games/removeinvitation", callback, parameters);
    }

    public void StartGame(string roomName, int turnIndex, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();

        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("room_name", roomName);
        parameters.AddField("turn_order", turnIndex);

        // Posts to the /v2 endpoint; the overload below is identical except that the player id
        // comes from the caller rather than the current token.
        Communicator.Instance.SendRequest("games/startgame/v2", callback, parameters);
    }

    public void StartGame(string facebookId, string roomName, int turnIndex, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();

        parameters.AddField("fbid", facebookId);
        parameters.AddField("room_name", roomName);
        parameters.AddField("turn_order", turnIndex);

        Communicator.Instance.SendRequest("games/startgame/v2", callback, parameters);
    }

    public void GameStartTimeout(string roomName, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField ("room_name", roomName);

        Communicator.Instance.SendRequest("games/gamestarttimeout", callback, parameters);
    }

    public void GetGameTurnTimeout(string roomName, bool reset, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("room_name", roomName);

        // The reset field is sent only when reset is true; when it is false the field is left out
        // entirely rather than sent as "0".
        if(reset == true)
            parameters.AddField("reset", "1");

        Debug.Log("GetGameTurnTimeout V2");
        Communicator.Instance.SendRequest("games/gamenextturntimeoutv2", callback, parameters);
    }

    public void EndTurn(string roomName, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();

        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("room_name", roomName);

        // Caller-handled variant; the overload below routes the reply to EndTurnCallback, which
        // only raises a popup on failure.
        Communicator.Instance.SendRequest("games/endturn/v2", callback, parameters);
    }

    public void EndTurn(string roomName)
    {
        WWWForm parameters = new WWWForm();

        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("room_name", roomName);

        Communicator.Instance.SendRequest("games/endturn/v2", EndTurnCallback, parameters);
    }

    public void AbandonGame(string roomName, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("room_name", roomName);

        Communicator.Instance.SendRequest("games/abandongame", callback, parameters);
    }

    public void RegisterUserInvitation(string roomName, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("room_name", roomName);
    
        Communicator.Instance.SendRequest("games/registeruserinvitation", callback, parameters);
    }

    public void GetUserReceivedInvites(Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
    
        Communicator.Instance.SendRequest("games/listinvitedgames", callback, parameters);
    }

    public void GetUserSentInvites(Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
    
        Communicator.Instance.SendRequest("games/listmyinvitations", callback, parameters);
    }

    public void DeclineInvitation(string roomName, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("room_name", roomName);
    
        Communicator.Instance.SendRequest("games/declineinvitation", callback, parameters);
    }

    public void GetGameUsers(string roomName, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();

        parameters.AddField ("room_name", roomName);

        Communicator.Instance.SendRequest("games/listgameusers", callback, parameters);
    }

    public void InviteUsers(string idsToInvite, string roomName, Action<string> callback)
    {
        // A null or empty id list returns before any request, so the callback is never invoked in
        // that case.
        if (string.IsNullOrEmpty(idsToInvite))
            return;

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
        parameters.AddField("fbids_list", idsToInvite);
        parameters.AddField ("room_name", roomName);

        Communicator.Instance.SendRequest("users/inviteusers", callback, parameters);
    }
    public void ListMyPlayingGames(Action<string> callback)
    {
        WWWForm parameters = new WWWForm();

        parameters.AddField ("fbid", AccessToken.CurrentAccessToken.UserId);

        Communicator.Instance.SendRequest("games/listmyplayinggamesv2", callback, parameters);
    }

    public void CheckPrice(string price, Action<string> callback)
    {
        Debug.Log("Checking price: " + price);

        WWWForm parameters = new WWWForm();
        parameters.AddField("label_price", price);

        Communicator.Instance.SendRequest("server/checkprice", callback, parameters);
    }

    public void GetGlobalRanking(string limit, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        // Ranking requests send a fixed limit of "10", and the three ranking methods differ only
        // in the order value, "1", "2" or "3".
        parameters.AddField("limit", "10");
        parameters.AddField("order", "1");
        Communicator.Instance.SendRequest("server/newglobalranking", callback, parameters);
    }

    public void GetGlobalRankingSustainableBusiness(string limit, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("limit", "10");
        parameters.AddField("order", "2");
        Communicator.Instance.SendRequest("server/newglobalranking", callback, parameters);
    }

    public void GetGlobalRankingRich(string limit, Action<string> callback)
    {
        WWWForm parameters = new WWWForm();
        parameters.AddField("limit", "10");
        parameters.AddField("order", "3");
        Communicator.Instance.SendRequest("server/newglobalranking", callback, parameters);
    }

    public void SendMessageByCode(string toPlayersId, string code, Action<string> callback, string roomName="", string hostFbid="")
    {
        Debug.Log("Sending message code: " + code);

        WWWForm parameters = new WWWForm();
        parameters.AddField("fbids", toPlayersId);
        parameters.AddField("code", code);

        // Optional fields are added only when non-empty, so the default arguments leave room_name
        // and host_fbid out of the form.
        if (roomName != string.Empty)
            parameters.AddField("room_name", roomName);

        if (hostFbid != string.Empty)
            parameters.AddField("host_fbid", hostFbid);

        Communicator.Instance.SendRequest("server/createmessagebycode", callback, parameters);
    }

    /// <summary>
    /// Posts to the external server's function (student, student/listFromGroup) and calls back
    /// with the answer text. A null form sends no fields; the token still names the player.
    /// </summary>
    /// <param name="function">Function path.</param>
    /// <param name="parameters">Form fields, or null.</param>
    /// <param name="callback">Receives the answer text.</param>
    public void ToExternalServer(string function, WWWForm parameters, Action<string> callback)
    {
        // A null form is replaced with an empty one, so SendRequest always receives a form object.
        if (parameters == null)
        {
            parameters = new WWWForm();
        }

        Communicator.Instance.SendRequest(function, callback, parameters);
    }


    /// <summary>
    /// End Turn Callback
    /// </summary>
    private void EndTurnCallback(string data)
    {
        JSONNode resultData = JSONNode.Parse(data);

        // A code of 0 needs no action; any other code shows the localized connection-problem
        // popup.
        if (resultData["result"]["code"].AsInt == 0)
        {
        }
        else
        {
            PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
        }
    }

    /// <summary>
    /// Login Callback
    /// </summary>
    private void LoginCallback(string data)
    {
        JSONNode resultData = JSONNode.Parse(data);

        if (resultData["result"]["code"].AsInt == 0)
        {
            // The daily bonus is checked only when the login succeeds and day_streak is above
            // zero.
            if(resultData["result"]["data"]["day_streak"].AsInt > 0)
            {
                Debug.Log("Daily Bonus: " + resultData["result"]["data"]["day_streak"].AsInt);
                // Needs a scene object named InitialScreen carrying an InitialScreen component
                // when the reply arrives, because the Find result is used without a null check.
                GameObject.Find("InitialScreen").GetComponent<InitialScreen>().CheckDailyBonus(resultData["result"]["data"]["day_streak"].AsInt);
            }
        }
        else
        {
        }
    }

    /// <summary>
    /// Sets the data Callback
    /// </summary>
    /// <param name="data">Data.</param>
    private void SetDataXPCallback(string data)
    {
        JSONNode resultData = JSONNode.Parse(data);

        if (resultData["result"]["code"].AsInt == 0)
        {

        }
        else
        {
            PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
        }
    }

    private void SetSustainableTerriotoriesCallback(string data)
    {
        JSONNode resultData = JSONNode.Parse(data);

        if (resultData["result"]["code"].AsInt == 0)
        {

        }
        else
        {
            PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
        }
    }

    private void SetDataLevelCallback(string data)
    {
        JSONNode resultData = JSONNode.Parse(data);

        if (resultData["result"]["code"].AsInt == 0)
        {

        }
        else
        {
            PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
        }
    }

    private void SetBusinessBoughtCallback(string data)
    {
        JSONNode resultData = JSONNode.Parse(data);

        if (resultData["result"]["code"].AsInt == 0)
        {

        }
        else
        {
            PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
        }
    }
        
    /// <summary>
    /// Empty handlers: replies to the talent, entrepreneur, investor, challenge, done-deal (which
    /// SetDataLives also uses) and item requests are dropped without reading the result code.
    /// </summary>
    private void SetDataTalentCallback(string data)
    {
    }

    private void SetDataEntrepreneurCallback(string data)
    {
    }

    private void SetDataInvestorCallback(string data)
    {
    }

    private void SetDataChallengeCallback(string data)
    {
    }

    private void SetDataDoneDealCallback(string data)
    {
    }

    private void SetDataItemCallback(string data)
    {
    }

    private void SetDataGoldCallback(string data)
    {
        Debug.Log("TESTE SetDataGoldCallback: " + data);

        JSONNode resultData = JSONNode.Parse(data);

        if (resultData["result"]["code"].AsInt == 0)
        {
        }
        else
        {
            PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
        }
    }

    private void SetDataConcludedBizCallback(string data)
    {
        JSONNode resultData = JSONNode.Parse(data);

        if (resultData["result"]["code"].AsInt == 0)
        {
        }
        else
        {
            // Unlike the other handlers, this one shows the server's own result.message rather
            // than the localized connection-problem text.
            PopUpManager.Instance.Open(string.Empty, resultData["result"]["message"].ToString(), "OK", PopupType.Generic);
        }
    }

    /// <summary>
    /// Gets the data Callback
    /// </summary>
    /// <param name="data">Data.</param>
    public void GetDataCallback(string data)
    {
        JSONNode resultData = JSONNode.Parse (data);

		// Every field below is read from the first element of result.data, and a non-zero code
		// leaves all local values unchanged.
		if (resultData["result"]["code"].AsInt == 0) 
		{
            // Gold only ever raises the local hard currency: with server 50 and local 80 the local
            // 80 is kept, while server 120 replaces it.
            if (resultData["result"]["data"][0]["gold"].AsInt > Database.Instance.GetHardCurrency())
                Database.Instance.SetHardCurrency(resultData["result"]["data"][0]["gold"].AsInt);

			PlayerPrefs.SetInt (DatabaseConstants.EXPERIENCE, resultData["result"]["data"][0]["xp"].AsInt);
			PlayerPrefs.SetInt (DatabaseConstants.LEVEL, resultData["result"]["data"][0]["level"].AsInt);
			// done_deals and talent_points are stored twice, in PlayerPrefs here and in
			// PersistentData below.
			PlayerPrefs.SetInt ("business_completed", resultData["result"]["data"][0]["done_deals"].AsInt);
			PlayerPrefs.SetInt ("talent_points", resultData["result"]["data"][0]["talent_points"].AsInt);

            // The top bar is refreshed only when the main scene is active, and it shows the
            // PlayerPrefs values just written.
            if (SceneManager.GetActiveScene().name == "01_Main_Scene")
            {
                TopLayer.Instance.UpdateDataOnTop();
            }

			// .Value passes the raw strings on, and the PersistentData methods parse the concluded
			// and bought card lists themselves.
			PersistentData.Instance.LoadCompletedBusiness(resultData["result"]["data"][0]["concluded_biz_cards"].Value);
			PersistentData.Instance.GetBusinessBoughtList(resultData["result"]["data"][0]["bought_biz_cards"].Value);
		
			PersistentData.Instance.TotalSustainableTerritories = resultData["result"]["data"][0]["sustainable_territories"].AsInt;
			PersistentData.Instance.TotalUnsustainableTerritories = resultData["result"]["data"][0]["unsustainable_territories"].AsInt;
		
			PersistentData.Instance.PlayerTotalTalents = resultData["result"]["data"][0]["talent_points"].AsInt;
			PersistentData.Instance.PlayerDoneDeals = resultData["result"]["data"][0]["done_deals"].AsInt;

			PersistentData.Instance.InvestorPoints = resultData["result"]["data"][0]["investor_points"].AsInt;
			PersistentData.Instance.EntreprenourPoints = resultData["result"]["data"][0]["entreprenour_points"].AsInt;
			PersistentData.Instance.ChallengePoints = resultData["result"]["data"][0]["challenge_points"].AsInt;

            PersistentData.Instance.MultiplayerRoomsCreated = resultData["result"]["data"][0]["multiplayer_rooms_created"].AsInt;

            // The list is cleared first, so a missing value or the literal text "null" leaves it
            // empty rather than keeping stale entries.
            PersistentData.Instance.ChallengeCompletedList.Clear ();

            if (resultData["result"]["data"][0]["concluded_challenge_cards"].Value != null && resultData["result"]["data"][0]["concluded_challenge_cards"].Value != "null")
            {

                // The text is split on commas, so "a,b,c" gives three entries; an empty string
                // still yields one empty entry.
                PersistentData.Instance.ChallengeCompletedList = resultData["result"]["data"][0]["concluded_challenge_cards"].Value.Split(new char[] { ',' }).ToList();
            }
		} 
		else 
		{
		}
    }

	private void CheckLifeTimeoutCallback(string data)
	{
        JSONNode resultData = JSONNode.Parse (data);

		if (resultData["result"]["code"].AsInt == 0) 
		{
			int life1 = 0;
			int life2 = 0;
			int life3 = 0;
			int timeout = 0;
			
			life1 = resultData["result"]["data"]["life_1_timeout"].AsInt;
			life2 = resultData["result"]["data"]["life_2_timeout"].AsInt;
			life3 = resultData["result"]["data"]["life_3_timeout"].AsInt;

			// The timeouts are sorted ascending, and the first positive value becomes the
			// countdown. For example, life_1 0, life_2 120 and life_3 45 give {0,45,120}, so
			// timeout is 45. If all three are 0, timeout stays 0.
			int[] arrayLives = new int[3] { life3, life2, life1};
			
			Array.Sort(arrayLives);

			for(int i=0; i<arrayLives.Length; i++)
			{
				if(arrayLives[i] > 0)
				{
					timeout = arrayLives[i];
					break;
				}
			}
					
			// The server's remaining_life is copied only when the local count is below 3, so a
			// local count of 3 or more is kept.
			if(PlayerPrefs.GetInt(DatabaseConstants.LIVES) < 3)
				PlayerPrefs.SetInt(DatabaseConstants.LIVES, resultData["result"]["data"]["remaining_life"].AsInt);		
					
			// Without an InitialScreen object in the scene, only PlayerPrefs is updated and no UI
			// is refreshed.
			if(GameObject.Find("InitialScreen") != null)
			{
				InitialScreen initialScreen = GameObject.Find("InitialScreen").GetComponent<InitialScreen>();
				// The screen's pending lives invoke is cancelled before UpdateLives passes the new
				// count and the chosen timeout.
				initialScreen.GetComponent<InitialScreen>().CancelLivesInvoke();
		    	initialScreen.GetComponent<InitialScreen>().UpdateLives(PlayerPrefs.GetInt(DatabaseConstants.LIVES).ToString(), timeout);

				TopLayer.Instance.UpdateDataOnTop();
			}

		} 
		else 
		{
			PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
		}
	}

	private void UseLifeCallback(string data)
	{
        JSONNode resultData = JSONNode.Parse (data);

			if (resultData["result"]["code"].AsInt == 0) 
			{
				int life1 = 0;
				int life2 = 0;
				int life3 = 0;
				int timeout = 0;

				life1 = resultData["result"]["data"]["life_1_timeout"].AsInt;
				life2 = resultData["result"]["data"]["life_2_timeout"].AsInt;
				life3 = resultData["result"]["data"]["life_3_timeout"].AsInt;
			
				// The timeout is chosen by remaining_life: 0 picks life_1_timeout, 1 picks
				// life_2_timeout and 2 picks life_3_timeout; any other value leaves it at 0. The
				// chosen value is not read again in this method.
				if(resultData["result"]["data"]["remaining_life"].AsInt == 0)
				{
					timeout = life1;
			
				}
				else if(resultData["result"]["data"]["remaining_life"].AsInt == 1)
				{
					timeout = life2;
			
				}
				else if(resultData["result"]["data"]["remaining_life"].AsInt == 2)
				{
					timeout = life3;
			
				}

				// At 3 or fewer local lives the server's remaining_life replaces the count; above
				// 3 the local count just drops by one.
				if(PlayerPrefs.GetInt(DatabaseConstants.LIVES) <= 3)
					PlayerPrefs.SetInt(DatabaseConstants.LIVES, resultData["result"]["data"]["remaining_life"].AsInt);
				else
					PlayerPrefs.SetInt(DatabaseConstants.LIVES, PlayerPrefs.GetInt(DatabaseConstants.LIVES) - 1);

				
				// The gameplay scene loads only after a successful reply; on failure the popup
				// shows and the current scene stays.
				SceneManager.LoadScene("02_Gameplay_Scene");
		    
			} 
			else 
			{
				PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
			}
	}
}
