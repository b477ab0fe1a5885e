/*
 * Carries one return record as a plain property bag. Private fields back get/set properties
 * one-to-one, with no checks or conversions, and two detail arrays of BillDetail3 and BillDetail2
 * hold the lines. It has the same shape as the notice class, but here Modi_Date is a DateTime and
 * there is an added JiZhang flag. Until set, strings are null, bools false, dates
 * DateTime.MinValue and both arrays empty.
 */
using System;

namespace LorsaTix.Base
{
	public class PuReturn 
	{

		/// <summary>
		/// Stored and returned unchanged; what its values mean is decided by the ObjectState type
		/// and its callers.
		/// </summary>
		private ObjectState objectState;

		private string supply_Abv;

		private string warehouse_na;

		private string userName;

		private string postedUserName;

		#region 属性信息
		private string _PuReturnID;
		private string _Warehouse_No;
		private System.DateTime _Receipt_Date;
		/// <summary>
		/// A DateTime here, whereas the notice class keeps Modi_Date as a string, so values copied
		/// between the two need a conversion.
		/// </summary>
		private System.DateTime _Modi_Date;
		private string _Operator;
		private string _Remark;
		private string _Purchase_ID;
		/// <summary>
		/// Only an id string; nothing here checks that it matches any existing notice.
		/// </summary>
		private string _PuReNoticeID;
		private bool _Posted;
		private System.DateTime _PostedDate;
		private string _PostUser;
		private string _Supply_No;
		private string _Manual_ID;
		private System.DateTime _Input_Date;
		/// <summary>
		/// A plain bool here, while the receipt class uses a JiZhangState type for its JiZhang.
		/// </summary>
		private bool _JiZhang;
		private string _ReceiptMode;
		#endregion
		
		public ObjectState ObjectState
		{
			get
			{
				return this.objectState;
			}
			set
			{
				this.objectState = value;
			}
		}


		/// <summary>
		/// Returns the live array, not a copy; the setter stores whatever reference it is given,
		/// null included.
		/// </summary>
		public BillDetail3[] BillDetail3
		{
			get
			{
                return this.billDetail3;
			}
			set 
			{
                this.billDetail3 = value;
			}
		}

		public BillDetail2[] BillDetail2
		{
			get
			{
                return this.billDetail2;
			}
			set 
			{
                this.billDetail2 = value;
			}
		}



		public string Supply_Abv
		{
			get
			{
				return this.supply_Abv;
			}
			set
			{
				this.supply_Abv = value;
			}
		}


		public string Warehouse_na
		{
			get
			{
				return this.warehouse_na;
			}
			set
			{
				this.warehouse_na = value;
			}
		}


		public string UserName
		{
			get
			{
				return this.userName;
			}
			set
			{
				this.userName = value;
			}
		}


		public string PostedUserName
		{
			get
			{
				return this.postedUserName;
			}
			set
			{
				this.postedUserName = value;
			}
		}

		#region 属性列表
		public string PuReturnID
		{
			get
			{
				return this._PuReturnID;
			}
			set
			{
				this._PuReturnID = value;
			}
		}
		public string Warehouse_No
		{
			get
			{
				return this._Warehouse_No;
			}
			set
			{
				this._Warehouse_No = value;
			}
		}
		public System.DateTime Receipt_Date
		{
			get
			{
				return this._Receipt_Date;
			}
			set
			{
				this._Receipt_Date = value;
			}
		}
		public System.DateTime Modi_Date
		{
			get
			{
				return this._Modi_Date;
			}
			set
			{
				this._Modi_Date = value;
			}
		}
		public string Operator
		{
			get
			{
				return this._Operator;
			}
			set
			{
				this._Operator = value;
			}
		}
		public string Remark
		{
			get
			{
				return this._Remark;
			}
			set
			{
				this._Remark = value;
			}
		}
		public string Purchase_ID
		{
			get
			{
				return this._Purchase_ID;
			}
			set
			{
				this._Purchase_ID = value;
			}
		}
		public string PuReNoticeID
		{
			get
			{
				return this._PuReNoticeID;
			}
			set
			{
				this._PuReNoticeID = value;
			}
		}
		public bool Posted
		{
			get
			{
				return this._Posted;
			}
			set
			{
				this._Posted = value;
			}
		}
		public System.DateTime PostedDate
		{
			get
			{
				return this._PostedDate;
			}
			set
			{
				this._PostedDate = value;
			}
		}
		public string PostUser
		{
			get
			{
				return this._PostUser;
			}
			set
			{
				this._PostUser = value;
			}
		}
		public string Supply_No
		{
			get
			{
				return this._Supply_No;
			}
			set
			{
				this._Supply_No = value;
			}
		}
		public string Manual_ID
		{
			get
			{
				return this._Manual_ID;
			}
			set
			{
				this._Manual_ID = value;
			}
		}
		public System.DateTime Input_Date
		{
			get
			{
				return this._Input_Date;
			}
			set
			{
				this._Input_Date = value;
			}
		}
		public bool JiZhang
		{
			get
			{
				return this._JiZhang;
			}
			set
			{
				this._JiZhang = value;
			}
		}
		public string ReceiptMode
		{
			get
			{
				return this._ReceiptMode;
			}
			set
			{
				this._ReceiptMode = value;
			}
		}
		#endregion

        /// <summary>
        /// Zero-length defaults keep enumeration of a fresh instance from hitting null.
        /// </summary>
        private BillDetail3[] billDetail3 = new BillDetail3[0];
        private BillDetail2[] billDetail2 = new BillDetail2[0];
	}
}
