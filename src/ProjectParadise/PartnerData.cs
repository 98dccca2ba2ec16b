/*
 * Plain holder for one participant's share of a business. The player is fixed at construction;
 * both percentages can be changed by BusinessPartner when shares move.
 */
namespace ProjectParadise
{
	public class PartnerData {
		private Player _player;
		private int _investorPercent;
		private int _entrepreneurPercent;

		public PartnerData(Player p, int entrepreneurPercentage, int investorPercentage)
		{
			_player = p;
			_investorPercent = investorPercentage;
			_entrepreneurPercent = entrepreneurPercentage;
		}

		public Player Partner{
			get
			{
				return _player;
			}

		}
		
		public int InvestorPercentage{
			get
			{
				return _investorPercent;
			}
			set
			{
				_investorPercent = value;
			}

		}

		public int EntrepreneurPercentage{
			get
			{
				return _entrepreneurPercent;
			}
			set
			{
				_entrepreneurPercent = value;
			}
		}
	}
}
