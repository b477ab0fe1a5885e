/*
 * Holds criteria for stock-count documents: a comparison mode, shop and warehouse identifiers and
 * names, three Begin/End DateTime pairs, maker and poster details, an int type code and two bool
 * switches. Each property is a direct get/set over its field, with no validation and no links
 * between members. CompareType starts at Equels and PostedState at All. Strings start null, dates
 * start at DateTime.MinValue, type starts at 0 and the bools start false.
 */
using System;
using LorsaTix.Base;
using LorsaTix;

namespace LorsaTix.Filter
{
	public class StocktakeFilter
	{
		public StocktakeFilter()
		{}
		private FilterType.CompareType compareType = FilterType.CompareType.Equels; // 比较类型
		public FilterType.CompareType CompareType
		{
			get{return compareType;}
			set{compareType = value;}
		}
		
		/// <summary>
		/// pdTimes is plain text; no count or format is enforced when it is assigned.
		/// </summary>
		private string pdTimes;
		public string PdTimes
		{
			get { return pdTimes;}
			set { pdTimes = value;}
		}
		
		private string stocktakeId; // 盘点编号
		public string StocktakeId
		{
			get {return stocktakeId;}
			set {stocktakeId = value;}
		}
		
		private string manualId; // 单据编号(手工生成)
		public string ManualId
		{
			get {return manualId;}
			set {manualId = value;}
		}
		
		private string shop; // 盘点医院编号
		public string Shop
		{
			get {return shop;}
			set {shop = value;}
		}
		
		private string shopAbbrev;// 医院简称
		public string ShopAbbrev
		{
			get {return shopAbbrev;}
			set {shopAbbrev = value;}
		}
		
		/// <summary>
		/// Warehouse_No and Warehouse_Na are separate strings, and neither is derived from the
		/// other.
		/// </summary>
		private string warehouse_No;
		public string Warehouse_No
		{
			get { return warehouse_No;}
			set { warehouse_No = value;}
		}

		private string warehouse_Na;
		public string Warehouse_Na
		{
			get {return warehouse_Na;}
			set {warehouse_Na = value;}
		}
		
		
		/// <summary>
		/// The count, input and posted date pairs are independent. Each bound stays
		/// DateTime.MinValue until set, and no Begin-before-End rule is applied.
		/// </summary>
		private DateTime beginDate; // 盘点日期
		public DateTime BeginDate
		{
			get {return beginDate;}
			set {beginDate = value;}
		}
		
		private DateTime beginInputDate; // 输入日期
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

		private DateTime endDate; //盘点日期结束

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
		/// Maker and poster are each kept as an id plus a name, four fields in all that are
		/// assigned independently.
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
		
		/// <summary>
		/// type is an int defaulting to 0, while the Type members of the other filters are string
		/// or short. No allowed values are listed here.
		/// </summary>
		private int type;
		public int Type
		{
			get { return type;}
			set { type = value;}
		}
		
		private string userNo;
		public string UserNo
		{
			get { return userNo;}
			set { userNo = value;}
		}
		
		private string _GoodsNo;
		/// <summary>
		/// 筛选包含商品
		/// </summary>
		public string GoodsNo
		{
			get{ return _GoodsNo; }
			set{ _GoodsNo = value; }
		}
		
		/// <summary>
		/// IsEditRight and IsAgent both start false, so an untouched instance reports false for
		/// each.
		/// </summary>
		private bool _IsEditRight;
		/// <summary>
		/// 是否修改权限、新调整的修改权限功能
		/// </summary>
		public bool IsEditRight
		{
			get { return _IsEditRight;}
			set { _IsEditRight = value;}
		}
		
		private bool _IsAgent;
		/// <summary>
		/// 是否代管
		/// </summary>
		public bool IsAgent
		{
			get { return _IsAgent;}
			set { _IsAgent = value;}
		}
	}

}
