/*
 * A challenge that completes once enough territories hold at least a required amount of one
 * resource. CheckCompleted scans every territory on the game map and counts resource entries whose
 * name matches and whose quantity reaches the requirement. It stores the outcome in _completed.
 */
using UnityEngine;
using UnityEngine.Events;
using ExitGames.Client.Photon.LoadBalancing;

namespace ProjectParadise
{
    public class ChallengeLeaveTerritoryWithResource : ChallengeCard
    {
        private TerritoryResource _requiredResource;
        //Quantidade de territórios que devem atingir o requerimento
        private int _territoryQuantity;

        public TerritoryResource RequiredResource
        {
            get { return _requiredResource; }
            set { _requiredResource = value; }
        }

        public int TerritoryQuantity
        {
            get { return _territoryQuantity; }
            set { _territoryQuantity = value; }
        }

        public override bool CheckCompleted()
        {
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
                return false;

            // Once completed, later checks return false, so a caller sees true only on the call
            // that first meets the goal.
            if (_completed)
                return false;

            int count = 0;
            foreach (Territory territory in GameManager.Instance.GameMap.TerritoryList)
            {
                foreach (TerritoryResource res in territory.Resources)
                {
                    // Matching is by resource name only. A territory holding two entries with that
                    // name could add two to the count.
                    if (res.R.N == _requiredResource.R.N)
                    {
                        if (res.Q >= _requiredResource.Q)
                        {
                            count++;
                        }
                    }
                }
            } 

            // With TerritoryQuantity 2 and three qualifying entries, count is 3 and the challenge
            // completes. A TerritoryQuantity of 0 completes on the first non-tutorial check.
            _completed = (count >= _territoryQuantity);
            return (count >= _territoryQuantity);
        }
    }
}
