/*
 * Plays a reward effect over every territory on the map and then adds a quantity of one named
 * resource to each. The public entry point starts a coroutine that first spawns a rising resource
 * icon at each spawn point. After one second, it raises the matching resource quantities, shows a
 * "+N" label, saves each territory and refreshes the territory panel.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

namespace ProjectParadise
{
    public class TerritoryRewards : SingletonMonoBehaviour<TerritoryRewards>
    {
        [SerializeField]
        Map _map;
        [SerializeField]
        GameObject _resourceCanvas;
        [SerializeField]
        Camera _camera;
        [SerializeField]
        GameObject _valueText;
        [SerializeField]
        Sprite _resourceTechnology;
        [SerializeField]
        Sprite _resourceNatural;
        [SerializeField]
        Sprite _resourceKnowledge;
        [SerializeField]
        Sprite _resourceTalent;
        [SerializeField]
        Sprite _resourcePeople;

        private string _resourceName;
        private int _numberResource;

        public void RewardToAllTerritory(string resourceName, int numberResource)
        {
            StartCoroutine(WaitToRewardAllTerritories(resourceName, numberResource));
        }

        /// <summary>
        /// The icons are spawned before the wait and the quantities applied after it, so each
        /// number appears once its icon has risen.
        /// </summary>
        IEnumerator WaitToRewardAllTerritories(string resourceName, int numberResource)
        {
            _resourceName = resourceName;
            _numberResource = numberResource;
            Debug.Log(_resourceName);

            foreach (Territory territory in _map.TerritoryList)
            {
                GameObject resource = Instantiate(_resourceCanvas);
                resource.GetComponent<ResourcesMovement>().SetCamera(_camera);
                iTween.ScaleAdd(resource, new Vector3(0.8f, 0.8f, 0.8f), 0.5f);
                resource.GetComponent<ResourcesMovement>().resourceImage.sprite = GetResourceImage(_resourceName);
                resource.GetComponent<ResourcesMovement>().SetCamera(_camera);
                resource.transform.position = territory.SpawnPoint.position;
                string spawnText = "+" + numberResource;
                resource.GetComponent<ResourcesMovement>().SendResourceUp();
            }
            yield return new WaitForSeconds(1);

            foreach (Territory territory in _map.TerritoryList)
            {
                foreach (TerritoryResource resources in territory.Resources)
                {
                    // An exact case-insensitive match on the resource name, unlike the substring
                    // matching in GetResourceImage.
                    if (resources.R.N.ToLower() == resourceName.ToLower())
                    {
                        // Goes through the Q setter, so the value is capped at 1800 and each
                        // territory's UpdateValues listener runs.
                        resources.Q += numberResource;

                        GameObject value = Instantiate(_valueText);
                        value.GetComponent<ResourceNumberQuantity>().SetCamera(_camera);
                        value.transform.position = territory.SpawnPoint.position;
                        value.GetComponent<ResourceNumberQuantity>().textValue.text = "+" + numberResource;
                        value.GetComponent<ResourceNumberQuantity>().UpValueBoard(value.transform.position, 1.5f);
                    }
                }
                // Called for every territory, including ones with no matching resource.
                // SaveOnlineData does nothing offline.
                territory.SaveOnlineData();
            }
            SingletonMonoBehaviour<TerritoryPanel>.Instance.SetTerritoryPanelValues();

            yield return new WaitForSeconds(3);
        }
        /// <summary>
        /// Waits four seconds, then invokes the action if one was passed.
        /// </summary>
        IEnumerator WaitNextAction(UnityAction action)
        {
            yield return new WaitForSeconds(4);
            if (action != null)
                action();
            action = null;
        }
        /// <summary>
        /// Picks the icon by case-insensitive substring. Any name that matches none of the four
        /// falls back to the talent sprite.
        /// </summary>
        Sprite GetResourceImage(string name)
        {
            if (name.ToLower().Contains("technology"))
                return _resourceTechnology;

            if (name.ToLower().Contains("natural"))
                return _resourceNatural;

            if (name.ToLower().Contains("knowledge"))
                return _resourceKnowledge;

            if (name.ToLower().Contains("people"))
                return _resourcePeople;

            if (name.ToLower().Contains("talent"))
                return _resourceTalent;

            return _resourceTalent;
        }
    }
}
