/*
 * Holds the query criteria for shop transfer documents, with DeliveryFilter's field set minus its
 * freight, address, goods, type, apply-out and flag fields. Each property is a direct getter and
 * setter over one private field, so the object has no behaviour beyond storing values. Unset
 * strings are null and unset dates DateTime.MinValue. Here postedState has no initializer, so it
 * starts at PostState's zero member rather than All. The comparison mode starts at Equels.
 */
using System;

namespace LorsaTix.Filter
{
    /// <summary> 
    /// 功能:门店调拨过滤器。
    /// </summary>
    public class ShopGenericFilter
    {
        /// <summary>
        /// Equels is the starting comparison mode.
        /// </summary>
        private FilterType.CompareType compareType = FilterType.CompareType.Equels;
        /// <summary>
        /// Free text; no set of accepted values is enforced here.
        /// </summary>
        private string mode;
        /// <summary>
        /// Holds a DeliveryType; with no initializer it starts at that enum's zero member.
        /// </summary>
        private Dorvitec.BusinessInterface.DeliveryType deliveryType;
        private string deliveryId;
        private string manualId;
        /// <summary>
        /// The sorting number and its manual number are two separate strings, settable one without
        /// the other.
        /// </summary>
        private string sortingId;
        private string sortingManulId;
        /// <summary>
        /// Outgoing and receiving warehouses, each as an Id plus a name; suffix 2 is the receiving
        /// side, and no field is derived from another.
        /// </summary>
        private string warehouseId;
        private string warehouseName;
        private string warehouseId2;
        private string warehouseName2;
        private string shop;
        private string shopAbbrev;
        /// <summary>
        /// Three begin/end date pairs; DateTime is a value type, so an unset bound is
        /// DateTime.MinValue.
        /// </summary>
        private DateTime beginDate;
        private DateTime beginInputDate;
        private DateTime beginPostedDate;
        private DateTime endDate;
        private DateTime endInputDate;
        private DateTime endPostedDate;
        private string makerId;
        private string postedUser;
        /// <summary>
        /// No initializer, so it reads as PostState's zero member until set, which differs from
        /// DeliveryFilter's start at All.
        /// </summary>
        private PostState postedState;
        private string orderId;
        /// <summary>
        /// Box code criterion; null unless set.
        /// </summary>
        private string cartonId;
        private string makerName;
        private string remark;
        private string postedUserName;
        private string userNo;
        /// <summary>
        /// Pass-through to compareType; reads Equels on a new instance.
        /// </summary>
        public FilterType.CompareType CompareType
        {
            get { return this.compareType; }
            set { this.compareType = value; }
        }
        /// <summary> 模式。</summary>
        public string Mode
        {
            get { return this.mode; }
            set { this.mode = value; }
        }
        /// <summary> 单据类型。</summary>
        public  Dorvitec.BusinessInterface.DeliveryType DeliveryType
        {
            // Returns the stored DeliveryType; as with any C# enum, the setter accepts any
            // underlying value, including one outside the named members.
            get { return this.deliveryType; }
            set { this.deliveryType = value; }
        }
        /// <summary> 调拨单号。</summary>
        public string DeliveryId
        {
            get { return this.deliveryId; }
            set { this.deliveryId = value; }
        }
        /// <summary> 手工单号。</summary>
        public string ManualId
        {
            get { return this.manualId; }
            set { this.manualId = value; }
        }
        /// <summary> 配货单号。</summary>
        public string SortingId
        {
            // Reads and writes sortingId directly; setting it leaves sortingManulId as it was.
            get { return this.sortingId; }
            set { this.sortingId = value; }
        }
        /// <summary> 手工单号。</summary>
        public string SortingManulId
        {
            get { return this.sortingManulId; }
            set { this.sortingManulId = value; }
        }
        /// <summary>出货仓库Id。</summary>
        public string WarehouseId
        {
            get { return this.warehouseId; }
            set { this.warehouseId = value; }
        }
        /// <summary>出货仓库名。</summary>
        public string WarehouseName
        {
            get { return this.warehouseName; }
            set { this.warehouseName = value; }
        }
        /// <summary>进货仓库Id。</summary>
        public string WarehouseId2
        {
            get { return this.warehouseId2; }
            set { this.warehouseId2 = value; }
        }
        /// <summary>进货仓库名。</summary>
        public string WarehouseName2
        {
            get { return this.warehouseName2; }
            set { this.warehouseName2 = value; }
        }
        /// <summary>门店调出Id。</summary>
        public string Shop
        {
            // The transfer-out shop Id; it is not checked against ShopAbbrev.
            get { return this.shop; }
            set { this.shop = value; }
        }
        /// <summary>门店调出名。</summary>
        public string ShopAbbrev
        {
            get { return this.shopAbbrev; }
            set { this.shopAbbrev = value; }
        }
        /// <summary> 起始出货日期。</summary>
        public DateTime BeginDate
        {
            // BeginDate and EndDate are independent; nothing keeps begin before end.
            get { return this.beginDate; }
            set { this.beginDate = value; }
        }
        /// <summary> 起始制单日期。</summary>
        public DateTime BeginInputDate
        {
            get { return this.beginInputDate; }
            set { this.beginInputDate = value; }
        }
        /// <summary> 起始审核日期。</summary>
        public DateTime BeginPostedDate
        {
            get { return this.beginPostedDate; }
            set { this.beginPostedDate = value; }
        }
        /// <summary> 截至出货日期。</summary>
        public DateTime EndDate
        {
            get { return this.endDate; }
            set { this.endDate = value; }
        }
        /// <summary> 截至制单日期。</summary>
        public DateTime EndInputDate
        {
            get { return this.endInputDate; }
            set { this.endInputDate = value; }
        }
        /// <summary> 截至审核日期。</summary>
        public DateTime EndPostedDate
        {
            get { return this.endPostedDate; }
            set { this.endPostedDate = value; }
        }

        /// <summary> 制单人工号。</summary>
        public string MakerId
        {
            get { return this.makerId; }
            set { this.makerId = value; }
        }
        /// <summary> 审核人工号。</summary>
        public string PostedUser
        {
            get { return this.postedUser; }
            set { this.postedUser = value; }
        }
        ///<summary> 审核状态。</summary>
        public PostState PostedState
        {
            // Returns the last assigned state, or the zero member of PostState.
            get { return this.postedState; }
            set { this.postedState = value; }
        }
        /// <summary> 订单单号。</summary>
        public string OrderId
        {
            get { return this.orderId; }
            set { this.orderId = value; }
        }
        
        /// <summary> 箱码。</summary>
        public string CartonId
        {
            get { return this.cartonId; }
            set { this.cartonId = value; }
        }
        /// <summary> 制单人。</summary>
        public string MakerName
        {
            get { return this.makerName; }
            set { this.makerName = value; }
        }
        /// <summary> 备注。</summary>
        public string Remark
        {
            get { return this.remark; }
            set { this.remark = value; }
        }
        /// <summary> 审核人。</summary>
        public string PostedUserName
        {
            get { return this.postedUserName; }
            set { this.postedUserName = value; }
        }

        /// <summary> 经办人。</summary>
        public string UserNo
        {
            // Plain pass-through over userNo; empty strings are kept as empty.
            get { return this.userNo; }
            set { this.userNo = value; }
        }
    }

}
