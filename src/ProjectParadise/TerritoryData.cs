/*
 * Holds the serializable state of one territory: the owner id, where -1 means unowned, the ids of
 * finished business cards, and one TerritoryResource per game resource. SetData fills the resource
 * list with random quantities. TerritoryResource clamps its quantity and notifies a listener on
 * each assignment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Xml.Serialization;

namespace ProjectParadise
{
    /// <summary>
    /// Data to be exchange
    /// </summary>
    [Serializable]
    public class TerritoryData
    {
        private int oid;
        private List<TerritoryResource> r;
        public List<string> finishedBusinessOnline;

        public TerritoryData()
        {
            this.oid = -1;
            this.finishedBusinessOnline = new List<string>();
            this.r = new List<TerritoryResource>();
        }

        public List<TerritoryResource> R
        {
            get { return r; }
            set { r = value; }
        }
        public int Oid
        {
            get { return oid; }
            set { oid = value; }
        }

        /// <summary>
        /// Random.Range with int arguments excludes the maximum, so each quantity is 1 to 6 times
        /// 100, that is 100 to 600.
        /// </summary>
        public void SetData()
        {
            foreach (var resource in GameManager.Instance.GameResources)
                this.r.Add(new TerritoryResource(resource, UnityEngine.Random.Range(1, 7) * 100));
        }
        /// <summary>
        /// Returns false without generating anything when the server already holds a value under
        /// the space-stripped id. It returns true only after generating, telling the caller to save
        /// instead of load.
        /// </summary>
        public bool SetData(string id)
        {
            var json = GameMultiplayerClient.Instance.GetTerritoryData(Utils.RemoveEmptySpace(id));
            if (json != null)
                return false;
            foreach (var resource in GameManager.Instance.GameResources)
                this.r.Add(new TerritoryResource(resource, UnityEngine.Random.Range(1, 7) * 100));
            return true;
        }
    }
    /// <summary>
    /// Data to be Saved
    /// </summary>
    [Serializable]
    public class TerritoryResource
    {
        public const int MAX_VALUE = 1800;
        [SerializeField]
        private WorldResource r;
        [SerializeField]
        private int q;
        public TerritoryResource() { }

        public TerritoryResource(WorldResource resource, int quantity)
        {
            r = resource;
            q = quantity;
        }
        /// <summary>
        /// The resource
        /// </summary>
        public WorldResource R
        {
            get { return r; }
            set { r = value; }
        }
        /// <summary>
        /// The resource quantity
        /// </summary>
        public int Q
        {
            get { return q; }
            // Clamps to 0..1800: assigning 2000 stores 1800 and assigning -50 stores 0. The
            // listener fires on every assignment, even when the value is unchanged.
            set
            {
                q = value;
                if (q > MAX_VALUE) q = MAX_VALUE;
                if (q < 0) q = 0;
                if (OnValueChange != null)
                    OnValueChange();
            }
        }

        public int TotalRequired
        {
            get;
            set;
        }
        public int ValueToFinishBusiness
        {
            get;
            set;
        }
        /// <summary>
        /// Kept out of XML serialization so a delegate is never written with the data.
        /// </summary>
        [XmlIgnore]
        public UnityAction OnValueChange { get; set; }
    }
}
