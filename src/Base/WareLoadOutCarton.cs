/*
 * Holds the header of a record keyed by WareLoadOutCartonID, with two detail arrays, out and in
 * warehouse numbers and names, dates, related apply ids, an operator, a posting group, a Flag and
 * a remark. Every property is a direct get and set over its field, with no checks, so names and
 * numbers are kept in step only by the caller. A new instance has empty arrays, null strings,
 * false flags and DateTime.MinValue dates.
 */
using System;
using System.Data.SqlClient;
using System.Security.Cryptography;
using Torvoza.Common.Bll;
using Torvoza.Common.Dal;
using LorsaTix.SPromoEx;


namespace LorsaTix.Base
{
	public class WareLoadOutCarton
    {
        public ObjectState ObjectState
        {
            get { return objectState; }
            set { objectState = value; }
        }
        private ObjectState objectState;
		
		public BillDetail3[] BillDetail3
		{
			get { return billDetail3; }
			set { billDetail3 = value; }
		}

		private BillDetail3[] billDetail3=new BillDetail3[0];
		
		public BillDetail2[] BillDetail2
		{
			get { return billDetail2; }
			set { billDetail2 = value; }
		}

		private BillDetail2[] billDetail2=new BillDetail2[0];
		
		/// <summary>
		/// The warehouse name fields are stored apart from TOutWarehouse_No and TInWarehouse_No,
		/// and setting a number does not fill its name.
		/// </summary>
		public string ToutWarehosue_Na
		{
			get { return toutWarehosue_Na; } 
			set { toutWarehosue_Na = value; }
		}

		private string toutWarehosue_Na;
		
		public string TinWarehouse_Na
		{
			get { return tinWarehouse_Na; } 
			set { tinWarehouse_Na = value; }
		}

		private string tinWarehouse_Na;
		
		public string UserName
		{
			get { return userName; } 
			set { userName = value; }
		}

		private string userName;
		
		/// <summary>
		/// PostedUserName pairs with PostUser below. The two are set separately, and setting Posted
		/// fills neither of them.
		/// </summary>
		public string PostedUserName
		{
			get { return postedUserName; } 
			set { postedUserName = value; }
		}

		private string postedUserName;
		
		public string WareLoadOutCartonID
		{
			get { return _WareLoadOutCartonID; } 
			set { _WareLoadOutCartonID = value; }
		}

		private string _WareLoadOutCartonID;
		
		public DateTime WareLoadOutCarton_Date
		{
			get { return _WareLoadOutCarton_Date; } 
			set { _WareLoadOutCarton_Date = value; }
		}

		private DateTime _WareLoadOutCarton_Date;
		
		public DateTime Input_Date
		{
			get { return _Input_Date; } 
			set { _Input_Date = value; }
		}

		private DateTime _Input_Date;
		
		/// <summary>
		/// Modi_Date is not updated when other properties change. It holds only what is assigned,
		/// and DateTime.MinValue by default.
		/// </summary>
		public DateTime Modi_Date
		{
			get { return _Modi_Date; } 
			set { _Modi_Date = value; }
		}

		private DateTime _Modi_Date;
		
		public string Manual_ID
		{
			get { return _Manual_ID; } 
			set { _Manual_ID = value; }
		}

		private string _Manual_ID;
		
		/// <summary>
		/// 出库门店编号
		/// </summary>
		public string TOutWarehouse_No
		{
			get { return _TOutWarehouse_No; } 
			set { _TOutWarehouse_No = value; }
		}

		private string _TOutWarehouse_No;
		
		public string TInWarehouse_No
		{
			get { return _TInWarehouse_No; } 
			set { _TInWarehouse_No = value; }
		}

		private string _TInWarehouse_No;
		
		public string ApplyID
		{
			get { return _ApplyID; } 
			set { _ApplyID = value; }
		}

		private string _ApplyID;
		
		public string ApplyOutID
		{
			get { return _ApplyOutID; } 
			set { _ApplyOutID = value; }
		}

		private string _ApplyOutID;
		
		public string Operator
		{
			get { return _Operator; } 
			set { _Operator = value; }
		}

		private string _Operator;
		
		public bool Posted
		{
			get { return _Posted; } 
			set { _Posted = value; }
		}

		private bool _Posted;
		
		public string PostUser
		{
			get { return _PostUser; } 
			set { _PostUser = value; }
		}

		private string _PostUser;
		
		public DateTime PostedDate
		{
			get { return _PostedDate; } 
			set { _PostedDate = value; }
		}

		private DateTime _PostedDate;
		
		/// <summary>
		/// Starts false and changes only through its setter; nothing here relates it to Posted.
		/// </summary>
		public bool Flag
		{
			get { return _Flag; } 
			set { _Flag = value; }
		}

		private bool _Flag;
		
		public string Remark
		{
			get { return _Remark; } 
			set { _Remark = value; }
		}
		private string _Remark;
	}
}
