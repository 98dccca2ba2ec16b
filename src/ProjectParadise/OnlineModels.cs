/*
 * Serializable records of how a business card's shares split between its owner and partners. The
 * owner starts at 100 entrepreneur and 100 investor percent. AddPartner moves percentages from the
 * owner to a partner, merging repeat partners by id. SortPartners orders partners by a weighted
 * score. PartnerDataOnline holds one player's id and the two percentages.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ProjectParadise
{
    [Serializable]
    public class BusinessPartnerOnline
    {
        //playerId (creator, the owner)
        private PartnerDataOnline _o;
        // list bellow the ownerId with partner (user with same businessCard)
        private List<PartnerDataOnline> _p;
        /// <summary>
        /// The parameterless constructor leaves _o and _p null. AddPartner and SortPartners need
        /// the ownerId constructor, or values set through O and P first.
        /// </summary>
        public BusinessPartnerOnline() { }

        public BusinessPartnerOnline(int ownerId)
        {
            _o = new PartnerDataOnline(ownerId, 100, 100);
            _p = new List<PartnerDataOnline>();
        }

        public PartnerDataOnline O
        {
            get { return _o; }
            set { _o = value; }
        }

        public List<PartnerDataOnline> P
        {
            get { return _p; }
            set { _p = value; }
        }
        /// <summary>
        /// get all percentes and add to the owner card matrix
        /// </summary>
        /// <param name="newPartnerId"></param>
        /// <param name="entrepreneurPercent"></param>
        /// <param name="investorPercent"></param>
        public void AddPartner(int newPartnerId, int entrepreneurPercent, int investorPercent)
        {
            // The call is skipped only when both amounts are below 1, so a call with one zero
            // still records the other. For example, starting from owner 100/100, AddPartner(7, 30,
            // 20) leaves the owner at EP 70, IP 80 and partner 7 at 30/20. A second AddPartner(7,
            // 10, 0) makes the owner EP 60 and the partner EP 40.
            if (entrepreneurPercent < 1 && investorPercent < 1)
            {
                return;
            }

            PartnerDataOnline partner = GetPartner(newPartnerId);

            if (partner == null)
            {
                _p.Add(new PartnerDataOnline(newPartnerId, entrepreneurPercent, investorPercent));
            }
            else
            {
                partner.EP += entrepreneurPercent;
                partner.IP += investorPercent;
            }

            //descount owner %
            _o.IP -= investorPercent;
            _o.EP -= entrepreneurPercent;
        }

        private PartnerDataOnline GetPartner(int partnerId)
        {
            foreach (PartnerDataOnline p in _p)
            {
                if (p.PId == partnerId)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// group by user the percentages in the final card
        /// </summary>
        public void SortPartners()
        {
            // A bubble sort, descending by the score EP*2 + IP. A partner with EP 30, IP 20 scores
            // 80 and goes before one with EP 10, IP 50, which scores 70. Equal scores keep their
            // order, because only a strictly smaller score swaps.
            for (int i = 0; i < _p.Count; i++)
            {
                for (int c = 0; c < _p.Count - 1; c++)
                {
                    PartnerDataOnline currentP = _p[c];
                    PartnerDataOnline nextiP = _p[c + 1];

                    int valueNow = (currentP.EP * 2) + (currentP.IP * 1);
                    int valueNext = (nextiP.EP * 2) + (nextiP.IP * 1);

                    if (valueNow < valueNext)
                    {
                        _p[c] = nextiP;
                        _p[c + 1] = currentP;
                    }
                }
            }
        }
    }
    [Serializable]
    public class PartnerDataOnline
    {
        private int _pId;
        private int _iP;
        private int _eP;

        public PartnerDataOnline() { }

        /// <summary>
        /// The entrepreneur percentage comes before the investor one in the arguments, while the
        /// fields are assigned investor first.
        /// </summary>
        public PartnerDataOnline(int playerId, int entrepreneurPercentage, int investorPercentage)
        {
            _pId = playerId;
            _iP = investorPercentage;
            _eP = entrepreneurPercentage;
        }

        public int PId
        {
            get { return _pId; }
            set { _pId = value; }
        }
        public int IP
        {
            get { return _iP; }
            set { _iP = value; }
        }
        public int EP
        {
            get { return _eP; }
            set { _eP = value; }
        }
    }
}
