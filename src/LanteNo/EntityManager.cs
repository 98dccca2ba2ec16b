/*
 * Process-wide registry that maps each MessageChannel to its own ID-to-entity dictionary; entities
 * join the broadcast channel by default. GetEntityFromID and the no-argument listing read only the
 * broadcast channel. An entity registered only on another channel can therefore be reached only
 * through GetListOfEntities(channel).
 */
namespace LanteNo
{
    using System.Collections.Generic;

    public class EntityManager
    {

        /// <summary>
        /// Created by the static initializer, so Instance returns this same object every time.
        /// </summary>
        private static EntityManager sInstance = new EntityManager();

        public static EntityManager Instance()
        {
            return sInstance;
        }

        private Dictionary<MessageChannel, Dictionary<int, BaseGameEntity>> mEntityMap = new Dictionary<MessageChannel, Dictionary<int, BaseGameEntity>>();

        public void RegisterEntity(BaseGameEntity newEntity)
        {
            RegisterEntity(MessageChannel.BROADCAST_CHANNEL, newEntity);
        }

        public void RegisterEntity(MessageChannel channel, BaseGameEntity newEntity)
        {
            if (!mEntityMap.ContainsKey(channel))
            {
                // Channels are created lazily, on their first registration.
                mEntityMap.Add(channel, new Dictionary<int, BaseGameEntity>());
            }

            // Dictionary.Add throws ArgumentException if this ID is already on the channel.
            mEntityMap[channel].Add(newEntity.ID, newEntity);
        }

        public BaseGameEntity GetEntityFromID(int id)
        {
            if (mEntityMap.ContainsKey(MessageChannel.BROADCAST_CHANNEL) && mEntityMap[MessageChannel.BROADCAST_CHANNEL].ContainsKey(id))
            {
                return mEntityMap[MessageChannel.BROADCAST_CHANNEL][id];
            }

            return null;
        }

        public void UnregisterEntity(BaseGameEntity pEntity)
        {
            // Removes the entity from every channel that holds its ID.
            foreach(Dictionary<int, BaseGameEntity> map in mEntityMap.Values)
            {
                if(map.ContainsKey(pEntity.ID))
                {
                    map.Remove(pEntity.ID);
                }
            }
        }

        public void UnregisterEntity(MessageChannel channel, BaseGameEntity pEntity)
        {
            // Unlike the overload above, this one requires the channel to exist: the indexer
            // throws KeyNotFoundException for a channel that has never been registered.
            if(mEntityMap[channel].ContainsKey(pEntity.ID))
            {
                mEntityMap[channel].Remove(pEntity.ID);
            }
        }

        public void Reset()
        {
            // Drops every channel. Reset(channel) instead keeps the channel with an empty
            // dictionary.
            mEntityMap.Clear();
        }

        public void Reset(MessageChannel channel)
        {
            if(mEntityMap.ContainsKey(channel))
            {
                mEntityMap[channel].Clear();
            }
        }

        public List<BaseGameEntity> GetListOfEntities()
        {
            return GetListOfEntities(MessageChannel.BROADCAST_CHANNEL);
        }

        public List<BaseGameEntity> GetListOfEntities(MessageChannel channel)
        {
            Dictionary<int, BaseGameEntity> map;
            // Returns a new list, so callers can register or unregister while looping over it; an
            // unknown channel yields an empty list.
            return mEntityMap.TryGetValue(channel, out map) ? new List<BaseGameEntity>(map.Values) : new List<BaseGameEntity>();
        }

    }
}
