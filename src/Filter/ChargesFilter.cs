/*
 * Holds search criteria for charge records as plain settable fields. Single values that mirror a
 * charge (Charge_No, Charge_Date, Amount, Posted and so on) sit alongside begin/end date ranges, a
 * comparison mode, a posting-state selector and two permission flags. The class does not reconcile
 * overlapping fields, such as Posted with PostedState or Charge_Date with the BeginDate/EndDate
 * pair.
 */
using System;
using LorsaTix;
using LorsaTix.Base;

namespace LorsaTix.Filter
{
	public class ChargesFilter
	{
		/// <summary>
		/// Defaults to FilterType.CompareType.Equels, spelled as the enum declares it.
		/// </summary>
		private FilterType.CompareType compareType = FilterType.CompareType.Equels;
		/// <summary>
		/// Starts at PostState.All, while the separate bool Posted starts false. The two are never
		/// synchronised.
		/// </summary>
		private PostState postedState = PostState.All;
		private string abbrev;
		private string userName;
		private string postedUserName;
		private string _Charge_No;
		private string _Customer_ID;
		private DateTime _Charge_Date;
		private string _Item;
		/// <summary>
		/// Defaults to 0 and accepts any decimal, including negative values.
		/// </summary>
		private decimal _Amount;
		private string _Remarks;
		private bool _Posted;
		private string _PostUser;
		private DateTime _PostedDate;
		private DateTime _Input_Date;
		private string _Manual_ID;
		private DateTime _Modi_Date;
		private string _Operator;
		/// <summary>
		/// Range bounds default to DateTime.MinValue and have no begin-before-end check.
		/// </summary>
		private DateTime beginDate;
		private DateTime beginInputDate;
		private DateTime beginPostedDate;
		private DateTime endDate;
		private DateTime endInputDate;
		private DateTime endPostedDate;
		private string userNo;
		/// <summary>
		/// Explicitly false, the same as the bool default, so both flags stay off until a caller
		/// sets them.
		/// </summary>
		private bool isEditRight = false;					//查看修改权限
		private bool isContainsDownLineCust = false;		//是否包含下级客户
		public ChargesFilter()
		{
		}
		public FilterType.CompareType CompareType
		{
			get{return compareType;}
			set{compareType = value;}
		}
		public string Abbrev
		{
			get{return abbrev;}
			set{abbrev = value;}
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
		public string Charge_No
		{
			get{ return _Charge_No; }
            set { _Charge_No = value; }
		}

		public string Customer_ID
		{
			get{ return _Customer_ID; }
            set { _Customer_ID = value; }
		}

		public DateTime Charge_Date
		{
			get{ return _Charge_Date; }
            set { _Charge_Date = value; }
		}

		public string Item
		{
			get{ return _Item; }
            set { _Item = value; }
		}

		public decimal Amount
		{
			get{ return _Amount; }
            set { _Amount = value; }
		}

		public string Remarks
		{
			get{ return _Remarks; }
            set { _Remarks = value; }
		}

		public bool Posted
		{
			get{ return _Posted; }
            set { _Posted = value; }
		}

		public string PostUser
		{
			get{ return _PostUser; }
            set { _PostUser = value; }
		}

		public DateTime PostedDate
		{
			get{ return _PostedDate; }
            set { _PostedDate = value; }
		}

		public DateTime Input_Date
		{
			get{ return _Input_Date; }
            set { _Input_Date = value; }
		}

		public string Manual_ID
		{
			get{ return _Manual_ID; }
            set { _Manual_ID = value; }
		}

		public DateTime Modi_Date
		{
			get{ return _Modi_Date; }
            set { _Modi_Date = value; }
		}

		public string Operator
		{
			get{ return _Operator; }
            set { _Operator = value; }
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

		public LorsaTix.PostState PostedState
		{
			get{return postedState;}
			set{postedState = value;}
		}

		public string UserNo
		{
			get{return userNo;}
			set{userNo = value;}
		}

		public bool IsEditRight
		{
			get{return isEditRight;}
			set{isEditRight = value;}
		}
		public bool IsContainsDownLineCust
		{
			get{return isContainsDownLineCust;}
			set{isContainsDownLineCust = value;}
		}
	}
}
