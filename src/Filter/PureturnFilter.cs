/*
 * Holds search criteria for Pureturn records as plain settable fields. It combines single values
 * that mirror a record (PuReturnID, Warehouse_No, Receipt_Date, Posted, JiZhang) with display-name
 * fields, begin/end date ranges, and two enum selectors, PostedState and JiZhangState, both
 * starting at All. No property validates its value or links it to another, so overlapping pairs
 * such as JiZhang and JiZhangState are stored separately.
 */
using System;
using LorsaTix;
using LorsaTix.Base;

namespace LorsaTix.Filter
{
	public class PureturnFilter
	{
		/// <summary>
		/// The comparison mode starts at Equels until a caller changes it.
		/// </summary>
		private FilterType.CompareType compareType = FilterType.CompareType.Equels;
		private string _PuReturnID;
		private string _Warehouse_No;
		private DateTime _Receipt_Date;
		private DateTime _Modi_Date;
		private string _Operator;
		private string _Remark;
		private string _Purchase_ID;
		private string _PuReNoticeID;
		private bool _Posted;
		private DateTime _PostedDate;
		private string _PostUser;
		private string _Supply_No;
		private string _Manual_ID;
		private DateTime _Input_Date;
		private bool _JiZhang;
		private string _ReceiptMode;
		/// <summary>
		/// These name fields sit beside the Warehouse_No and Supply_No codes and are stored
		/// independently of them.
		/// </summary>
		private string warehouseName;
		private string supply_Abv;
		/// <summary>
		/// Bounds start at DateTime.MinValue; nothing checks that BeginDate is not after EndDate.
		/// </summary>
		private DateTime beginDate;
		private DateTime beginInputDate;
		private DateTime beginPostedDate;
		private DateTime endDate;
		private DateTime endInputDate;
		private DateTime endPostedDate;
		private string makerName;
		private string postedUserName;
		private PostState postedState = PostState.All;
		/// <summary>
		/// Starts at All, independent of the bool JiZhang, which starts false.
		/// </summary>
		private JiZhangState jiZhangState = LorsaTix.JiZhangState.All;
		private string userNo;
        /// <summary>
        /// Stored exactly as given; it is null until a caller sets it.
        /// </summary>
        private string _GoodsNo;

		public PureturnFilter()
		{
		}
		#region Public Properties/////////////////////////////
		public FilterType.CompareType CompareType
		{
			get{return compareType;}
			set{compareType = value;}
		}
		public string PuReturnID
		{
			get{ return _PuReturnID; }
			set{ _PuReturnID=value;} 
		}

		public string Warehouse_No
		{
			get{ return _Warehouse_No; }
			set{ _Warehouse_No=value;} 
		}

		public DateTime Receipt_Date
		{
			get{ return _Receipt_Date; }
			set{ _Receipt_Date=value;} 
		}

		public DateTime Modi_Date
		{
			get{ return _Modi_Date; }
			set{ _Modi_Date=value;} 
		}

		public string Operator
		{
			get{ return _Operator; }
			set{ _Operator=value;} 
		}

		public string Remark
		{
			get{ return _Remark; }
			set{ _Remark=value;} 
		}

		public string Purchase_ID
		{
			get{ return _Purchase_ID; }
			set{ _Purchase_ID=value;} 
		}

		public string PuReNoticeID
		{
			get{ return _PuReNoticeID; }
			set{ _PuReNoticeID=value;} 
		}

		public bool Posted
		{
			get{ return _Posted; }
			set{ _Posted=value;} 
		}

		public DateTime PostedDate
		{
			get{ return _PostedDate; }
			set{ _PostedDate=value;} 
		}

		public string PostUser
		{
			get{ return _PostUser; }
			set{ _PostUser=value;} 
		}

		public string Supply_No
		{
			get{ return _Supply_No; }
			set{ _Supply_No=value;} 
		}

		public string Manual_ID
		{
			get{ return _Manual_ID; }
			set{ _Manual_ID=value;} 
		}

		public DateTime Input_Date
		{
			get{ return _Input_Date; }
			set{ _Input_Date=value;} 
		}

		public bool JiZhang
		{
			get{ return _JiZhang; }
			set{ _JiZhang=value;} 
		}

		public string ReceiptMode
		{
			get{ return _ReceiptMode; }
			set{ _ReceiptMode=value;} 
		}

		public string WarehouseName
		{
			get{ return warehouseName;}
			set{warehouseName = value;}
		}

		public string Supply_Abv
		{
			get{return supply_Abv;}
			set{supply_Abv=value;}
		}

		public DateTime BeginDate
		{
			get{return beginDate;}
			set{beginDate = value;}
		}

		public DateTime BeginInputDate
		{
			get{return beginInputDate;}
			set{beginInputDate = value;}
		}

		public DateTime BeginPostedDate
		{
			get{return beginPostedDate;}
			set{beginPostedDate = value;}
		}

		public DateTime EndDate
		{
			get{return endDate;}
			set{endDate = value;}
		}

		public DateTime EndInputDate
		{
			get{return endInputDate;}
			set{endInputDate = value;}
		}

		public DateTime EndPostedDate
		{
			get{return endPostedDate;}
			set{endPostedDate = value;}
		}

		public string MakerName
		{
			get{return makerName;}
			set{makerName = value;}
		}

		public string PostedUserName
		{
			get{return postedUserName;}
			set{postedUserName = value;}
		}

		public PostState PostedState
		{
			get{return postedState;}
			set{postedState = value;}
		}

		public JiZhangState JiZhangState
		{
			get{return jiZhangState;}
			set{jiZhangState = value;}
		}

		public string UserNo
		{
			get{return userNo;}
			set{userNo = value;}
		}
		public string GoodsNo
		{
			get { return _GoodsNo; }
			set { _GoodsNo = value; }
		}
		#endregion
	}
}
