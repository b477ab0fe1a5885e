/*
 * Holds one grade entry as an integer number, a name, a decimal Discount and an integer Step. Each
 * is a plain field with no validation.
 */
using System.Data.SqlClient;
using System.Security.Cryptography;
using LorsaTix.SPromoEx;

namespace LorsaTix.Base
{
	public class VipGrade
    {
        public ObjectState ObjectState
        {
            get { return objectState; }
            set { objectState = value; }
        }
        private ObjectState objectState;
		
		public int  VipGradeSn
		{
			get { return vipGradeSn; } 
			set { vipGradeSn = value; }
		}

		private int vipGradeSn;
		
		public string VipGradeName
		{
			get { return vipGradeName; } 
			set { vipGradeName = value; }
		}

		private string vipGradeName;
		
		/// <summary>
		/// Any decimal is accepted with no range enforced, and the default is 0.
		/// </summary>
		public decimal Discount
		{
			get { return discount; } 
			set { discount = value; }
		}

		private decimal discount;
		
		public int Step
		{
			get { return step; } 
			set { step = value; }
		}
		
		private int step;
	}
}
