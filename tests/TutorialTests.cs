using System.Linq;
using System.Reflection;
using ProjectParadise;
using TelvaVik;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Host.SceneKit;

/// <summary>
/// The tutorial match of a first run: its mentor tips wait for the player's actions, and its end
/// or skip marks it played and returns to the main menu; the options start it again.
/// </summary>
public class TutorialTests
{
    static bool TipShows(string key)
    {
        return TipShowsText(LanguageManager.LoadText("Mentor", "Tutorial", key));
    }

    static bool TipShowsText(string text)
    {
        MentorManager mentor = MentorManager.Instance;
        return ((GameObject)Get(mentor, "_tip")).activeSelf && ((Text)Get(mentor, "_tipText")).text == text;
    }

    /// <summary>Waits for the tutorial tip of key and clicks its balloon.</summary>
    static void CloseTip(string key)
    {
        CloseTipText(LanguageManager.LoadText("Mentor", "Tutorial", key));
    }

    static void CloseTipText(string text)
    {
        Assert.True(Engine.RunUntil(() => TipShowsText(text), 2000), "no tip: " + text);
        ((Button)Get(MentorManager.Instance, "_closeButton")).onClick.Invoke();
    }

    /// <summary>A first launch, arrived in the gameplay scene as the tutorial.</summary>
    static void StartTutorial()
    {
        TestScenes.Launch(playedTutorial: false);
        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene"));
        Assert.True(PersistentData.Instance.IsTutorial);
    }

    /// <summary>
    /// The whole script, each step moved on only by what the player does: the tips' balloons, the
    /// tap on Isabel Island (the hand points at it until then) and its select button, the cards,
    /// the offer to the CPU on Territory07 (asking the people and knowledge the business needs
    /// for 20 investor percent), which completes the business, and the insight card chosen. The
    /// last tip marks the tutorial played and goes to the main menu.
    /// </summary>
    [Fact]
    public void PlayingTheTutorialToItsEndMarksItPlayedAndReturnsToTheMainMenu()
    {
        StartTutorial();
        CloseTip("Presentation1");
        CloseTip("SelectTerritory");

        var choose = (ChooseTerritoryScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(ChooseTerritoryScreen));
        Assert.True(Engine.RunUntil(() => choose.gameObject.activeSelf && Get(choose, "playerSelectTerritory") is Player p && p && !p.IsCPU, 2000));
        // The hand points at the island, moving down and back again.
        var hand = (GameObject)Get(choose, "_tutorialHand");
        Assert.True(hand.activeInHierarchy);
        float top = hand.transform.position.y;
        Assert.True(Engine.RunUntil(() => hand.transform.position.y < top - 10, 100));
        Assert.True(Engine.RunUntil(() => hand.transform.position.y == top, 100));
        Territory isle = GameManager.Instance.GameMap.TerritoryList.First(t => t.Id == "Territory06");
        GameManager.Instance.SelectTerritory(isle);
        isle.OnTouch();
        Assert.False(hand.activeSelf);
        choose.SelectTerritory();

        CloseTip("BusinessCardPresentation1");
        Engine.Frames(60);
        TerritoryCardScreen.Instance.SetChallengeValues();
        CloseTip("PresentChallengeCard");
        Engine.Frames(60);
        TerritoryCardScreen.Instance.HideCard();
        CloseTip("StartGame");
        CloseTip("ExchangeScreen");
        CloseTip("PresentPlayerScreen");
        CloseTip("StartTurn");

        Player human = GameManager.Instance.HumanPlayer;
        Player partner = GameManager.Instance.PlayersListOffline.First(p => p.MyTerritory.Id == "Territory07");
        PlayerCard card = PlayersCardsManager.Instance.ListCards.First(c => c.Player == partner);
        ((Button)Get(card, "_offerButton")).onClick.Invoke();
        CloseTip("OfferScreenTop");
        CloseTip("OfferScreenBottom");
        CloseTip("PresentRequiredResources");
        MakeOfferScreen offer = GUIManager.Instance.MakeOfferWindow;
        Assert.True(Engine.RunUntil(() => TipShows("OfferScreenResourceMovement"), 2000));
        foreach (CustomOfferController c in ((CustomOfferController[])Get(offer, "_resourceControllers")).Where(c => c.resource.N == "People" || c.resource.N == "Knowledge"))
        {
            while (c.MyValue < 300)
            {
                c.AskValue();
            }
        }
        CloseTip("OfferScreenBusinessMovement");
        var investor = (CustomOfferController)Get(offer, "_offeredInvestorController");
        while (investor.OtherValue < 20)
        {
            investor.OfferValue();
        }
        offer.MakeOffer();
        CloseTip("OfferMade");

        CloseTip("OfferAccepted");
        Assert.True(human.MyBusinessCard.IsCompleted());
        CloseTip("EntrepreneurBonus");
        CloseTip("InvestorBonus");
        CloseTipText(string.Format(LanguageManager.LoadText("Mentor", "CompleteBusiness", "BusinessCompletedTerritory"), 100, LanguageManager.LoadText("General", "Talent")));
        CloseTip("InsightCard");
        SelectCardScreen select = Object.FindObjectOfType<SelectCardScreen>();
        Assert.True(Engine.RunUntil(() => select.panel.activeSelf, 600));
        Engine.Frames(120);
        select.SelectedCard(0);
        CloseTip("EndTutorial");

        Assert.True(TestScenes.RunUntilScene("01_Main_Scene", 100));
        Assert.Equal(1, PlayerPrefs.GetInt("playedTutorial"));
        Assert.False(PersistentData.Instance.IsTutorial);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The skip button shows only in the tutorial; it asks first: No stays in the tutorial, Yes
    /// marks it played and goes to the main menu.
    /// </summary>
    [Fact]
    public void SkippingTheTutorialMarksItPlayedAndReturnsToTheMainMenu()
    {
        StartTutorial();
        CloseTip("Presentation1");
        var skip = (GameObject)Get(GameManager.Instance, "_skipTutorialButton");
        Assert.True(skip.activeSelf);

        GameManager.Instance.SkipTutorial();
        PopUp popUp = PopUpManager.Instance.GetComponentsInChildren<PopUp>().First(p => p.gameObject.activeInHierarchy);
        ((Button)Get(popUp, "buttonNo")).onClick.Invoke();
        Engine.Frames(30);
        Assert.Equal("02_Gameplay_Scene", SceneManager.GetActiveScene().name);
        Assert.Equal(0, PlayerPrefs.GetInt("playedTutorial"));

        GameManager.Instance.SkipTutorial();
        popUp = PopUpManager.Instance.GetComponentsInChildren<PopUp>().First(p => p.gameObject.activeInHierarchy);
        ((Button)Get(popUp, "buttonYes")).onClick.Invoke();
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene", 100));
        Assert.Equal(1, PlayerPrefs.GetInt("playedTutorial"));
        Assert.False(PersistentData.Instance.IsTutorial);
        Engine.Frames(100);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>The options' replay button starts the tutorial match again from the main menu.</summary>
    [Fact]
    public void ReplayInTheOptionsStartsTheTutorialAgain()
    {
        TestScenes.Launch(playedTutorial: true);
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        Engine.Frames(30);
        var options = (OptionsScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(OptionsScreen));
        ScreenManager.Instance.ChangeScreen(options);
        Engine.Frames(2);

        options.Replay();
        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene", 100));
        Assert.True(PersistentData.Instance.IsTutorial);
        Assert.False(PersistentData.Instance.IsMultiplayer);
        Assert.True(Engine.RunUntil(() => TipShows("Presentation1"), 600));
        Assert.True(((GameObject)Get(GameManager.Instance, "_skipTutorialButton")).activeSelf);
        Assert.Empty(Engine.Errors);
    }
}
