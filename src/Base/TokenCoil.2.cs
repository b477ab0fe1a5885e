/*
 * Holds one TokenCoil record as plain stored properties: id, payment, amount, validity dates,
 * default and owning customers, and entry, depose and posting details. It also holds discount, VIP
 * and type, plus LowerLimit and IsOverlay in a separate region. No property validates its value,
 * and nothing here enforces order between dates or links a flag to its operator and date fields.
 */
using System;
using Dorvitec.BusinessInterface;

namespace LorsaTix.Base{
	/// <summary>
	/// TokenCoil 购物券信息
	/// </summary>
	public class TokenCoil{
		public TokenCoil(){}

		private ObjectState objectState;
		public ObjectState ObjectState{
			get{ return this.objectState; }
			set{ this.objectState = value; }
		}

		#region 业务类
		
		/// <summary>
		/// Number starts at 1 rather than 0, so a new TokenCoil counts as a single item unless a
		/// caller changes it. Any int, including 0 or negative, is accepted.
		/// </summary>
		private int number = 1;
		public int Number{
			get{ return this.number; }
			set{ this.number = value; }
		}

		private string tokenCoilId;
		private string paymentId;
		private string paymentName;
		private decimal amount;
		/// <summary>
		/// TakeEffectDt and LapseDate are separate DateTimes. Nothing checks that one comes before
		/// the other, and when unset both read DateTime.MinValue.
		/// </summary>
		private DateTime takeEffectDt;
		private DateTime lapseDate;
		private string customerDefault;
		private string customerDefaultAbbrev;
		private string userId;
		private string userName;
		private DateTime inputDate;
		/// <summary>
		/// Depose does not set DeposeDate, DeposeOperator or DeposeOperatorName, which stay null or
		/// DateTime.MinValue until written. The same holds for Posted and its user and date fields.
		/// </summary>
		private bool depose;
		private DateTime deposeDate;
		private string deposeOperator;
		private string deposeOperatorName;
		private bool posted;
		private string postedUser;
		private string postedUserName;
		private DateTime postedDate;
		private string salesId;
		/// <summary>
		/// Discount defaults to 0 and is not applied to Amount anywhere in this class.
		/// </summary>
		private decimal discount;
		private string customerId;
		private string customerAbbrev;
		private string remark;
		private string manualId;
		private string vip;
		/// <summary>
		/// TokenCoilType is a free string, and no list of allowed types is checked here.
		/// </summary>
		private string tokenCoilType;
		public string TokenCoilId{
			get{ return this.tokenCoilId; }
			set{ this.tokenCoilId = value; }
		}

		public string PaymentId{
			get{ return this.paymentId; }
			set{ this.paymentId = value; }
		}

		public string PaymentName{
			get{ return this.paymentName; }
			set{ this.paymentName = value; }
		}

		public decimal Amount{
			get{ return this.amount; }
			set{ this.amount = value; }
		}

		public DateTime TakeEffectDt{
			get{ return this.takeEffectDt; }
			set{ this.takeEffectDt = value; }
		}

		public DateTime LapseDate{
			get{ return this.lapseDate; }
			set{ this.lapseDate = value; }
		}

		public string CustomerDefault{
			get{ return this.customerDefault; }
			set{ this.customerDefault = value; }
		}

		public string CustomerDefaultAbbrev{
			get{ return this.customerDefaultAbbrev; }
			set{ this.customerDefaultAbbrev = value; }
		}

		public string UserId{
			get{ return this.userId; }
			set{ this.userId = value; }
		}

		public string UserName{
			get{ return this.userName; }
			set{ this.userName = value; }
		}

		public DateTime InputDate{
			get{ return this.inputDate; }
			set{ this.inputDate = value; }
		}

		public bool Depose{
			get{ return this.depose; }
			set{ this.depose = value; }
		}

		public DateTime DeposeDate{
			get{ return this.deposeDate; }
			set{ this.deposeDate = value; }
		}

		public string DeposeOperator{
			get{ return this.deposeOperator; }
			set{ this.deposeOperator = value; }
		}

		public string DeposeOperatorName{
			get{ return this.deposeOperatorName; }
			set{ this.deposeOperatorName = value; }
		}

		public bool Posted{
			get{ return this.posted; }
			set{ this.posted = value; }
		}

		public string PostedUser{
			get{ return this.postedUser; }
			set{ this.postedUser = value; }
		}

		public string PostedUserName{
			get{ return this.postedUserName; }
			set{ this.postedUserName = value; }
		}

		public DateTime PostedDate{
			get{ return this.postedDate; }
			set{ this.postedDate = value; }
		}

		public string SalesId{
			get{ return this.salesId; }
			set{ this.salesId = value; }
		}

		public decimal Discount{
			get{ return this.discount; }
			set{ this.discount = value; }
		}

		public string CustomerId{
			get{ return this.customerId; }
			set{ this.customerId = value; }
		}

		public string CustomerAbbrev{
			get{ return this.customerAbbrev; }
			set{ this.customerAbbrev = value; }
		}

		public string Remark {
			get{ return remark; }
			set{ remark = value; }
		}

		public string ManualId {
			get{ return manualId; }
			set{ manualId = value; }
		}

		public string Vip {
			get{ return vip; }
			set{ vip = value; }
		}

		public string TokenCoilType{
			get{ return tokenCoilType; }
			set{ tokenCoilType = value; }
		}
		#endregion

		#region 平衡账务
		/// <summary>
		/// LowerLimit is a string, not a number, and is initialised so that it is non-null on a new
		/// object. A caller that compares it numerically must parse it first.
		/// </summary>
		private string _LowerLimit="";
		public string LowerLimit
		{
			get {
				return _LowerLimit;
			}
			set {
				_LowerLimit = value;
			}
		}
		/// <summary>
		/// IsOverlay is explicitly false, the same value an uninitialised bool would have.
		/// </summary>
		private bool _IsOverlay = false;
		public bool IsOverlay {
			get {
				return _IsOverlay;
			}
			set {
				_IsOverlay = value;
			}
		}
		#endregion
	}
}
