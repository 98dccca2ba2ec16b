/*
 * Tracks how a business is shared between its owner and partners. The owner starts with 100
 * entrepreneur and 100 investor percent; each grant moves points from the owner to a partner.
 * SortPartners orders partners by a weighted score.
 */
namespace ProjectParadise
{
	using System.Collections.Generic;

	public class BusinessPartner
	{
		private PartnerData _owner;
		private List<PartnerData> _partners;

		public BusinessPartner(Player owner)
		{
			_owner = new PartnerData(owner, 100, 100);
			_partners = new List<PartnerData>();
		}

		public PartnerData Owner{
			get
			{
				return _owner;
			}
		}

		public List<PartnerData> Partners{
			get
			{
				return _partners;
			}

		}

		public void AddPartner(Player newPartner, int entrepreneurPercent, int investorPercent)
		{
			// A grant where both percentages are below 1 is ignored.
			if(entrepreneurPercent < 1 && investorPercent < 1) return;

			PartnerData exists = GetPartner(newPartner);

			if(exists == null)
			{
				_partners.Add(new PartnerData(newPartner, entrepreneurPercent, investorPercent));
			} 
			else
			{
				// Repeat grants to the same player add to that partner's existing entry instead of
				// creating a second one.
				exists.EntrepreneurPercentage += entrepreneurPercent;
				exists.InvestorPercentage += investorPercent;
			}

			// The owner loses exactly what was granted. Giving 20 entrepreneur and 10 investor
			// leaves the owner at 80 and 90.
			_owner.InvestorPercentage -= investorPercent;
			_owner.EntrepreneurPercentage -= entrepreneurPercent;
		}

		private PartnerData GetPartner(Player partner)
		{
			foreach(PartnerData pd in _partners)
			{
				if(pd.Partner == partner)
				{
					return pd;
				}
			}

			return null;
		}

		/// <summary>
		/// Bubble sort, highest score first, with score = 2 × entrepreneur + investor. For example,
		/// (10, 30) scores 50 and outranks (20, 5), which scores 45. Equal scores never swap, so
		/// their order is kept.
		/// </summary>
		public void SortPartners()
		{
			for(int i = 0; i<_partners.Count; i++) 
			{
				for(int j = 0; j < _partners.Count-1; j++) 
				{
					PartnerData p1 = _partners[j];
					PartnerData p2 = _partners[j+1];


					int p1Percentage = p1.EntrepreneurPercentage * 2 + p1.InvestorPercentage * 1;
					int p2Percentage = p2.EntrepreneurPercentage * 2 + p2.InvestorPercentage * 1;

					if(p1Percentage < p2Percentage) 
					{
						_partners[j] = p2;
						_partners[j+1] = p1;
					}
				}
			}
		}
	}

}
