using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon.LoadBalancing;
using ProjectParadise;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static OnlineHelpers;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

/// <summary>
/// Invitations answered and matches resumed from the main menu's lists. Player 1 is the game
/// itself; the friend is a second Photon client of the same process, serviced every frame, that
/// made its room as the game's code would.
/// </summary>
public class OnlineInvitationTests : IDisposable
{
    const string FriendRoom = "Weekend&Friend Player-000001";

    readonly List<OtherPlayer> _others = new List<OtherPlayer>();

    public OnlineInvitationTests()
    {
        BeFriends();
    }

    public void Dispose()
    {
        EndOthers(_others);
    }

    [Fact]
    public void AnAcceptedInvitationJoinsTheFriendsRoomAndLeavesTheInvitedList()
    {
        OtherPlayer friend = StartInvitedToTheFriendsRoom();
        SignIn();

        OpenReceivedInvite();
        Assert.Equal("Weekend", Field<Text>(ReceivedInvitesPopup.Instance, "_gameName").text);
        Assert.Equal(FriendName, Field<List<InvitesPopupPlayerInfo>>(ReceivedInvitesPopup.Instance, "playerSlots")[0].playerName.text);
        ReceivedInvitesPopup.Instance.AcceptInvite();

        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene", 200));
        // The match goes on in the room: the territories are to be chosen.
        Assert.True(Engine.RunUntil(() => GameMultiplayerClient.Instance.GetRoomState() == RoomState.Select_Initial_Territory, 400));
        Assert.True(PersistentData.Instance.IsMultiplayer);
        Assert.Equal(FriendRoom, GameMultiplayerClient.Instance.CurrentRoomName);
        Assert.Equal(2, friend.Client.CurrentRoom.PlayerCount);
        lock (TestScenes.Server.Store)
        {
            GameServer.Game game = TestScenes.Server.Store.Game(FriendRoom);
            Assert.DoesNotContain(Me, game.Invited);
            Assert.Equal(new[] { FriendId, Me }, game.Players);
        }
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ADeclinedInvitationIsRemovedAndThePlayerLeavesTheFriendsRoomForGood()
    {
        OtherPlayer friend = StartInvitedToTheFriendsRoom();
        SignIn();

        OpenReceivedInvite();
        ReceivedInvitesPopup.Instance.DeclineInvite();

        // The decline is stored, the room entered and left for good, and the lists reloaded.
        Assert.True(Engine.RunUntil(() => Object.FindObjectsOfType<Invite>().Length == 0 && GameMultiplayerClient.Instance.ClientState == ClientState.JoinedLobby, 200));
        Engine.Frames(10);
        Assert.Equal("01_Main_Scene", SceneManager.GetActiveScene().name);
        Assert.False(Field<GameObject>(ReceivedInvitesPopup.Instance, "_window").activeSelf);
        lock (TestScenes.Server.Store)
        {
            GameServer.Game game = TestScenes.Server.Store.Game(FriendRoom);
            Assert.Empty(game.Invited);
            Assert.Equal(new[] { FriendId }, game.Players);
        }
        Assert.Equal(1, friend.Client.CurrentRoom.PlayerCount);
        Assert.Single(friend.Client.CurrentRoom.Players);
        Assert.Empty(GameMultiplayerClient.Instance.GetSavedRoomsInfo());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AnInvitationToAMatchThatAlreadyStartedIsOnlyToldAndDropped()
    {
        OtherPlayer friend = StartInvitedToTheFriendsRoom();
        SignIn();
        // Meanwhile the friend's match started without the player.
        lock (TestScenes.Server.Store)
        {
            TestScenes.Server.Store.Game(FriendRoom).Started = true;
        }

        Assert.Single(Object.FindObjectsOfType<Invite>()).Clicked();
        PopUp popup = Field<PopUp>(PopUpManager.Instance, "genericPopUp");
        Assert.True(Engine.RunUntil(() => popup.gameObject.activeInHierarchy, 100));
        Assert.Equal("This game has already started.", Field<Text>(popup, "messagePopUp").text);
        Assert.False(Field<GameObject>(ReceivedInvitesPopup.Instance, "_window").activeSelf);
        Field<Button>(popup, "buttonOk").onClick.Invoke();

        // The lists are reloaded without the invitation; the player never sat down in the room.
        Assert.True(Engine.RunUntil(() => Object.FindObjectsOfType<Invite>().Length == 0, 200));
        Assert.Equal("01_Main_Scene", SceneManager.GetActiveScene().name);
        Assert.Equal(1, friend.Client.CurrentRoom.PlayerCount);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ASentInvitationIsResumedInThePlayersOwnSeat()
    {
        StartSignedOut();
        const string myRoom = "Lunch&Me-000002";
        lock (TestScenes.Server.Store)
        {
            GameServer.Game game = TestScenes.Server.Store.Game(myRoom, Me, DateTime.UtcNow);
            game.MaxTurns = 10;
            game.Invited.Add(FriendId);
            TestScenes.Server.Store.User(FriendId).Name = FriendName;
        }
        // Earlier: the player made the room, invited the friend and went back to the menu.
        OtherPlayer earlier = Other(Me, "Earlier Me");
        earlier.Create(myRoom, 2, false);
        earlier.Client.OpLeaveRoom(true);
        earlier.Service();
        SignIn();

        SentInvite sent = Assert.Single(Object.FindObjectsOfType<SentInvite>());
        sent.Clicked();
        Assert.True(Field<GameObject>(SentInvitesPopup.Instance, "_window").activeSelf);
        Assert.Equal("Lunch", Field<Text>(SentInvitesPopup.Instance, "_gameName").text);
        SentInvitesPopup.Instance.StartGame();

        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene", 200));
        Assert.True(Engine.RunUntil(() => GameMultiplayerClient.Instance.GetRoomState() == RoomState.Select_Initial_Territory, 400));
        Assert.True(PersistentData.Instance.IsMultiplayer);
        Assert.True(GameMultiplayerClient.Instance.Rejoined);
        Assert.Equal(myRoom, GameMultiplayerClient.Instance.CurrentRoomName);
        Room room = GameMultiplayerClient.Instance.Client.CurrentRoom;
        Assert.Equal(1, GameMultiplayerClient.Instance.Client.LocalPlayer.ID);
        Assert.Single(room.Players);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ARunningMatchIsResumedInThePlayersOwnSeat()
    {
        StartSignedOut();
        const string oldRoom = "Office&Friend Player-000003";
        lock (TestScenes.Server.Store)
        {
            GameServer.Game game = TestScenes.Server.Store.Game(oldRoom, FriendId, DateTime.UtcNow);
            game.Players.Add(Me);
            game.Started = true;
            game.MaxTurns = 10;
            TestScenes.Server.Store.User(FriendId).Name = FriendName;
        }
        // Earlier: the friend made the room, the player sat down in it, and both went away while
        // the match chose its territories in round 3 of 10.
        OtherPlayer friend = Other(FriendId, FriendName);
        friend.Create(oldRoom, 2, false);
        friend.Client.CurrentRoom.SetCustomProperties(new Hashtable
        {
            { GameMultiplayerClient.ROUND_KEY, 2 },
            { GameMultiplayerClient.MAX_ROUND_KEY, 10 },
            { GameMultiplayerClient.ROOM_STATE_KEY, (int)RoomState.Select_Initial_Territory },
        });
        OtherPlayer earlier = Other(Me, "Earlier Me");
        Assert.True(earlier.Client.OpJoinRoom(oldRoom));
        earlier.Service();
        earlier.Client.OpLeaveRoom(true);
        earlier.Service();
        SignIn();

        Match match = Assert.Single(Object.FindObjectsOfType<Match>(), m => m.transform.parent != null);
        Assert.Equal("3/10", Field<Text>(match, "turnIndication").text);
        match.Clicked();

        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene", 200));
        // The match goes on where it was: the territory choice.
        ChooseTerritoryScreen choose = (ChooseTerritoryScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(ChooseTerritoryScreen));
        Assert.True(Engine.RunUntil(() => choose.gameObject.activeInHierarchy, 400));
        Assert.True(PersistentData.Instance.IsMultiplayer);
        Assert.True(GameMultiplayerClient.Instance.Rejoined);
        Assert.Equal(oldRoom, GameMultiplayerClient.Instance.CurrentRoomName);
        Assert.Equal(2, GameMultiplayerClient.Instance.Client.LocalPlayer.ID);
        Assert.Equal(2, friend.Client.CurrentRoom.PlayerCount);
        Assert.Empty(Engine.Errors);
    }

    // ------------------------------------------------------------------ the two players

    /// <summary>
    /// The main scene, not yet signed in; the friend made a private room and invited the player
    /// (the invitation stored on the game server).
    /// </summary>
    OtherPlayer StartInvitedToTheFriendsRoom()
    {
        StartSignedOut();
        lock (TestScenes.Server.Store)
        {
            GameServer.Game game = TestScenes.Server.Store.Game(FriendRoom, FriendId, DateTime.UtcNow);
            game.MaxTurns = 10;
            game.TotalInvited = 1;
            game.Invited.Add(Me);
            TestScenes.Server.Store.User(FriendId).Name = FriendName;
        }
        OtherPlayer friend = Other(FriendId, FriendName);
        friend.Create(FriendRoom, 2, false);
        return friend;
    }

    /// <summary>The player taps the received invitation's row: its popup opens once the room is found open.</summary>
    static void OpenReceivedInvite()
    {
        Assert.Single(Object.FindObjectsOfType<Invite>()).Clicked();
        GameObject window = Field<GameObject>(ReceivedInvitesPopup.Instance, "_window");
        Assert.True(Engine.RunUntil(() => window.activeSelf, 100));
    }

    OtherPlayer Other(string userId, string name)
    {
        return OnlineHelpers.Other(_others, userId, name);
    }
}
