using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProjectParadise;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TelvaVik;
using Xunit;
using static Host.SceneKit;

/// <summary>A single-player match against CPU players, from the main menu to the end ranking.</summary>
public class MatchTests
{
    /// <summary>
    /// The main menu's single-player set-up: the game mode screen's two steps (opponents, room
    /// name, length) and the avatar screen, which loads the gameplay scene with those choices.
    /// </summary>
    static void SetUpGameFromMainMenu(int opponents, GameTypeObject.GameType length)
    {
        TestScenes.Launch(playedTutorial: true);
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        Engine.Frames(30);
        ScreenManager screens = ScreenManager.Instance;
        var mode = (GameModeScreen)screens.GetScreenTypeOf(typeof(GameModeScreen));
        screens.ChangeScreen(mode);
        Engine.Frames(2);
        mode.SetPlayerNumber(opponents);
        mode.NextStep();
        Engine.Frames(2);
        Object.FindObjectsOfType<GameTypeObject>().First(t => t.MyGameType == length).SelectMe();
        mode.Confirm();
        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene", 100));
    }

    /// <summary>
    /// Set-up, match start, turn cycle, exchange die, CPU turns and the end ranking in one run:
    /// the only input after the territory choice is the turn timer. A SHORT choice that a shown
    /// step reset to MEDIUM fails the length and round checks.
    /// </summary>
    [Fact]
    public void AShortMatchFromTheMainMenuEndsOnTheRankingByTotalPoints()
    {
        SetUpGameFromMainMenu(2, GameTypeObject.GameType.SHORT);
        Assert.Equal(GameTypeObject.GameType.SHORT, PersistentData.Instance.ChosenGameType);
        Assert.Equal("Deed", PersistentData.Instance.RoomName.Substring(0, 4));

        Territory home = InsideMatchTests.ChooseHumanTerritory();

        // From here on only the turn timer moves the match.
        Assert.True(Engine.RunUntil(() => GameManager.Instance.GameEnded, 60000));
        GameManager manager = GameManager.Instance;
        List<Player> players = manager.PlayersListOffline;
        Assert.Equal(3, players.Count);
        Assert.Equal(2, players.Count(p => p.IsCPU));
        Assert.Same(manager.HumanPlayer, home.TerrytoryOwner);
        Assert.All(players, p => Assert.NotNull(p.MyTerritory));
        Assert.Equal(Utils.GetGameMaxRounds(GameTypeObject.GameType.SHORT), manager.RoundNumber);
        Assert.Equal(0, manager.TurnsLeft);

        // The ranking shows one slot per player, best total first, each with its points.
        Engine.Frames(5);
        RankingTalent ranking = RankingTalent.Instance;
        var slots = ranking.GetComponentsInChildren<SlotRankingTalent>(true).Where(s => s.gameObject.activeSelf).ToList();
        Assert.Equal(players.Count, slots.Count);
        List<Player> best = players.OrderByDescending(p => p.GetTotalPoints()).ToList();
        for (int i = 0; i < slots.Count; i++)
        {
            Assert.Equal(best[i].GetTotalPoints().ToString(), Label(slots[i], "_totalPoints"));
            Assert.Equal((i + 1) + "º", Label(slots[i], "numberPosition"));
            Assert.Equal(best[i].Name, Label(slots[i], "nameValue"));
        }
        Assert.True(ranking.transform.Find("RankTalentScreen").gameObject.activeSelf);

        // Continue doubles the round limit and plays on; leaving returns to the main menu.
        ranking.ContinueGame();
        Assert.False(manager.GameEnded);
        Assert.Equal(Utils.GetGameMaxRounds(GameTypeObject.GameType.SHORT), manager.TurnsLeft);
        Engine.Frames(100);
        ranking.ExitGame();
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene", 100));
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Set-up refusals: an empty room name keeps step 1 with a popup; a locked avatar, picked and
    /// confirmed, goes to the (unpaid) purchase and does not start the game.
    /// </summary>
    [Fact]
    public void AnEmptyRoomNameOrALockedAvatarDoesNotStartTheGame()
    {
        TestScenes.Launch(playedTutorial: true);
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        Engine.Frames(30);
        ScreenManager screens = ScreenManager.Instance;
        var mode = (GameModeScreen)screens.GetScreenTypeOf(typeof(GameModeScreen));
        screens.ChangeScreen(mode);
        Engine.Frames(2);
        mode.transform.Find("RoomNameField").GetComponent<InputField>().text = string.Empty;
        mode.NextStep();
        Assert.True(mode.transform.Find("Step1").gameObject.activeSelf);
        Assert.False(mode.transform.Find("Step2").gameObject.activeSelf);
        Assert.True(PopUpManager.Instance.transform.Find("GenericPopUp").gameObject.activeSelf);

        var avatarScreen = (AvatarChoseScreen)screens.GetScreenTypeOf(typeof(AvatarChoseScreen));
        screens.ChangeScreen(avatarScreen);
        Engine.Frames(2);
        ProjectParadise.Avatar locked = avatarScreen.GetComponentsInChildren<ProjectParadise.Avatar>(true).First(a => a.SKU == "c12");
        locked.PurchaseItem();
        avatarScreen.BorinPopUp();
        Engine.Frames(30);
        Assert.Equal("01_Main_Scene", SceneManager.GetActiveScene().name);
        Assert.False(locked.isOpened);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Match start: the turn and talent screen (turn 6, talent 300), then the turn order with one
    /// slot per player, then the territory choice in that order: the human's pick deals a
    /// business and a challenge card, each CPU takes another free territory and draws its cards.
    /// </summary>
    [Fact]
    public void TheMatchStartShowsTheTurnOrderAndGivesEachPlayerHisOwnTerritoryAndCards()
    {
        SetUpGameFromMainMenu(2, GameTypeObject.GameType.SHORT);
        var talentScreen = (TurnTalentScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(TurnTalentScreen));
        Assert.True(Engine.RunUntil(() => talentScreen.valueTalent > 0, 100));
        Assert.True(talentScreen.gameObject.activeSelf);
        Assert.Equal(6, talentScreen.valueTurn);
        Assert.Equal(300, talentScreen.valueTalent);
        Assert.Equal(PersistentData.Instance.AvatarName, talentScreen.PlayerName);

        // The turn order: the human and the two CPUs, highest turn first, each with his talent.
        var rank = (RankTurnScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(RankTurnScreen));
        var grid = (Transform)Get(rank, "gridTransform");
        Assert.True(Engine.RunUntil(() => rank.gameObject.activeSelf && grid.childCount == 3, 400));
        Assert.False(talentScreen.gameObject.activeSelf);
        List<Player> order = ServerSideManager.Instance.listPlayers;
        Assert.Equal(new[] { false, true, true }, order.Select(p => p.IsCPU));
        for (int i = 0; i < 3; i++)
        {
            Slot slot = grid.GetChild(i).GetComponent<Slot>();
            Assert.Equal(order[i].Name, slot.nameValue.text);
            Assert.Equal((i + 1).ToString(), slot.numberPosition.text);
            Assert.Equal("6", slot.turnValue.text);
            Assert.Equal("300", slot.talentValue.text);
        }
        Assert.Equal(3, order.Select(p => p.Color).Distinct().Count());

        // The human picks first; his pick deals his cards.
        Territory home = InsideMatchTests.ChooseHumanTerritory();
        Player human = order[0];
        Assert.Same(home, human.MyTerritory);
        Assert.Same(human, home.TerrytoryOwner);
        Assert.NotNull(human.MyBusinessCard);
        Assert.NotNull(human.MyChallengeCard);

        // Then each CPU in turn, and the first turn goes to the first in the order.
        Assert.True(Engine.RunUntil(() => GameManager.Instance.PlayerTurn != null, 1000));
        Assert.Same(human, GameManager.Instance.PlayerTurn);
        Assert.Equal(order, GameManager.Instance.PlayersListOffline);
        Assert.Equal(3, order.Select(p => p.MyTerritory).Distinct().Count());
        Assert.All(order, p => Assert.Same(p, p.MyTerritory.TerrytoryOwner));
        Assert.Equal(9, GameManager.Instance.GameMap.TerritoryList.Count(t => !t.HaveOwner));
        // Each CPU draws a business card of its own (CPUs hold no challenge card).
        Assert.Equal(3, order.Where(p => p.MyBusinessCard != null).Select(p => p.MyBusinessCard.Id).Distinct().Count());
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The turn cycle: the end-turn button, pressed at the end of the human's two minutes, ends
    /// his turn at once and the next player's turn screen names that CPU; a CPU turn ends when its
    /// own two-minute timer runs out; after the last player the round counts up and the human
    /// plays again.
    /// </summary>
    [Fact]
    public void TheEndTurnButtonOrTheTimerPassesTheTurnAndAFullCycleCountsARound()
    {
        SetUpGameFromMainMenu(2, GameTypeObject.GameType.SHORT);
        InsideMatchTests.ChooseHumanTerritory();
        GameManager manager = GameManager.Instance;
        Player human = manager.HumanPlayer;
        Assert.True(Engine.RunUntil(() => manager.PlayerTurn == human && manager.ButtonEndTurn.activeSelf, 2000));
        Assert.Equal(0, manager.RoundNumber);
        Text roundLabel = TurnInfoLabel();
        Assert.Equal("1/3", roundLabel.text);

        // The end-turn button first shows the mentor's end-turn tip; closing it passes the turn.
        // Pressed with under 2 s left, what is left does not shorten the next turn.
        Assert.True(Engine.RunUntil(() => (float)Get(manager, "_turnTime") is float left && left > 0f && left < 1.5f, 3000));
        manager.EndTurn();
        Assert.False(manager.ButtonEndTurn.activeSelf);
        var closeTip = (Button)Get(MentorManager.Instance, "_closeButton");
        Assert.True(((GameObject)Get(MentorManager.Instance, "_tip")).activeSelf);
        Assert.DoesNotContain("not found", ((Text)Get(MentorManager.Instance, "_tipText")).text);
        closeTip.onClick.Invoke();
        Player first = manager.PlayersListOffline[1];
        Assert.Same(first, manager.PlayerTurn);
        var turnText = (Text)Get(PlayerTurnScreen.Instance, "_turn");
        Assert.Equal(string.Format(LanguageManager.LoadText("Gameplay", "PlayerTurn"), first.Name), turnText.text);

        // A CPU turn lasts the two minutes of the timer, then the next CPU plays.
        float start = Time.time;
        Player second = manager.PlayersListOffline[2];
        Assert.True(Engine.RunUntil(() => manager.PlayerTurn == second, 4000));
        Assert.InRange(Time.time - start, 120f, 130f);
        Assert.Equal(0, manager.RoundNumber);

        Assert.True(Engine.RunUntil(() => manager.PlayerTurn == human, 4000));
        Assert.Equal(1, manager.RoundNumber);
        Assert.Equal("2/3", roundLabel.text);
        Assert.Equal(LanguageManager.LoadText("Gameplay", "Yourturn"), turnText.text);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The exchange die at the start of the human's turn with one re-roll item saved: the roll
    /// offers the item, using it spends it in PlayerPrefs and rolls again; with none left the
    /// second roll only asks for an OK and its value becomes the turn's exchange rate. The roll
    /// popup left alone rolls by itself after 20 s; a turn's own 20 s do not reach the next one's.
    /// </summary>
    [Fact]
    public void AReRollSpendsTheSavedItemAndWithNoneLeftTheRollStands()
    {
        SetUpGameFromMainMenu(2, GameTypeObject.GameType.SHORT);
        PlayerPrefs.SetInt(DatabaseConstants.DICE_AGAIN, 1);
        InsideMatchTests.ChooseHumanTerritory();
        GameManager manager = GameManager.Instance;
        PopUp popup = PopUpManager.Instance.GetComponentsInChildren<PopUp>(true).First(p => p.name == "GenericPopUp");
        var message = (Text)Get(popup, "messagePopUp");
        string rollText = LanguageManager.LoadText("Popup", "RollExchangeDice");
        Assert.True(Engine.RunUntil(() => manager.PlayerTurn == manager.HumanPlayer && popup.gameObject.activeSelf && message.text == rollText, 2000));
        float asked = Time.time;

        DiceExchangeScreen exchange = DiceExchangeScreen.Instance;
        var screen = (GameObject)Get(exchange, "_screen");
        Press(popup, "Ok");
        Assert.True(Engine.RunUntil(() => screen.activeSelf, 600));
        int firstRoll = manager.ExchangeValue;
        Assert.InRange(firstRoll, 1, 6);
        Assert.Equal("x1", ((Text)Get(exchange, "_textItemQty")).text);
        Assert.Equal("x" + firstRoll, ((Text)Get(exchange, "_textDiceValue")).text);

        exchange.UseItem();
        Assert.Equal(0, PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN));
        string lastRollText = LanguageManager.LoadText("Gameplay", "PopupExtraExchange");
        Assert.True(Engine.RunUntil(() => popup.gameObject.activeSelf && message.text == lastRollText, 600));
        Assert.False(screen.activeSelf);
        int secondRoll = manager.ExchangeValue;
        Assert.InRange(secondRoll, 1, 6);

        Press(popup, "Ok");
        var label = (Text)Get(manager, "_exchangeLabel");
        Assert.True(Engine.RunUntil(() => label.text == "x" + secondRoll && manager.ButtonEndTurn.activeSelf, 600));
        Assert.Equal(secondRoll, manager.ExchangeValue);
        Assert.Equal(0, PlayerPrefs.GetInt(DatabaseConstants.DICE_AGAIN));
        Assert.False(screen.activeSelf);

        // The next turns go by quickly (the human answers each CPU's turn with no offer): the roll
        // popup of his next turn opens within the 20 s of this one's, and waits its own 20 s.
        manager.EndTurn();
        ((Button)Get(MentorManager.Instance, "_closeButton")).onClick.Invoke();
        Player answered = null;
        Assert.True(Engine.RunUntil(() =>
        {
            Player turn = manager.PlayerTurn;
            if (turn.IsCPU && turn != answered && Offers(turn).Count == 1)
            {
                answered = turn;
                manager.HumanPlayer.MakeNoOffer();
            }
            return turn == manager.HumanPlayer && popup.gameObject.activeSelf && message.text == rollText;
        }, 400));
        float nextRoll = Time.time;
        Assert.InRange(nextRoll - asked, 0f, 20f);
        Assert.True(Engine.RunUntil(() => !popup.gameObject.activeSelf, 600));
        Assert.InRange(Time.time - nextRoll, 19.9f, 20.1f);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// A SHORT match of the human and two CPUs, at the human's first turn once both CPUs' offers
    /// have reached him.
    /// </summary>
    static void AtTheHumansFirstTurnWithBothCpuOffers()
    {
        SetUpGameFromMainMenu(2, GameTypeObject.GameType.SHORT);
        InsideMatchTests.ChooseHumanTerritory();
        GameManager manager = GameManager.Instance;
        Assert.True(Engine.RunUntil(() => manager.PlayerTurn == manager.HumanPlayer && Offers(manager.HumanPlayer).Count == 2, 3000));
    }

    /// <summary>
    /// CPU players through the LanteNo messages: at the turn change each CPU that has less than
    /// the human in three resources turns to its bad mood; on a CPU's turn the other CPU offers
    /// what that CPU's business needs and, in the bad mood, asks 20-30 investor percent per
    /// resource; the CPU judges once every other player answered (here the human, with an offer
    /// for what it does not hold, which it cannot take even at the human's low level), rejects
    /// both, the other CPU's for asking above its bad-mood limit of 35 percent, and its turn ends
    /// as soon as the human has closed the popup that tells him of the rejection.
    /// </summary>
    [Fact]
    public void ACpuInItsBadMoodRejectsAnOfferAboveItsLimitAndEndsItsTurnOnceEveryoneAnswered()
    {
        AtTheHumansFirstTurnWithBothCpuOffers();
        GameManager manager = GameManager.Instance;
        Player human = manager.HumanPlayer;
        Player first = manager.PlayersListOffline[1];
        Player second = manager.PlayersListOffline[2];

        // Before the turn passes, the human holds more of the three resources his business does
        // not need than either CPU; the first CPU holds nothing and the second one just enough of
        // what the first one's business needs.
        manager.EndTurn();
        List<string> humanNeeds = human.MyBusinessCard.RequiredResources.Select(r => r.R.N).ToList();
        List<TerritoryResource> firstNeeds = first.MyBusinessCard.RequiredResources;
        foreach (TerritoryResource r in human.MyTerritory.Resources.Where(r => !humanNeeds.Contains(r.R.N)))
        {
            r.Q = 1900;
        }
        first.MyTerritory.Resources.ForEach(r => r.Q = 0);
        foreach (TerritoryResource r in second.MyTerritory.Resources)
        {
            TerritoryResource need = firstNeeds.FirstOrDefault(n => n.R.N == r.R.N);
            if (need != null)
            {
                r.Q = need.ValueToFinishBusiness + 1;
            }
            else if (!humanNeeds.Contains(r.R.N))
            {
                r.Q = 0;
            }
        }
        int[] secondStock = second.MyTerritory.Resources.Select(r => r.Q).ToArray();
        ((Button)Get(MentorManager.Instance, "_closeButton")).onClick.Invoke();
        Assert.Same(first, manager.PlayerTurn);
        Assert.IsType<PlayerCPUBadState>(first.FSM.CurrentState);
        Assert.IsType<PlayerCPUBadState>(second.FSM.CurrentState);

        // On the first CPU's turn the second one offers what the first one's business needs.
        Assert.True(Engine.RunUntil(() => Offers(first).Count == 1, 200));
        List<Offer> firstOffers = Offers(first);
        float turnStart = Time.time;
        Offer offer = firstOffers[0];
        Assert.Same(second, offer.FromPlayer);
        Assert.Equal(firstNeeds.Take(2).Select(n => n.R.N + ":" + n.TotalRequired).OrderBy(x => x), offer.ResourcesOffered.Select(r => r.R.N + ":" + r.Q).OrderBy(x => x));
        Assert.Empty(offer.ResourcesAsked);
        int extra = offer.ResourcesOffered.Count;
        Assert.Contains(offer.InvestorPercentAsked, new[] { 20 * extra, 30 * extra });
        Assert.Contains(offer.EntrepreneurPercentAsked, new[] { 0, 10 * extra, 20 * extra });

        // The human's answer completes the answers: both offers are rejected, and the turn passes
        // once the human has closed the popup that tells him so.
        var refused = new Offer(human, first);
        refused.ResourcesAsked.Add(new TerritoryResource(firstNeeds[0].R, 10));
        refused.TalentOffered = 10;
        first.ReceiveOffer(refused);
        PopUp popup = PopUpManager.Instance.GetComponentsInChildren<PopUp>(true).First(p => p.name == "GenericPopUp");
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal(string.Format(LanguageManager.LoadText("Popup", "OfferRejected"), first.NameColored), ((Text)Get(popup, "messagePopUp")).text);
        Engine.Frames(40);
        Assert.Same(first, manager.PlayerTurn);
        Assert.True(popup.gameObject.activeSelf);
        Press(popup, "Ok");
        Assert.True(Engine.RunUntil(() => manager.PlayerTurn == second, 600));
        Assert.True(Time.time - turnStart < 60f);
        Assert.Empty(firstOffers);
        Assert.All(first.MyTerritory.Resources, r => Assert.Equal(0, r.Q));
        Assert.Equal(secondStock, second.MyTerritory.Resources.Select(r => r.Q).ToArray());
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// CPUs that the human outdoes in fewer than three resources at the turn change keep their
    /// good mood: the other CPU offers what the first one's business needs for 10 or 20 investor
    /// percent per resource and no entrepreneur share, and the first accepts 40 percent, above
    /// the bad mood's limit of 35 and within the good mood's 50, taking the resources and the
    /// sender as an investor.
    /// </summary>
    [Fact]
    public void ACpuInItsGoodMoodAcceptsAnOfferAboveTheBadMoodLimit()
    {
        AtTheHumansFirstTurnWithBothCpuOffers();
        GameManager manager = GameManager.Instance;
        Player human = manager.HumanPlayer;
        Player first = manager.PlayersListOffline[1];
        Player second = manager.PlayersListOffline[2];

        // Before the turn passes, the human and the first CPU hold nothing; the second CPU holds
        // what the first one's business needs and one more of each.
        manager.EndTurn();
        List<TerritoryResource> firstNeeds = first.MyBusinessCard.RequiredResources;
        human.MyTerritory.Resources.ForEach(r => r.Q = 0);
        first.MyTerritory.Resources.ForEach(r => r.Q = 0);
        foreach (TerritoryResource need in firstNeeds)
        {
            second.MyTerritory.Resources.First(r => r.R.N == need.R.N).Q = need.ValueToFinishBusiness + 1;
        }
        // A seed under which the second CPU draws the higher of its two rates, 20 per resource.
        UnityEngine.Random.InitState(2);
        ((Button)Get(MentorManager.Instance, "_closeButton")).onClick.Invoke();
        Assert.Same(first, manager.PlayerTurn);
        Assert.IsType<PlayerCPUGoodState>(first.FSM.CurrentState);

        Assert.True(Engine.RunUntil(() => Offers(first).Count == 1, 200));
        Offer offer = Offers(first)[0];
        Assert.Same(second, offer.FromPlayer);
        Assert.Equal(40, offer.InvestorPercentAsked);
        Assert.Equal(0, offer.EntrepreneurPercentAsked);

        human.MakeNoOffer();
        Assert.True(Engine.RunUntil(() => first.MyBusinessCard.Partners.Any(p => p.Partner == second), 600));
        Assert.Equal(40, first.MyBusinessCard.Partners.First(p => p.Partner == second).InvestorPercentage);
        foreach (TerritoryResource given in offer.ResourcesOffered)
        {
            Assert.Equal(given.Q, first.MyTerritory.Resources.First(r => r.R.N == given.R.N).Q);
        }
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// End of game: the ranking counts completed business and challenge cards (100 each), talent
    /// and 10% per sustainable territory, lists every player once, highest first, tied players
    /// at consecutive places; left alone for a minute it continues the game with the round limit
    /// doubled.
    /// </summary>
    [Fact]
    public void TheRankingCountsCompletedCardsAndSustainableTerritoriesAndContinuesByItselfAfterAMinute()
    {
        SetUpGameFromMainMenu(2, GameTypeObject.GameType.SHORT);
        InsideMatchTests.ChooseHumanTerritory();
        GameManager manager = GameManager.Instance;
        Player human = manager.HumanPlayer;
        Assert.True(Engine.RunUntil(() => manager.PlayerTurn == human && manager.ButtonEndTurn.activeSelf, 3000));
        Player first = manager.PlayersListOffline[1];
        Player second = manager.PlayersListOffline[2];

        // What the players gained earlier in the match: the human (500 + 10%) ties with the
        // first CPU's talent; the second CPU's two businesses rank it ahead of both.
        Gained(human, 300, 1, 1, 1);
        Gained(first, 550, 0, 0, 0);
        Gained(second, 500, 2, 0, 0);

        float step = Engine.FrameStep;
        try
        {
            // Only the turn timer moves the match to its end; coarser frames keep the test short.
            Engine.FrameStep = 0.5f;
            Assert.True(Engine.RunUntil(() => manager.GameEnded, 3000));
            Engine.Frames(2);
            var slots = RankingTalent.Instance.GetComponentsInChildren<SlotRankingTalent>(true).Where(s => s.gameObject.activeSelf).ToList();
            Assert.Equal(new[] { "700", "550", "550" }, slots.Select(s => Label(s, "_totalPoints")));
            Assert.Equal(new[] { "1º", "2º", "3º" }, slots.Select(s => Label(s, "numberPosition")));
            Assert.Equal(second.Name, Label(slots[0], "nameValue"));
            Assert.Equal(new[] { human.Name, first.Name }.OrderBy(n => n), slots.Skip(1).Select(s => Label(s, "nameValue")).OrderBy(n => n));

            // Nobody answers the ranking for a minute: the game goes on to round 6.
            GameObject rankScreen = RankingTalent.Instance.transform.Find("RankTalentScreen").gameObject;
            Assert.True(rankScreen.activeSelf);
            Engine.Frames(110);
            Assert.True(manager.GameEnded);
            Assert.True(Engine.RunUntil(() => !manager.GameEnded, 20));
            Assert.False(rankScreen.activeSelf);
            Assert.Equal(3, manager.TurnsLeft);
            Assert.Equal("4/6", TurnInfoLabel().text);
        }
        finally
        {
            Engine.FrameStep = step;
        }
        Assert.Empty(Engine.Errors);
    }

    /// <summary>Talent, completed business and challenge cards and sustainable territories won so far.</summary>
    static void Gained(Player player, int talent, int businesses, int challenges, int sustainable)
    {
        typeof(Player).GetField("_talent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(player, talent);
        for (int i = 0; i < businesses; i++)
        {
            player.CompletedBusiness.Add(ScriptableObject.CreateInstance<BusinessCard>());
        }
        for (int i = 0; i < challenges; i++)
        {
            player.CompletedChallenges.Add(ScriptableObject.CreateInstance<ChallengeCard>());
        }
        typeof(Player).GetField("_sustainableTerritories", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(player, sustainable);
    }

    /// <summary>What a popup button's press calls (the prefab wires the button to it).</summary>
    static void Press(PopUp popup, string handler)
    {
        typeof(PopUp).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(popup, null);
    }

    static List<Offer> Offers(Player player)
    {
        return (List<Offer>)Get(player, "_receivedOffers") ?? new List<Offer>();
    }

    static Text TurnInfoLabel()
    {
        return ((PlayerInfoScreen)Get(GUIManager.Instance, "_playerInfoScreen")).turnInfoLabel;
    }

    static string Label(SlotRankingTalent slot, string field)
    {
        return ((Text)Get(slot, field)).text;
    }
}
