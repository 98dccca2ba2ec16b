using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProjectParadise;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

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
    /// The human's part of the match start: a tap on a free territory, its select button, then
    /// closing the business card and the challenge card it deals.
    /// </summary>
    static Territory ChooseHumanTerritory()
    {
        var choose = (ChooseTerritoryScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(ChooseTerritoryScreen));
        FieldInfo choosing = typeof(ChooseTerritoryScreen).GetField("playerSelectTerritory", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.True(Engine.RunUntil(() => choose.gameObject.activeSelf && choosing.GetValue(choose) is Player p && p && !p.IsCPU, 3000));
        Territory free = GameManager.Instance.GameMap.TerritoryList.First(t => !t.HaveOwner);
        GameManager.Instance.SelectTerritory(free);
        free.OnTouch();
        choose.SelectTerritory();
        Engine.Frames(30);
        TerritoryCardScreen.Instance.SetChallengeValues();
        Engine.Frames(30);
        TerritoryCardScreen.Instance.HideCard();
        return free;
    }

    /// <summary>
    /// Set-up, match start, turn cycle, exchange die, CPU turns and the end ranking in one run:
    /// the only input after the territory choice is the turn timer. A SHORT choice that a shown
    /// step reset to MEDIUM (FAULTS 5) fails the length and round checks.
    /// </summary>
    [Fact]
    public void AShortMatchFromTheMainMenuEndsOnTheRankingByTotalPoints()
    {
        SetUpGameFromMainMenu(2, GameTypeObject.GameType.SHORT);
        Assert.Equal(GameTypeObject.GameType.SHORT, PersistentData.Instance.ChosenGameType);
        Assert.Equal("Deed", PersistentData.Instance.RoomName.Substring(0, 4));

        Territory home = ChooseHumanTerritory();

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

    static string Label(SlotRankingTalent slot, string field)
    {
        return ((Text)typeof(SlotRankingTalent).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(slot)).text;
    }
}
