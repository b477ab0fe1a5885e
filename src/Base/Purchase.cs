/*
 * Holds one purchase record as data only. Each private field has a matching get/set property with
 * no logic, and two arrays of BillDetail3 and BillDetail2 carry the detail lines. It adds a Flag,
 * a User_Define_ID and a Kind, which the other bill classes lack. Defaults apply until a caller
 * assigns values: null strings, false bools, DateTime.MinValue dates and empty arrays.
 */
using System;



namespace LorsaTix.Base
{
	public class Purchase 
	{

		private ObjectState objectState;

		private string supply_Abv;

		private string userName;

		private string postedUserName;

		#region 属性信息
		private string _Purchase_ID;
		private string _Supply_No;
		private System.DateTime _Purch_Date;
		private System.DateTime _Modi_Date;
		/// <summary>
		/// A bare bool with no rule attached in this class; it reads false until set.
		/// </summary>
		private bool _Flag;
		private string _Manual_ID;
		private string _Remark;
		private string _Operator;
		private bool _Posted;
		private string _PostUser;
		private System.DateTime _PostedDate;
		private System.DateTime _Input_Date;
	    /// <summary>
	    /// Stored as given; nothing here checks it against Purchase_ID or Manual_ID.
	    /// </summary>
	    private string _User_Define_ID;        
        /// <summary>
        /// A free string; this class puts no restriction on which values are allowed.
        /// </summary>
        private string _Kind;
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
		/// The getter returns the stored array reference, so edits to its elements act on this
		/// purchase.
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
		public System.DateTime Purch_Date
		{
			get
			{
				return this._Purch_Date;
			}
			set
			{
				this._Purch_Date = value;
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
		public bool Flag
		{
			get
			{
				return this._Flag;
			}
			set
			{
				this._Flag = value;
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

        public string User_Define_ID
        {
            get
            {
                return _User_Define_ID;
            }
            set
            {
                _User_Define_ID = value;
            }
        }

        public string Kind
        {
            get { return _Kind; }
            set { _Kind = value; }
        }

		#endregion

        /// <summary>
        /// Start empty rather than null so a new purchase can be iterated at once.
        /// </summary>
        private BillDetail3[] billDetail3 = new BillDetail3[0];
        private BillDetail2[] billDetail2 = new BillDetail2[0];
	}
}
