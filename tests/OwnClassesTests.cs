using System;
using System.Collections.Generic;
using ProjectParadise;
using UnityEngine;
using Xunit;
using Screen = ProjectParadise.Screen;

/// <summary>The rules that the game's own shared classes carry.</summary>
public class OwnClassesTests
{
    [Fact]
    public void BonusIsTheHoldersShareAndTheLengthSetsTheRounds()
    {
        Assert.Equal(150, Utils.GetBonusValue(300, 50));
        Assert.Equal(33, Utils.GetBonusValue(5, 20, 33));
        Assert.Equal(3, Utils.GetGameMaxRounds(GameTypeObject.GameType.SHORT));
        Assert.Equal(9, Utils.GetGameMaxRounds(GameTypeObject.GameType.MEDIUM));
        Assert.Equal(24, Utils.GetGameMaxRounds(GameTypeObject.GameType.LONG));
    }

    [Fact]
    public void OffersAndLogsComeBackFromTheirSerializedForm()
    {
        TestScenes.ResetEngine();
        WorldResource people = ScriptableObject.CreateInstance<WorldResource>();
        people.N = "People";
        var offer = new OfferOnline(1, 2);
        offer.Fp.R.Add(new TerritoryResource(people, 40));
        offer.Tp.Ep = 25;
        var log = new LogData("Gameplay/BusinessCompleted", 7, "Ana");

        OfferOnline offerBack = Utils.DeserializeClass<OfferOnline>(Utils.SerializeClass(offer));
        LogData logBack = Utils.DeserializeClass<LogData>(Utils.SerializeClass(log));

        Assert.Equal(1, offerBack.FromPlayerId);
        Assert.Equal(2, offerBack.ToPlayerId);
        Assert.Equal("People", offerBack.Fp.R[0].R.N);
        Assert.Equal(40, offerBack.Fp.R[0].Q);
        Assert.Equal(25, offerBack.Tp.Ep);
        Assert.Equal("Gameplay/BusinessCompleted", logBack.MessagePathList[0]);
        Assert.Equal(new object[] { 7, "Ana" }, logBack.MessageParamList[0]);
    }

    [Fact]
    public void TheScreenManagerShowsOneScreenAtATime()
    {
        TestScenes.Launch(playedTutorial: true);
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        Engine.Frames(5);
        ScreenManager manager = ScreenManager.Instance;
        Screen initial = manager.GetScreenTypeOf(typeof(InitialScreen));
        Screen options = manager.GetScreenTypeOf(typeof(OptionsScreen));

        manager.ChangeScreen(options);
        Assert.True(options.gameObject.activeSelf);
        Assert.False(initial.gameObject.activeSelf);

        manager.CloseAll();
        Assert.False(options.gameObject.activeSelf);
    }

    [Fact]
    public void AMentorTipClosesAfterItsTimeAndRunsItsCallback()
    {
        TestScenes.Launch(playedTutorial: true);
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        bool closed = false;

        MentorManager.Instance.OpenMentorTip("tip", 2f, () => closed = true, MentorType.HELP);
        float opened = Time.time;
        Engine.RunUntil(() => Time.time > opened + 1.5f, 1000);
        Assert.False(closed);
        Engine.RunUntil(() => Time.time > opened + 2.5f, 1000);
        Assert.True(closed);
    }
}
