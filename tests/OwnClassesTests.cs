/*
 * Checks the game's shared helpers: the bonus arithmetic, the round count of a short game, and
 * that a mentor tip runs its callback only after its time has run out, once the main scene is
 * loaded.
 */
using System;
using ProjectParadise;
using UnityEngine;
using Xunit;

/// <summary>The rules that the game's own shared classes carry.</summary>
public class OwnClassesTests
{
    [Fact]
    public void BonusIsTheHoldersShareAndTheLengthSetsTheRounds()
    {
        // A 50 share of 300 gives 150, which is half the value.
        Assert.Equal(150, Utils.GetBonusValue(300, 50));
        Assert.Equal(33, Utils.GetBonusValue(5, 20, 33));
        Assert.Equal(3, Utils.GetGameMaxRounds(GameTypeObject.GameType.SHORT));
    }

    [Fact]
    public void AMentorTipClosesAfterItsTimeAndRunsItsCallback()
    {
        TestScenes.Launch(playedTutorial: true);
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        bool closed = false;

        // The tip lasts 2 seconds, so the checks at 1.5 and 2.5 seconds fall on either side of
        // that time.
        MentorManager.Instance.OpenMentorTip("tip", 2f, () => closed = true, MentorType.HELP);
        float opened = Time.time;
        Engine.RunUntil(() => Time.time > opened + 1.5f, 1000);
        Assert.False(closed);
        Engine.RunUntil(() => Time.time > opened + 2.5f, 1000);
        Assert.True(closed);
    }
}
