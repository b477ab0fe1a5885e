/*
 * Holds the header of a record keyed by ReturnId, with two detail arrays, links to other bill ids,
 * a warehouse, a customer, supplier and company id and abbreviation pairs, an address, an integer
 * Type, a posting group and a JiZhang group. Every property is a direct get and set over its own
 * field, with no checks and no value computed from another. New instances have empty arrays, null
 * strings, false flags, DateTime.MinValue dates and Type set to 1.
 */
using System;
using System.Data.SqlClient;
using System.Security.Cryptography;

using Torvoza.Common.Bll;
using Torvoza.Common.Dal;
using LorsaTix.SPromoEx;
namespace LorsaTix.Base
{
	public class ShopReturn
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
        /// RenoticeId, Purchase_ID and PurenoticeID hold ids of other bills as plain strings.
        /// Nothing here checks that they are set or that they match each other.
        /// </summary>
        public string RenoticeId
        {
            get { return renoticeId; }
            set { renoticeId = value; }
        }
        private string renoticeId;
		
		public string ReturnId
		{
			get { return returnId; } 
			set { returnId = value; }
		}

		private string returnId;
		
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
		
		public string WarehouseId
		{
			get { return warehouseId; } 
			set { warehouseId = value; }
		}

		private string warehouseId;
		
		public string WarehouseName
		{
			get { return warehouseName; } 
			set { warehouseName = value; }
		}

		private string warehouseName;
		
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
		
		public DateTime ReturnDate
		{
			get { return returnDate; } 
			set { returnDate = value; }
		}

		private DateTime returnDate;
		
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
		
		/// <summary>
		/// Supply_No and Supply_Abv are kept apart, as are Company_ID and Company_Abv below. An id
		/// and its abbreviation therefore stay in step only if the caller sets both.
		/// </summary>
		public string Supply_No
		{
			get { return _Supply_No; } 
			set { _Supply_No = value; }
		}

		private string _Supply_No;
		
		public string Supply_Abv
		{
			get { return _Supply_Abv; } 
			set { _Supply_Abv = value; }
		}

		private string _Supply_Abv;
		
		public string Purchase_ID
		{
			get { return _Purchase_ID; } 
			set { _Purchase_ID = value; }
		}

		private string _Purchase_ID;
		
		/// <summary>
		/// AddressID and Address are stored separately, and setting the id does not look up or fill
		/// the text.
		/// </summary>
		public string AddressID
		{
			get { return _AddressID; } 
			set { _AddressID = value; }
		}

		private string _AddressID;
		
		public string Address
		{
			get { return _Address; } 
			set { _Address = value; }
		}

		private string _Address;
		
		public string Company_ID
		{
			get { return _Company_ID; } 
			set { _Company_ID = value; }
		}

		private string _Company_ID;
		
		public string Company_Abv
		{
			get { return _Company_Abv; } 
			set { _Company_Abv = value; }
		}

		private string _Company_Abv;
		
		/// <summary>
		/// 1=门店退货, 2 = 退货调整单
		/// </summary>
		public int  Type
		{
			get { return _Type; } 
			set { _Type = value; }
		}

		/// <summary>
		/// Starting at 1 means an instance whose Type is never set reports 1, not the int default
		/// of 0. The setter accepts any int, including values other than 1 and 2.
		/// </summary>
		private int _Type = 1; // 1=门店退货, 2 = 退货调整单
		
		public string PurenoticeID
		{
			get { return _PurenoticeID; } 
			set { _PurenoticeID = value; }
		}

		private string _PurenoticeID;
        /// <summary>
        /// The JiZhang flag, operator and date are kept apart from the Posted group, and none of
        /// them is filled when another is set.
        /// </summary>
        public bool JiZhang
        {
            get { return _JiZhang; }
            set { _JiZhang = value; }
        }

        private bool _JiZhang;

        public string JiZhangOperator
        {
            get { return _JiZhangOperator; }
            set { _JiZhangOperator = value; }
        }

        private string _JiZhangOperator;

        public DateTime JiZhangDate
        {
            get { return _JiZhangDate; }
            set { _JiZhangDate = value; }
        }

        private DateTime _JiZhangDate;
    }
}
