/*
 * Drives the main menu scene against the test server. MainMenu launches with the tutorial marked
 * played and lets a seed edit the server store under a lock before the scene gets frames to ask
 * for data. It returns once the games list has been requested. Tests then act through the menu's
 * screens via ScreenManager and read private fields with Get. They check saved currency and
 * preferences, audio category volumes, server requests counted by path, and that Engine.Errors
 * stays empty. In these tests a store purchase is granted after StoreSimulator.MarkPaid, and one
 * left unmarked grants nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using GameServer;
using ProjectParadise;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Xunit;
using static Host.SceneKit;

/// <summary>
/// The main menu's jobs: rankings and lists, options, daily bonus, album, store, ads,
/// achievements and the small widgets of the menus.
/// </summary>
public class MainMenuTests
{
    /// <summary>The Facebook stand-in's local player (FB_USER_ID's default).</summary>
    const string LocalFbid = "100000000000001";

    /// <summary>
    /// A later launch (tutorial played) up to the signed-in main menu with its lists loaded;
    /// seed changes the server's data before the game asks for it.
    /// </summary>
    static InitialScreen MainMenu(System.Action<Store> seed = null)
    {
        // The store is locked here, as Requests does when it reads, so the edits are in place
        // before RunUntilScene gives the game frames to fetch its data.
        TestScenes.Launch(playedTutorial: true);
        lock (TestScenes.Server.Store)
        {
            // Signed in today already: no daily bonus unless the seed asks for one.
            User me = TestScenes.Server.Store.User(LocalFbid);
            me.Name = "Local Player";
            // A last login of today keeps the daily bonus hidden. The seed runs after this line,
            // so it can override the value, as the daily bonus test does by moving it to
            // yesterday.
            me.LastLoginDay = TestScenes.Server.Now().Date;
            seed?.Invoke(TestScenes.Server.Store);
        }
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        // The first games-list request shows the menu has started loading its lists. This waits up
        // to 600 frames, and the 20 frames after it let the responses be drawn.
        Assert.True(Engine.RunUntil(() => Requests("listmyplayinggamesv2") > 0, 600));
        Engine.Frames(20);
        return Object.FindObjectOfType<InitialScreen>();
    }

    /// <summary>
    /// Counts every recorded request whose path contains the given text. The count is a running
    /// total, so tests compare values taken before and after an action.
    /// </summary>
    static int Requests(string path)
    {
        lock (TestScenes.Server.Store)
        {
            return TestScenes.Server.Requests.Count(r => r.Contains(path));
        }
    }

    /// <summary>
    /// Writes the three ranking statistics into the user's Data as strings, which the menu's three
    /// rankings sort by.
    /// </summary>
    static User Player(Store store, string fbid, string name, int deals, int sustainable, int talents)
    {
        User user = store.User(fbid);
        user.Name = name;
        user.Data["done_deals"] = deals.ToString();
        user.Data["sustainable_territories"] = sustainable.ToString();
        user.Data["talent_points"] = talents.ToString();
        return user;
    }

    /// <summary>
    /// Joins the row names in child order, so the string shows the order in which the grid sorted
    /// them.
    /// </summary>
    static string Names(Transform grid)
    {
        return string.Join(",", grid.Cast<Transform>().Select(row => row.Find("name").GetComponent<Text>().text));
    }

    [Fact]
    public void TheMainMenuGivesTheFirstGoldAndShowsTheThreeRankingsWithTheirCount()
    {
        // Deals of 9, 5 and 2 put Caio, Ana and Bia first in the deals ranking. Sustainable counts
        // of 7 and 1 put Bia and Ana first, then Local Player, then Caio with 0. Talents of 50, 30
        // and 10 give Caio, Ana, Bia.
        InitialScreen menu = MainMenu(store =>
        {
            Player(store, "1", "Ana", 5, 1, 30);
            Player(store, "2", "Bia", 2, 7, 10);
            Player(store, "3", "Caio", 9, 0, 50);
        });

        // The first menu launch grants 10 gold and 3 re-rolls. Later tests build on these values:
        // 130 after a paid gold pack, 11 re-rolls, 11 gold after an ad or a share.
        Assert.Equal(10, Database.Instance.GetHardCurrency());
        Assert.Equal(3, PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN));
        Transform panel = menu.transform.Find("RankingListTab");
        Assert.Equal("Caio,Ana,Bia,Local Player", Names(panel.Find("rankingListGrid")));
        Assert.Equal("Bia,Ana,Local Player,Caio", Names(panel.Find("sustainableTerritoriesListGrid")));
        Assert.Equal("Caio,Ana,Bia,Local Player", Names(panel.Find("talentsGrid")));
        // The ranking tab's number is 4: the three seeded players plus the local one.
        Assert.Equal("4", menu.transform.Find("rankingTab/indicativeNumber").GetComponent<Text>().text);

        // Each RankingNext shows the next grid and hides the previous one (deals, then
        // sustainable, then talents), and the title follows the grid being shown.
        menu.RankingNext();
        Assert.True(panel.Find("sustainableTerritoriesListGrid").gameObject.activeSelf);
        Assert.False(panel.Find("rankingListGrid").gameObject.activeSelf);
        menu.RankingNext();
        Assert.True(panel.Find("talentsGrid").gameObject.activeSelf);
        Assert.Equal("ACCUMULATED WEALTH", ((Text)Get(menu, "titleRanking")).text);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ComingBackToTheAppKeepsOneListReloadAMinute()
    {
        MainMenu();
        for (int i = 0; i < 2; i++)
        {
            // The count is taken at the start of each round, so every pause, resume and focus
            // cycle has to cause its own new list request.
            int before = Requests("listmyplayinggamesv2");
            // Back in the app: the menu drops the connection and connects again.
            Engine.ApplicationPause(true);
            Engine.ApplicationPause(false);
            Engine.Frames(5);
            Engine.ApplicationFocus(true);
            Assert.True(Engine.RunUntil(() => Requests("listmyplayinggamesv2") > before, 600));
        }

        int start = Requests("listmyplayinggamesv2");
        // This runs 61 seconds of game time at FrameStep per frame. Exactly one more request means
        // the two reconnects above leave a single reload a minute, not one per reconnect.
        Engine.Frames((int)(61 / Engine.FrameStep));
        Assert.Equal(1, Requests("listmyplayinggamesv2") - start);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ConfirmingASoundChangeTurnsMusicOffAndKeepsTheGameRunning()
    {
        MainMenu();
        var options = (OptionsScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(OptionsScreen));
        ScreenManager.Instance.ChangeScreen(options);

        // Setting isOn directly and then calling CheckMusic applies the toggle as its UI callback
        // would. ChangeLanguage is then called without a new language selected, and the scene must
        // stay the main menu.
        options.transform.Find("musicToggle").GetComponent<Toggle>().isOn = false;
        options.CheckMusic();
        options.ChangeLanguage();
        Engine.Frames(5);

        Assert.False(Database.Instance.CheckMusicState());
        Assert.Equal(0f, AudioController.GetCategoryVolume("Music"));
        Assert.Equal("01_Main_Scene", SceneManager.GetActiveScene().name);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ChangingTheLanguageSwitchesTheDecksAndTextsAndReloadsTheGame()
    {
        MainMenu();
        var options = (OptionsScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(OptionsScreen));
        ScreenManager.Instance.ChangeScreen(options);

        // SelectLanguage only records the choice. ChangeLanguage applies it: the business card
        // data switches at once, then the game reloads through the loading scene.
        options.SelectLanguage("pt");
        options.ChangeLanguage();
        Assert.Equal(PersistentData.Instance.BusinessCardDataPortuguese, PersistentData.Instance.BusinessCardData);

        Assert.True(TestScenes.RunUntilScene("00_Loading_Scene", 10));
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        Engine.Frames(20);
        Assert.Equal("pt", PlayerPrefs.GetString("SavedLanguage"));
        // After the reload, the saved language and its Portuguese text data come from preferences,
        // and the UI texts are translated.
        Assert.Contains("<Language>", PlayerPrefs.GetString("Language_Data_Portuguese"));
        Assert.NotEqual("Yes", LanguageManager.LoadText("General", "Yes"));
        Assert.Equal("Nome", Object.FindObjectOfType<MultiLanguageText>().GetComponent<Text>().text);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MusicTurnedOffStaysOffWhenAMatchStarts()
    {
        // With the tutorial unplayed, the launch goes into a match. The music state is saved as
        // off before any frame runs, so the match sees it from its start.
        TestScenes.Launch(playedTutorial: false);
        PlayerPrefs.SetInt(DatabaseConstants.MUSIC_STATE, 0);

        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene"));
        // The match track still plays, but with its category volume at zero.
        Assert.True(Engine.RunUntil(() => AudioController.IsPlaying("170_full_wise-planning_0157"), 100));
        Assert.Equal(0f, AudioController.GetCategoryVolume("Music"));
    }

    /// <summary>The in-match options panel opens, turns music and effects off and closes again.</summary>
    [Fact]
    public void TheInMatchOptionsTurnMusicAndEffectsOff()
    {
        MainMenu();
        // A short single-player match for three players, loaded straight from the menu.
        PersistentData.Instance.SetSingleplayer();
        PersistentData.Instance.SaveGameTypeAndNumberOfPlayers(GameTypeObject.GameType.SHORT, 3);
        SceneManager.LoadScene("02_Gameplay_Scene");
        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene", 100));
        GameOptions options = Object.FindObjectOfType<GameOptions>();
        var screen = (GameObject)Get(options, "_screen");

        options.OpenScreen();
        Assert.True(screen.activeSelf);
        // SetMusic and SetSFX each switch their setting from the default on state, so one call
        // each turns both off.
        options.SetMusic();
        options.SetSFX();
        Assert.False(Database.Instance.CheckMusicState() || Database.Instance.CheckSFXState());
        Assert.Equal(0f, AudioController.GetCategoryVolume("Music"));
        Assert.Equal(0f, AudioController.GetCategoryVolume("SFX"));
        options.CloseScreen();
        // Closing is not immediate; up to 20 frames are allowed for the panel to deactivate.
        Assert.True(Engine.RunUntil(() => !screen.activeSelf, 20));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheDailyBonusPaysTheDayOfTheStreak()
    {
        MainMenu(store =>
        {
            User me = store.User(LocalFbid);
            // A last login yesterday with a streak of 1 makes this launch day 2 of the streak.
            me.LastLoginDay = TestScenes.Server.Now().Date.AddDays(-1);
            me.DayStreak = 1;
        });

        // Day 2 of the streak: day 1 shown as collected, day 2 pays its prize (re-rolls).
        var (gold, quantity) = Host.GameScenes.DailyPrizes[1];
        Assert.False(gold);
        DailyBonus bonus = Object.FindObjectOfType<DailyBonus>();
        Assert.True(bonus.gameObject.activeSelf);
        Assert.Equal(3 + quantity, PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN));
        // Child i of the bonus panel shows day i + 1: child 0 as collected, child 1 as today.
        Assert.Equal("AlreadyGet", bonus.transform.GetChild(0).GetComponent<Image>().sprite.name);
        Assert.Equal("ThisDay", bonus.transform.GetChild(1).GetComponent<Image>().sprite.name);
        bonus.Close();
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheAlbumShowsTheCollectedCardsAndEveryCompletedChallenge()
    {
        MainMenu(store =>
        {
            User me = store.User(LocalFbid);
            // One collected business card ("2") and two completed challenges ("1,9").
            me.Data["concluded_biz_cards"] = "2";
            me.Data["concluded_challenge_cards"] = "1,9";
        });
        var album = (AlbumScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(AlbumScreen));
        ScreenManager.Instance.ChangeScreen(album);
        Engine.Frames(2);

        // The challenge total is the number of entries in the challenge card JSON. The trophy
        // label reads completed/total, with 2 completed from the two seeded IDs.
        int challenges = SimpleJSON.JSON.Parse(PersistentData.Instance.ChallengeCardData).Count;
        Assert.Equal("2/" + challenges, ((Text)Get(album, "quanitityTrophies")).text);
        Transform trophies = ((GameObject)Get(album, "trophysParent")).transform;
        Assert.Equal(Color.white, trophies.GetChild(challenges - 1).GetComponent<Image>().color);
        Assert.StartsWith("1/", ((Text)Get(album, "quanitityCards")).text);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>The store's item of the given product in one of its lists.</summary>
    static StoreItem Item(StoreScreen store, string list, string product)
    {
        // Looks the item up by Android product ID in the named private list. First throws if the
        // product is absent, which fails the test.
        return ((List<StoreItem>)Get(store, list)).First(i => i.myIDAndroid == product);
    }

    static string Label(object owner, string field)
    {
        return ((Text)Get(owner, field)).text;
    }

    [Fact]
    public void AStorePurchaseTheBillingDoesNotConfirmGrantsNothing()
    {
        InitialScreen menu = MainMenu();
        menu.ShowGoldStore();
        Engine.Frames(2);
        StoreScreen store = Object.FindObjectOfType<StoreScreen>();
        // c6 is never marked paid, so the billing never confirms it.
        StoreItem gold = Item(store, "storeGolds", "c6");
        Assert.True(gold.gameObject.activeInHierarchy);

        gold.Buy();
        Engine.Frames(5);

        // Gold stays at the starting 10, both in the saved currency and in the store's label.
        Assert.Equal(10, Database.Instance.GetHardCurrency());
        Assert.Equal("10", Label(store, "golds"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PaidPurchasesGrantTheirGoldReRollsAndAvatar()
    {
        InitialScreen menu = MainMenu();
        menu.ShowGoldStore();
        Engine.Frames(2);
        StoreScreen store = Object.FindObjectOfType<StoreScreen>();

        // Marking the product paid before Buy lets the billing confirm it. c7 adds 120 gold to the
        // starting 10, giving 130.
        StoreSimulator.MarkPaid("c7");
        Item(store, "storeGolds", "c7").Buy();
        Engine.Frames(2);
        Assert.Equal(10 + 120, Database.Instance.GetHardCurrency());
        Assert.Equal("130", Label(store, "golds"));

        store.ShowDiceProducts();
        Engine.Frames(2);
        // c31 adds 8 re-rolls to the 3 from the first launch, giving 11, and the store's dice
        // label follows.
        StoreSimulator.MarkPaid("c31");
        Item(store, "storeDices", "c31").Buy();
        Engine.Frames(2);
        Assert.Equal(3 + 8, PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN));
        Assert.Equal("11", Label(store, "dice"));

        store.Close();
        var avatars = (AvatarChoseScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(AvatarChoseScreen));
        ScreenManager.Instance.ChangeScreen(avatars);
        Engine.Frames(2);
        // The avatar with SKU c12 is searched among inactive children too. After its paid purchase
        // it is open, saved among the opened entrepreneurs, and its buy button is hidden.
        ProjectParadise.Avatar locked = avatars.GetComponentsInChildren<ProjectParadise.Avatar>(true).First(a => a.SKU == "c12");
        StoreSimulator.MarkPaid("c12");
        locked.PurchaseItem();
        Engine.Frames(2);
        Assert.True(locked.isOpened);
        Assert.Contains("c12", Database.Instance.GetOpenedEntrepreneurs());
        Assert.False(((GameObject)Get(locked, "buyButton")).activeSelf);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheSkillItemsOwnedOnTheServerOpenOnTheAvatarScreen()
    {
        // The two skill items are placed on the server before launch. The avatar screen is then
        // opened and the test waits up to 300 frames for more than one opened skill. The result is
        // sorted because the order in which they arrive is not checked.
        MainMenu(store => store.User(LocalFbid).Items.AddRange(new[] { "hc1", "hc6" }));
        var avatars = (AvatarChoseScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(AvatarChoseScreen));
        ScreenManager.Instance.ChangeScreen(avatars);
        Assert.True(Engine.RunUntil(() => Database.Instance.GetOpenedSkills().Length > 1, 300));
        Assert.Equal(new[] { "hc1", "hc6" }, Database.Instance.GetOpenedSkills().OrderBy(c => c));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void WatchingAnAdInTheStorePaysOneGold()
    {
        InitialScreen menu = MainMenu();
        menu.ShowGoldStore();
        Engine.Frames(2);
        StoreScreen store = Object.FindObjectOfType<StoreScreen>();

        // The video completes inside this call: gold, the store label and the top bar all read 11
        // right after it, without waiting any frames.
        UnityAdsManager.Instance.ShowVideo();

        Assert.Equal(11, Database.Instance.GetHardCurrency());
        Assert.Equal("11", Label(store, "golds"));
        Assert.Equal("11", Label(TopLayer.Instance, "_goldText"));
        PopUp popUp = PopUpManager.Instance.transform.Find("GenericPopUp").GetComponent<PopUp>();
        Assert.True(popUp.gameObject.activeSelf);
        Assert.Equal("You earned 1 gold!", Label(popUp, "messagePopUp"));
        // The OK button comes once the gold has flown in.
        Button ok = (Button)Get(popUp, "buttonOk");
        Assert.False(ok.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => ok.gameObject.activeSelf, 200));
        ok.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => !popUp.gameObject.activeSelf, 100));
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Rooms created earlier while signed out of the platform passed the first threshold; once
    /// signed in from Options, the next room unlocks it.
    /// </summary>
    [Fact]
    public void AThresholdPassedWhileSignedOutUnlocksAtTheNextRoomOnceSignedIn()
    {
        // The Local platform is set before launch and its progress is cleared, so only this test's
        // reports are seen. created_multiplayer starts at 1, counting a room made while signed
        // out.
        Social.Active = new Local();
        Local.ReportedProgress.Clear();
        MainMenu(store => PlayerPrefs.SetInt("created_multiplayer", 1));
        var options = (OptionsScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(OptionsScreen));
        ScreenManager.Instance.ChangeScreen(options);
        Engine.Frames(2);
        Assert.True(((GameObject)Get(options, "gpGameServiceButton")).activeSelf);

        // Signing in swaps the sign-in button for the achievements button at once.
        options.LoginOnGooglePlayServices();
        Assert.False(((GameObject)Get(options, "gpGameServiceButton")).activeSelf);
        Assert.True(((GameObject)Get(options, "gpAchievementsButton")).activeSelf);

        // One more room raises the counter to 2. The _1 achievement is then reported at 100, and
        // the _10 one gets no report at all.
        OnlineTests.CreateWorldwideRoom();
        Assert.True(Engine.RunUntil(() => PlayerPrefs.GetInt("created_multiplayer") == 2, 600));

        Assert.Equal(100.0, Local.ReportedProgress["ACHIEVEMENT_CREATED_MULTIPLAYER_1"]);
        Assert.False(Local.ReportedProgress.ContainsKey("ACHIEVEMENT_CREATED_MULTIPLAYER_10"));
        Assert.Empty(Engine.Errors);
    }

    /// <summary>Runs until the reward popup shows its OK button, then taps it.</summary>
    static void CloseRewardPopUp()
    {
        // The OK button appears only after the reward animation. This waits up to 200 frames for
        // it, taps it, then waits for the popup to hide.
        PopUp popUp = PopUpManager.Instance.transform.Find("GenericPopUp").GetComponent<PopUp>();
        Button ok = (Button)Get(popUp, "buttonOk");
        Assert.True(Engine.RunUntil(() => ok.gameObject.activeSelf, 200));
        ok.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => !popUp.gameObject.activeSelf, 100));
    }

    [Fact]
    public void AlbumCardsPayOneGoldForTheirFirstShareAndOpenForGold()
    {
        MainMenu(store => store.User(LocalFbid).Data["concluded_biz_cards"] = "2");
        var album = (AlbumScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(AlbumScreen));
        ScreenManager.Instance.ChangeScreen(album);
        Engine.Frames(2);
        AlbumCard[] cards = ((GameObject)Get(album, "cardsParent")).GetComponentsInChildren<AlbumCard>();
        GameObject share = (GameObject)Get(album, "shareButton");

        // The collected card (placed first) is shared: one gold, once.
        cards[0].MaximizeMe();
        Assert.True(share.activeSelf);
        album.FacebookShare();
        Engine.Frames(2);
        // Sharing pays one gold, 10 to 11, and hides the share button. Maximizing the card again
        // keeps it hidden, so the card pays only once.
        Assert.Equal(11, Database.Instance.GetHardCurrency());
        Assert.False(share.activeSelf);
        CloseRewardPopUp();
        album.MinimizeCard();
        cards[0].MaximizeMe();
        Assert.False(share.activeSelf);

        // A locked card opens for its price once the album popup's button is tapped.
        AlbumCard locked = cards[1];
        string id = (string)Get(locked, "id");
        Assert.True(((GameObject)Get(locked, "buyButton")).activeSelf);
        // Buying needs the album popup's button to confirm. The price takes gold from 11 to 6, and
        // the purchase is sent as a users/setdata request.
        locked.BuyThisItem();
        PopUp popUp = PopUpManager.Instance.transform.Find("GenericPopUp").GetComponent<PopUp>();
        ((Button)Get(popUp, "albumButton")).onClick.Invoke();
        Assert.True(Engine.RunUntil(() => Requests("users/setdata") > 0 && Database.Instance.GetHardCurrency() == 6, 100));
        Engine.Frames(10);

        Assert.False(((GameObject)Get(locked, "buyButton")).activeSelf);
        Assert.True(((GameObject)Get(locked, "descriptionBox")).activeSelf);
        // The collected count rises to 2 once the bought card opens.
        Assert.StartsWith("2/", Label(album, "quanitityCards"));

        // A plain popup after the album's own shows none of the album's parts.
        album.MinimizeCard();
        // The bought card can now be shared. Its share popup is a plain one, so the album part
        // stays hidden. The server keeps the card's id in bought_biz_cards.
        locked.MaximizeMe();
        Assert.True(share.activeSelf);
        album.FacebookShare();
        Assert.True(Engine.RunUntil(() => popUp.gameObject.activeSelf, 100));
        Assert.False(((GameObject)Get(popUp, "album")).activeSelf);
        lock (TestScenes.Server.Store)
        {
            Assert.Contains(id, TestScenes.Server.Store.User(LocalFbid).Data["bought_biz_cards"].Split(','));
        }

        // A question's Yes runs its own action here too.
        CloseRewardPopUp();
        bool yes = false;
        // A generic question opened on the same PopUp the album used; tapping Yes must still run
        // the callback passed for it.
        PopUpManager.Instance.Open(string.Empty, "?", () => yes = true, "Yes", () => { }, PopupType.Generic);
        ((Button)Get(popUp, "buttonYes")).onClick.Invoke();
        Assert.True(Engine.RunUntil(() => yes, 100));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SoundChoicesAreKeptAndTheSoundButtonSwitchesAllSound()
    {
        // A fresh install: no sound state stored yet.
        InitialScreen menu = MainMenu();
        var options = (OptionsScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(OptionsScreen));
        ScreenManager.Instance.ChangeScreen(options);
        Toggle sfx = options.transform.Find("soundfxToggle").GetComponent<Toggle>();
        // The toggle is set directly, then CheckSoundFX applies it: the SFX volume goes to 0 and
        // the saved state to off.
        sfx.isOn = false;
        options.CheckSoundFX();
        Assert.Equal(0f, AudioController.GetCategoryVolume("SFX"));
        Assert.False(Database.Instance.CheckSFXState());
        // Shown off again when Options opens later.
        sfx.isOn = true;
        ScreenManager.Instance.ChangeScreen(menu);
        ScreenManager.Instance.ChangeScreen(options);
        Assert.False(sfx.isOn);

        ScreenManager.Instance.ChangeScreen(menu);
        Button sound = menu.transform.Find("SoundButton").GetComponent<Button>();
        // The sound button mutes both categories and switches its icon to AudioOff.
        sound.onClick.Invoke();
        Assert.Equal("AudioOff", sound.GetComponent<Image>().sprite.name);
        Assert.Equal(0f, AudioController.GetCategoryVolume("Music"));
        Assert.Equal(0f, AudioController.GetCategoryVolume("SFX"));
        // Still off at the next launch with the same saved data.
        Engine.Reset(Application.persistentDataPath);
        Host.GameScenes.RegisterAll();
        SceneManager.LoadScene(0);
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        Assert.False(Database.Instance.CheckSoundState());
        sound = Object.FindObjectOfType<InitialScreen>().transform.Find("SoundButton").GetComponent<Button>();
        // Turning sound back on sets Music to 0.75 and SFX to 1, regardless of the earlier SFX
        // choice, and the menu music starts.
        sound.onClick.Invoke();
        Assert.Equal("AudioOn", sound.GetComponent<Image>().sprite.name);
        Assert.Equal(0.75f, AudioController.GetCategoryVolume("Music"));
        Assert.Equal(1f, AudioController.GetCategoryVolume("SFX"));
        Assert.True(AudioController.IsPlaying("162_full_boss-move_0144"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void OptionsLinksOpenTheAddressesOfTheChosenLanguage()
    {
        MainMenu();
        var options = (OptionsScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(OptionsScreen));
        ScreenManager.Instance.ChangeScreen(options);
        // The engine writes each OpenURL as a console line, so the output is captured. The finally
        // block restores the console even if a call throws.
        var output = new System.IO.StringWriter();
        System.IO.TextWriter console = System.Console.Out;
        System.Console.SetOut(output);
        try
        {
            options.About();
            options.RateOurGame();
            options.Help();
            // The language is chosen just before Legal, so only the legal link follows pt; the
            // three links before it use the language in force when they ran.
            options.SelectLanguage("pt");
            options.Legal();
        }
        finally
        {
            System.Console.SetOut(console);
        }

        Assert.Equal(new[]
        {
            "OpenURL: http://studio.example/about/",
            "OpenURL: https://play.google.com/store/apps/details?id=com.examplestudio.Deed",
            "OpenURL: http://studio.example/en/contact/",
            "OpenURL: http://www.studio.example/EULA/Deed/terms2-pt.html",
        }, output.ToString().Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries).Where(l => l.StartsWith("OpenURL")));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void LoggingOutRestartsTheGameSignedOut()
    {
        MainMenu();
        // Back on the main menu from the lobby: the menu makes a fresh connection.
        ScreenManager.Instance.ChangeScreen(ScreenManager.Instance.GetScreenTypeOf(typeof(MultiplayerLobby)));
        Engine.Frames(5);
        ScreenManager.Instance.ChangeScreen(ScreenManager.Instance.GetScreenTypeOf(typeof(InitialScreen)));
        Engine.Frames(60);
        Assert.Equal(ExitGames.Client.Photon.LoadBalancing.ClientState.JoinedLobby, GameMultiplayerClient.Instance.ClientState);
        var options = (OptionsScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(OptionsScreen));
        ScreenManager.Instance.ChangeScreen(options);
        Assert.True(options.transform.Find("logout").GetComponent<Button>().interactable);

        // Logging out reloads through the loading scene and returns to the main menu signed out,
        // with the login button showing.
        options.FacebookLogOut();
        Assert.True(TestScenes.RunUntilScene("00_Loading_Scene", 100));
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        Engine.Frames(30);

        Assert.False(FB.IsLoggedIn);
        Assert.True(GameObject.Find("LoginButton"));
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Returns the rect's sizeDelta, which the checks below compare to sizes worked out from the
    /// number of rows or items.
    /// </summary>
    static Vector2 Size(Component c)
    {
        return c.GetComponent<RectTransform>().sizeDelta;
    }

    /// <summary>
    /// The menus' widgets: lists and grids sized by their rows, the "connecting" sign pulsing,
    /// the wait overlay's globe turning through its pictures, and the chosen flag bright.
    /// </summary>
    [Fact]
    public void TheMenuWidgetsSizeTheirListsPulseTurnAndHighlight()
    {
        InitialScreen menu = MainMenu(store =>
        {
            Player(store, "1", "Ana", 5, 1, 30);
            Player(store, "2", "Bia", 2, 7, 10);
            store.Game("Fun&Ana-000001", "1", TestScenes.Server.Now()).Invited.Add(LocalFbid);
            store.Game("Go&Bia-000002", "2", TestScenes.Server.Now()).Invited.Add(LocalFbid);
        });
        Transform received = (Transform)Get(menu, "receivedInvitesListGrid");
        // The two seeded invites make two rows, and the grid's height is 200 plus 150 per row,
        // which is 500.
        Assert.Equal(2, received.childCount);
        Assert.Equal(200 + 2 * 150, Size(received).y);

        Image connecting = ((GameObject)Get(menu, "connecting")).GetComponent<Image>();
        Assert.True(connecting.gameObject.activeInHierarchy);
        var alphas = new List<float>();
        // Alpha is sampled over 50 frames. The lowest sample must be under 0.1 and a later sample
        // above 0.9, so the sign fades out and comes back.
        for (int i = 0; i < 50; i++)
        {
            Engine.Frame();
            alphas.Add(connecting.color.a);
        }
        int faded = alphas.IndexOf(alphas.Min());
        Assert.True(alphas[faded] < 0.1f);
        Assert.True(alphas.Skip(faded).Max() > 0.9f);

        menu.ShowGoldStore();
        Engine.Frames(2);
        StoreScreen store = Object.FindObjectOfType<StoreScreen>();
        // The gold list's width is 635 plus 300 per item, with 3 items here, which is 1535.
        Assert.Equal(635 + 3 * 300, Size(((GameObject)Get(store, "itemListGold")).transform).x);
        store.Close();

        PleaseWait.Instance.Show();
        Image globe = ((GameObject)Get(PleaseWait.Instance, "worldObject")).GetComponent<Image>();
        var pictures = new List<string>();
        // The globe moves one picture every 3 frames and wraps from World8 to World1; the first
        // sample already shows World2.
        for (int i = 0; i < 10; i++)
        {
            Engine.Frames(3);
            pictures.Add(globe.sprite.name);
        }
        Assert.Equal(new[] { "World2", "World3", "World4", "World5", "World6", "World7", "World8", "World1", "World2", "World3" }, pictures);
        PleaseWait.Instance.Hide();

        var avatars = (AvatarChoseScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(AvatarChoseScreen));
        ScreenManager.Instance.ChangeScreen(avatars);
        Engine.Frames(2);
        // The avatar grid's width is 635 plus 420.
        Assert.Equal(635 + 420, Size(avatars.transform.Find("AvatarGrid")).x);

        var invite = (InviteOtherPlayersScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(InviteOtherPlayersScreen));
        ScreenManager.Instance.ChangeScreen(invite);
        Transform players = ((GameObject)Get(invite, "playersGrid")).transform;
        // The player list fills once both seeded players have loaded; its height is then 100 plus
        // 175 per row, which is 450.
        Assert.True(Engine.RunUntil(() => players.childCount == 2, 300));
        Engine.Frames(2);
        Assert.Equal(100 + 2 * 175, Size(players).y);

        var options = (OptionsScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(OptionsScreen));
        ScreenManager.Instance.ChangeScreen(options);
        PersonalizedToggle flags = options.GetComponentInChildren<PersonalizedToggle>();
        // Selecting the English flag, the second of three, makes it fully opaque and sets the
        // other two to half alpha.
        flags.SelectThis(options.enFlag);
        Assert.Equal(new[] { 0.5f, 1f, 0.5f }, flags.toggle.Select(f => f.GetComponent<Image>().color.a));
        Assert.Empty(Engine.Errors);
    }
}
