/*
 * Serializable counterpart of OfferData that identifies its player by the integer PId instead of a
 * Player reference; the parameterless constructor sets PId to -1, and both start with an empty R
 * list and Ip, Ep and T at 0.
 */
using System.Collections.Generic;

namespace ProjectParadise
{
	[System.Serializable]
	public class OfferDataOnline
	{
		private int _pId, _ip,_ep,_t;
		private List<TerritoryResource> _r;

		public OfferDataOnline()
		{
			_pId = -1;
			_r = new List<TerritoryResource>();
			_ip = 0;
			_ep = 0;
		}

		public OfferDataOnline(int id)
		{
			_pId = id;
			_r = new List<TerritoryResource>();
			_ip = 0;
			_ep = 0;
		}

		public int PId
		{
			get{ return _pId; }
			set{ _pId = value; }
		}

		public List<TerritoryResource> R
		{
			get{ return _r; }
			set{ _r = value; }
		}

		public int Ip
		{
			get{ return _ip; }
			set{ _ip = value; }
		}
		public int Ep
		{
			get{ return _ep; }
			set{ _ep = value; }
		}
		public int T
		{
			get{ return _t; }
			set{ _t = value; }
		}
	}
}
