using System;
using System.Linq;
using System.Reflection;
using ProjectParadise;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Host.SceneKit;

/// <summary>
/// The jobs inside a single-player match: exchanges with unowned territories, offers between
/// players, completing a business, drawing cards, challenges and the board's panels.
/// </summary>
public class InsideMatchTests
{
    /// <summary>
    /// A single-player match against two CPU players, started as the main menu starts one, run
    /// until the human has the turn and its buttons. With <paramref name="signInToPlayGames"/> the
    /// player first signs in to the platform from Options (out of it otherwise).
    /// </summary>
    internal static Player StartMatch(bool signInToPlayGames = false)
    {
        Social.Active = new UnityEngine.SocialPlatforms.Local();
        TestScenes.Launch(playedTutorial: true);
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        // The main menu signs the player in before a match is chosen.
        Assert.True(Engine.RunUntil(() => !string.IsNullOrEmpty(PersistentData.Instance.PlayerID), 300));
        Engine.Frames(30);
        if (signInToPlayGames)
        {
            var options = (OptionsScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(OptionsScreen));
            ScreenManager.Instance.ChangeScreen(options);
            Engine.Frames(2);
            options.LoginOnGooglePlayServices();
        }
        PersistentData.Instance.SetSingleplayer();
        PersistentData.Instance.SaveGameTypeAndNumberOfPlayers(GameTypeObject.GameType.LONG, 3);
        PersistentData.Instance.WillLoad = false;
        // A returning player 10 XP short of level 2.
        PlayerPrefs.SetInt(DatabaseConstants.EXPERIENCE, 90);
        SceneManager.LoadScene("02_Gameplay_Scene");
        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene", 100));
        ChooseHumanTerritory();
        Player human = GameManager.Instance.HumanPlayer;
        bool ok = Engine.RunUntil(() => GameManager.Instance.PlayerTurn == human && human.IsMyTurn && GameManager.Instance.ButtonEndTurn.activeSelf
            && ((GameObject)Get(GUIManager.Instance, "_buttonWorldResources")).activeSelf, 20000);
        Assert.True(ok);
        // The exchange die leaves the board after its result has shown.
        Engine.Frames(60);
        return human;
    }

    /// <summary>
    /// The human's part of the match start, once the choose screen waits for him: a tap on a free
    /// territory, its select button, then closing the business card and the challenge card it deals.
    /// </summary>
    internal static Territory ChooseHumanTerritory(int maxFrames = 3000)
    {
        var choose = (ChooseTerritoryScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(ChooseTerritoryScreen));
        Assert.True(Engine.RunUntil(() => choose.gameObject.activeSelf && Get(choose, "playerSelectTerritory") is Player p && p && !p.IsCPU, maxFrames));
        return PickFreeTerritory();
    }

    /// <summary>A tap on a free territory, its select button, then closing the cards it deals.</summary>
    internal static Territory PickFreeTerritory()
    {
        Territory free = GameManager.Instance.GameMap.TerritoryList.First(t => !t.HaveOwner);
        GameManager.Instance.SelectTerritory(free);
        free.OnTouch();
        ((ChooseTerritoryScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(ChooseTerritoryScreen))).SelectTerritory();
        Engine.Frames(60);
        TerritoryCardScreen.Instance.SetChallengeValues();
        Engine.Frames(60);
        TerritoryCardScreen.Instance.HideCard();
        return free;
    }

    static void Call(object target, string method)
    {
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, null);
    }

    static GameObject WorldResourcesButton()
    {
        return (GameObject)Get(GUIManager.Instance, "_buttonWorldResources");
    }

    /// <summary>
    /// Taps an unowned territory (what the tap's hit calls), answers yes to the exchange popup and
    /// returns the exchange screen once it shows.
    /// </summary>
    static ExchangeScreen OpenExchange(Territory other)
    {
        GameManager.Instance.SelectTerritory(other);
        other.OnTouch();
        Call(GameManager.Instance.GameCamera, "ZoomIn");
        ExchangePopup popup = ExchangePopup.Instance;
        Assert.True(Engine.RunUntil(() => ((GameObject)Get(popup, "_popup")).activeSelf && !(bool)Get(popup, "_clicked"), 600));
        popup.Yes();
        ExchangeScreen screen = UnityEngine.Object.FindObjectOfType<ExchangeScreen>();
        Assert.True(Engine.RunUntil(() => ((GameObject)Get(screen, "_panel")).activeSelf, 600));
        return screen;
    }

    /// <summary>A finger's drag of a trade control's "Offer" or "Ask" icon onto the other one.</summary>
    static void Drag(Component control, string icon)
    {
        var drag = control.transform.Find(icon).GetComponent<DragOfferResource>();
        var data = new UnityEngine.EventSystems.PointerEventData(null) { position = ((Transform)Get(drag, "_dropContainer")).position };
        drag.OnBeginDrag(data);
        drag.OnDrag(data);
        drag.OnEndDrag(data);
        Engine.Frames(10);
    }

    static int Stock(Territory t, string resource)
    {
        return t.Resources.First(r => r.R.N == resource).Q;
    }

    [Fact]
    public void ExchangingWithAnUnownedTerritoryTradesStocksAndTalentAtTheDieRate()
    {
        Player human = StartMatch();
        int errors = Engine.Errors.Count;
        Territory mine = human.MyTerritory;
        Territory other = GameManager.Instance.GameMap.TerritoryList.First(t => !t.HaveOwner);
        ExchangeScreen screen = OpenExchange(other);
        var controllers = (CustomOfferController[])Get(screen, "_resourceControllers");
        var talent = (CustomOfferController)Get(screen, "_playerTalent");
        int rate = GameManager.Instance.ExchangeValue;
        string asked = controllers[1].resource.N;
        string given = controllers[0].resource.N;
        int[] before = { Stock(mine, asked), Stock(other, asked), Stock(mine, given), Stock(other, given), Stock(other, "Talent"), human.Talent };

        // Asking 10 and giving nothing breaks the balance rule: the popup tells the gap.
        Drag(controllers[1], "Ask");
        screen.Deal();
        Assert.Contains(LanguageManager.LoadText("Popup", "ExchangeOfferMore").Replace("{0}", (10 * rate).ToString()),
            PopUpManager.Instance.GetComponentsInChildren<UnityEngine.UI.Text>(true).Select(t => t.text));
        Assert.Equal(before[0], Stock(mine, asked));

        // Giving 10 talent and 10 of another resource per step of the rate balances it.
        Drag(talent, "Offer");
        for (int i = 1; i < rate; i++)
        {
            Drag(controllers[0], "Offer");
        }
        screen.Deal();
        // The territory panel shows the new stock as soon as it changes.
        Assert.Equal((before[0] + 10).ToString(), ((UnityEngine.UI.Text)Get(TerritoryPanel.Instance, "_knowledgeText")).text);
        Assert.True(Engine.RunUntil(() => WorldResourcesButton().activeSelf, 2000));

        Assert.Equal(before[0] + 10, Stock(mine, asked));
        Assert.Equal(before[1] - 10, Stock(other, asked));
        Assert.Equal(before[2] - 10 * (rate - 1), Stock(mine, given));
        Assert.Equal(before[3] + 10 * (rate - 1), Stock(other, given));
        Assert.Equal(before[4] + 10, Stock(other, "Talent"));
        Assert.Equal(before[5] - 10, human.Talent);
        Assert.Empty(Engine.Errors.Skip(errors));
    }

    [Fact]
    public void AnExchangeOfNothingGivesTheTurnItsButtonsBack()
    {
        Player human = StartMatch();
        int errors = Engine.Errors.Count;
        Territory other = GameManager.Instance.GameMap.TerritoryList.First(t => !t.HaveOwner);
        ExchangeScreen screen = OpenExchange(other);

        screen.Deal();

        // Back within a second, while the turn is still the human's.
        Assert.True(Engine.RunUntil(() => WorldResourcesButton().activeSelf, 20));
        Assert.Same(human, GameManager.Instance.PlayerTurn);
        Assert.Empty(Engine.Errors.Skip(errors));
    }

    [Fact]
    public void CompletingABusinessPaysOwnerAndPartnerByTheDiceMovesToANewTerritoryCardAndLevelAndPostsTheScore()
    {
        Player human = StartMatch(signInToPlayGames: true);
        UnityEngine.SocialPlatforms.Local.ReportedScores.Clear();
        int errors = Engine.Errors.Count;
        Player cpu = GameManager.Instance.PlayersListOffline.First(p => p.IsCPU);
        BusinessCard card = human.MyBusinessCard;
        Territory first = human.MyTerritory;
        // Earlier trades gave the CPU a 20% entrepreneur share and 30% investor share and filled
        // the territory with what the card needs.
        card.AddPartner(cpu, 20, 30);
        foreach (TerritoryResource need in card.RequiredResources)
        {
            first.Resources.First(r => r.R.N == need.R.N).Q = need.ValueToFinishBusiness;
        }
        // The insight card that will be picked rewards every territory.
        var insights = (System.Collections.Generic.List<BaseCard>)Get(GameManager.Instance.InsightDeck, "_shuffledDeck");
        if (insights.Count == 0)
        {
            GameManager.Instance.InsightDeck.Shuffle();
        }
        BaseCard world = insights.First(c => ((InsightCard)c).RewardType == InsightCard.InsightTypeReward.ALLTERRITORIES);
        insights.Remove(world);
        insights.Insert(0, world);
        int humanTalent = human.Talent;
        int cpuTalent = cpu.Talent;
        int gold = (int)Get(human, "_gold");
        int level = human.Level;

        GameManager.Instance.EndTurn();

        var choose = (ChooseTerritoryScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(ChooseTerritoryScreen));
        Assert.True(Engine.RunUntil(() => choose.gameObject.activeSelf && (Player)Get(choose, "playerSelectTerritory") == human, 20000));
        Assert.DoesNotContain("not found", ((UnityEngine.UI.Text)Get(MentorManager.Instance, "_tipText")).text);
        // The two dice paid the owner and the partner their shares.
        int entrepreneur = card.EntrepreneurRewardMultiply * card.EntrepreneurValue;
        int investor = card.InvestorRewardMultiply * card.InvestorValue;
        Assert.Equal(humanTalent + entrepreneur * 80 / 100 + investor * 70 / 100 + BonusOf(human, card), human.Talent);
        Assert.Equal(cpuTalent + entrepreneur * 20 / 100 + investor * 30 / 100, cpu.Talent);
        Assert.Contains(card, first.FinishedBusinessHereOffline);
        // The platform's leaderboard got the player's first completed business.
        Assert.Contains(new System.Collections.Generic.KeyValuePair<string, long>("LEADERBOARD_BUSINESS_COMPLETED_ID", 1),
            UnityEngine.SocialPlatforms.Local.ReportedScores);

        Territory next = GameManager.Instance.GameMap.TerritoryList.First(t => !t.HaveOwner && t != first);
        GameManager.Instance.SelectTerritory(next);
        choose.SelectTerritory();
        Engine.Frames(60);
        TerritoryCardScreen.Instance.SetChallengeValues();
        Engine.Frames(60);
        TerritoryCardScreen.Instance.HideCard();

        // 90 XP saved plus 160 + 70 for the shares kept covers the next two thresholds (100, 200).
        Assert.True(Engine.RunUntil(() => human.Level == level + 2 && (int)Get(human, "_gold") > gold, 3000));
        Assert.Equal(next, human.MyTerritory);
        Assert.False(first.HaveOwner);
        Assert.NotSame(card, human.MyBusinessCard);
        Assert.Equal(gold + PersistentData.Instance.XpValues.GoldOnLevelUp, (int)Get(human, "_gold"));
        Assert.Empty(Engine.Errors.Skip(errors));
    }

    /// <summary>
    /// A CPU whose business the end of the human's turn completes: its popups (completed, the two
    /// dice) answered, it leaves its territory for a free one with a new card, and the turn passes.
    /// </summary>
    [Fact]
    public void ACpuThatCompletesABusinessMovesToANewTerritoryAndThePlayGoesOn()
    {
        StartMatch();
        int errors = Engine.Errors.Count;
        Player cpu = GameManager.Instance.PlayersListOffline.First(p => p.IsCPU);
        BusinessCard card = cpu.MyBusinessCard;
        Territory first = cpu.MyTerritory;
        // Earlier trades filled the CPU's territory with what its card needs.
        foreach (TerritoryResource need in card.RequiredResources)
        {
            first.Resources.First(r => r.R.N == need.R.N).Q = need.ValueToFinishBusiness;
        }

        GameManager.Instance.EndTurn();

        var popup = (PopUp)Get(PopUpManager.Instance, "genericPopUp");
        var ok = (UnityEngine.UI.Button)Get(popup, "buttonOk");
        Assert.True(Engine.RunUntil(() =>
        {
            if (popup.gameObject.activeSelf && !(bool)Get(popup, "clicked"))
            {
                ok.onClick.Invoke();
            }
            return cpu.MyTerritory != first;
        }, 3000));
        Assert.True(Engine.RunUntil(() => GameManager.Instance.PlayerTurn == cpu, 3000));
        Assert.Contains(card, cpu.CompletedBusiness);
        Assert.Contains(card, first.FinishedBusinessHereOffline);
        Assert.False(first.HaveOwner);
        Assert.Same(cpu, cpu.MyTerritory.TerrytoryOwner);
        Assert.NotSame(card, cpu.MyBusinessCard);
        Assert.Empty(Engine.Errors.Skip(errors));
    }

    static int BonusOf(Player p, BusinessCard card)
    {
        switch (card.CompletedState)
        {
            case CompletedState.Made_Sustainable: return 200;
            case CompletedState.Keep_Sustainable: return 100;
            case CompletedState.Made_Unsustainable: return -100;
            default: return 0;
        }
    }
}
