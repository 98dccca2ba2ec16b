using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using ProjectParadise;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using static OnlineHelpers;

/// <summary>
/// Offers between the two players of an online match and businesses completed online. Player 1
/// is the game; player 2 (the friend) a plain Photon client that writes the room and raises the
/// events as its GameMultiplayerClient would (see OnlineMatchTests).
/// </summary>
public class OnlineBusinessTests : IDisposable
{
    const int MyId = 1;
    const int FriendSeat = 2;

    readonly List<OtherPlayer> _others = new List<OtherPlayer>();
    Action _onFrame;

    public OnlineBusinessTests()
    {
        BeFriends();
    }

    public void Dispose()
    {
        Engine.FrameTick -= _onFrame;
        EndOthers(_others);
    }

    [Fact]
    public void AnOfferFromTheFriendAcceptedInTheOfferWindowMovesResourcesAndSharesInTheRoom()
    {
        OtherPlayer friend = OnlineMatchTests.StartMatch(_others, out string room);
        OnlineMatchTests.PlayMyTurn();
        Player me = GameManager.Instance.LocalPlayer;
        Territory theirs = FriendTerritory();
        string given = Held(theirs);
        string asked = Held(me.MyTerritory, given);
        int[] before = { Stock(RoomTerritory(friend, me.MyTerritory), given), Stock(RoomTerritory(friend, me.MyTerritory), asked),
            Stock(RoomTerritory(friend, theirs), given), Stock(RoomTerritory(friend, theirs), asked), me.Talent };

        // The friend's game offers 20 of its resource for 10 of the player's and a 10% investor
        // share: the offer is saved in the room and the player told by event 104.
        OfferOnline offer = new OfferOnline(FriendSeat, MyId);
        offer.Tp.R.Add(new TerritoryResource(Resource(given), 20));
        offer.Fp.R.Add(new TerritoryResource(Resource(asked), 10));
        offer.Fp.Ip = 10;
        friend.SetRoom(new Hashtable { { MyId + GameMultiplayerClient.PLAYER_OFFER_KEY + FriendSeat, Utils.SerializeClass(offer, false) } });
        friend.Raise(104, new Hashtable { { "tid", MyId }, { "fpi", FriendSeat } });
        Button button = OfferButton(FriendSeat);
        Assert.True(Engine.RunUntil(() => button.gameObject.activeSelf && me.HaveOfferFromPlayer(FriendSeat), 300), Log());

        // The player opens it from the friend's card and accepts.
        button.onClick.Invoke();
        OfferWindow window = Field<OfferWindow>(GUIManager.Instance, "_offerWindow");
        Assert.True(Field<Transform>(GUIManager.Instance, "_receivedOffersGrid").gameObject.activeSelf);
        friend.Events.Clear();
        Field<Button>(window, "_acceptButton").onClick.Invoke();

        // Once the resources have flown, the friend is told by event 113.
        Assert.True(Engine.RunUntil(() => friend.Events.Any(e => e.Code == 113), 2000), Log());
        EventData accepted = friend.Events.First(e => e.Code == 113);
        Assert.Equal(FriendSeat, ((Hashtable)accepted.CustomData)["tpid"]);
        TerritoryData mine = RoomTerritory(friend, me.MyTerritory);
        TerritoryData other = RoomTerritory(friend, theirs);
        Assert.Equal(new[] { before[0] + 20, before[1] - 10, before[2] - 20, before[3] + 10 },
            new[] { Stock(mine, given), Stock(mine, asked), Stock(other, given), Stock(other, asked) });
        Assert.Null(friend.Room[MyId + GameMultiplayerClient.PLAYER_OFFER_KEY + FriendSeat]);
        PartnerDataOnline partner = me.MyBusinessCard.PartnersOnline.Single(p => p.PId == FriendSeat);
        Assert.Equal(10, partner.IP);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AnOfferMadeToTheOfflineFriendIsSavedInTheRoomWithAPushAndItsRejectionLetsThePlayerOfferAgain()
    {
        OtherPlayer friend = OnlineMatchTests.StartMatch(_others, out string room);
        OnlineMatchTests.PlayMyTurn();
        Player me = GameManager.Instance.LocalPlayer;
        string asked = Held(FriendTerritory());
        // The friend closes the game.
        friend.Leave();
        Engine.Frames(10);

        // From the friend's card the player asks 10 of its resource for a 10% investor share and
        // 10 talent.
        OfferButton(FriendSeat).onClick.Invoke();
        MakeOfferScreen screen = GUIManager.Instance.MakeOfferWindow;
        Assert.True(screen.IsOpen);
        Field<CustomOfferController[]>(screen, "_resourceControllers").First(c => c.resource.N == asked).AskValue();
        Field<CustomOfferController>(screen, "_offeredInvestorController").OfferValue();
        Field<CustomOfferController>(screen, "_talentController").OfferValue();
        screen.MakeOffer();

        // The offer waits in the room for the friend, who is sent a push (code 1) instead of the
        // event it cannot receive; the card shows the offer as sent.
        Assert.False(screen.IsOpen);
        string key = FriendSeat + GameMultiplayerClient.PLAYER_OFFER_KEY + MyId;
        OfferOnline sent = Utils.DeserializeClass<OfferOnline>((string)GameMultiplayerClient.Instance.Client.CurrentRoom.CustomProperties[key]);
        Assert.Equal(new[] { MyId, FriendSeat }, new[] { sent.FromPlayerId, sent.ToPlayerId });
        Assert.Equal(asked, Assert.Single(sent.Fp.R).R.N);
        Assert.Equal(10, sent.Fp.R[0].Q);
        Assert.Equal(new[] { 10, 10 }, new[] { sent.Tp.Ip, sent.Tp.T });
        Assert.True(Engine.RunUntil(() => Pushes().Any(), 300), Log());
        GameServer.PushMessage push = Assert.Single(Pushes());
        Assert.Equal(new[] { FriendId, "1", room }, new[] { push.ToFbid, push.Code, push.RoomName });
        GameObject sentInfo = Field<GameObject>(Card(FriendSeat), "_sentOfferInfo");
        Assert.True(sentInfo.activeSelf);

        // Back in the game, the friend rejects it as its OfferWindow does: the room's offer is
        // removed and the player told by event 114.
        friend.Rejoin(room, FriendSeat);
        friend.SetRoom(new Hashtable { { key, null } });
        friend.Raise(114, new Hashtable
        {
            { GameMultiplayerClient.NOTIFICATIONS_KEY, Utils.SerializeClass(new LogData("Popup/OfferRejected", "Friend")) },
            { "fpid", FriendSeat },
            { "tpid", MyId },
        });
        Assert.True(Engine.RunUntil(() => !sentInfo.activeSelf, 300), Log());
        Assert.Equal(string.Format(LanguageManager.LoadText("Popup", "OfferRejected"), "Friend"), PopUpMessage());
        Assert.False(GameMultiplayerClient.Instance.LocalPlayerSentOfferTo(FriendSeat));
        Assert.True(OfferButton(FriendSeat).gameObject.activeSelf);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AnAcceptedOfferThatCompletesThePlayersBusinessRunsTheRoomsStepsAndAddsTheRewardOnce()
    {
        OtherPlayer friend = OnlineMatchTests.StartMatch(_others, out string room);
        OnlineMatchTests.PlayMyTurn();
        Player me = GameManager.Instance.LocalPlayer;
        BusinessCard card = me.MyBusinessCard;
        Territory first = me.MyTerritory;
        Territory theirs = FriendTerritory();
        // Earlier trades filled the territory with what the card needs but for 10 of one resource,
        // which the friend holds.
        TerritoryResource shortOf = card.RequiredResources.First(r => theirs.Resources.First(t => t.R.N == r.R.N).Q >= 10);
        foreach (TerritoryResource need in card.RequiredResources)
        {
            first.Resources.First(r => r.R.N == need.R.N).Q = need.ValueToFinishBusiness - (need == shortOf ? 10 : 0);
        }
        first.SaveOnlineData();
        string reward = card.RewardResource.R.N;
        int rewardBefore = first.Resources.First(r => r.R.N == reward).Q + (reward == shortOf.R.N ? 10 : 0);
        List<PlayerCompleteBusinessState> steps = new List<PlayerCompleteBusinessState>();
        _onFrame = () => Step(steps);
        Engine.FrameTick += _onFrame;

        // The friend offers the missing 10 for 10 talent; the player accepts it.
        OfferOnline offer = new OfferOnline(FriendSeat, MyId);
        offer.Tp.R.Add(new TerritoryResource(Resource(shortOf.R.N), 10));
        offer.Fp.T = 10;
        friend.SetRoom(new Hashtable { { MyId + GameMultiplayerClient.PLAYER_OFFER_KEY + FriendSeat, Utils.SerializeClass(offer, false) } });
        friend.Raise(104, new Hashtable { { "tid", MyId }, { "fpi", FriendSeat } });
        Button button = OfferButton(FriendSeat);
        Assert.True(Engine.RunUntil(() => button.gameObject.activeSelf && me.HaveOfferFromPlayer(FriendSeat), 300), Log());
        button.onClick.Invoke();
        Field<Button>(Field<OfferWindow>(GUIManager.Instance, "_offerWindow"), "_acceptButton").onClick.Invoke();

        // The completion runs its steps, saved in the room for a rejoin; the reward resource
        // reaches the old territory once.
        Assert.True(Engine.RunUntil(() => steps.Contains(PlayerCompleteBusinessState.Back_Territory), 20000), Log() + string.Join(",", steps));
        Assert.Equal(rewardBefore + card.RewardResource.Q, first.Resources.First(r => r.R.N == reward).Q);

        // The player chooses a new territory; a new card is drawn and the turn passes.
        ChooseTerritoryScreen choose = (ChooseTerritoryScreen)ScreenManager.Instance.GetScreenTypeOf(typeof(ChooseTerritoryScreen));
        Assert.True(Engine.RunUntil(() => choose.gameObject.activeSelf && Field<Player>(choose, "playerSelectTerritory") == me, 3000), Log() + string.Join(",", steps));
        Territory next = GameManager.Instance.GameMap.TerritoryList.First(t => !t.HaveOwner && t != first);
        GameManager.Instance.SelectTerritory(next);
        next.OnTouch();
        choose.SelectTerritory();
        Engine.Frames(60);
        TerritoryCardScreen.Instance.SetChallengeValues();
        Engine.Frames(60);
        friend.Events.Clear();
        TerritoryCardScreen.Instance.HideCard();
        Assert.True(Engine.RunUntil(() => friend.Events.Any(e => e.Code == 102), 6000), Log() + string.Join(",", steps));
        Assert.Equal(new[] { PlayerCompleteBusinessState.None, PlayerCompleteBusinessState.Roll_Enrepreneur_Dice, PlayerCompleteBusinessState.Roll_Investor_Dice,
            PlayerCompleteBusinessState.Get_Insight_Card, PlayerCompleteBusinessState.Apply_Insight, PlayerCompleteBusinessState.Back_Territory, PlayerCompleteBusinessState.Select_New_Territory,
            PlayerCompleteBusinessState.Apply_Xp, PlayerCompleteBusinessState.None }, steps.ToArray());
        Assert.Equal(next.Id, GameMultiplayerClient.Instance.GetPlayerTerritory(MyId));
        Assert.NotEqual(card.Id, GameMultiplayerClient.Instance.GetPlayerBusinessCard(MyId));
        Assert.Contains(card.Id, RoomTerritory(friend, first).finishedBusinessOnline);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ResumingTheMatchWithNoBusinessCardInTheRoomDrawsOneThePlayerHolds()
    {
        OtherPlayer friend = OnlineMatchTests.StartMatch(_others, out string room);
        // The player's connection drops and the game goes back to the menu; meanwhile the room
        // holds no business card for it.
        GameMultiplayerClient.Instance.Client.SimulateConnectionLoss();
        Assert.True(TestScenes.RunUntilScene("01_Main_Scene", 600), Log());
        friend.SetRoom(new Hashtable { { GameMultiplayerClient.PLAYER_BUSINESS_CARD_KEY + MyId, null } });
        Match match = null;
        Assert.True(Engine.RunUntil(() => (match = UnityEngine.Object.FindObjectsOfType<Match>().FirstOrDefault(m => m.transform.parent != null)) != null, 600), Log());

        // The player resumes the match from its row in the lobby.
        match.Clicked();
        Assert.True(TestScenes.RunUntilScene("02_Gameplay_Scene", 600), Log());
        Assert.True(Engine.RunUntil(() => GameMultiplayerClient.Instance.Rejoined && GameManager.Instance.LocalPlayer != null
            && !string.IsNullOrEmpty(GameMultiplayerClient.Instance.GetPlayerBusinessCard(MyId)), 600), Log());
        Engine.Frames(60);

        Player me = GameManager.Instance.LocalPlayer;
        Assert.NotNull(me.MyBusinessCard);
        Assert.Equal(GameMultiplayerClient.Instance.GetPlayerBusinessCard(MyId), me.MyBusinessCard.Id);
        Assert.Equal(me.MyBusinessCard.Id, friend.Room[GameMultiplayerClient.PLAYER_BUSINESS_CARD_KEY + MyId]);

        // While the room holds no card for the player, the friend's partnerships still open.
        friend.SetRoom(new Hashtable { { GameMultiplayerClient.PLAYER_BUSINESS_CARD_KEY + MyId, null } });
        Engine.Frames(10);
        PlayerCard friendsCard = PlayersCardsManager.Instance.ListCards.First(c => c.PlayerOnline != null && c.PlayerOnline.ID == FriendSeat);
        friendsCard.OpenOtherPlayerInfos();
        Engine.Frames(20);
        friendsCard.ShowMaximizedCard();
        Assert.True(Field<GameObject>(OtherPlayerBusinessPartners.Instance, "_playerInfo").activeSelf);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheFriendsBusinessCompletedByTheGameAtItsTurnsEndSavesTheWorldInsightAndTheFriendsEnders()
    {
        OtherPlayer friend = OnlineMatchTests.StartMatch(_others, out string room);
        OnlineMatchTests.PlayMyTurn();
        GameManager manager = GameManager.Instance;
        Territory mine = manager.LocalPlayer.MyTerritory;
        Territory theirs = FriendTerritory();
        BusinessCard card = (BusinessCard)manager.BusinessDeck.GetCard(GameMultiplayerClient.Instance.GetPlayerBusinessCard(FriendSeat));
        card.LoadOnlineData();

        // The friend's trades filled its territory with what its card needs; its game saved the
        // territory and told the others to load it (event 103).
        TerritoryData data = RoomTerritory(friend, theirs);
        foreach (TerritoryResource need in card.RequiredResources)
        {
            data.R.First(r => r.R.N == need.R.N).Q = need.ValueToFinishBusiness;
        }
        friend.SetRoom(new Hashtable { { Utils.RemoveEmptySpace(theirs.Id), Utils.SerializeClass(data) } });
        friend.Raise(103, new Hashtable { { GameMultiplayerClient.LOAD_TERRITORY_KEY, Utils.SerializeClass(new List<string> { theirs.Id }) } });
        // The room's insight deck has a card for every territory on top.
        List<string> deck = Utils.DictionaryToList((Dictionary<int, string>)friend.Room[GameMultiplayerClient.INSIGHT_DECK_KEY]);
        string world = deck.First(id => ((InsightCard)manager.InsightDeck.GetCard(id)).RewardType == InsightCard.InsightTypeReward.ALLTERRITORIES);
        deck.Remove(world);
        deck.Insert(0, world);
        friend.SetRoom(new Hashtable { { GameMultiplayerClient.INSIGHT_DECK_KEY, Utils.ListToDictionary(deck) } });
        // The friend opened the technology and people enders (its EndersScreen saved them).
        friend.Client.LocalPlayer.SetCustomProperties(new Hashtable
        {
            { GameMultiplayerClient.PLAYER_ENDERS_KEY, Utils.SerializeClass(new List<string> { "ender_technology", "ender_people" }) },
        });
        Engine.Frames(10);
        InsightCard insight = (InsightCard)manager.InsightDeck.GetCard(world);
        TerritoryData myBefore = RoomTerritory(friend, mine);
        TerritoryData theirBefore = RoomTerritory(friend, theirs);

        // The game ends its turn: it completes the friend's business for it, tells it (event
        // 106) and passes the turn.
        friend.Events.Clear();
        manager.EndTurn();
        OnlineMatchTests.CloseMentorTip();
        Assert.True(Engine.RunUntil(() => friend.Events.Any(e => e.Code == 102), 600), Log());
        Assert.Contains(friend.Events, e => e.Code == 106 && (int)((Hashtable)e.CustomData)["tid"] == FriendSeat);
        Assert.NotEqual(theirs.Id, GameMultiplayerClient.Instance.GetPlayerTerritory(FriendSeat));

        // The insight's resources reached every territory in the room, the game's own as the
        // friend's old one; the friend's enders added 100 each to its old territory.
        TerritoryData myAfter = RoomTerritory(friend, mine);
        TerritoryData theirAfter = RoomTerritory(friend, theirs);
        foreach (TerritoryResource r in myBefore.R)
        {
            int ender = r.R.N == "Technology" || r.R.N == "People" ? 100 : 0;
            Assert.Equal(r.Q + Gain(insight, r.R.N), Stock(myAfter, r.R.N));
            Assert.Equal(Stock(theirBefore, r.R.N) + Gain(insight, r.R.N) + ender, Stock(theirAfter, r.R.N));
        }
        Assert.Empty(Engine.Errors);
    }

    /// <summary>What the insight adds to a territory's resource: its first entry of that name.</summary>
    static int Gain(InsightCard insight, string resource)
    {
        TerritoryResource r = insight.Resources.FirstOrDefault(i => i.R.N.ToLower() == resource.ToLower());
        return r == null ? 0 : r.Q;
    }

    static void Step(List<PlayerCompleteBusinessState> steps)
    {
        if (GameMultiplayerClient.Instance == null || GameMultiplayerClient.Instance.Client.CurrentRoom == null)
        {
            return;
        }
        PlayerCompleteBusinessState state = GameMultiplayerClient.Instance.GetPlayerCompletedBusinessState(MyId);
        if (steps.Count == 0 || steps[steps.Count - 1] != state)
        {
            steps.Add(state);
        }
    }

    // ------------------------------------------------------------------ helpers

    static List<GameServer.PushMessage> Pushes()
    {
        lock (TestScenes.Server.Store)
        {
            return TestScenes.Server.Store.Messages.ToList();
        }
    }

    static string PopUpMessage()
    {
        PopUp popUp = Field<PopUp>(PopUpManager.Instance, "genericPopUp");
        return popUp.gameObject.activeSelf ? Field<Text>(popUp, "messagePopUp").text : null;
    }

    static Territory FriendTerritory()
    {
        return GameManager.Instance.GameMap.GetTerritory(GameMultiplayerClient.Instance.GetPlayerTerritory(FriendSeat));
    }

    /// <summary>The territory's data as the room holds it, read as the friend's game would.</summary>
    static TerritoryData RoomTerritory(OtherPlayer friend, Territory territory)
    {
        return Utils.DeserializeClass<TerritoryData>((string)friend.Room[Utils.RemoveEmptySpace(territory.Id)]);
    }

    static int Stock(TerritoryData data, string resource)
    {
        return data.R.First(r => r.R.N == resource).Q;
    }

    /// <summary>A resource, other than talent, that the territory holds at least 20 of.</summary>
    static string Held(Territory t, string other = null)
    {
        return t.Resources.First(r => r.R.N != "Talent" && r.R.N != other && r.Q >= 20).R.N;
    }

    static WorldResource Resource(string name)
    {
        return GameManager.Instance.GameResources.First(r => r.N == name);
    }

    /// <summary>The board card that shows the given seat.</summary>
    static PlayerCard Card(int seat)
    {
        List<PlayerCard> cards = Field<List<PlayerCard>>(PlayersCardsManager.Instance, "_listCards");
        return cards.First(c => c.PlayerOnline != null && c.PlayerOnline.ID == seat);
    }

    static Button OfferButton(int seat)
    {
        return Field<Button>(Card(seat), "_offerButton");
    }
}
