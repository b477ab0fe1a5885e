/*
 * Holds criteria for receipt-style documents: one comparison mode, a PureceiptType, ids and names
 * as strings, and several DateTime values, both as single dates and as Begin/End pairs. Flag
 * fields are typed bool, short, PostState and JiZhangState. Each property only stores and returns
 * its backing field, so no member depends on another and setting order is free. Three fields start
 * from an initializer: CompareType at Equels, and PostedState and JiZhangState at All. Every other
 * field keeps its language default (null, DateTime.MinValue, 0 or false) until assigned.
 */
using System;
using LorsaTix.Base;
using LorsaTix;

namespace LorsaTix.Filter
{
	public class PureceiptFilter
	{
		/// <summary>
		/// The constructor adds nothing, so a new object has only the initializer values and the
		/// type defaults.
		/// </summary>
		public PureceiptFilter()
		{}

		private FilterType.CompareType compareType = FilterType.CompareType.Equels; // 比较类型
		public FilterType.CompareType CompareType
		{
			get{return compareType;}
			set{compareType = value;}
		}
		
		/// <summary>
		/// pureceiptType has no initializer, so a new object carries the zero value of
		/// LorsaTix.Base.Pureceipt.PureceiptType, whichever member that is. That value cannot be
		/// told apart from one a caller set explicitly.
		/// </summary>
		private LorsaTix.Base.Pureceipt.PureceiptType pureceiptType;
		public LorsaTix.Base.Pureceipt.PureceiptType PureceiptType
		{
			get { return pureceiptType;}
			set { pureceiptType = value;}
		}


		private string _PureceiptID;
		public string PureceiptID
		{
			get { return _PureceiptID;}
			set { _PureceiptID = value;}
		}

		private string _Warehouse_No;
		public string Warehouse_No
		{
			get { return _Warehouse_No;}
			set { _Warehouse_No = value;}
		}

		/// <summary>
		/// _Receipt_Date, _Modi_Date, _PostedDate and _Input_Date are single DateTime values,
		/// separate from the Begin/End pairs further down. Both kinds are kept, and neither is
		/// copied into the other.
		/// </summary>
		private DateTime _Receipt_Date;
		public DateTime Receipt_Date
		{
			get { return _Receipt_Date;}
			set { _Receipt_Date = value;}
		}

		private DateTime _Modi_Date;
		public DateTime Modi_Date
		{
			get { return _Modi_Date;}
			set { _Modi_Date = value;}
		}

		private string _Operator;
		public string Operator
		{
			get { return _Operator;}
			set { _Operator = value;}
		}
		private string _Remark;
		public string Remark
		{
			get { return _Remark;}
			set { _Remark = value;}
		}

		private string _ArrivalID;
		public string ArrivalID
		{
			get { return _ArrivalID;}
			set { _ArrivalID = value;}
		}
		
		/// <summary>
		/// _Type is a short, so it defaults to 0 and cannot be null. A zero here looks the same as
		/// a type that was never set.
		/// </summary>
		private short _Type;
		public short Type
		{
			get { return _Type;}
			set { _Type = value;}
		}
		
		private string _Customer_ID;
		public string Customer_ID
		{
			get { return _Customer_ID;}
			set { _Customer_ID = value;}
		}
		
		/// <summary>
		/// The source warehouse (FmWarehouse_No, FmWarehouseName) and the target warehouse
		/// (Warehouse_No, WarehouseName) are four separate strings. Setting a number does not fill
		/// in the matching name.
		/// </summary>
		private string _FmWarehouse_No;
		public string FmWarehouse_No
		{
			get { return _FmWarehouse_No;}
			set { _FmWarehouse_No = value;}
		}
		
		private string _DeliveryID;
		public string DeliveryID
		{
			get {return _DeliveryID;}
			set {_DeliveryID = value;}
		
		}
		
		private string _DealereturnID;
		public string DealereturnID
		{
			get {return _DealereturnID;}
			set {_DealereturnID = value;}
		}
	
		/// <summary>
		/// _Posted is a bool defaulting to false, and PostedState below is a separate PostState
		/// defaulting to All. The two are not linked, so changing one leaves the other as it was.
		/// </summary>
		private bool _Posted;
		public bool Posted
		{
			get { return _Posted;}
			set { _Posted = value;}
		}
	
		private DateTime _PostedDate;
		public DateTime PostedDate
		{
			get { return _PostedDate;}
			set { _PostedDate = value;}
		}

		private string _PostUser;
		public string PostUser
		{
			get { return _PostUser;}
			set { _PostUser = value;}
		}

		private string _ReturnType;
		public string ReturnType
		{
			get { return _ReturnType;}
			set { _ReturnType = value;}
		}

		private string _Supply_No;
		public string Supply_No
		{
			get { return _Supply_No;}
			set { _Supply_No = value;}
		}

		private string _Purchase_ID;
		public string Purchase_ID
		{
			get { return _Purchase_ID;}
			set { _Purchase_ID = value;}
		}

		private string _Manual_ID;
		public string Manual_ID
		{
			get { return _Manual_ID;}
			set { _Manual_ID = value;}
		}

		private DateTime _Input_Date;
		public DateTime Input_Date
		{
			get { return _Input_Date;}
			set { _Input_Date = value;}
		}

		private string _Mode;
		public string Mode
		{
			get { return _Mode;}
			set { _Mode = value;}
		}
	
		/// <summary>
		/// _Waster is a bool, so it only holds true or false and defaults to false; it has no third
		/// "any" state.
		/// </summary>
		private bool _Waster;
		public bool Waster
		{
			get { return _Waster;}
			set { _Waster = value;}
		}
		
		private string _ReturnMode;
		public string ReturnMode
		{
			get { return _ReturnMode;}
			set { _ReturnMode = value;}
		}
		
		/// <summary>
		/// _JiZhang has no initializer and starts at JiZhangState's zero value, while the
		/// jiZhangState field below starts at All. Both are of type JiZhangState and are set
		/// independently of each other.
		/// </summary>
		private JiZhangState _JiZhang;
		public JiZhangState JiZhang
		{
			get { return _JiZhang;}
			set { _JiZhang = value;}
		}

		private string _PriceType;
		public string PriceType
		{
			get { return _PriceType;}
			set { _PriceType = value;}
		}

		private string _AddressID;
		public string AddressID
		{
			get { return _AddressID;}
			set { _AddressID = value;}
		}

		private string _ReceiptMode;
		public string ReceiptMode
		{
			get { return _ReceiptMode;}
			set { _ReceiptMode = value;}
		}
        
		private string supply_Abv;
		public string Supply_Abv
		{
			get {return supply_Abv;}
			set {supply_Abv = value;}
		}
		
		private string customerAbbrev;
		public string CustomerAbbrev
		{
			get {return customerAbbrev;}
			set {customerAbbrev = value;}
		}
		private string warehouseName;
		public string WarehouseName
		{
			get {return warehouseName;}
			set {warehouseName = value;}
		}
		private string fmWarehouseName;
		public string FmWarehouseName
		{
			get {return fmWarehouseName;}
			set {fmWarehouseName = value;}
		}

		/// <summary>
		/// beginDate/endDate, the input-date pair and the posted-date pair are three independent
		/// ranges. Unset bounds stay DateTime.MinValue, and nothing here requires Begin to be at or
		/// before End.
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
		private string makerName; // 制单人姓名
		public string MakerName
		{
			set {makerName = value;}
			get {return makerName;}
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
		private JiZhangState jiZhangState = JiZhangState.All; // 记账状态

		public JiZhangState JiZhangState 
		{
			get { return jiZhangState;}
			set { jiZhangState = value;}		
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
		/// IsEditRight and IsAgent are plain bools that start false, so an untouched instance
		/// reports false for both.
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
		/// 是否代采
		/// </summary>
		public bool IsAgent
		{
			get { return _IsAgent;}
			set { _IsAgent = value;}
		}
	}
}
