/*
 * Models a single-player trade between two Player objects as two OfferData halves. The half in
 * _toPlayer holds what the offer gives (the ...Offered properties), and the half in _fromPlayer
 * holds what it asks for (the ...Asked properties). ToString dereferences both players, so the
 * two-player constructor or Setup must assign them first. Switch swaps the halves so that a
 * counter-offer reverses roles and terms together, and Clone produces an independent copy for
 * editing.
 */
using System.Collections.Generic;
using System.Linq;
namespace ProjectParadise
{
    public class Offer
    {
        /// <summary>
        /// Both constructors start id at -1, and nothing in this class changes it; Clone carries it
        /// over through MemberwiseClone.
        /// </summary>
        public int id;
        private OfferData _toPlayer, _fromPlayer;
        public Offer()
        {
            id = -1;
            _toPlayer = new OfferData();
            _fromPlayer = new OfferData();
            IsNegotiating = false;
        }

        public Offer(Player from, Player to)
        {
            id = -1;
            _toPlayer = new OfferData(to);
            _fromPlayer = new OfferData(from);
            IsNegotiating = false;
        }

        public Player ToPlayer
        {
            get { return _toPlayer.Player; }
        }

        public Player FromPlayer
        {
            get { return _fromPlayer.Player; }
        }

        #region FP
        public int EntrepreneurPercentAsked
        {
            get { return _fromPlayer.EntrepreneurPercent; }
            set { _fromPlayer.EntrepreneurPercent = value; }
        }
        public int InvestorPercentAsked
        {
            get { return _fromPlayer.InvestorPercent; }
            set { _fromPlayer.InvestorPercent = value; }
        }
        public List<TerritoryResource> ResourcesAsked
        {
            get { return _fromPlayer.Resources; }
            set { _fromPlayer.Resources = value; }
        }
        public int TalentAsked
        {
            get { return _fromPlayer.Talent; }
            set { _fromPlayer.Talent = value; }
        }
        #endregion

        #region TP
        public int EntrepreneurPercentOffered
        {
            get { return _toPlayer.EntrepreneurPercent; }
            set { _toPlayer.EntrepreneurPercent = value; }
        }
        public int InvestorPercentOffered
        {
            get { return _toPlayer.InvestorPercent; }
            set { _toPlayer.InvestorPercent = value; }
        }
        public List<TerritoryResource> ResourcesOffered
        {
            get { return _toPlayer.Resources; }
            set { _toPlayer.Resources = value; }
        }
        public int TalentOffered
        {
            get { return _toPlayer.Talent; }
            set { _toPlayer.Talent = value; }
        }
        #endregion

        public bool IsNegotiating
        {
            get;
            set;
        }

        /// <summary>
        /// Writes the players into whichever OfferData objects currently fill each slot and leaves
        /// their percentages, talent and resources untouched, so it re-targets an offer without
        /// clearing its terms; it also ends negotiation mode.
        /// </summary>
        public void Setup(Player from, Player to)
        {
            _fromPlayer.Player = from;
            _toPlayer.Player = to;
            IsNegotiating = false;
        }

        /// <summary>
        /// Because whole OfferData objects are swapped, the former recipient becomes FromPlayer and
        /// the terms it was offered become the Asked terms; for example, Offered 10% investor and
        /// Asked 5% entrepreneur become Asked 10% investor and Offered 5% entrepreneur.
        /// IsNegotiating is set true on every call, so a second Switch restores the sides but not
        /// the flag.
        /// </summary>
        public void Switch()
        {
            OfferData temp = _toPlayer;
            _toPlayer = _fromPlayer;
            _fromPlayer = temp;
            IsNegotiating = true;
        }

        /// <summary>
        /// Builds a multi-line summary with an Offered block from ToPlayer's half and an Asked
        /// block from FromPlayer's half; zero or negative percentages and empty resource lists are
        /// left out, and talent is never shown.
        /// </summary>
        public override string ToString()
        {
            string offer = "From: " + FromPlayer.NameColored + " To: " + ToPlayer.NameColored + "\n";
            offer += "Offered:\n";
            if (EntrepreneurPercentOffered > 0)
            {
                offer += "Entrepreneur: " + EntrepreneurPercentOffered + "%\n";
            }
            if (InvestorPercentOffered > 0)
            {
                offer += "Investor: " + InvestorPercentOffered + "%\n";
            }
            if (ResourcesOffered.Count > 0)
            {
                offer += "Resources\n";
                foreach (TerritoryResource r in ResourcesOffered)
                {
                    // Each entry gets a leading newline after the header's own trailing newline,
                    // so the first entry follows a blank line.
                    offer += "\n" + r.R.N + " x " + r.Q;
                }
            }

            offer += "\n\nAsked\n";
            if (EntrepreneurPercentAsked > 0)
            {
                offer += "Entrepreneur: " + EntrepreneurPercentAsked + "%\n";
            }
            if (InvestorPercentAsked > 0)
            {
                offer += "Investor: " + InvestorPercentAsked + "%\n";
            }
            if (ResourcesAsked.Count > 0)
            {
                offer += "Resources\n";
                foreach (TerritoryResource r in ResourcesAsked)
                {
                    offer += "\n" + r.R.N + " x " + r.Q;
                }
            }
            return offer;
        }

        /// <summary>
        /// The clone gets its own copies of both OfferData objects and their resource lists, so
        /// editing either offer leaves the other as it was.
        /// </summary>
        public Offer Clone()
        {
            // MemberwiseClone copies id and the IsNegotiating backing field; the two OfferData
            // references it copies are then replaced so the clone does not share them.
            Offer clone = (Offer)this.MemberwiseClone();
            clone._toPlayer = Copy(_toPlayer);
            clone._fromPlayer = Copy(_fromPlayer);
            return clone;
        }

        private static OfferData Copy(OfferData data)
        {
            // The new list is built from the source's entries, so adding or removing resources on
            // one offer leaves the other's list alone; the Player reference itself is shared.
            return new OfferData(data.Player) { EntrepreneurPercent = data.EntrepreneurPercent, InvestorPercent = data.InvestorPercent, Talent = data.Talent, Resources = new List<TerritoryResource>(data.Resources) };
        }
    }
}
