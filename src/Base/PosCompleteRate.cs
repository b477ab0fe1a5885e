/*
 * Carries six decimal figures for a point-of-sale completion report: three discount amounts
 * (overall, on-line and under-line), a sales target, a balance and a completion rate.
 */
using System.Web;
using Dorvitec.BusinessInterface;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Policy;

namespace LorsaTix.Base{
	public class PosCompleteRate{
		public PosCompleteRate(){}


		private ObjectState objectState;
		public ObjectState ObjectState{
			get{ return this.objectState; }
			set{ this.objectState = value; }
		}


		private decimal discountAmount;
		public decimal DiscountAmount{
			get{ return this.discountAmount; }
			set{ this.discountAmount = value; }
		}

		private decimal discountAmountOnLine;
		public decimal DiscountAmountOnLine{
			get{ return this.discountAmountOnLine; }
			set{ this.discountAmountOnLine = value; }
		}

		private decimal discountAmountUnderLine;
		public decimal DiscountAmountUnderLine{
			get{ return this.discountAmountUnderLine; }
			set{ this.discountAmountUnderLine = value; }
		}
		
		private decimal saleTargetAmount;
		public decimal SaleTargetAmount{
			get{ return this.saleTargetAmount; }
			set{ this.saleTargetAmount = value; }
		}

		private decimal balanceAmount;
		public decimal BalanceAmount{
			get{ return this.balanceAmount; }
			set{ this.balanceAmount = value; }
		}

		/// <summary>
		/// CompleteRate is stored, not derived. It is never recalculated from SaleTargetAmount or
		/// the other amounts, and on a new object every figure is simply 0.
		/// </summary>
		private decimal completeRate;
		public decimal CompleteRate{
			get{ return this.completeRate; }
			set{ this.completeRate = value; }
		}

	}
}
