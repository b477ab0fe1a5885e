/*
 * Holds the header of a record keyed by NoticeId, with two detail arrays, a type enum, a
 * warehouse, two customer id and abbreviation pairs, notice and input dates, a posting group and
 * free-text fields. Each property reads and writes its own field with no checks, so nothing keeps
 * related fields consistent for the caller. A new instance starts with empty detail arrays, null
 * strings, Posted false, DateTime.MinValue dates and the type at its zero member.
 */
using System;
using System.Data.SqlClient;
using System.Security.Cryptography;

using Torvoza.Common.Bll;
using Torvoza.Common.Dal;
using LorsaTix.SPromoEx;
namespace LorsaTix.Base
{
    public class ShopDeliveryNotice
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
        /// Starts empty rather than null so an instance without details can be enumerated. The
        /// setter still accepts null and replaces this default.
        /// </summary>
        private BillDetail3[] billDetail3 = new BillDetail3[0];

        public BillDetail2[] BillDetail2
        {
            get { return billDetail2; }
            set { billDetail2 = value; }
        }

        private BillDetail2[] billDetail2 = new BillDetail2[0];

        /// <summary>
        /// The enum it exposes is nested here, so outside code names it
        /// ShopDeliveryNotice.ShopDeliveryNoticeType. It is a separate type from the enum nested in
        /// ShopDelivery, even though both have the same single member.
        /// </summary>
        public ShopDeliveryNoticeType NoticeType
        {
            get { return shopDeliveryNoticeType; }
            set { shopDeliveryNoticeType = value; }
        }

        /// <summary>
        /// 0 铺货
        /// </summary>
        public enum ShopDeliveryNoticeType
        {
            /// <summary>
            /// Holding 0 and being the only member, this is the value an unassigned type field
            /// reports.
            /// </summary>
            DeliveryToShop = 0,
        }
        private ShopDeliveryNoticeType shopDeliveryNoticeType;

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
        /// CustomerId2 and CustomerAbbrev2 are a second customer pair kept apart from the first,
        /// and setting one field does not change any other.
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

        public DateTime NoticeDate
        {
            get { return noticeDate; }
            set { noticeDate = value; }
        }

        private DateTime noticeDate;

        public DateTime InputDate
        {
            get { return inputDate; }
            set { inputDate = value; }
        }

        private DateTime inputDate;

        /// <summary>
        /// Setting Posted does not fill PostedUser, PostedUserName or PostedDate; each keeps its
        /// default until assigned.
        /// </summary>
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
    }
}
