/*
 * Represents one receipt record as a data holder. Private fields back get/set properties with no
 * logic, and two arrays of BillDetail3 and BillDetail2 hold the lines. A nested PureceiptType enum
 * lists three kinds numbered 0 to 2, but the Type property is a short, so callers cast between the
 * two. The record also keeps links to an arrival, a delivery, a dealer return, a customer and a
 * source warehouse. Display strings such as CustomerAbbrev, WarehouseName and FmWarehouseName are
 * stored separately and never derived here.
 */
using System;

namespace LorsaTix.Base
{
	public class Pureceipt 
	{

		private ObjectState objectState;

		private string customerAbbrev;

		private string warehouseName;

		private string fmWarehouseName;

		private string userName;

		private string postedUserName;

		private string supply_Abv;


		#region 属性信息
        /// <summary>
        /// Values are fixed explicitly at 0, 1 and 2 so they line up with the short stored in Type;
        /// reordering the members would not change them.
        /// </summary>
        public enum PureceiptType
        {
            Pureceipt1 = 0,//采购收货
            Pureceipt2 = 1,//销售退货
            Pureceipt3 = 2//退货出库
        }

		private string _PureceiptID;
		private string _Warehouse_No;
		private System.DateTime _Receipt_Date;
		private System.DateTime _Modi_Date;
		private string _Operator;
		private string _Remark;
		private string _ArrivalID;
		/// <summary>
		/// Kept as a short, not as PureceiptType, so any number fits, including ones outside 0 to 2
		/// that the enum does not name.
		/// </summary>
		private short _Type;
		private string _Customer_ID;
		private string _FmWarehouse_No;
		/// <summary>
		/// Along with ArrivalID and DealereturnID, this is a plain id string; the class does not
		/// require any of them to be set, or only one of them.
		/// </summary>
		private string _DeliveryID;
		private string _DealereturnID;
		private bool _Posted;
		private System.DateTime _PostedDate;
		private string _PostUser;
		private string _ReturnType;
		private string _Supply_No;
		private string _Purchase_ID;
		private string _Manual_ID;
		private System.DateTime _Input_Date;
		private string _Mode;
		private bool _Waster;
        private string _ReturnMode;
        /// <summary>
        /// Typed as JiZhangState, unlike the bool JiZhang on the return and stocktake classes.
        /// </summary>
        private JiZhangState _JiZhang;
        private string _PriceType;
        private string _AddressID;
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


		public string CustomerAbbrev
		{
			get
			{
				return this.customerAbbrev;
			}
			set
			{
				this.customerAbbrev = value;
			}
		}


		public string WarehouseName
		{
			get
			{
				return this.warehouseName;
			}
			set
			{
				this.warehouseName = value;
			}
		}


		public string FmWarehouseName
		{
			get
			{
				return this.fmWarehouseName;
			}
			set
			{
				this.fmWarehouseName = value;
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


		#region 属性列表
		public string PureceiptID
		{
			get
			{
				return this._PureceiptID;
			}
			set
			{
				this._PureceiptID = value;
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
		public string ArrivalID
		{
			get
			{
				return this._ArrivalID;
			}
			set
			{
				this._ArrivalID = value;
			}
		}
		/// <summary>
		/// Setting a kind takes a cast, for example Type = (short)PureceiptType.Pureceipt2 stores
		/// 1, and (PureceiptType)Type reads it back; no check rejects values such as 5.
		/// </summary>
		public short Type
		{
			get
			{
				return this._Type;
			}
			set
			{
				this._Type = value;
			}
		}
		public string Customer_ID
		{
			get
			{
				return this._Customer_ID;
			}
			set
			{
				this._Customer_ID = value;
			}
		}
		/// <summary>
		/// The source warehouse code, kept next to Warehouse_No; nothing here requires the two to
		/// differ.
		/// </summary>
		public string FmWarehouse_No
		{
			get
			{
				return this._FmWarehouse_No;
			}
			set
			{
				this._FmWarehouse_No = value;
			}
		}
		public string DeliveryID
		{
			get
			{
				return this._DeliveryID;
			}
			set
			{
				this._DeliveryID = value;
			}
		}
		public string DealereturnID
		{
			get
			{
				return this._DealereturnID;
			}
			set
			{
				this._DealereturnID = value;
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
		public string ReturnType
		{
			get
			{
				return this._ReturnType;
			}
			set
			{
				this._ReturnType = value;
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
		public string Mode
		{
			get
			{
				return this._Mode;
			}
			set
			{
				this._Mode = value;
			}
		}
		/// <summary>
		/// A plain bool that reads false until set; the class attaches no rule to it.
		/// </summary>
		public bool Waster
		{
			get
			{
				return this._Waster;
			}
			set
			{
				this._Waster = value;
			}
		}

        public string ReturnMode
        {
            get
            {
                return _ReturnMode;
            }
            set
            {
                _ReturnMode = value;
            }
        }

        public JiZhangState JiZhang
        {
            get
            {
                return _JiZhang;
            }
            set
            {
                _JiZhang = value;
            }
        }

        /// <summary>
        /// A bare string with no allowed-value check in this class.
        /// </summary>
        public string PriceType
        {
            get { return _PriceType; }
            set { _PriceType = value; }
        }

        public string AddressID
        {
            get
            { return _AddressID; }
            set
            { _AddressID = value; }
        }

        public string ReceiptMode
        {
            get
            { return _ReceiptMode; }
            set
            { _ReceiptMode = value; }
        }
		#endregion

        /// <summary>
        /// Empty defaults let callers loop over the lines of a new receipt without a null check.
        /// </summary>
        private BillDetail3[] billDetail3 = new BillDetail3[0];
        private BillDetail2[] billDetail2 = new BillDetail2[0];
	}
}
