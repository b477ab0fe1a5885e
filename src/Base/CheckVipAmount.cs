/*
 * Pairs a check id and a vip value with a decimal amount, plus an ObjectState marking the row's
 * edit status.
 */
namespace LorsaTix.Base
{
	/// <summary>
	/// CheckVipAmount 的摘要说明
	/// </summary>
	public class CheckVipAmount
	{
		#region privateVar
		/// <summary>
		/// Defaults to Added, the enum's zero value, because the empty constructor sets nothing.
		/// </summary>
		private ObjectState		objectState;
		private string			checkId;
		private string			vip;
		private decimal			amount;

		
		#endregion privateVar
		#region Atribute
		public ObjectState ObjectState{
			get{return objectState;}
			set{objectState=value;}
		}

		public string CheckId{
			get{return checkId;}
			set{checkId=value;}
		}

		public string Vip{
			get{return vip;}
			set{vip=value;}
		}

		public decimal Amount{
			get{return amount;}
			set{amount=value;}
		}

		#endregion Atribute
		#region method
		public CheckVipAmount()
		{
		}
		#endregion method
	}
}
