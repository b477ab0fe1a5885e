/*
 * Holds the header of a record keyed by OrderId, with three detail arrays, a string order type and
 * mode, the user and customer, order and input dates, a posting group, free-text fields and an
 * IsAgent flag. Every property is a plain get and set over its field with no validation, so the
 * object carries only what the caller assigns. New instances have empty arrays, null strings,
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
    public class ShopOrders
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

        private BillDetail3[] billDetail3 = new BillDetail3[0];

        public BillDetail2[] BillDetail2
        {
            get { return billDetail2; }
            set { billDetail2 = value; }
        }

        private BillDetail2[] billDetail2 = new BillDetail2[0];
		
		public BillPMDetail[] BillPMDetail
		{
			get { return billPMDetail; } 
			set { billPMDetail = value; }
		}
		
		/// <summary>
		/// A third detail array beside BillDetail3 and BillDetail2. Like them it starts empty
		/// rather than null, and the setter may replace it with null.
		/// </summary>
		private BillPMDetail[] billPMDetail=new BillPMDetail[0];
		
		/// <summary>
		/// Stored as a free string, with no set of allowed values checked here, unlike the
		/// enum-typed kinds in the delivery classes.
		/// </summary>
		public string OrderType
		{
			get { return orderType; } 
			set { orderType = value; }
		}
		
		private string orderType;
		
		public string OrderId
		{
			get { return orderId; } 
			set { orderId = value; }
		}
		
		private string orderId;
		
		public string UserId
		{
			get { return userId; } 
			set { userId = value; }
		}
		
		private string userId;
		
		public string UserName
		{
			get { return userName; } 
			set { userName = value; }
		}

		private string userName;
		
		public string CustomerId
		{
			get { return customerId; } 
			set { customerId = value; }
		}
		
		private string customerId;
		
		public string CustomerAbbrev
		{
			get { return customerAbbrev; } 
			set { customerAbbrev = value; }
		}
		
		private string customerAbbrev;
		
		public DateTime OrderDate
		{
			get { return orderDate; } 
			set { orderDate = value; }
		}
		
		private DateTime orderDate;
		
		public DateTime InputDate
		{
			get { return inputDate; } 
			set { inputDate = value; }
		}
		
		private DateTime inputDate;
		
		public bool Posted
		{
			get { return posted; } 
			set { posted = value; }
		}
		
		private bool posted;
		
		public string PostedUser
		{
			get { return postedUser; } 
			set { postedUser = value; }
		}
		
		private string postedUser;
		
		public string PostedUserName
		{
			get { return postedUserName; } 
			set { postedUserName = value; }
		}
		
		private string postedUserName;
		
		public DateTime PostedDate
		{
			get { return postedDate; } 
			set { postedDate = value; }
		}
		
		private DateTime postedDate;
		
		public string ManualId
		{
			get { return manualId; } 
			set { manualId = value; }
		}
		
		private string manualId;
		
		public string Remark
		{
			get { return remark; } 
			set { remark = value; }
		}
		
		private string remark;
		
		public string OrderMode
		{
			get { return orderMode; } 
			set { orderMode = value; }
		}
		
		private string orderMode;
		
		/// <summary>
		/// Starts false and stays so until assigned; it does not depend on OrderType or OrderMode.
		/// </summary>
		public bool IsAgent
		{
			get { return isAgent; } 
			set { isAgent = value; }
		}
		
		private bool isAgent;
	}
    }
