/*
 * Online form of Offer that names players by id: _tp is the half the window shows on the local
 * side and _fp the half shown on the other side, and Switch swaps them for a counter-offer. Fp, Tp
 * and IsNegotiating have private setters, so outside code can swap or replace the halves only
 * through Setup, Switch or Clone, though it can still edit the values inside each half.
 */
namespace ProjectParadise
{
	[System.Serializable]
	public class OfferOnline
	{
		private int id;
		private OfferDataOnline _fp, _tp;

		public OfferOnline()
		{
			id = -1;
			_tp = new OfferDataOnline();
			_fp = new OfferDataOnline();
			IsNegotiating = false;
		}

		public OfferOnline(int fromId, int toId)
		{
			id = -1;
			_tp = new OfferDataOnline(toId);
			_fp = new OfferDataOnline(fromId);
			IsNegotiating = false;
		}

		public OfferDataOnline Fp
		{
			get{ return _fp;}
			private set{ _fp = value;}
		}
		public OfferDataOnline Tp
		{
			get{ return _tp; }
			private set{ _tp = value; }
		}

		public int ToPlayerId
		{
			get { return _tp.PId; }
		}

		public int FromPlayerId
		{
			get { return _fp.PId; }
		}

		public bool IsNegotiating
		{
			get;
			private set;
		}

		public void Setup(int fromId, int toId)
		{
			_tp.PId = toId;
			_fp.PId = fromId;
			IsNegotiating = false;
		}

		public void Switch()
		{
			OfferDataOnline temp = _tp;
			_tp = _fp;
			_fp = temp;
			IsNegotiating = true;
		}

		public override string ToString()
		{
			// Names are resolved through GameManager.Instance when the summary is built, so both
			// ids must be known to that singleton at that time.
			string offer = "From: " + GameManager.Instance.GetPlayerNameColoredOnline(_fp.PId) + " To: " + GameManager.Instance.GetPlayerNameColoredOnline(_tp.PId) + "\n";
			offer += "Offered:\n";
			if (_tp.Ep > 0)
			{
				offer += "Entrepreneur: " + _tp.Ep + "%\n";
			}
			if (_tp.Ip > 0)
			{
				offer += "Investor: " + _tp.Ip + "%\n";
			}
			if (_tp.R.Count > 0)
			{
				offer += "Resources\n";
				foreach (TerritoryResource r in _tp.R)
				{
					offer += "\n" + r.R.N + " x " + r.Q;
				}
			}

			offer += "\n\nAsked\n";
			if (_fp.Ep > 0)
			{
				offer += "Entrepreneur: " + _fp.Ep + "%\n";
			}
			if (_fp.Ip > 0)
			{
				offer += "Investor: " + _fp.Ip + "%\n";
			}
			if (_fp.R.Count > 0)
			{
				offer += "Resources\n";
				foreach (TerritoryResource r in _fp.R)
				{
					offer += "\n" + r.R.N + " x " + r.Q;
				}
			}
			return offer;
		}

		/// <summary>
		/// Copies the contents of both OfferDataOnline objects and their resource lists, so editing
		/// this offer leaves offerToClone as it was.
		/// </summary>
		public void Clone(OfferOnline offerToClone)
		{
			// Fills this existing instance instead of returning a new one; id is not copied, so
			// this object keeps its own id.
			_fp = Copy(offerToClone.Fp);
			_tp = Copy(offerToClone.Tp);
			IsNegotiating = offerToClone.IsNegotiating;
		}

		private static OfferDataOnline Copy(OfferDataOnline data)
		{
			// The new list holds the same entries as data.R, so later additions or removals in
			// either list do not reach the other.
			return new OfferDataOnline(data.PId) { Ip = data.Ip, Ep = data.Ep, T = data.T, R = new System.Collections.Generic.List<TerritoryResource>(data.R) };
		}
	}
}
