/*
 * Gathers the criteria for querying shop delivery documents into one mutable object, with a getter
 * and setter per field and no further logic. Besides the document, manual and date-range criteria,
 * it carries two parties (Shop and Shop2, each with a code and an abbreviation) and the shop
 * request document, by Id and manual number. Unset strings read as null and unset dates as
 * DateTime.MinValue. postedState has no initializer and so starts at PostState's zero member,
 * while the comparison mode starts at Equels.
 */
using System;

namespace LorsaTix.Filter
{
    /// <summary>
    /// 功能：门店出库过滤器
    /// </summary> 
    public class ShopDeliveryFilter
    {
        /// <summary>
        /// Starting comparison mode; a caller switches it through CompareType.
        /// </summary>
        private FilterType.CompareType compareType = FilterType.CompareType.Equels;
        private string deliveryId;
        private string manualId;
        /// <summary>
        /// The customer side is held as a code plus an abbreviation; the two are not kept in step,
        /// so setting one leaves the other untouched.
        /// </summary>
        private string shop;
        private string shopAbbrev;
        /// <summary>
        /// Shop2 and Shop2Abbrev hold the supplier side, mirroring the shop and shopAbbrev pair for
        /// the other party.
        /// </summary>
        private string shop2;
        private string shop2Abbrev;
        /// <summary>
        /// Three begin/end date pairs; an unassigned bound stays DateTime.MinValue because DateTime
        /// cannot be null.
        /// </summary>
        private DateTime beginDate;
        private DateTime beginInputDate;
        private DateTime beginPostedDate;
        private DateTime endDate;
        private DateTime endInputDate;
        private DateTime endPostedDate;
        private string makerId;
        private string makerName;
        private string postedUser;
        private string postedUserName;
        /// <summary>
        /// No initializer, so it starts at the zero member of PostState rather than at a chosen
        /// state.
        /// </summary>
        private PostState postedState;
        private string remark;
        private string userNo;
        private string _GoodsNo;
        /// <summary>
        /// The request document is matched by its Id and by its manual number through two separate
        /// strings; either can be set alone.
        /// </summary>
        private string _ShopApplyoutID;
        private string _ShopApplyoutManualID;
        /// <summary>
        /// Explicit false equals the bool default, so both flags start off.
        /// </summary>
        private bool _IsEditRight = false;
        private bool _IsAgent = false;
        /// <summary>
        /// 精确查询标记
        /// </summary>
        public FilterType.CompareType CompareType
        {
            get { return this.compareType; }
            set { this.compareType = value; }
        }
        /// <summary> 单据号。</summary>
        public string DeliveryId
        {
            // Getter and setter forward to deliveryId with no trimming or check, so an empty
            // string is kept as empty, not turned into null.
            get { return this.deliveryId; }
            set { this.deliveryId = value; }
        }
        /// <summary> 手工单号。</summary>
        public string ManualId
        {
            get { return this.manualId; }
            set { this.manualId = value; }
        }
        /// <summary> 客户编码。</summary>
        public string Shop
        {
            get { return this.shop; }
            set { this.shop = value; }
        }
        /// <summary> 客户简称。</summary>
        public string ShopAbbrev
        {
            get { return this.shopAbbrev; }
            set { this.shopAbbrev = value; }
        }
        /// <summary> 供应商编码。</summary>
        public string Shop2
        {
            get { return this.shop2; }
            set { this.shop2 = value; }
        }
        /// <summary> 供应商简称。</summary>
        public string Shop2Abbrev
        {
            get { return this.shop2Abbrev; }
            set { this.shop2Abbrev = value; }
        }
        /// <summary> 起始出货日期。</summary>
        public DateTime BeginDate
        {
            // Setting BeginDate does not touch EndDate, and no check keeps the begin before the
            // end.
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
        /// <summary> 制单人姓名。</summary>
        public string MakerName
        {
            get { return this.makerName; }
            set { this.makerName = value; }
        }
        /// <summary> 审核人工号。</summary>
        public string PostedUser
        {
            get { return this.postedUser; }
            set { this.postedUser = value; }
        }
        /// <summary> 审核人姓名。</summary>
        public string PostedUserName
        {
            get { return this.postedUserName; }
            set { this.postedUserName = value; }
        }
        /// <summary> 审核状态。</summary>
        public PostState PostedState
        {
            get { return this.postedState; }
            set { this.postedState = value; }
        }
        /// <summary> 备注。</summary>
        public string Remark
        {
            get { return this.remark; }
            set { this.remark = value; }
        }
        /// <summary> 经办人。</summary>
        public string UserNo
        {
            get { return this.userNo; }
            set { this.userNo = value; }
        }
       /// <summary>商品编号。</summary>
        public string GoodsNo
        {
            get { return this._GoodsNo; }
            set { this._GoodsNo = value; }
        }
       /// <summary>
       /// 分店要货单ID。
       /// </summary>
       public string ShopApplyoutID
       {
           // Returns _ShopApplyoutID unchanged; null until a caller assigns it.
           get { return this._ShopApplyoutID; }
           set { this._ShopApplyoutID = value; }
       }
       /// <summary>
       /// 分店要货单手工单号
       /// </summary>
       public string ShopApplyoutManualID
       {
           get { return this._ShopApplyoutManualID; }
           set { this._ShopApplyoutManualID = value; }
       }
       /// <summary>
       /// Flag property with no summary; reads false until set.
       /// </summary>
       public bool IsEditRight
       {
           get { return this._IsEditRight; }
           set { this._IsEditRight = value; }
       }
       /// <summary>
       /// Same pass-through as IsEditRight, over the _IsAgent field.
       /// </summary>
       public bool IsAgent
       {
           get { return this._IsAgent; }
           set { this._IsAgent = value; }
       }
    }
}
