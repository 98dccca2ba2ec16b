/*
 * Exercises the CPU players' messaging layer by hooking a recording state onto bare entities.
 * Telegrams sent through MessageDispatcher reach an entity's current state either with no delay or
 * on a later DispatchDelayedMessages call once their time has passed. A state change runs Exit on
 * the old state before Enter on the new one and keeps the old one for RevertToPreviousState. Three
 * priority queues pop in their own orders, and telegrams compare equal when their times fall
 * within a window. Tests that build entities reset the engine and the entity registry first
 * through NewEntity.
 */
using System.Collections.Generic;
using LanteNo;
using UnityEngine;
using Xunit;

/// <summary>The CPU players' messaging: telegrams, state machine and priority queues.</summary>
public class LanteNoTests
{
    /// <summary>
    /// Logs Enter, Exit and each received message name in arrival order, so a test can compare the
    /// whole sequence. OnMessage returns true to report every message as handled, and Execute
    /// records nothing.
    /// </summary>
    class Recorder : State
    {
        public readonly List<string> Calls = new List<string>();
        readonly string _name;
        public Recorder(string name) { _name = name; }
        public override void Enter(BaseGameEntity entity) { Calls.Add(_name + ".Enter"); }
        public override void Execute(BaseGameEntity entity) { }
        public override void ExecuteInFixedUpdate(BaseGameEntity entity) { }
        public override void Exit(BaseGameEntity entity) { Calls.Add(_name + ".Exit"); }
        public override bool OnMessage(BaseGameEntity entity, Telegram message) { Calls.Add(_name + ":" + message.Message); return true; }
    }

    /// <summary>
    /// A concrete BaseGameEntity with no behaviour of its own; it only hosts a state machine and an
    /// ID.
    /// </summary>
    class Entity : BaseGameEntity { }

    /// <summary>
    /// Resets the engine and the entity manager before creating the GameObject, so the new entity
    /// registers into an empty registry and earlier tests leave nothing behind.
    /// </summary>
    static Entity NewEntity()
    {
        TestScenes.ResetEngine();
        EntityManager.Instance().Reset();
        return new GameObject("cpu").AddComponent<Entity>();
    }

    [Fact]
    public void TelegramsReachTheCurrentStateAtOnceOrWhenTheirTimeComes()
    {
        Entity entity = NewEntity();
        var state = new Recorder("good");
        entity.ChangeState(state);
        var other = new Recorder("other");
        new GameObject("cpu2").AddComponent<Entity>().ChangeState(other);

        // The zero-delay telegram is already in the calls after the first DispatchDelayedMessages,
        // while those with delays of 0.5 and 1 are not.
        MessageDispatcher.Instance().DispatchMessage(0, -1, entity.ID, MessageType.MAKE_OFFER, null);
        MessageDispatcher.Instance().DispatchMessage(1, -1, entity.ID, MessageType.CHECK_OFFER_LIST, null);
        // A delayed broadcast: two telegrams due at the same moment.
        MessageDispatcher.Instance().DispatchMessage(0.5, -1, EntityType.DEFAULT_ENTITY_TYPE, MessageType.TURN_GOOD, null, true);
        // A receiver that leaves before its telegram is due gets nothing, and the others still do.
        Entity gone = new GameObject("cpu3").AddComponent<Entity>();
        // This telegram is queued for a receiver that is unregistered before it is due, and the
        // checks below show that the other receivers still get theirs.
        MessageDispatcher.Instance().DispatchMessage(0.5, -1, gone.ID, MessageType.MAKE_OFFER, null);
        EntityManager.Instance().UnregisterEntity(gone);
        MessageDispatcher.Instance().DispatchDelayedMessages();
        Assert.Equal(new[] { "good.Enter", "good:MAKE_OFFER" }, state.Calls);

        // Advancing frames until Time.time passes 1.1 goes beyond both due times. "good" then
        // records TURN_GOOD (0.5) before CHECK_OFFER_LIST (1), which is due-time order, not send
        // order.
        Engine.RunUntil(() => Time.time > 1.1f, 100);
        MessageDispatcher.Instance().DispatchDelayedMessages();
        Assert.Equal(new[] { "good.Enter", "good:MAKE_OFFER", "good:TURN_GOOD", "good:CHECK_OFFER_LIST" }, state.Calls);
        // The broadcast also reached the second entity, which received no other telegram.
        Assert.Equal(new[] { "other.Enter", "other:TURN_GOOD" }, other.Calls);
    }

    [Fact]
    public void ChangingStateExitsTheOldOneThenEntersTheNewAndKeepsThePrevious()
    {
        Entity entity = NewEntity();
        var good = new Recorder("good");
        var bad = new Recorder("bad");
        entity.ChangeState(good);
        // Changing from good to bad records good.Exit; bad only records its Enter.
        entity.ChangeState(bad);

        Assert.Equal(new[] { "good.Enter", "good.Exit" }, good.Calls);
        Assert.Equal(new[] { "bad.Enter" }, bad.Calls);
        Assert.Same(good, entity.FSM.PreviousState);
        entity.FSM.RevertToPreviousState();
        Assert.Same(good, entity.FSM.CurrentState);
    }

    [Fact]
    public void PriorityQueuesPopInOrder()
    {
        // The indexed queue pops indices by ascending key: 1f sits at index 2, 2f at 0, 5f at 3
        // and 9f at 1, which gives 2, 0, 3, 1. PriorityQ pops the largest key first and
        // PriorityQLow the smallest. Each capacity of 4 matches the number of inserts.
        var keys = new List<float> { 2f, 9f, 1f, 5f };
        var high = new PriorityQ(4);
        var low = new IndexedPriorityQLow(keys, 4);
        var lowest = new PriorityQLow(4);
        for (int i = 0; i < keys.Count; i++)
        {
            high.Insert(keys[i]);
            low.insert(i);
            lowest.insert(keys[i]);
        }
        Assert.Equal(new[] { 1f, 2f, 5f, 9f }, new[] { lowest.pop(), lowest.pop(), lowest.pop(), lowest.pop() });
        Assert.Equal(new[] { 9f, 5f, 2f, 1f }, new[] { high.pop(), high.pop(), high.pop(), high.pop() });
        Assert.Equal(new[] { 2, 0, 3, 1 }, new[] { low.Pop(), low.Pop(), low.Pop(), low.Pop() });
    }

    [Fact]
    public void TelegramsWithinTheTimeWindowAreEqual()
    {
        // Telegrams that match in sender, receiver and message compare by time: 1.0 and 1.2 count
        // as equal, 1.0 and 1.3 do not, and the earlier one is then less.
        var a = new Telegram(1.0, 1, 2, MessageType.MAKE_OFFER, null);
        Assert.True(a == new Telegram(1.2, 1, 2, MessageType.MAKE_OFFER, null));
        Assert.False(a == new Telegram(1.3, 1, 2, MessageType.MAKE_OFFER, null));
        Assert.True(a < new Telegram(1.3, 1, 2, MessageType.MAKE_OFFER, null));
    }
}
