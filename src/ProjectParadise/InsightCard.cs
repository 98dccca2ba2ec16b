/*
 * Data for an insight card: a list of resource amounts and which reward flow delivers them.
 * SetType maps the text "player", "players" and "territory" to the reward target. Any other text
 * keeps the current target.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectParadise
{
    public class InsightCard : BaseCard
    {
        /// <summary>
        /// Selects which flow InsightCardObject.SendRewards and ButtonAction run for this card.
        /// </summary>
        public enum InsightTypeReward
        {
            TERRITORYPANEL, //rewarda o jogador da vez com os recursos
            ALLPLAYERS,
            ALLTERRITORIES,
        }

        [SerializeField]
        private InsightTypeReward _rewardType;
        [SerializeField]
        protected List<TerritoryResource> _resourcesArray;

        public InsightTypeReward RewardType
        {
            get { return _rewardType; }
            set { _rewardType = value; }
        }

        /// <summary>
        /// The list is created on first read, so cards built without resources still report an
        /// empty list that callers can add to.
        /// </summary>
        public List<TerritoryResource> Resources
        {
            get {
                if (_resourcesArray == null)
                {
                    _resourcesArray = new List<TerritoryResource>();
                }
                return _resourcesArray; }
        }

        public override void Init()
        {

        }

        public void SetType(string type)
        {
            switch (type)
            {
                case "player":
                    _rewardType = InsightTypeReward.TERRITORYPANEL;
                    break;
                case "players":
                    _rewardType = InsightTypeReward.ALLPLAYERS;
                    break;
                case "territory":
                    _rewardType = InsightTypeReward.ALLTERRITORIES;
                    break;
            }
        }
    }
}
