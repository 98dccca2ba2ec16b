using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    /// <summary>
    /// A flying resource token. It follows a path and reports its arrival to SendResourcesManager,
    /// rises from a territory, or drops onto one; each ends by destroying the token. The image
    /// shows the resource whose name contains one of the known words (talent otherwise).
    /// </summary>
    public class ResourcesMovement : FloatingToken
    {
        private const float SEGMENT_TIME = 0.75f;
        private const float RISE = 1f;
        private const float RISE_TIME = 1f;
        private const float DROP = 2f;
        private const float DROP_TIME = 0.5f;

        public Image resourceImage;

        [SerializeField] private Text _quantityText;
        [SerializeField] private Sprite _resourceTechnology;
        [SerializeField] private Sprite _resourceNatural;
        [SerializeField] private Sprite _resourceKnowledge;
        [SerializeField] private Sprite _resourceTalent;
        [SerializeField] private Sprite _resourcePeople;

        /// <summary>
        /// Flies through the points of path in order (the list is copied, so the caller may reuse
        /// it), then calls SendResourcesManager.ResourceDecrement once.
        /// </summary>
        public void SendSequenceToPath(List<Vector3> path, string resourceName)
        {
            resourceImage.sprite = GetResourceImage(resourceName);
            StartCoroutine(FollowPath(new List<Vector3>(path)));
        }

        public void SendResourceUp()
        {
            Vector3 start = transform.position;
            StartCoroutine(Move(start, start + new Vector3(0f, RISE, 0f), RISE_TIME));
        }

        /// <summary>
        /// Drops from position onto the territory below it, showing the quantity.
        /// </summary>
        public void SendResourceDown(Vector3 position, string resourceName, string quantity)
        {
            resourceImage.sprite = GetResourceImage(resourceName);
            _quantityText.text = quantity;
            StartCoroutine(Move(position, position + new Vector3(0f, -DROP, 0f), DROP_TIME));
        }

        private IEnumerator FollowPath(List<Vector3> path)
        {
            transform.position = path[0];
            for (int i = 1; i < path.Count; i++)
            {
                yield return StartCoroutine(Travel(path[i - 1], path[i], SEGMENT_TIME));
            }
            SingletonMonoBehaviour<SendResourcesManager>.Instance.ResourceDecrement();
            Destroy(gameObject);
        }

        private Sprite GetResourceImage(string name)
        {
            string lowerName = name.ToLower();
            if (lowerName.Contains("technology"))
                return _resourceTechnology;
            if (lowerName.Contains("natural"))
                return _resourceNatural;
            if (lowerName.Contains("knowledge"))
                return _resourceKnowledge;
            if (lowerName.Contains("people"))
                return _resourcePeople;
            return _resourceTalent;
        }
    }
}
