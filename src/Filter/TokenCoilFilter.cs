/*
 * Holds criteria for stored-value card records: a comparison mode, string ids and names, two
 * decimal amounts and five Begin/End DateTime pairs. It also has two state enums, DeposeState and
 * PostState. Each property only stores and returns its field, so no setting order is needed and no
 * member affects another. CompareType starts at Equels, and DeposeState and PostedState start at
 * All. The decimals start at 0m, strings at null and dates at DateTime.MinValue.
 */
using System;
using LorsaTix.Base;
using LorsaTix;
namespace LorsaTix.Filter
{
	public class TokenCoilFilter
	{
		public TokenCoilFilter()
		{}
		private FilterType.CompareType compareType = FilterType.CompareType.Equels; // 比较类型
		public FilterType.CompareType CompareType
		{
			get{return compareType;}
			set{compareType = value;}
		}
		
		private string tokenCoilId; // 储值卡编号
		public string TokenCoilId
		{
			get { return tokenCoilId;}
			set { tokenCoilId = value;}
		}
		
		private string paymentId;// 类型编号
		public string PaymentId
		{
			get {return paymentId;}
			set {paymentId = value;}
		}
		
		/// <summary>
		/// amount is a decimal defaulting to 0m, so a filter built without setting it carries 0
		/// rather than an empty value. discount further down behaves the same way.
		/// </summary>
		private decimal amount;//储值金额
		public decimal Amount
		{
			get {return amount;}
			set {amount = value;}
		}
		
		/// <summary>
		/// The effect-date pair is the first of five Begin/End pairs (effect, lapse, input, depose,
		/// posted). Each bound is independent and stays DateTime.MinValue until set.
		/// </summary>
		private DateTime beginTakeEffectDt; // 开始有效日期
		public DateTime BeginTakeEffectDt
		{
			get {return beginTakeEffectDt;}
			set {beginTakeEffectDt = value;}
		}

		private DateTime endTakeEffectDt; // 结束有效日期
		public DateTime EndTakeEffectDt
		{
			get { return endTakeEffectDt;}
			set { endTakeEffectDt = value;}
		}

		private DateTime beginLapseDate; // 开始失效日期
		public DateTime BeginLapseDate
		{
			get { return beginLapseDate;}
			set { beginLapseDate = value;}
		}
		
		private DateTime endLapseDate;// 结束失效日期
		public DateTime EndLapseDate 
		{
			get { return endLapseDate;}
			set { endLapseDate = value;}
		}
	
		/// <summary>
		/// CustomerDefault and CustomerDefaultAbbrev are distinct from CustomerId and
		/// CustomerAbbrev below. All four are stored separately and none is kept in step with
		/// another.
		/// </summary>
		private string customerDefault;// 默认客户编号
		public string CustomerDefault
		{
			get { return customerDefault;}
			set { customerDefault = value;}		
		}

		private string customerDefaultAbbrev;//默认客户简称
		public string CustomerDefaultAbbrev
		{
			get {return customerDefaultAbbrev;}
			set {customerDefaultAbbrev = value;}
		}

		
		private string userId; // 会员编号
		public string UserId
		{
			get {return userId;}
			set {userId = value;}
		}
		
		private string userName;//销售员
		public string UserName
		{
			get {return userName;}
			set {userName = value;}
		}
		
		private DateTime beginInputDate; // 开始日期
		public DateTime BeginInputDate
		{
			get {return beginInputDate;}
			set {beginInputDate = value;}
		}

		private DateTime endInputDate; // 结束日期
		public DateTime EndInputDate 
		{
			get { return endInputDate;}
			set { endInputDate = value;}
		}
		
		/// <summary>
		/// Starts at All, like postedState further down; the two enums are separate and assigned
		/// independently.
		/// </summary>
		private DeposeState deposeState = DeposeState.All;// 结仓状态,默认不管是否结仓
		public DeposeState DeposeState 
		{
			get { return deposeState;}
			set { deposeState = value;}		
		}
	
		private DateTime beginDeposeDate; // 结仓日期
		public DateTime BeginDeposeDate
		{
			get { return beginDeposeDate;}
			set { beginDeposeDate = value;}
		}

		/// <summary>
		/// endDeposeDate is the upper partner of beginDeposeDate above, with the same
		/// DateTime.MinValue default and no ordering check.
		/// </summary>
		private DateTime endDeposeDate;
        
		public DateTime EndDeposeDate
		{
			get { return endDeposeDate;}
			set { endDeposeDate = value;}
		}

		/// <summary>
		/// deposeOperator and deposeOperatorName are two separate strings; setting the operator
		/// does not look up or fill in the name.
		/// </summary>
		private string deposeOperator; //结仓人
		public string DeposeOperator 
		{
			get { return deposeOperator;}
			set { deposeOperator = value;}		
		}

		private string deposeOperatorName;
		public string DeposeOperatorName
		{
			get {return deposeOperatorName;}
			set {deposeOperatorName = value;}
		}
		private PostState postedState = PostState.All;// 过账状态,默认不管是否过账
		public PostState PostedState 
		{
			get { return postedState;}
			set { postedState = value;}		
		}

		private string postedUser;
		public string PostedUser
		{
			get {return postedUser;}
			set {postedUser = value;}
		}
		
		private string postedUserName;
		public string PostedUserName
		{
			get {return postedUserName;}
			set {postedUserName = value;}
		}
		
		private DateTime beginPostedDate; // 过账日期
		public DateTime BeginPostedDate
		{
			get {return beginPostedDate;}
			set {beginPostedDate = value;}
		}
		
		private DateTime endPostedDate; // 过账日期结束
		public DateTime EndPostedDate
		{
			get { return endPostedDate;}
			set { endPostedDate = value;}
		}

		private string salesId;
		public string SalesId
		{
			get {return salesId;}
			set {salesId = value;}
		}
		
		/// <summary>
		/// discount is a decimal, unlike the string Discount in CustomerVipFilter. It holds 0m
		/// until assigned, and any decimal is accepted, including negatives.
		/// </summary>
		private decimal discount;
		public decimal Discount
		{
			get {return discount;}
			set {discount = value;}
		}
		private string customerId;
		public string CustomerId
		{
			get {return customerId;}
			set {customerId = value;}
		}
		private string customerAbbrev;
		public string CustomerAbbrev
		{
			get {return customerAbbrev;}
			set {customerAbbrev = value;}
		}
		private string remark;
		public string Remark
		{
			get {return remark;}
			set {remark = value;}
		}
		private string manualId;
		public string ManualId
		{
			get {return manualId;}
			set {manualId = value;}
		}
	}

}
