using System.Linq;
using GameServer;
using ProjectParadise;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Host.SceneKit;

/// <summary>The main menu's jobs: rankings and lists, options, daily bonus, album.</summary>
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
        TestScenes.Launch(playedTutorial: true);
        lock (TestScenes.Server.Store)
        {
            // Signed in today already: no daily bonus unless the seed asks for one.
            User me = TestScenes.Server.Store.User(LocalFbid);
            me.Name = "Local Player";
            me.LastLoginDay = TestScenes.Server.Now().Date;
            seed?.Invoke(TestScenes.Server.Store);
        }
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        Assert.True(Engine.RunUntil(() => Requests("listmyplayinggamesv2") > 0, 600));
        Engine.Frames(20);
        return Object.FindObjectOfType<InitialScreen>();
    }

    static int Requests(string path)
    {
        lock (TestScenes.Server.Store)
        {
            return TestScenes.Server.Requests.Count(r => r.Contains(path));
        }
    }

    static User Player(Store store, string fbid, string name, int deals, int sustainable, int talents)
    {
        User user = store.User(fbid);
        user.Name = name;
        user.Data["done_deals"] = deals.ToString();
        user.Data["sustainable_territories"] = sustainable.ToString();
        user.Data["talent_points"] = talents.ToString();
        return user;
    }

    static string Names(Transform grid)
    {
        return string.Join(",", grid.Cast<Transform>().Select(row => row.Find("name").GetComponent<Text>().text));
    }

    [Fact]
    public void TheMainMenuGivesTheFirstGoldAndShowsTheThreeRankingsWithTheirCount()
    {
        InitialScreen menu = MainMenu(store =>
        {
            Player(store, "1", "Ana", 5, 1, 30);
            Player(store, "2", "Bia", 2, 7, 10);
            Player(store, "3", "Caio", 9, 0, 50);
        });

        Assert.Equal(10, Database.Instance.GetHardCurrency());
        Assert.Equal(3, PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN));
        Transform panel = menu.transform.Find("RankingListTab");
        Assert.Equal("Caio,Ana,Bia,Local Player", Names(panel.Find("rankingListGrid")));
        Assert.Equal("Bia,Ana,Local Player,Caio", Names(panel.Find("sustainableTerritoriesListGrid")));
        Assert.Equal("Caio,Ana,Bia,Local Player", Names(panel.Find("talentsGrid")));
        Assert.Equal("4", menu.transform.Find("rankingTab/indicativeNumber").GetComponent<Text>().text);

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
            int before = Requests("listmyplayinggamesv2");
            // Back in the app: the menu drops the connection, and focus coming back connects again.
            Engine.ApplicationPause(true);
            Engine.ApplicationPause(false);
            Engine.Frames(5);
            Engine.ApplicationFocus(true);
            Assert.True(Engine.RunUntil(() => Requests("listmyplayinggamesv2") > before, 600));
        }

        int start = Requests("listmyplayinggamesv2");
        Engine.Frames((int)(61 / Engine.FrameStep));
        Assert.Equal(1, Requests("listmyplayinggamesv2") - start);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ConfirmingASoundChangeTurnsMusicOffAndKeepsTheGameRunning()
    {
        InitialScreen menu = MainMenu();
        var options = (OptionsScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(OptionsScreen));
        ScreenManager.Instance.ChangeScreen(options);

        options.transform.Find("musicToggle").GetComponent<Toggle>().isOn = false;
        options.CheckMusic();
        options.ChangeLanguage();
        Engine.Frames(5);

        Assert.False(Database.Instance.CheckMusicState());
        Assert.Equal(0f, AudioController.GetCategoryVolume("Music"));
        Assert.Equal("01_Main_Scene", SceneManager.GetActiveScene().name);
        Assert.True(menu != null);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ChangingTheLanguageSwitchesTheDecksAndTextsAndReloadsTheGame()
    {
        MainMenu();
        var options = (OptionsScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(OptionsScreen));
        ScreenManager.Instance.ChangeScreen(options);

        options.SelectLanguage("pt");
        options.ChangeLanguage();
        Assert.Equal(PersistentData.Instance.BusinessCardDataPortuguese, PersistentData.Instance.BusinessCardData);

        Assert.True(TestScenes.RunUntilScene("00_Loading_Scene", 10));
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        Engine.Frames(20);
        Assert.Equal("pt", PlayerPrefs.GetString("SavedLanguage"));
        Assert.Contains("<Language>", PlayerPrefs.GetString("Language_Data_Portuguese"));
        Assert.NotEqual("Yes", LanguageManager.LoadText("General", "Yes"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MusicTurnedOffStaysOffWhenAMatchStarts()
    {
        TestScenes.Launch(playedTutorial: false);
        PlayerPrefs.SetInt(DatabaseConstants.MUSIC_STATE, 0);

        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene"));
        Assert.True(Engine.RunUntil(() => AudioController.IsPlaying("170_full_wise-planning_0157"), 100));
        Assert.Equal(0f, AudioController.GetCategoryVolume("Music"));
    }

    [Fact]
    public void TheDailyBonusPaysTheDayOfTheStreak()
    {
        MainMenu(store =>
        {
            User me = store.User(LocalFbid);
            me.LastLoginDay = TestScenes.Server.Now().Date.AddDays(-1);
            me.DayStreak = 1;
        });

        // Day 2 of the streak: day 1 shown as collected, day 2 pays its prize.
        var (gold, quantity) = Host.GameScenes.DailyPrizes[2];
        Assert.True(gold);
        DailyBonus bonus = Object.FindObjectOfType<DailyBonus>();
        Assert.True(bonus.gameObject.activeSelf);
        Assert.Equal(10 + quantity, Database.Instance.GetHardCurrency());
        Assert.Equal("AlreadyGet", bonus.transform.GetChild(1).GetComponent<Image>().sprite.name);
        Assert.Equal("ThisDay", bonus.transform.GetChild(2).GetComponent<Image>().sprite.name);
        bonus.Close();
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheAlbumShowsTheCollectedCardsAndEveryCompletedChallenge()
    {
        MainMenu(store =>
        {
            User me = store.User(LocalFbid);
            me.Data["concluded_biz_cards"] = "2";
            me.Data["concluded_challenge_cards"] = "1,9";
        });
        var album = (AlbumScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(AlbumScreen));
        ScreenManager.Instance.ChangeScreen(album);
        Engine.Frames(2);

        int challenges = SimpleJSON.JSON.Parse(PersistentData.Instance.ChallengeCardData).Count;
        Assert.Equal("2/" + challenges, ((Text)Get(album, "quanitityTrophies")).text);
        Transform trophies = ((GameObject)Get(album, "trophysParent")).transform;
        Assert.Equal(Color.white, trophies.GetChild(challenges - 1).GetComponent<Image>().color);
        Assert.StartsWith("1/", ((Text)Get(album, "quanitityCards")).text);
        Assert.Empty(Engine.Errors);
    }
}
