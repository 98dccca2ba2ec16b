using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using ProjectParadise;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

/// <summary>
/// What the online tests share: the players' ids, the main scene before and after signing in,
/// the lobby's new match button and reading the game's own fields.
/// </summary>
internal static class OnlineHelpers
{
    internal const string Me = "100000000000001";
    internal const string FriendId = "100000000000002";
    internal const string FriendName = "Friend Player";

    /// <summary>The friend is among the player's Facebook friends (read at login).</summary>
    internal static void BeFriends()
    {
        Environment.SetEnvironmentVariable("FB_FRIENDS", FriendId + ":" + FriendName);
    }

    /// <summary>The other players' clients are no longer serviced; the Facebook friends are cleared.</summary>
    internal static void EndOthers(List<OtherPlayer> others)
    {
        foreach (OtherPlayer other in others)
        {
            other.Dispose();
        }
        Environment.SetEnvironmentVariable("FB_FRIENDS", null);
    }

    /// <summary>A new client of another player, kept in the list to be ended with the test.</summary>
    internal static OtherPlayer Other(List<OtherPlayer> others, string userId, string name)
    {
        OtherPlayer other = new OtherPlayer(userId, name);
        others.Add(other);
        return other;
    }

    /// <summary>The main menu's first screen.</summary>
    internal static InitialScreen Initial()
    {
        return (InitialScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(InitialScreen));
    }

    /// <summary>The main scene, not yet signed in.</summary>
    internal static void StartSignedOut()
    {
        TestScenes.Launch(playedTutorial: true);
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene"));
        Engine.Frames(5);
    }

    /// <summary>The friend is known to the game server by its name.</summary>
    internal static void KnowFriend()
    {
        lock (TestScenes.Server.Store)
        {
            TestScenes.Server.Store.User(FriendId).Name = FriendName;
        }
    }

    /// <summary>The player taps the sign-in button; done when the lists of the main menu are filled.</summary>
    internal static void SignIn()
    {
        Initial().LoginHandle();
        Assert.True(Engine.RunUntil(() => GameMultiplayerClient.Instance.IsConnected, 200));
        Engine.Frames(60);
    }

    /// <summary>
    /// From the lobby's new match button: the number of players, private or public, a short
    /// match, other players to invite; confirmed, the invite screen lists the players.
    /// </summary>
    internal static InviteOtherPlayersScreen OpenInviteScreen(bool privateMatch, int players)
    {
        Initial().SetMultiplayer();
        Engine.Frames(2);
        GameModeScreen mode = (GameModeScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(GameModeScreen));
        ScreenManager.Instance.ChangeScreen(mode);
        Engine.Frames(2);
        Toggle toggle = Field<Toggle>(mode, "_privateMatchToggle");
        toggle.isOn = privateMatch;
        mode.PrivateMatchToggleChange();
        mode.SetPlayerNumber(players);
        if (Object.FindObjectsOfType<GameTypeObject>().Length == 0)
        {
            // Coming back, the second step is still shown.
            mode.NextStep();
            Engine.Frames(2);
        }
        Object.FindObjectsOfType<GameTypeObject>().First(t => t.MyGameType == GameTypeObject.GameType.SHORT).SelectMe();
        mode.SetChosenGameWhoToCall("invite");
        mode.Confirm();
        InviteOtherPlayersScreen invite = (InviteOtherPlayersScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(InviteOtherPlayersScreen));
        Assert.True(Engine.RunUntil(() => invite.gameObject.activeInHierarchy && Object.FindObjectsOfType<AnotherPlayer>().Length > 0, 100));
        return invite;
    }

    /// <summary>The errors caught so far, one a line.</summary>
    internal static string Log()
    {
        return string.Join("\n", Engine.Errors);
    }

    /// <summary>A field of the object or of a class it derives from, public or not.</summary>
    internal static T Field<T>(object target, string name)
    {
        return (T)Host.SceneKit.Get(target, name);
    }
}

/// <summary>
/// Another player's Photon client: it is serviced on every engine frame, keeps what it
/// receives, and acts on the room with the game's own keys.
/// </summary>
internal sealed class OtherPlayer : IDisposable
{
    public readonly LoadBalancingClient Client = new LoadBalancingClient();
    public readonly List<EventData> Events = new List<EventData>();
    readonly string _userId;

    public OtherPlayer(string userId, string name)
    {
        _userId = userId;
        Client.UserId = userId;
        Client.NickName = name;
        Client.OnEventAction += e => Events.Add(e);
        Engine.FrameTick += Service;
        Client.ConnectToRegionMaster("US");
        Service();
        Service();
    }

    public Hashtable Room
    {
        get { return Client.CurrentRoom.CustomProperties; }
    }

    public int Id
    {
        get { return Client.LocalPlayer.ID; }
    }

    public void Service()
    {
        Client.Service();
    }

    /// <summary>Makes the room as the game's code would, and sits down in it.</summary>
    public void Create(string roomName, int maxPlayers, bool visible)
    {
        RoomOptions options = new RoomOptions { MaxPlayers = (byte)maxPlayers, IsVisible = visible, PlayerTtl = int.MaxValue, EmptyRoomTtl = int.MaxValue };
        options.CustomRoomProperties = new Hashtable { { GameMultiplayerClient.ROOM_TYPE, visible ? "Public" : "Private" } };
        Assert.True(Client.OpCreateRoom(roomName, options, TypedLobby.Default));
        Service();
        Assert.Equal(ClientState.Joined, Client.State);
    }

    /// <summary>
    /// Sits down in the room and does what the game does on arrival and on its start dice
    /// (GameManager.Awake/Start, TurnTalentScreen): avatar, Facebook id, turn and talent
    /// dice, color.
    /// </summary>
    public void JoinAndRoll(string roomName)
    {
        Assert.True(Client.OpJoinRoom(roomName));
        Service();
        Assert.Equal(ClientState.Joined, Client.State);
        Client.LocalPlayer.SetCustomProperties(new Hashtable { { GameMultiplayerClient.PLAYER_FACEBOOK_ID, _userId } });
        SetRoom(new Hashtable
        {
            { Id + "-" + GameMultiplayerClient.PLAYER_AVATAR_KEY, 1 },
            { Id + "-" + GameMultiplayerClient.PLAYER_AVATAR_NAME_KEY, Client.NickName },
            { GameMultiplayerClient.TURN_DICE_NUMBER_KEY + Id, 6 },
            { Id + "-" + GameMultiplayerClient.TALENT_DICE_NUMBER_KEY, 300 },
            { Id + "-" + GameMultiplayerClient.PLAYER_TALENT_KEY, 300 },
            { Id + "-" + GameMultiplayerClient.COLOR_KEY, "#00FF00" },
            { Id + "_" + GameMultiplayerClient.PLAYER_ROLLED_INITIAL_DICE_KEY, true },
        });
    }

    /// <summary>The player closes the game: it stays in the room, inactive.</summary>
    public void Leave()
    {
        Assert.True(Client.OpLeaveRoom(true));
        Service();
    }

    /// <summary>The player opens the game again and comes back to its seat.</summary>
    public void Rejoin(string roomName, int actorNumber)
    {
        if (Client.State != ClientState.JoinedLobby && Client.State != ClientState.ConnectedToMaster)
        {
            Service();
        }
        Assert.True(Client.OpJoinRoom(roomName, actorNumber));
        Service();
        Assert.Equal(ClientState.Joined, Client.State);
    }

    /// <summary>
    /// The end of this player's turn as GameManager.NextPlayerTurn and
    /// GameMultiplayerClient.NextTurn do it: the exchange value cleared, the next seat
    /// (a new round past the last one), the offers cleared; past the last round the match
    /// ends (GameManager.EndGame: event 109), otherwise the seat's actor and event 102.
    /// </summary>
    public void EndTurn()
    {
        SetRoom(new Hashtable { { GameMultiplayerClient.EXCHANGE_VALUE_KEY, -1 } });
        int turn = (int)Room[GameMultiplayerClient.TURN_KEY] + 1;
        int round = (int)Room[GameMultiplayerClient.ROUND_KEY];
        Hashtable properties = new Hashtable();
        if (turn > Client.CurrentRoom.PlayerCount - 1)
        {
            turn = 0;
            round++;
            properties.Add(GameMultiplayerClient.ROUND_KEY, round);
        }
        properties.Add(GameMultiplayerClient.TURN_KEY, turn);
        SetRoom(properties);
        if (round >= (int)Room[GameMultiplayerClient.MAX_ROUND_KEY])
        {
            Raise(109, new Hashtable());
            return;
        }
        SetRoom(new Hashtable { { "turn", Client.CurrentRoom.Players.Keys.OrderBy(k => k).ElementAt(turn) } });
        Raise(102, new Hashtable());
    }

    public void SetRoom(Hashtable properties)
    {
        Assert.True(Client.CurrentRoom.SetCustomProperties(properties));
    }

    public void Raise(byte code, Hashtable content, params int[] targets)
    {
        RaiseEventOptions options = new RaiseEventOptions { CachingOption = EventCaching.DoNotCache };
        if (targets.Length > 0)
        {
            options.TargetActors = targets;
        }
        Assert.True(Client.loadBalancingPeer.OpRaiseEvent(code, content, true, options));
    }

    public void Dispose()
    {
        Engine.FrameTick -= Service;
    }
}
