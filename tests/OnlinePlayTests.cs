using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using Facebook.Unity;
using ProjectParadise;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static OnlineHelpers;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;
using PhotonPlayer = ExitGames.Client.Photon.LoadBalancing.Player;

/// <summary>
/// Online play through the Photon stand-in. Player 1 is the game itself (its scenes, its
/// GameMultiplayerClient and TurnbasedClient singletons); player 2 is a second Photon client of
/// the same process that sets the room properties and raises the events the game's code would on
/// that side, with the same keys (the engine holds one world, so a second game cannot run).
/// </summary>
public class OnlinePlayTests : IDisposable
{
    const string ThirdId = "100000000000003";
    const string ThirdName = "Third Player";

    readonly List<OtherPlayer> _others = new List<OtherPlayer>();

    public OnlinePlayTests()
    {
        BeFriends();
    }

    public void Dispose()
    {
        EndOthers(_others);
        Environment.SetEnvironmentVariable("FB_USER_ID", null);
        Environment.SetEnvironmentVariable("FB_USER_NAME", null);
    }

    [Fact]
    public void ConnectingReachesTheLobbyWithTheSavedGamesAndTheFriendsInvitationRegistered()
    {
        StartSignedOut();
        // Earlier: the player played "OldRoom" with the friend, and the friend asked the player
        // through Facebook to join "FriendRoom".
        lock (TestScenes.Server.Store)
        {
            GameServer.Game old = TestScenes.Server.Store.Game("OldRoom", FriendId, DateTime.UtcNow);
            old.Players.Add(Me);
            old.Started = true;
            old.MaxTurns = 10;
            TestScenes.Server.Store.Game("FriendRoom", FriendId, DateTime.UtcNow).MaxTurns = 10;
            TestScenes.Server.Store.User(FriendId).Name = FriendName;
        }
        OtherPlayer earlier = Other(Me, "Earlier Me");
        earlier.Create("OldRoom", 2, true);
        earlier.Client.OpLeaveRoom(true);
        earlier.Service();
        SendFacebookRequest(FriendId, Me, "FriendRoom");

        SignIn();

        Assert.Equal(ClientState.JoinedLobby, GameMultiplayerClient.Instance.ClientState);
        Assert.True(GameMultiplayerClient.Instance.IsConnected);
        Assert.Equal("OldRoom", Assert.Single(GameMultiplayerClient.Instance.GetSavedRoomsInfo()).RoomName);
        Assert.Contains(Object.FindObjectsOfType<Match>(), m => m.transform.parent != null);
        lock (TestScenes.Server.Store)
        {
            Assert.Contains(Me, TestScenes.Server.Store.Game("FriendRoom").Invited);
        }
        Assert.Single(Object.FindObjectsOfType<Invite>());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void APrivateMatchIsCreatedHiddenAndInvitesOnlyThePlayersPickedThisTime()
    {
        StartSignedOutWithFriends();
        SignIn();
        InviteOtherPlayersScreen invite = OpenInviteScreen(privateMatch: true, players: 3);
        PickPlayer(ThirdName);
        // The player goes back and comes again: only the new pick counts.
        ScreenManager.Instance.ChangeScreen(ScreenManager.Instance.GetScreenTypeOf(typeof(GameModeScreen)));
        Engine.Frames(2);
        invite = OpenInviteScreen(privateMatch: true, players: 3);
        // The match cannot be made at first; the player picks another instead and tries again.
        PickPlayer(ThirdName);
        SendInvitesWithTheServerDown(invite);
        Object.FindObjectsOfType<AnotherPlayer>().First(p => p.MyName == ThirdName).Deselect();
        PickPlayer(FriendName);

        invite.SendInvites();
        // The room is made (a life spent on it) and the match waits in the gameplay scene.
        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene", 200));

        Room room = GameMultiplayerClient.Instance.Client.CurrentRoom;
        Assert.False(room.IsVisible);
        Assert.Equal(3, room.MaxPlayers);
        lock (TestScenes.Server.Store)
        {
            GameServer.Game game = TestScenes.Server.Store.Game(room.Name);
            Assert.Equal(new[] { FriendId }, game.Invited);
        }
        lock (TestScenes.Server.Store)
        {
            Assert.Equal(1, TestScenes.Server.Store.User(Me).LifeBack.Count(l => l != null));
        }
        // The player chooses a territory: the room waits for the invited friend.
        OnlineMatchTests.ChooseTerritoryAndWait();
        Engine.Frames(60);
        Assert.False(GameManager.Instance.IsGameStarted);
        // The invited friend finds the room by its name and sits down in it.
        OtherPlayer friend = Other(FriendId, FriendName);
        Assert.True(friend.Client.OpJoinRoom(room.Name));
        friend.Service();
        Assert.Equal(ClientState.Joined, friend.Client.State);
        Engine.Frames(10);
        Assert.Equal(2, GameMultiplayerClient.Instance.Client.CurrentRoom.PlayerCount);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void WhenTheMatchCannotBeMadeNobodyIsInvitedAndTheProblemIsShown()
    {
        StartSignedOutWithFriends();
        SignIn();

        // The game server cannot be reached: the connection problem is told.
        InviteOtherPlayersScreen invite = OpenInviteScreen(privateMatch: true, players: 2);
        PickPlayer(FriendName);
        SendInvitesWithTheServerDown(invite);

        // Photon is lost: the room cannot be made, and nobody is invited to it.
        ScreenManager.Instance.ChangeScreen(ScreenManager.Instance.GetScreenTypeOf(typeof(GameModeScreen)));
        Engine.Frames(2);
        invite = OpenInviteScreen(privateMatch: true, players: 2);
        PickPlayer(FriendName);
        GameMultiplayerClient.Instance.Client.SimulateConnectionLoss();
        Engine.Frames(10);
        invite.SendInvites();
        Engine.Frames(30);
        Assert.True(PopupMessages().Contains("Could not enter the room. Try again?"), string.Join("|", PopupMessages()) + string.Join("\n", Engine.Errors));
        lock (TestScenes.Server.Store)
        {
            Assert.All(TestScenes.Server.Store.Games.Values, g => Assert.Empty(g.Invited));
        }
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void QuickPlayJoinsTheFullestOpenPublicMatchAndStartsIt()
    {
        StartSignedOutWithFriends();
        OtherPlayer friend = Other(FriendId, FriendName);
        friend.Create("Public&Friend-000001", 3, true);
        OtherPlayer third = Other(ThirdId, ThirdName);
        third.Create("Public&Third-000002", 3, true);
        OtherPlayer fourth = Other("100000000000004", "Fourth Player");
        Assert.True(fourth.Client.OpJoinRoom("Public&Third-000002"));
        fourth.Service();
        lock (TestScenes.Server.Store)
        {
            TestScenes.Server.Store.Game("Public&Friend-000001", FriendId, DateTime.UtcNow).MaxTurns = 10;
            TestScenes.Server.Store.Game("Public&Third-000002", ThirdId, DateTime.UtcNow).MaxTurns = 10;
        }
        SignIn();

        typeof(InitialScreen).GetMethod("QuickPlay", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(Initial(), null);

        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene", 200));
        Assert.Equal("Public&Third-000002", GameMultiplayerClient.Instance.CurrentRoomName);
        Assert.True(PersistentData.Instance.IsMultiplayer);
        lock (TestScenes.Server.Store)
        {
            Assert.Contains(Me, TestScenes.Server.Store.Game("Public&Third-000002").Players);
        }
        Assert.Empty(Engine.Errors);
    }

    // ------------------------------------------------------------------ the two players

    /// <summary>The main scene, not yet signed in; the friend and a third player are known to the server.</summary>
    void StartSignedOutWithFriends()
    {
        StartSignedOut();
        lock (TestScenes.Server.Store)
        {
            TestScenes.Server.Store.User(FriendId).Name = FriendName;
            TestScenes.Server.Store.User(ThirdId).Name = ThirdName;
        }
    }

    static void PickPlayer(string name)
    {
        Object.FindObjectsOfType<AnotherPlayer>().First(p => p.MyName == name).Select();
    }

    /// <summary>The invites are sent while the game server cannot be reached: the connection problem is told.</summary>
    static void SendInvitesWithTheServerDown(InviteOtherPlayersScreen invite)
    {
        string server = Environment.GetEnvironmentVariable("GAME_SERVER");
        Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:1");
        invite.SendInvites();
        Engine.Frames(20);
        Environment.SetEnvironmentVariable("GAME_SERVER", server);
        Assert.True(PopupMessages().Contains("Connection problem. Please try again."), string.Join("|", PopupMessages()));
        ClosePopups();
    }

    /// <summary>The messages of the popups on screen.</summary>
    static List<string> PopupMessages()
    {
        return Object.FindObjectsOfType<PopUp>().Where(p => p.gameObject.activeInHierarchy).Select(p => Field<Text>(p, "messagePopUp").text).ToList();
    }

    /// <summary>The player taps each popup's button until none is left.</summary>
    static void ClosePopups()
    {
        for (int i = 0; i < 10 && PopupMessages().Count > 0; i++)
        {
            PopUpManager.Instance.ClosePopup();
        }
    }

    /// <summary>A Facebook request sent from another user's game (the SDK's own call, signed in as that user).</summary>
    static void SendFacebookRequest(string from, string to, string roomName)
    {
        Environment.SetEnvironmentVariable("FB_USER_ID", from);
        FB.LogInWithReadPermissions(null, null);
        FB.AppRequest("Join my game", new[] { to }, data: roomName);
        FB.LogOut();
        Environment.SetEnvironmentVariable("FB_USER_ID", null);
        Engine.Frames(2);
    }

    OtherPlayer Other(string userId, string name)
    {
        return OnlineHelpers.Other(_others, userId, name);
    }
}
