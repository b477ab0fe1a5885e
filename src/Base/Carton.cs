/*
 * Describes a carton record: its header fields, a set of display names, and two child arrays of
 * detail lines, BillDetail3 and BillDetail2. Every property is a plain get/set with no checks. The
 * only initial values that are not defaults are the two arrays, which start empty. ObjectState is
 * stored, but nothing in the class reads or changes it.
 */
using System;

namespace LorsaTix.Base
{
	public class Carton
	{
		#region 对象方式
		private ObjectState objectState;
		public ObjectState ObjectState
		{
			get{return objectState;} 
			set{objectState = value;}
		}

		/// <summary>
		/// The getter returns the array reference last assigned. The setter keeps the caller's
		/// array itself rather than a copy, so later changes to that array show up here. Assigning
		/// null makes the getter return null instead of the empty default.
		/// </summary>
		public BillDetail3[] BillDetail3 
		{
			get{return this.billDetail3;} 
			set{this.billDetail3 = value;}
		}

		public BillDetail2[] BillDetail2
		{
			get{return this.billDetail2;} 
			set{this.billDetail2 = value;}
		}

		/// <summary>
		/// Both arrays start empty, so a new Carton can be looped over without a null check. That
		/// holds only until a setter stores null.
		/// </summary>
		private BillDetail3[] billDetail3 = new BillDetail3[0];
		private BillDetail2[] billDetail2 = new BillDetail2[0];
		#endregion
		#region 显示列
		/// <summary>
		/// Fields in this region are filled for display and are independent of the ids below. For
		/// example, Warehouse_Na is not derived from Warehouse_No.
		/// </summary>
		private string warehouse_Na;//仓库名称
		public string Warehouse_Na
		{
			get{ return this.warehouse_Na;} 
			set{this.warehouse_Na  = value;}
		}

		private string abbrev;
		public string Abbrev 
		{
			get{ return this.abbrev;} 
			set{this.abbrev = value;}
		}

		private string userName;
		public string UserName
		{
			get{ return this.userName;} 
			set{this.userName = value;}
		}
		private string postedUserName;
		public string PostedUserName
		{
			get{ return this.postedUserName;} 
			set{this.postedUserName = value;}
		}
		//属性
		private string _CartonID;
		public string CartonID
		{
			get{ return this._CartonID;} 
			set{this._CartonID = value;}
		}
		private string _Manual_ID;
		public string Manual_ID
		{
			get{ return this._Manual_ID;} 
			set{this._Manual_ID = value;}
		}
		/// <summary>
		/// Type is a short, so it holds -32768 to 32767. It is not an enum, and no set of allowed
		/// values is checked.
		/// </summary>
		private short _Type;
		public short Type
		{
			get{ return this._Type;} 
			set{this._Type = value;}
		}
		private string _ApplyOutID;
		public string ApplyOutID
		{
			get{ return this._ApplyOutID;} 
			set{this._ApplyOutID = value;}
		}
		private string _SortingID;
		public string SortingID
		{
			get{ return this._SortingID;} 
			set{this._SortingID = value;}
		}
	
		private string _Warehouse_No;
		public string Warehouse_No
		{
			get{ return this._Warehouse_No;} 
			set{this._Warehouse_No = value;}
		}
		private int _CartonQt;
		public int CartonQt
		{
			get{ return this._CartonQt;} 
			set{this._CartonQt = value;}
		}
		
		private DateTime _CartonDate;
		public DateTime CartonDate
		{
			get{ return this._CartonDate;} 
			set{this._CartonDate = value;}
		}

		private DateTime _Modi_Date;
		public DateTime Modi_Date
		{
			get{ return this._Modi_Date;} 
			set{this._Modi_Date = value;}
		}

		private string _Operator;
		public string Operator
		{
			get{ return this._Operator;} 
			set{this._Operator = value;}
		}
		private string _Remark;
		public string Remark
		{
			get{ return this._Remark;} 
			set{this._Remark = value;}
		}
		private bool _Flag;
		public bool Flag
		{
			get{ return this._Flag;} 
			set{this._Flag = value;}
		}
		private bool _Posted;
		public bool Posted
		{
			get{ return this._Posted;} 
			set{this._Posted = value;}
		}

		private string _PostUser;
		public string PostUser
		{
			get{ return this._PostUser;} 
			set{this._PostUser = value;}
		}
		/// <summary>
		/// PostedDate, PostUser and Posted are set independently. An unposted carton's PostedDate
		/// reads as DateTime.MinValue.
		/// </summary>
		private DateTime _PostedDate;
		public DateTime PostedDate
		{
			get{ return this._PostedDate;} 
			set{this._PostedDate = value;}
		}
		private string _Customer_Id;
		public string Customer_Id
		{
			get{ return this._Customer_Id;} 
			set{this._Customer_Id = value;}
		}
		private DateTime _Input_Date;
		public DateTime Input_Date
		{
			get{ return this._Input_Date;} 
			set{this._Input_Date = value;}
		}
        /// <summary>
        /// Mode is a string, so its codes are compared as text, such as "1" or "0", not as numbers.
        /// </summary>
        private string _Mode;//进口方式(1自营,0代销)
        public string Mode
        {
            get { return this._Mode; }
            set { this._Mode = value; }
        }
		#endregion.
	}
}
