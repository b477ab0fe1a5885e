/*
 * Holds one Arrival record as a plain data object whose properties pass straight through to
 * backing fields, with no checks or conversion. Supplier, warehouse and customer each appear
 * twice, as a code (Supply_No, Warehouse_No, Customer_ID) and as display text (Supply_Abv,
 * Warehouse_Na, Customer_Abv). Each of these pairs is stored independently. The detail lines
 * travel in the BillDetail3 and BillDetail2 arrays.
 */
using System;

namespace LorsaTix.Base
{
    /// <summary>
    /// 采购入库单
    /// </summary>
	public class Arrival
	{
		public Arrival()
		{
		}
		#region Public Properties/////////////////////////////
		private string supply_Abv;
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

		public string Supply_Abv
		{
			get{return supply_Abv;}
			set{supply_Abv = value;}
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
		/// Initialised to an empty array so a new Arrival has zero lines rather than a null
		/// reference. Assigning null through the setter is still possible.
		/// </summary>
		private BillDetail3[] billDetail3 = new BillDetail3[0];
		private BillDetail2[] billDetail2 = new BillDetail2[0];
		private string _ArrivalID;

		private string _Warehouse_No;

		/// <summary>
		/// This is the backing field for Esti_Date. Its lowercase name differs from the other
		/// fields in this region, so a rename or search must use this exact spelling.
		/// </summary>
		private DateTime _esti_Date;

		private string _Operator;

		private string _Remark;

		private string _Purchase_ID;

		private bool _Flag;

		private string _Supply_No;

		/// <summary>
		/// Starts false. Setting Posted does not fill PostUser or PostedDate, which the caller must
		/// assign itself.
		/// </summary>
		private bool _Posted;

		private string _PostUser;

		private DateTime _PostedDate;

		private DateTime _Modi_Date;

		private DateTime _Input_Date;

		private string _Manual_ID;

		/// <summary>
		/// Stored as free text; no set of allowed values is enforced here.
		/// </summary>
		private string _ReceiptMode;

		private string _Customer_ID;

		private string _Customer_Abv;
		#endregion
		//
		#region 属性////////////////////////////////
		public string ArrivalID
		{
			get{ return _ArrivalID; }
			set{ _ArrivalID=value;} 
		}

		public string Warehouse_No
		{
			get{ return _Warehouse_No; }
			set{ _Warehouse_No=value;} 
		}

		public DateTime Esti_Date
		{
			get{ return _esti_Date; }
			set{ _esti_Date=value;} 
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

		public bool Flag
		{
			get{ return _Flag; }
			set{ _Flag=value;} 
		}

		public string Supply_No
		{
			get{ return _Supply_No; }
			set{ _Supply_No=value;} 
		}

		public bool Posted
		{
			get{ return _Posted; }
			set{ _Posted=value;} 
		}

		public string PostUser
		{
			get{ return _PostUser; }
			set{ _PostUser=value;} 
		}

		public DateTime PostedDate
		{
			get{ return _PostedDate; }
			set{ _PostedDate=value;} 
		}

		public DateTime Modi_Date
		{
			get{ return _Modi_Date; }
			set{ _Modi_Date=value;} 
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

		public string ReceiptMode
		{
			get{ return _ReceiptMode; }
			set{ _ReceiptMode=value;} 
		}

		public string Customer_ID
		{
			get{ return _Customer_ID; }
			set{ _Customer_ID=value;} 
		}

		public string Customer_Abv
		{
			get{ return _Customer_Abv; }
			set{ _Customer_Abv=value;} 
		}
		#endregion
	}
}
