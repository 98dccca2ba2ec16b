using System;
using System.Linq;
using Facebook.Unity;
using GameServer;
using ProjectParadise;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Online: Facebook sign-in from the main menu, the game's web API and the player's profile
/// kept on the game server.
/// </summary>
public class OnlineTests : IDisposable
{
    /// <summary>
    /// The Facebook id the server files the local player under; the sign-in test expects the email
    /// built from it.
    /// </summary>
    private const string PlayerId = "100000000000001";

    public void Dispose()
    {
        // xUnit disposes each test's instance after the test, so the friend list set by the
        // sign-in test does not carry into later tests.
        Environment.SetEnvironmentVariable("FB_FRIENDS", null);
    }

    [Fact]
    public void SigningInFromTheMainMenuLogsInToTheServerWithDailyBonusPictureAndFriends()
    {
        // Two friends, ids 200 and 300, which the assertions after sign-in expect to see with
        // their pictures.
        Environment.SetEnvironmentVariable("FB_FRIENDS", "200:Ann,300:Bob");
        // Must come before KnownPlayer, because Launch replaces the server and with it the Store.
        LaunchSignedOut();
        // Signed in for the last four days in a row: today is the fifth.
        User known = KnownPlayer();
        lock (TestScenes.Server.Store)
        {
            // Yesterday as the last login continues the streak, so this login moves DayStreak from
            // 4 to 5.
            known.LastLoginDay = DateTime.UtcNow.Date.AddDays(-1);
            known.DayStreak = 4;
        }
        Assert.False(FB.IsLoggedIn);

        InitialScreen initial = (InitialScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(InitialScreen));
        initial.LoginHandle();
        // Friends and picture arrive over several frames, so the test waits up to 600 frames for
        // both, then gives the UI 20 more.
        Assert.True(Engine.RunUntil(() => PersistentData.Instance.FbFriends.Count == 2 && PersistentData.Instance.PlayerPicture != null, 600));
        Engine.Frames(20);

        Assert.True(FB.IsLoggedIn);
        // Sorted so the check does not depend on the order in which the permissions were granted.
        Assert.Equal(new[] { "email", "public_profile", "user_friends" }, AccessToken.CurrentAccessToken.Permissions.OrderBy(p => p));
        lock (TestScenes.Server.Store)
        {
            Assert.Equal("Local Player", known.Name);
            Assert.Equal("player" + PlayerId + "@example.com", known.Email);
            Assert.Equal("Android", known.Device);
            Assert.Equal(5, known.DayStreak);
        }
        // The fifth slot of the strip (four days in a row before today, counted from 0) pays its
        // gold on top of the 10 a new player starts with.
        Assert.True(GameObject.Find("DailyBonus"));
        // DailyPrizes is indexed from 0, so a streak of 5 pays slot 4: expected gold is 10 plus
        // that slot's quantity.
        Assert.Equal(10 + Host.GameScenes.DailyPrizes[4].Quantity, Database.Instance.GetHardCurrency());
        Assert.Equal("Local Player", PersistentData.Instance.PlayerName);
        Assert.NotNull(PersistentData.Instance.PlayerPicture);
        Assert.Equal(new[] { "200", "300" }, PersistentData.Instance.FbFriends.Select(f => f.Id).OrderBy(i => i));
        Assert.All(PersistentData.Instance.FbFriends, f => Assert.NotNull(f.Picture));
        // A GameObject converts to false when null, and GameObject.Find finds only active objects,
        // so this means the button is not shown.
        Assert.False(GameObject.Find("LoginButton"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void RefusingAFacebookPermissionSignsOutWithThePopupAndNoServerLogin()
    {
        LaunchSignedOut();

        // Refuses one of the three permissions; the player should stay signed out and no
        // users/login request should reach the server.
        FB.DeclinePermission("user_friends");
        InitialScreen initial = (InitialScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(InitialScreen));
        initial.LoginHandle();
        Engine.Frames(60);

        Assert.False(FB.IsLoggedIn);
        Assert.Contains("Public Profile, User Friends and Email", GameObject.Find("messagePopUp").GetComponent<Text>().text);
        Assert.False(Requested("users/login"));
        Assert.True(GameObject.Find("LoginButton"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SigningInTakesTheServerProfileAndOnlyALargerServerGoldKeptEncrypted()
    {
        // This launch does not set FACEBOOK_LOGOUT, unlike LaunchSignedOut, so the game signs in
        // on its own and loads the server profile.
        TestScenes.Launch(playedTutorial: true);
        User user = KnownPlayer();
        lock (TestScenes.Server.Store)
        {
            // A login already made today, so the expected gold is exactly the server's 50 with no
            // daily prize added.
            user.LastLoginDay = DateTime.UtcNow.Date;
            user.Data["gold"] = "50";
            user.Data["xp"] = "120";
            user.Data["level"] = "3";
            user.Data["done_deals"] = "4";
            user.Data["talent_points"] = "7";
            user.Data["sustainable_territories"] = "2";
            user.Data["unsustainable_territories"] = "1";
            user.Data["investor_points"] = "5";
            user.Data["entreprenour_points"] = "6";
            user.Data["challenge_points"] = "8";
            // Stored as a comma-separated string, read back as the list "1", "3".
            user.Data["concluded_challenge_cards"] = "1,3";
        }

        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        // The server's 50 is more than the 10 a new player starts with, so the server gold
        // replaces the local gold.
        Assert.True(Engine.RunUntil(() => Database.Instance.GetHardCurrency() == 50, 600));
        Engine.Frames(20);

        Assert.Equal(120, PlayerPrefs.GetInt(DatabaseConstants.EXPERIENCE));
        Assert.Equal(3, Database.Instance.GetLevel());
        PersistentData data = PersistentData.Instance;
        // Same order as the Data fields set above: done deals, talents, sustainable,
        // unsustainable, investor, entrepreneur, challenge.
        Assert.Equal(new[] { 4, 7, 2, 1, 5, 6, 8 }, new[] { data.PlayerDoneDeals, data.PlayerTotalTalents, data.TotalSustainableTerritories,
            data.TotalUnsustainableTerritories, data.InvestorPoints, data.EntreprenourPoints, data.ChallengePoints });
        Assert.Equal(new[] { "1", "3" }, data.ChallengeCompletedList);
        Assert.Equal("50", GameObject.Find("goldText").GetComponent<Text>().text);
        Assert.Equal("3", GameObject.Find("levelText").GetComponent<Text>().text);
        string stored = PlayerPrefs.GetString(DatabaseConstants.HARD_CURRENCY_ENCRYPT);
        // The saved gold is not plain text; decrypting it gives the value back.
        Assert.NotEqual("50", stored);
        Assert.Equal("50", EncryptionClient.DecryptString(stored));

        // Another device spent gold and earned XP: back on the main menu, the XP comes from the
        // server and the larger local gold stays.
        lock (TestScenes.Server.Store)
        {
            // Server gold 20 is below the local 50 and must not replace it; XP 130 must.
            user.Data["gold"] = "20";
            user.Data["xp"] = "130";
        }
        // Leaving the main menu and coming back makes it load the profile again.
        ScreenManager.Instance.ChangeScreen(ScreenManager.Instance.GetScreenTypeOf(typeof(AboutScreen)));
        Engine.Frames(5);
        ScreenManager.Instance.ChangeScreen(ScreenManager.Instance.GetScreenTypeOf(typeof(InitialScreen)));
        // Once XP reaches 130 the reload has finished, so the gold check after it is meaningful.
        Assert.True(Engine.RunUntil(() => PlayerPrefs.GetInt(DatabaseConstants.EXPERIENCE) == 130, 600));
        Assert.Equal(50, Database.Instance.GetHardCurrency());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheMainMenuListsRankingsInvitationsGamesAndInvitablePlayersFromTheServer()
    {
        TestScenes.Launch(playedTutorial: true);
        Store store = TestScenes.Server.Store;
        DateTime now = DateTime.UtcNow;
        lock (store)
        {
            // Expected rankings from these numbers: deals 9, 5, 2, 0 gives Ann, Cid, Bob, Local
            // Player; sustainable 8, 4, 1 gives Bob, Cid, Ann; talents 9, 3, 1 gives Cid, Ann,
            // Bob.
            Player("200", "Ann", deals: 9, sustainable: 1, talents: 3);
            Player("300", "Bob", deals: 2, sustainable: 8, talents: 1);
            Player("400", "Cid", deals: 5, sustainable: 4, talents: 9);
            Player(PlayerId, "Local Player", deals: 0, sustainable: 0, talents: 0);
            // Ann invited the player; the player invited Bob; the player plays a started game with Cid.
            store.Game("Fun&Ann-000001", "200", now).Invited.Add(PlayerId);
            store.Game("Mine&Local Player-000002", PlayerId, now).Invited.Add("300");
            Game playing = store.Game("Playing&Cid-000003", "400", now);
            playing.Players.Add(PlayerId);
            playing.Started = true;
            // A room the player is not in is listed nowhere.
            store.Game("Other&Bob-000004", "300", now).Invited.Add("400");
        }
        // The match list is expected to show this room, so a Photon room holding the player's seat
        // is created first.
        SeatInPhotonRoom("Playing&Cid-000003");

        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        // The match list is the last to fill, so waiting for its single row means all lists are
        // loaded.
        Assert.True(Engine.RunUntil(() => Names("matchListGrid").Length == 1, 600));
        Engine.Frames(10);

        Assert.Equal(new[] { "Ann", "Cid", "Bob", "Local Player" }, Ranking("rankingListGrid"));
        Assert.Equal(new[] { "Bob", "Cid", "Ann", "Local Player" }, Ranking("sustainableTerritoriesListGrid"));
        Assert.Equal(new[] { "Cid", "Ann", "Bob", "Local Player" }, Ranking("talentsGrid"));
        Assert.Equal(new[] { "Fun&Ann-000001" }, Rows<Invite>("receivedInvitesListGrid").Select(i => i.RoomName));
        Assert.Equal(new[] { "Mine&Local Player-000002" }, Rows<SentInvite>("sentInvitesListGrid").Select(i => i.RoomName));
        // The listed title is the room name's part before the ampersand.
        Assert.Equal(new[] { "Playing" }, Names("matchListGrid"));

        // The refresh button on the invitations tab reloads the lists and keeps that tab.
        var menu = (InitialScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(InitialScreen));
        menu.OpenReceivedInvitesList();
        // Refresh is given the name of the tab that is open, so it can keep that tab after
        // reloading.
        menu.Refresh(((GameObject)Host.SceneKit.Get(menu, "receivedInvitesListTabObject")).name);
        Button refresh = ((GameObject)Host.SceneKit.Get(menu, "refreshButton")).GetComponent<Button>();
        // The refresh button turning interactable again marks the end of the reload.
        Assert.True(Engine.RunUntil(() => refresh.interactable, 600));
        Assert.True(((GameObject)Host.SceneKit.Get(menu, "receivedInvitesListTab")).activeSelf);

        ScreenManager.Instance.ChangeScreen(ScreenManager.Instance.GetScreenTypeOf(typeof(InviteOtherPlayersScreen)));
        // The three other players are listed for invitation; the local player is not.
        Assert.True(Engine.RunUntil(() => Object.FindObjectsOfType<AnotherPlayer>().Length == 3, 300));
        Assert.Equal(new[] { "200", "300", "400" }, Object.FindObjectsOfType<AnotherPlayer>().Select(p => p.MyFBID).OrderBy(i => i));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void CreatingARoomSpendsAServerLifeWhileTheLobbyCountsDownToTheNextLife()
    {
        TestScenes.Launch(playedTutorial: true);
        User user = KnownPlayer();
        lock (TestScenes.Server.Store)
        {
            user.LastLoginDay = DateTime.UtcNow.Date;
            // One life was spent ten minutes ago: it comes back in twenty.
            user.LifeBack[2] = DateTime.UtcNow.AddMinutes(20);
        }
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        Assert.True(Engine.RunUntil(() => PlayerPrefs.GetInt(DatabaseConstants.LIVES) == 2, 600));
        Engine.Frames(5);

        MultiplayerLobby lobby = (MultiplayerLobby)ScreenManager.Instance.GetScreenTypeOf(typeof(MultiplayerLobby));
        // livesTimerText is private, so it is read by reflection.
        Text timer = (Text)typeof(MultiplayerLobby).GetField("livesTimerText", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(lobby);
        // The timer shows minutes and seconds; a few seconds may have passed since the slot was
        // set.
        Assert.Matches("^(20:00|19:5[0-9])$", timer.text);
        string before = timer.text;
        // Runs as many frames as make up 3 seconds of engine time.
        Engine.Frames((int)(3 / Engine.FrameStep));
        // Prefixing "00:" makes mm:ss parse as hh:mm:ss; at least 2 seconds leaves room for
        // rounding.
        Assert.True(TimeSpan.Parse("00:" + before) - TimeSpan.Parse("00:" + timer.text) >= TimeSpan.FromSeconds(2));
        Assert.Equal("2", GameObject.Find("livesText").GetComponent<Text>().text);

        CreateWorldwideRoom();

        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene", 600));
        // Creating the room spends one life: 2 becomes 1 here, and a second server slot is filled.
        Assert.Equal(1, PlayerPrefs.GetInt(DatabaseConstants.LIVES));
        lock (TestScenes.Server.Store)
        {
            Assert.Equal(2, user.LifeBack.Count(t => t != null));
        }
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void BoughtLivesResetTheServerTimersAndTheNextRoomSpendsALocalLife()
    {
        TestScenes.Launch(playedTutorial: true);
        User user = KnownPlayer();
        lock (TestScenes.Server.Store)
        {
            user.LastLoginDay = DateTime.UtcNow.Date;
            user.LifeBack[2] = DateTime.UtcNow.AddMinutes(20);
            // Two filled slots leave 1 life.
            user.LifeBack[1] = DateTime.UtcNow.AddMinutes(50);
        }
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        Assert.True(Engine.RunUntil(() => PlayerPrefs.GetInt(DatabaseConstants.LIVES) == 1, 600));

        InitialScreen initial = (InitialScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(InitialScreen));
        initial.ShowLifeStore();
        // Marked as paid before the purchase, so the simulated store completes it.
        UnityEngine.Purchasing.StoreSimulator.MarkPaid("c1");
        StoreManager.Instance.PurchaseProduct("c1");
        Assert.True(Engine.RunUntil(() => Requested("users/resetlife"), 100));
        Engine.Frames(10);

        // The bought lives bring the count to 4, and the server clears every return time.
        Assert.Equal(4, PlayerPrefs.GetInt(DatabaseConstants.LIVES));
        lock (TestScenes.Server.Store)
        {
            Assert.All(user.LifeBack, t => Assert.Null(t));
        }

        // With more than three lives the room takes one kept on this device, not a server life.
        CreateWorldwideRoom();

        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene", 600));
        // The room spent one of the 4 lives here, leaving 3, with no server slot filled and no
        // users/uselife request.
        Assert.Equal(3, PlayerPrefs.GetInt(DatabaseConstants.LIVES));
        lock (TestScenes.Server.Store)
        {
            Assert.All(user.LifeBack, t => Assert.Null(t));
            Assert.False(Requested("users/uselife"));
        }
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// A signed-in player completes a business in a single-player match: the XP, the level and
    /// the gold it brings and the done deal go to the server with setdata, and the same player on
    /// a new device gets them back.
    /// </summary>
    [Fact]
    public void ProgressSentToTheServerEncryptedIsReadBackOnANewDevice()
    {
        // A single-player match set up by the match tests, with the local signed-in player as
        // human.
        Player human = InsideMatchTests.StartMatch();
        User user = KnownPlayer();
        BusinessCard card = human.MyBusinessCard;
        // Trades left the CPU 80% of both shares, so the XP (90 saved) crosses one threshold.
        card.AddPartner(GameManager.Instance.PlayersListOffline.First(p => p.IsCPU), 80, 80);
        foreach (TerritoryResource need in card.RequiredResources)
        {
            // Each required resource is set to the amount that finishes the business, so ending
            // the turn completes it.
            human.MyTerritory.Resources.First(r => r.R.N == need.R.N).Q = need.ValueToFinishBusiness;
        }
        // Completing the business levels up once, which adds GoldOnLevelUp to the current gold.
        int gold = Database.Instance.GetHardCurrency() + PersistentData.Instance.XpValues.GoldOnLevelUp;
        GameManager.Instance.EndTurn();
        InsideMatchTests.ChooseHumanTerritory(20000);
        // The server takes only values encrypted with the game's key: it decrypts and keeps them.
        Assert.True(Engine.RunUntil(() => Stored(user, "level") == "2" && Stored(user, "done_deals") == "1" && Stored(user, "gold") == gold.ToString()
            && Stored(user, "xp") == PlayerPrefs.GetInt(DatabaseConstants.EXPERIENCE).ToString(), 3000));
        int xp = PlayerPrefs.GetInt(DatabaseConstants.EXPERIENCE);
        // Left over past the threshold: a value a new device would not start with.
        Assert.NotEqual(0, xp);
        Assert.Empty(Engine.Errors);

        // The same player on a new device (nothing saved there) gets them back from the server.
        TestScenes.ResetEngine();
        // Same steps as Launch without the server: a played tutorial sends scene 0 on to the main
        // scene.
        PlayerPrefs.SetInt("playedTutorial", 1);
        Host.GameScenes.RegisterAll();
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        Assert.True(Engine.RunUntil(() => Database.Instance.GetHardCurrency() == gold, 600));
        Engine.Frames(10);
        Assert.Equal(gold.ToString(), GameObject.Find("goldText").GetComponent<Text>().text);
        Assert.Equal("2", GameObject.Find("levelText").GetComponent<Text>().text);
        Assert.Equal(2, Database.Instance.GetLevel());
        Assert.Equal(xp, PlayerPrefs.GetInt(DatabaseConstants.EXPERIENCE));
        Assert.Equal(1, PersistentData.Instance.PlayerDoneDeals);
        Assert.Equal(gold.ToString(), Stored(user, "gold"));
        Assert.Empty(Engine.Errors);
    }

    /// <summary>From the main menu: online play, worldwide, two players, a short game.</summary>
    internal static void CreateWorldwideRoom()
    {
        ((InitialScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(InitialScreen))).SetMultiplayer();
        // Each screen change gets a couple of frames before the next step works on that screen.
        GameModeScreen mode = (GameModeScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(GameModeScreen));
        ScreenManager.Instance.ChangeScreen(mode);
        Engine.Frames(2);
        mode.SetPlayerNumber(2);
        mode.NextStep();
        Engine.Frames(2);
        mode.SetChosenGameType(GameTypeObject.GameType.SHORT);
        mode.ChangeScreenAndSavePlayerNumberAndTypeOfGame(true);
    }

    /// <summary>The player as the game server knows it (added when new).</summary>
    private static User KnownPlayer()
    {
        // User returns the player's record, creating it when the Store has none yet.
        lock (TestScenes.Server.Store)
        {
            return TestScenes.Server.Store.User(PlayerId);
        }
    }

    private static string Stored(User user, string field)
    {
        lock (TestScenes.Server.Store)
        {
            string value;
            // Null when the field was never stored.
            return user.Data.TryGetValue(field, out value) ? value : null;
        }
    }

    private static bool Requested(string route)
    {
        lock (TestScenes.Server.Store)
        {
            // Requests are matched by the end of the route only, with an ordinal comparison, so
            // the server's base address does not matter.
            return TestScenes.Server.Requests.Any(r => r.EndsWith(route, StringComparison.Ordinal));
        }
    }

    private static void Player(string fbid, string name, int deals, int sustainable, int talents)
    {
        // Takes no lock of its own; the caller already holds the Store's lock.
        User user = TestScenes.Server.Store.User(fbid);
        user.Name = name;
        user.Data["done_deals"] = deals.ToString();
        user.Data["sustainable_territories"] = sustainable.ToString();
        user.Data["talent_points"] = talents.ToString();
    }

    /// <summary>The player's seat in a Photon room, left while away (as after playing a turn).</summary>
    private static void SeatInPhotonRoom(string roomName)
    {
        // Using the player's id makes the seat in the room the player's own.
        var client = new ExitGames.Client.Photon.LoadBalancing.LoadBalancingClient { UserId = PlayerId };
        client.ConnectToRegionMaster("eu");
        // Services the client up to 10 times until it is connected and ready.
        for (int i = 0; i < 10 && !client.IsConnectedAndReady; i++)
        {
            client.Service();
        }
        // Unlimited player and empty-room TTLs keep the seat and the room after the client
        // disconnects.
        client.OpCreateRoom(roomName, new ExitGames.Client.Photon.LoadBalancing.RoomOptions { MaxPlayers = 2, PlayerTtl = int.MaxValue, EmptyRoomTtl = int.MaxValue },
            ExitGames.Client.Photon.LoadBalancing.TypedLobby.Default);
        for (int i = 0; i < 10 && client.CurrentRoom == null; i++)
        {
            client.Service();
        }
        // Fails the test when the room was not created within 10 services.
        Assert.NotNull(client.CurrentRoom);
        // Disconnecting leaves the seat inactive but kept, like a player away after playing a
        // turn.
        client.Disconnect();
    }

    private static string[] Ranking(string grid)
    {
        // Each ranking row's private name Text holds the player's name.
        return Rows<GlobalRankingPlayer>(grid).Select(r => ((Text)typeof(GlobalRankingPlayer).GetField("name",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(r)).text).ToArray();
    }

    private static string[] Names(string grid)
    {
        // Each match row's private title Text holds the room's title.
        return Rows<Match>(grid).Select(m => ((Text)typeof(Match).GetField("title",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(m)).text).ToArray();
    }

    /// <summary>The rows of one of the main menu's lists, in order.</summary>
    private static T[] Rows<T>(string grid) where T : Component
    {
        object screen = ScreenManager.Instance.GetScreenTypeOf(typeof(InitialScreen));
        // grid names a private Transform field of InitialScreen that holds the list's rows.
        var parent = (Transform)typeof(InitialScreen).GetField(grid, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(screen);
        // Children are taken in hierarchy order; children without a T component are skipped.
        return Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i).GetComponent<T>()).Where(r => r != null).ToArray();
    }

    /// <summary>A player who signed out before: the game starts signed out on the main menu.</summary>
    private static void LaunchSignedOut()
    {
        TestScenes.Launch(playedTutorial: true);
        PlayerPrefs.SetString("FACEBOOK_LOGOUT", "YES");
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        // Gives the main menu 30 frames to settle before the test goes on.
        Engine.Frames(30);
    }
}
