/*
 * Holds one side of an Offer: the Player it belongs to, two percentages, a talent amount and a
 * resource list. Both constructors start with an empty list, zero percentages and talent at the
 * int default of 0; the parameterless one leaves Player null.
 */
using System.Collections.Generic;

namespace ProjectParadise
{
	public class OfferData
	{
		private Player _player;
		private List<TerritoryResource> _resources;
		private int _investorPercent, _entrepreneurPercent, _talent;

		public OfferData()
		{
			_player = null;
			_resources = new List<TerritoryResource>();
			_investorPercent = 0;
			_entrepreneurPercent = 0;
		}
		public OfferData(Player p)
		{
			_player = p;
			_resources = new List<TerritoryResource>();
			_investorPercent = 0;
			_entrepreneurPercent = 0;
		}

		public int EntrepreneurPercent{get{ return _entrepreneurPercent; } set{ _entrepreneurPercent=value;}}
		public int InvestorPercent{ get{ return _investorPercent; } set{ _investorPercent = value; } }
		public int Talent{ get{ return _talent; } set{ _talent = value; } }
		public Player Player{ get{ return _player; } set{ _player = value; } }
		/// <summary>
		/// The setter stores the caller's list itself, so later changes made through that list show
		/// up here.
		/// </summary>
		public List<TerritoryResource> Resources{ get{ return _resources; } set{ _resources = value; } }
	}
}
