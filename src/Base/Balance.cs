/*
 * Holds one Balance record as a plain data object. It carries header fields for warehouse,
 * customer, dates, posting state and a numeric Type, plus BillDetail3 and BillDetail2 arrays for
 * its lines. Every property reads or writes its own field directly, with no validation.
 */
using System;

namespace LorsaTix.Base
{
	public class Balance
	{
		public Balance()
		{
		}
		#region Public Properties/////////////////////////////
		private string abbrev;
		private string warehouse_Na;
		private string userName;
		private string postedUserName;

		public ObjectState ObjectState
		{
			get{return objectState;}
			set{objectState = value;}
		}
		public LorsaTix.Base.BillDetail3[] BillDetail3
		{
			get{return billDetail3;}
			set{billDetail3 = value;}
		}

        public LorsaTix.Base.BillDetail2[] BillDetail2
		{
			get{return billDetail2;}
			set{billDetail2 = value;}
		}

		public string Abbrev
		{
			get{return abbrev;}
			set{abbrev = value;}
		}

		public string Warehouse_Na
		{
			get{return warehouse_Na;}
			set{warehouse_Na = value;}
		}

		public string UserName
		{
			get{return userName;}
			set{userName = value;}
		}

		public string PostedUserName
		{
			get{return postedUserName;}
			set{postedUserName = value;}
		}
		#endregion
		//
		#region Private Instance Variables/////////////////////
		private ObjectState objectState;
		/// <summary>
		/// Both detail arrays start empty, not null, so a new instance reports zero lines. The
		/// setters can still replace either array with null.
		/// </summary>
		private BillDetail3[] billDetail3 = new BillDetail3[0];
		private BillDetail2[] billDetail2 = new BillDetail2[0];
		private string _BalanceID;

		private string _Warehouse_No;

		/// <summary>
		/// The customer key is stored as given. Abbrev is a separate display field and is never
		/// derived from this one.
		/// </summary>
		private string _Customer_Id;

		private DateTime _Balance_Date;

		private DateTime _Modi_Date;

		private string _Operator;

		private string _Remark;

		/// <summary>
		/// A short with no range check: any value from -32768 to 32767 is accepted, and it starts
		/// at 0.
		/// </summary>
		private short _Type;

		private bool _Posted;

		private DateTime _PostedDate;

		private string _PostUser;

		private DateTime _Input_Date;

		private string _Manual_ID;
		#endregion
		//
		#region 属性////////////////////////////////
		public string BalanceID
		{
			get{ return _BalanceID; }
			set{ _BalanceID=value;} 
		}

		public string Warehouse_No
		{
			get{ return _Warehouse_No; }
			set{ _Warehouse_No=value;} 
		}

		public string Customer_Id
		{
			get{ return _Customer_Id; }
			set{ _Customer_Id=value;} 
		}

		public DateTime Balance_Date
		{
			get{ return _Balance_Date; }
			set{ _Balance_Date=value;} 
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

		/// <summary>
		/// Inside this class the simple name Type binds to this property, so code here that needs
		/// System.Type must write it fully qualified.
		/// </summary>
		public short Type
		{
			get{ return _Type; }
			set{ _Type=value;} 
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

		public DateTime Input_Date
		{
			get{ return _Input_Date; }
			set{ _Input_Date=value;} 
		}

		public string Manual_ID
		{
			get{ return _Manual_ID; }
			set{ _Manual_ID=value;} 
		}
		#endregion
	}
}
