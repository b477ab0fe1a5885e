/*
 * Holds the header of a record keyed by DeliveryId, with two detail arrays, a source bill id, a
 * type enum, a warehouse, two customer id and abbreviation pairs, dates, a posting group, a
 * Finished flag and a JiZhang group. Every property is a direct get and set over its own field,
 * with no validation or derived value, so filling related fields together is up to the caller. A
 * new instance has empty detail arrays, null strings, false flags, DateTime.MinValue dates and the
 * type at its zero member.
 */
using System;
using System.Data.SqlClient;
using System.Security.Cryptography;

using Torvoza.Common.Bll;
using Torvoza.Common.Dal;
using LorsaTix.SPromoEx;

namespace LorsaTix.Base
{
	public class ShopDelivery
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

		/// <summary>
		/// The empty-array default holds only until the setter is called, and the setter takes any
		/// array, null included.
		/// </summary>
		private BillDetail3[] billDetail3=new BillDetail3[0];
		
		public BillDetail2[] BillDetail2
		{
			get { return billDetail2; }
			set { billDetail2 = value; }
		}

		private BillDetail2[] billDetail2=new BillDetail2[0];

        /// <summary>
        /// 原始单据id
        /// </summary>
        public string ShopApplyoutId
        {
            get { return shopApplyoutId; }
            set { shopApplyoutId = value; }
        }
        private string shopApplyoutId;
		
		/// <summary>
		/// The enum is nested in this class, so outside code refers to it as
		/// ShopDelivery.ShopDeliveryType.
		/// </summary>
		public ShopDeliveryType  DeliveryType
		{
			get { return shopDeliveryType; } 
			set { shopDeliveryType = value; }
		}

        /// <summary>
        /// 0 铺货
        /// </summary>
        public enum ShopDeliveryType
        {
            /// <summary>
            /// As the only member and the value 0, this is also what an unassigned type field
            /// holds. A cast integer outside the enum can still be stored through the setter.
            /// </summary>
            DeliveryToShop = 0,
        }
		private ShopDeliveryType shopDeliveryType;
		
		public string DeliveryId
		{
			get { return deliveryId; } 
			set { deliveryId = value; }
		}

		private string deliveryId;
		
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
		
		/// <summary>
		/// The second customer pair is stored apart from CustomerId and CustomerAbbrev, and nothing
		/// keeps an id and its abbreviation in step.
		/// </summary>
		public string CustomerId2
		{
			get { return customerId2; } 
			set { customerId2 = value; }
		}

		private string customerId2;
		
		public string CustomerAbbrev2
		{
			get { return customerAbbrev2; } 
			set { customerAbbrev2 = value; }
		}

		private string customerAbbrev2;
		
		public DateTime DeliveryDate
		{
			get { return deliveryDate; } 
			set { deliveryDate = value; }
		}

		private DateTime deliveryDate;
		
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
        /// Finished starts false and changes only when assigned; it has no link to Posted or
        /// JiZhang.
        /// </summary>
        public bool Finished
        {
            get { return _Finished; }
            set { _Finished = value; }
        }

        private bool _Finished;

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
