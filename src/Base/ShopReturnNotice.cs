/*
 * Holds the header of a record keyed by NoticeId, with two detail arrays, a warehouse, a customer,
 * dates, a posting group, free-text fields, a string return type, mode and price type, a Waster
 * flag, an address, a JiZhang flag and three ids of related bills. Each property is a plain get
 * and set with no validation or derived value, so consistency between fields is left to the
 * caller. A new instance has empty arrays, null strings, false flags and DateTime.MinValue dates.
 */
using System;
using System.Data.SqlClient;
using System.Security.Cryptography;

using Torvoza.Common.Bll;
using Torvoza.Common.Dal;
using LorsaTix.SPromoEx;

namespace LorsaTix.Base
{
	public class ShopReturnNotice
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
		/// The initializer keeps this non-null for a fresh instance, but the setter accepts null.
		/// Code that receives an object filled elsewhere cannot rely on a non-null value.
		/// </summary>
		private BillDetail3[] billDetail3=new BillDetail3[0];
		
		public BillDetail2[] BillDetail2
		{
			get { return billDetail2; }
			set { billDetail2 = value; }
		}

		private BillDetail2[] billDetail2=new BillDetail2[0];
		
		public string NoticeId
		{
			get { return noticeId; } 
			set { noticeId = value; }
		}

		private string noticeId;
		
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
        /// 单据日期
        /// </summary>
        public DateTime NoticeDate
        {
            get { return noticeDate; }
            set { noticeDate = value; }
        }
        private DateTime noticeDate;

        /// <summary>
        /// 录入日期
        /// </summary>
        public DateTime InputDate
        {
            get { return inputDate; }
            set { inputDate = value; }
        }
        private DateTime inputDate;

        /// <summary>
        /// 审核标志
        /// </summary>
        public bool Posted
        {
            get { return posted; }
            set { posted = value; }
        }

        private bool posted;

        /// <summary>
        /// 审核人ID
        /// </summary>
        public string PostedUser
        {
            get { return postedUser; }
            set { postedUser = value; }
        }
        private string postedUser;

        /// <summary>
        /// 审核人名
        /// </summary>
        public string PostedUserName
        {
            get { return postedUserName; }
            set { postedUserName = value; }
        }
        private string postedUserName;

        /// <summary>
        /// 审核时间
        /// </summary>
        public DateTime PostedDate
        {
            get { return postedDate; }
            set { postedDate = value; }
        }
        private DateTime postedDate;

        /// <summary>
        /// 手工单号
        /// </summary>
        public string ManualId
        {
            get { return manualId; }
            set { manualId = value; }
        }
        private string manualId;

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get { return remark; }
            set { remark = value; }
        }
        private string remark;


        #region 退货类型

        /// <summary>
        /// ReturnType, ReturnMode and PriceType are free strings. No allowed values are checked
        /// here, and none of them changes another field.
        /// </summary>
        public string ReturnType
        {
            get { return _ReturnType; }
            set { _ReturnType = value; }
        }

        private string _ReturnType;


        /// <summary>
        /// Starts false and is set only by assignment; it is not derived from ReturnType or
        /// ReturnMode.
        /// </summary>
        public bool Waster
        {
            get { return _Waster; }
            set { _Waster = value; }
        }

        private bool _Waster;
        
        public string ReturnMode
        {
            get { return _ReturnMode; }
            set { _ReturnMode = value; }
        }

        private string _ReturnMode;
        
        public string PriceType
        {
            get { return _PriceType; }
            set { _PriceType = value; }
        }
        private string _PriceType;
		
		/// <summary>
		/// AddressID and Address are stored separately, and setting the id leaves the text
		/// untouched.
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

        /// <summary>
        /// 记帐标记
        /// </summary>
        public bool JiZhang
        {
            get { return _JiZhang; }
            set { _JiZhang = value; }
        }

        /// <summary>
        /// Unlike the other classes with this flag, no operator or date field goes with it here, so
        /// only the flag itself is kept.
        /// </summary>
        private bool _JiZhang;

        #region 退供应商
        /// <summary>
        /// 采购退供通知单ID
        /// </summary>
        public string PuReNoticeID
        { 
            // Auto-implemented, so it starts null and returns whatever was last assigned, with no
            // backing field declared in this class.
            get;
            set;
        }

        /// <summary>
        /// 采购需求退供请示单ID
        /// </summary>
        public string PuReturnID
        {
            // Also auto-implemented and null until set. It is stored apart from the other two
            // related-bill ids.
            get;
            set;
        }

        /// <summary>
        /// 门店退供请示单ID
        /// </summary>
        public string ShopPuReturnID
        {
            // Follows the same pattern as the two above: null by default, and any string, empty
            // included, is stored as given.
            get;
            set;
        }
        #endregion 退供应商

		#endregion

    }
}
