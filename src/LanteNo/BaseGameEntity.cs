/*
 * Abstract base for game objects that take a unique integer ID in Awake, register on the entity
 * manager's broadcast channel, and drive a StateMachine. Update advances an elapsed-time counter
 * and then ticks the machine. Incoming Telegrams go straight to the machine's HandleMessage.
 */
namespace LanteNo
{
    using UnityEngine;

    public abstract class BaseGameEntity : MonoBehaviour
    {
        public enum TargetStatus
        {
            Inactive = 0,
            InProgress,
            Achieved,
            Failed
        };

        public int ID
        { get { return mID; } }

        private int mID;

        protected EntityType mType;

        protected bool mTag;

        public bool Tagged
        { get { return mTag; } }

        protected bool mReadyForTriggerUpdate;

        protected bool mAlive;

        protected StateMachine mFSM;

        public StateMachine FSM
        { get { return mFSM; } }

        protected float mTime;

        protected BaseGameEntity()
        {
        }

        /// <summary>
        /// Shared by every subclass. After ResetNextValidID, new entities reuse IDs already handed
        /// out, and the manager's Dictionary.Add throws if the old entities are still registered.
        /// </summary>
        private static int sNextValidID = 0;

        public virtual void Awake()
        {
            mType = EntityType.DEFAULT_ENTITY_TYPE;
            // Post-increment: the first entity gets 0 and the next gets 1.
            mID = NextValidID();
            mFSM = new StateMachine(this);

            // A subclass that overrides Awake without calling base.Awake gets no ID, no state
            // machine and no registration.
            EntityManager.Instance().RegisterEntity(this);
        }

        public virtual void Start()
        {
            mTag = false;
            mReadyForTriggerUpdate = false;
            mAlive = true;
            // The counter starts at 30, so GetTime returns 30 before any frame has run; only
            // ResetTimer brings it to 0.
            mTime = 30;
        }

        public virtual void Update()
        {
            mTime += Time.deltaTime;
            mFSM.Update();
        }

        public virtual void FixedUpdate()
        {
            mFSM.FixedUpdate();
        }

        private int NextValidID()
        {
            return sNextValidID++;
        }

        public virtual bool HandleMessage(Telegram msg)
        {
            return mFSM.HandleMessage(msg);
        }

        /// <summary>
        /// Peeks at the ID the next entity will receive without consuming it.
        /// </summary>
        public static int GetNextValidID()
        { return sNextValidID; }

        public static void ResetNextValidID()
        { sNextValidID = 0; }

        public void Tag()
        {
            mTag = true;
        }

        public void UnTag()
        {
            mTag = false;
        }

        public float GetTime()
        {
            return mTime;
        }

        public void ResetTimer()
        {
            mTime = 0.0f;
        }

        public EntityType GetEntityType()
        {
            return mType;
        }

        public void ChangeState(State newState)
        {
            mFSM.ChangeState(newState);
        }
    }
}
