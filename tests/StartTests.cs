using ProjectParadise;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The start: the loading scene downloads the content and goes on to the right scene.</summary>
public class StartTests
{
    [Fact]
    public void AFirstLaunchLoadsTheContentAndStartsTheTutorial()
    {
        TestScenes.Launch(playedTutorial: false);

        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene"));
        PersistentData data = PersistentData.Instance;
        Assert.True(data.IsTutorial);
        // The downloaded content lands in PlayerPrefs and PersistentData, and each card data text
        // starts with a bracket, as an array does.
        Assert.Contains("<Language>", PlayerPrefs.GetString("Language_Data_English"));
        Assert.StartsWith("[", data.BusinessCardData.Trim());
        Assert.StartsWith("[", data.InsightCardData.Trim());
        Assert.StartsWith("[", data.ChallengeCardData.Trim());
        Assert.NotNull(data.XpValues);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ALaterLaunchArrivesInTheMainScene()
    {
        TestScenes.Launch(playedTutorial: true);

        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        Engine.Frames(100);
        Assert.False(PersistentData.Instance.IsTutorial);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void WithNoServerLoadingStartsAgainAndNeverReachesTheMainScene()
    {
        TestScenes.Launch(playedTutorial: true, withServer: false);

        // Each restart of loading brings a new LoadingScreen, so more than one distinct screen
        // seen within 600 frames shows that loading began again.
        var screens = new System.Collections.Generic.HashSet<LoadingScreen>();
        Assert.False(Engine.RunUntil(() =>
        {
            LoadingScreen screen = Object.FindObjectOfType<LoadingScreen>();
            if (screen != null)
            {
                screens.Add(screen);
            }
            return SceneManager.GetActiveScene().name == "01_Main_Scene";
        }, 600));
        Assert.True(screens.Count > 1);
    }

    [Fact]
    public void AFailedXpDownloadRestartsLoadingWithoutBuildingTheXpTable()
    {
        TestScenes.Launch(playedTutorial: true);
        // The path is added after Launch and still counts, because the downloads run in the frames
        // that come afterwards.
        TestScenes.Server.Missing.Add("games/xpdata");

        Assert.False(TestScenes.RunUntilScene("01_Main_Scene", 600));
        Assert.Null(PersistentData.Instance.XpValues);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AFailedVersionCheckKeepsTheSavedCardVersionWhenTheDeckIsDownloaded()
    {
        TestScenes.Launch(playedTutorial: true);
        // The saved version is 1 and its check fails, yet the deck is still downloaded and the
        // saved version stays 1.
        PlayerPrefs.SetString("businessCardVersionEN", "1");
        TestScenes.Server.Missing.Add("cards/businesscurrentversion/en");

        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        Assert.StartsWith("[", PlayerPrefs.GetString("businessDeckEN").Trim());
        Assert.Equal("1", PlayerPrefs.GetString("businessCardVersionEN"));
    }

    [Fact]
    public void AFailedBundleDownloadRestartsLoadingInsteadOfGoingOn()
    {
        TestScenes.Launch(playedTutorial: true);
        TestScenes.Server.Missing.Add("MentorBundle-5.unity3d");

        Assert.False(TestScenes.RunUntilScene("01_Main_Scene", 600));
        Assert.Empty(Engine.Errors);
    }
}
