using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using ProjectParadise;
using TelvaVik;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static OnlineHelpers;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

/// <summary>
/// An online match through the Photon stand-in, from the waiting room to its end. Player 1 is the
/// game itself (its scenes and singletons); player 2 is a second Photon client of the same process
/// that sets the room and player properties and raises the events that the game's code would on
/// its side, with GameMultiplayerClient's keys (the engine holds one world, so a second game
/// cannot run).
/// </summary>
public class OnlineMatchTests : IDisposable
{
    readonly List<OtherPlayer> _others = new List<OtherPlayer>();

    public OnlineMatchTests()
    {
        BeFriends();
    }

    public void Dispose()
    {
        EndOthers(_others);
    }

    [Fact]
    public void TheWaitingRoomGivesTheAbsentLateJoinerATerritoryAndTheForceStartStartsTheMatchForBoth()
    {
        string room = WaitInOwnPublicRoom();
        RankTurnScreen rank = (RankTurnScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(RankTurnScreen));

        // The friend comes in late, rolls its dice and closes the game before choosing; its
        // time to choose ran out on the server long ago.
        lock (TestScenes.Server.Store)
        {
            TestScenes.Server.Store.Game(room).ChoosingSince[FriendId] = DateTime.UtcNow.AddHours(-1);
        }
        OtherPlayer friend = Other(FriendId, FriendName);
        friend.JoinAndRoll(room);
        friend.Leave();

        // The game (the lowest id online) chooses a territory for the absent friend.
        Assert.True(Engine.RunUntil(() => GameMultiplayerClient.Instance.GetPlayerTerritory(2) != null, 600), Log());
        List<ChooseTerritoryTimeout> timeouts = Field<List<ChooseTerritoryTimeout>>(rank, "_timeouts");
        Assert.Equal(FriendName, timeouts.Single(t => t.FBID == FriendId).Name);

        // Both chose: the room's master may start the match without waiting for more players.
        GameObject forceStart = Field<GameObject>(WaitOtherPlayersInfo.Instance, "_forceStartButton");
        Assert.True(Engine.RunUntil(() => forceStart.activeSelf, 100), Log());
        rank.ForceStart();
        Assert.True(Engine.RunUntil(() => GameManager.Instance.IsGameStarted || GameMultiplayerClient.Instance.GetTurn() >= 0, 600), Log());
        Engine.Frames(30);

        Assert.Equal(2, GameMultiplayerClient.Instance.MaxPlayersInRoom);
        lock (TestScenes.Server.Store)
        {
            GameServer.Game game = TestScenes.Server.Store.Game(room);
            Assert.True(game.Closed);
            Assert.True(game.Started);
            Assert.Equal(new Dictionary<string, int> { { Me, 1 }, { FriendId, 2 } }, game.TurnOrder);
        }
        // The first turn is the game's; the friend, back in the room, finds the match playing.
        Assert.True(GameMultiplayerClient.Instance.IsLocalPlayerTurn());
        friend.Rejoin(room, 2);
        Assert.Equal((int)RoomState.Playing, friend.Room[GameMultiplayerClient.ROOM_STATE_KEY]);
        Assert.Equal(0, friend.Room[GameMultiplayerClient.TURN_KEY]);
        Assert.Equal(1, friend.Room["turn"]);
        Assert.Equal(GameMultiplayerClient.Instance.GetPlayerTerritory(2), friend.Room[GameMultiplayerClient.PLAYER_TERRITORY_KEY + 2]);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheTurnPassesBetweenBothPlayersWithTheExchangeValueUntilTheLastRoundEndsTheMatch()
    {
        OtherPlayer friend = StartMatch(_others, out string room);
        GameManager manager = GameManager.Instance;
        Text turnText = Field<Text>(PlayerTurnScreen.Instance, "_turn");
        List<byte> got = new List<byte>();
        GameMultiplayerClient.Instance.Client.OnEventAction += e => got.Add(e.Code);
        for (int round = 0; round < 3; round++)
        {
            // The game's turn: the exchange die's value reaches the friend through the room.
            int exchange = PlayMyTurn();
            Assert.Equal(exchange, friend.Room[GameMultiplayerClient.EXCHANGE_VALUE_KEY]);
            Assert.Equal(round + 1 + "/3", TurnInfo().text);

            // The end turn button passes the turn to the friend, who is told by event 102.
            friend.Events.Clear();
            manager.EndTurn();
            CloseMentorTip();
            Assert.True(Engine.RunUntil(() => friend.Events.Any(e => e.Code == 102), 300), Log());
            Assert.Equal(1, friend.Room[GameMultiplayerClient.TURN_KEY]);
            Assert.Equal(2, friend.Room["turn"]);
            Assert.Equal(-1, friend.Room[GameMultiplayerClient.EXCHANGE_VALUE_KEY]);
            Assert.True(Engine.RunUntil(() => turnText.text == string.Format(LanguageManager.LoadText("Gameplay", "PlayerTurn"), "Friend"), 300), turnText.text);
            Assert.False(manager.ButtonEndTurn.activeSelf);

            // The friend's turn: it rolls its exchange die and ends the turn as its game does.
            friend.SetRoom(new Hashtable { { GameMultiplayerClient.EXCHANGE_VALUE_KEY, 4 } });
            friend.EndTurn();
        }

        // The friend's last turn ended the last round: its game ends the match and tells the
        // others to show the end; the game shows the ranking and leaves the ended room.
        Assert.True(Engine.RunUntil(() => Field<GameObject>(RankingTalent.Instance, "_rankTalentScreen").activeSelf, 600), Log());
        Assert.Equal(new[] { 102, 102, 109 }, got.Where(c => c >= 101 && c <= 120).Select(c => (int)c));

        // The game, the room's master, leaves the ended match: the room is marked ended and the
        // friend is told to leave it too.
        RankingTalent.Instance.ExitGame();
        Assert.True(Engine.RunUntil(() => friend.Events.Any(e => e.Code == 110), 300), Log());
        Assert.Equal(true, friend.Room[GameMultiplayerClient.GAME_ENDED_KEY]);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheGameLogAndTheChatLinesOfEachPlayerReachTheOther()
    {
        OtherPlayer friend = StartMatch(_others, out string room);
        Chat chat = Field<WorldScreen>(GUIManager.Instance, "_worldScreen").chat;

        // The game's turn is written in the room's log, which the friend, back in the room,
        // finds there.
        Assert.Contains("Local", (string)friend.Room[GameMultiplayerClient.LOG_KEY]);

        // The friend's chat line goes to the lowest id (the game), which adds it, saves the
        // room's chat and tells the others to load it; the chat button shows its badge.
        friend.Events.Clear();
        friend.Raise(119, new Hashtable { { "message", "Friend: hello" } }, 1);
        Assert.True(Engine.RunUntil(() => friend.Events.Any(e => e.Code == 118), 300), Log());
        Assert.Contains("Friend: hello", (string)friend.Room[GameMultiplayerClient.CHAT_KEY]);
        Assert.True(GameManager.Instance.ButtonChat.transform.GetChild(0).gameObject.activeSelf);

        // The player answers in the chat: the line is saved for the room and the friend told.
        friend.Events.Clear();
        Field<InputField>(chat, "_input").text = "hi there";
        chat.Submit();
        Assert.True(Engine.RunUntil(() => friend.Events.Any(e => e.Code == 118), 300), Log());
        string saved = (string)friend.Room[GameMultiplayerClient.CHAT_KEY];
        Assert.Contains("hi there", saved);
        Assert.True(saved.IndexOf("Friend: hello", StringComparison.Ordinal) < saved.IndexOf("hi there", StringComparison.Ordinal));
        Assert.Empty(Engine.Errors);
    }

    // ------------------------------------------------------------------ the match

    /// <summary>
    /// Signed in, the player makes a public match for four from the lobby's new match button,
    /// rolls the start dice, chooses a territory and waits in the room's waiting screen.
    /// </summary>
    static string WaitInOwnPublicRoom()
    {
        StartSignedOut();
        KnowFriend();
        SignIn();

        InviteOtherPlayersScreen invite = OpenInviteScreen(privateMatch: false, players: 4);
        Object.FindObjectsOfType<AnotherPlayer>().First(p => p.MyName == FriendName).Select();
        invite.SendInvites();
        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene", 3000), Log());
        string room = GameMultiplayerClient.Instance.CurrentRoomName;
        ChooseTerritoryAndWait();
        return room;
    }

    /// <summary>The player chooses a free territory and waits in the room's waiting screen.</summary>
    internal static void ChooseTerritoryAndWait()
    {
        ChooseTerritoryScreen choose = (ChooseTerritoryScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(ChooseTerritoryScreen));
        Assert.True(Engine.RunUntil(() => choose.gameObject.activeSelf && Field<bool>(choose, "selectingTerritory"), 2000), Log());
        InsideMatchTests.PickFreeTerritory();
        RankTurnScreen rank = (RankTurnScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(RankTurnScreen));
        Assert.True(Engine.RunUntil(() => rank.gameObject.activeSelf && Field<List<ChooseTerritoryTimeout>>(rank, "_timeouts")?.Count == 1, 600), Log());
    }

    /// <summary>
    /// The match of the waiting room above, started by the force start, with the friend back in
    /// the room (seat 2) and the game's first turn shown; the friend's client is kept in others.
    /// </summary>
    internal static OtherPlayer StartMatch(List<OtherPlayer> others, out string room)
    {
        room = WaitInOwnPublicRoom();
        lock (TestScenes.Server.Store)
        {
            TestScenes.Server.Store.Game(room).ChoosingSince[FriendId] = DateTime.UtcNow.AddHours(-1);
        }
        OtherPlayer friend = OnlineHelpers.Other(others, FriendId, FriendName);
        friend.JoinAndRoll(room);
        friend.Leave();
        GameObject forceStart = Field<GameObject>(WaitOtherPlayersInfo.Instance, "_forceStartButton");
        Assert.True(Engine.RunUntil(() => forceStart.activeSelf, 600), Log());
        ((RankTurnScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(RankTurnScreen))).ForceStart();
        Assert.True(Engine.RunUntil(() => GameMultiplayerClient.Instance.GetTurn() >= 0, 600), Log());
        friend.Rejoin(room, 2);
        return friend;
    }

    /// <summary>
    /// The game's turn from its start: the turn banner, the exchange die rolled from its popup
    /// and kept; done when the end turn button shows. Returns the exchange value.
    /// </summary>
    internal static int PlayMyTurn()
    {
        GameManager manager = GameManager.Instance;
        PopUp popup = Field<PopUp>(PopUpManager.Instance, "genericPopUp");
        Text message = Field<Text>(popup, "messagePopUp");
        string rollText = LanguageManager.LoadText("Popup", "RollExchangeDice");
        Assert.True(Engine.RunUntil(() => popup.gameObject.activeSelf && message.text == rollText, 1200), message.text + "\n" + string.Join("\n", Engine.Errors));
        Press(popup, "Ok");
        // The player keeps the roll instead of spending a saved re-roll on it.
        GameObject keepOrReroll = Field<GameObject>(DiceExchangeScreen.Instance, "_screen");
        Assert.True(Engine.RunUntil(() => keepOrReroll.activeSelf, 600), message.text);
        DiceExchangeScreen.Instance.Cancel();
        Assert.True(Engine.RunUntil(() => manager.ButtonEndTurn.activeSelf, 600));
        Engine.Frames(60);
        return manager.ExchangeValue;
    }

    /// <summary>The end turn tip of the mentor, closed by its button.</summary>
    internal static void CloseMentorTip()
    {
        if (Field<GameObject>(MentorManager.Instance, "_tip").activeSelf)
        {
            Field<Button>(MentorManager.Instance, "_closeButton").onClick.Invoke();
        }
    }

    static Text TurnInfo()
    {
        return Field<PlayerInfoScreen>(GUIManager.Instance, "_playerInfoScreen").turnInfoLabel;
    }

    /// <summary>What a popup button's press calls (the prefab wires the button to it).</summary>
    static void Press(PopUp popup, string handler)
    {
        typeof(PopUp).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(popup, null);
    }

    OtherPlayer Other(string userId, string name)
    {
        return OnlineHelpers.Other(_others, userId, name);
    }
}
