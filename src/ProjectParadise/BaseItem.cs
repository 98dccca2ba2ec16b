/*
 * Holds one in-app product's Unity Purchasing identity: a unique ID, per-store SKUs and a product
 * type set in the Inspector and exposed read-only, plus a purchase flag kept at runtime.
 */
using UnityEngine;
using UnityEngine.Purchasing;

namespace ProjectParadise
{
    [System.Serializable]
    public class BaseItem
    {
        #region Inspector Variables

        [SerializeField]
        protected string _uniqueID;

        [SerializeField]
        protected string _androidSKU;

        [SerializeField]
        protected string _iosSKU;

        [SerializeField]
        protected ProductType _type;

        #endregion


        #region Public Properties

        public string UniqueID { get { return _uniqueID; } }

        public string AndroidSKU { get { return _androidSKU; } }

        public string IOSSKU { get { return _iosSKU; } }

        public ProductType Type { get { return _type; } }

        /// <summary>
        /// An auto-property, so Unity does not serialize it; it starts false on each load until
        /// code sets it.
        /// </summary>
        public bool IsPurchased { get; set; }

        public string PlatformSKU
        {
            get
            {
                return _androidSKU;
            }
        }
        #endregion
    }
}
