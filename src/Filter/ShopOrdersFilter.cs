/*
 * Holds criteria for order documents: a comparison mode, string identifiers for the order, shop,
 * maker, poster and goods, three Begin/End DateTime pairs and a PostState. Every property just
 * stores and returns its field, so nothing depends on call order. CompareType starts at Equels and
 * PostedState at All; the rest stay null or DateTime.MinValue until set.
 */
using System;
using LorsaTix.Base;
using LorsaTix;
namespace LorsaTix.Filter
{
	public class ShopOrdersFilter
	{
		public ShopOrdersFilter()
		{}
	
		private FilterType.CompareType compareType = FilterType.CompareType.Equels; // 比较类型
		public FilterType.CompareType CompareType
		{
			get{return compareType;}
			set{compareType = value;}
		}
		
		
		private string orderMode; //订单模式
		public string OrderMode
		{
			get {return orderMode;}
			set {orderMode = value;}
		}
		
		private string orderType;//医院订单类型
		public string OrderType
		{
			get {return orderType;}
			set {orderType = value;}
		}
	
		private string orderId; //订单编号
		public string OrderId
		{
			get {return orderId;}
			set {orderId = value;}
		}
		
		private string manualId;
		public string ManualId
		{
			get {return manualId;}
			set {manualId = value;}
		}
		
		private string shop;//采购医院编号
		public string Shop
		{
			get {return shop;}
			set {shop = value;}
		}
		
		private string shopAbbrev; //采购医院名称
		public string ShopAbbrev
		{
			get {return shopAbbrev;}
			set {shopAbbrev = value;}
		}
		
		/// <summary>
		/// The order, input and posted date pairs are six independent fields. Unset ones remain
		/// DateTime.MinValue, and Begin may be later than End without any complaint here.
		/// </summary>
		private DateTime beginDate; //订单日期
		public DateTime BeginDate
		{
			get {return beginDate;}
			set {beginDate = value;}
		}
		
		private DateTime beginInputDate; //输入日期
		public DateTime BeginInputDate
		{
			get {return beginInputDate;}
			set {beginInputDate = value;}
		}
		
		private DateTime beginPostedDate; //过账日期
		public DateTime BeginPostedDate
		{
			get {return beginPostedDate;}
			set {beginPostedDate = value;}
		}

		private DateTime endDate; //订单日期结束

		public DateTime EndDate
		{
			get { return endDate;}
			set { endDate = value;}
		}

		private DateTime endInputDate; //输入日期结束
		public DateTime EndInputDate 
		{
			get { return endInputDate;}
			set { endInputDate = value;}
		}
	
		private DateTime endPostedDate; // 过账日期结束
		public DateTime EndPostedDate
		{
			get { return endPostedDate;}
			set { endPostedDate = value;}
		}
		/// <summary>
		/// An id and a name are held for the maker and again for the poster. They are separate
		/// fields, so setting one neither fills in nor checks the other.
		/// </summary>
		private string makerId;
		public string MakerId // 制单人ID
		{
			get {return makerId;}
			set {makerId = value;}
		}
		
		private string makerName; // 制单人姓名
		public string MakerName
		{
			set {makerName = value;}
			get {return makerName;}
		}
	
		
		private string postedUser;// 过账人ID
		public string PostedUser
		{
			get {return postedUser;}
			set {postedUser = value;}
		}

		private string postedUserName; // 过账人姓名
		public string PostedUserName
		{
			get {return postedUserName;}
			set {postedUserName = value;}
		}
		private PostState postedState = PostState.All; // 过账状态,默认不管是否过账

		public PostState PostedState 
		{
			get { return postedState;}
			set { postedState = value;}		
		}

		private string remark;
		public string Remark
		{
			get {return remark;}
			set {remark = value;}
		}
		
		private string userNo;
		public string UserNo
		{
			get { return userNo;}
			set { userNo = value;}
		}
		
		/// <summary>
		/// _GoodsNo is a single string, so one filter instance holds at most one goods number.
		/// </summary>
		private string _GoodsNo;
		public string GoodsNo
		{
			get { return _GoodsNo;}
			set { _GoodsNo = value;}
		}
	}

}
