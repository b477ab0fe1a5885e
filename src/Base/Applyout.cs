/*
 * Holds one Applyout record as a plain data object. Each property reads and writes its own backing
 * field with no validation, conversion or cross-field checks. Warehouse numbers and their display
 * names (ToutWarehouse_no beside ToutWarehosue_Na, TinWarehouse_no beside TinWarehouse_Na) are
 * separate fields, so setting one never updates the other. The record's lines are carried in two
 * detail arrays, BillDetail3 and BillDetail2.
 */
using System;

namespace LorsaTix.Base
{
	public class Applyout
	{
		public Applyout()
		{
		}
		#region Public Properties/////////////////////////////
		private string toutWarehosue_Na;
		private string tinWarehouse_Na;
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

		public string ToutWarehosue_Na
		{
			get{return toutWarehosue_Na;}
			set{toutWarehosue_Na = value;}
		}

		public string TinWarehouse_Na
		{
			get{return tinWarehouse_Na;}
			set{tinWarehouse_Na = value;}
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
		/// Starts as an empty array rather than null, so a freshly constructed object can be
		/// iterated with zero passes. The setter still accepts null and stores it as given.
		/// </summary>
		private BillDetail3[] billDetail3 = new BillDetail3[0];
		/// <summary>
		/// Starts empty in the same way as BillDetail3. The two arrays are independent, and nothing
		/// keeps their lengths or contents in step.
		/// </summary>
		private BillDetail2[] billDetail2 = new BillDetail2[0];
		private string _ApplyoutID;

		private string _ToutWarehouse_no;

		private string _TinWarehouse_no;

		/// <summary>
		/// DateTime fields are value types and hold DateTime.MinValue until set, so an unset date
		/// cannot be told apart from a real MinValue.
		/// </summary>
		private DateTime _Esti_Date;

		private DateTime _Modi_Date;

		private string _Operator;

		private string _Remark;

		/// <summary>
		/// Starts false. Changing Posted does not fill PostUser or Posteddate; the caller must
		/// assign those separately.
		/// </summary>
		private bool _Posted;

		private string _PostUser;

		private DateTime _Posteddate;

		private bool _Flag;

		private string _Manual_ID;

		private DateTime _Input_Date;

		private string _ApplyID;
		#endregion
		//
		#region 属性////////////////////////////////
		public string ApplyoutID
		{
			get{ return _ApplyoutID; }
			set{ _ApplyoutID=value;} 
		}

		public string ToutWarehouse_no
		{
			get{ return _ToutWarehouse_no; }
			set{ _ToutWarehouse_no=value;} 
		}

		public string TinWarehouse_no
		{
			get{ return _TinWarehouse_no; }
			set{ _TinWarehouse_no=value;} 
		}

		public DateTime Esti_Date
		{
			get{ return _Esti_Date; }
			set{ _Esti_Date=value;} 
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

		public DateTime Posteddate
		{
			get{ return _Posteddate; }
			set{ _Posteddate=value;} 
		}

		public bool Flag
		{
			get{ return _Flag; }
			set{ _Flag=value;} 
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

		public string ApplyID
		{
			get{ return _ApplyID; }
			set{ _ApplyID=value;} 
		}
		#endregion
	}
}
