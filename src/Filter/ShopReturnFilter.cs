/*
 * Collects the query criteria for shop return documents in one mutable object, with a getter and
 * setter per field and no other code. Beyond the shared document, shop, warehouse, date-range and
 * posting fields, it carries supplier, purchase, address, company and notice references. Unset
 * strings read null and unset dates DateTime.MinValue, postedState starts at PostState's zero
 * member, and _Type starts at 1 rather than 0. Pairs such as an Id and its name or abbreviation
 * are stored separately and never reconciled.
 */
using System;

namespace LorsaTix.Filter
{
    public class ShopReturnFilter
    {
        /// <summary>
        /// Starting comparison mode; the CompareType setter replaces it.
        /// </summary>
        private FilterType.CompareType compareType = FilterType.CompareType.Equels;
        /// <summary>
        /// The notice number, return number and manual number are three independent strings.
        /// </summary>
        private string renoticeId;
        private string returnId;
        private string manualId;
        private string shop;
        private string shopAbbrev;
        /// <summary>
        /// A single warehouse here, as an Id and a name with no link between them.
        /// </summary>
        private string warehouseId;
        private string warehouseName;
        /// <summary>
        /// Three begin/end date pairs; unset bounds stay DateTime.MinValue.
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
        /// No initializer, so it holds the zero member of PostState until assigned.
        /// </summary>
        private PostState postedState;
        private string remark;
        private string userNo;
        private string _GoodsNo;
        
        /// <summary>
        /// From here on the fields use underscore-prefixed names and back properties of nearly the
        /// same name; PuRenoticeManualID reads _PurenoticeManualID, which differs in letter case.
        /// </summary>
        private string _Supply_No;
        private string _Supply_Abv;
        private string _Purchase_ID;
        /// <summary>
        /// AddressID and Address are kept apart; setting one does not fill the other.
        /// </summary>
        private string _AddressID;
        private string _Address;
        private string _Company_ID;
        private string _Company_Abv;
        /// <summary>
        /// Starts at 1, so a new filter already carries a non-zero Type; a caller that expects the
        /// int default of 0 must set it explicitly.
        /// </summary>
        private int _Type = 1;
        private string _PurenoticeID;
        private string _PurenoticeManualID;
        private string _RenoticeManualID;
        /// <summary>
        /// 精确查询标记
        /// </summary>
        public FilterType.CompareType CompareType
        {
            // Pass-through; reads Equels on a fresh instance.
            get { return this.compareType; }
            set { this.compareType = value; }
        }
        /// <summary> 通知单号。</summary>
        public string RenoticeId
        {
            get { return this.renoticeId; }
            set { this.renoticeId = value; }
        }
        /// <summary> 配货单号。</summary>
        public string ReturnId
        {
            // Reads and writes returnId only; renoticeId and manualId are separate.
            get { return this.returnId; }
            set { this.returnId = value; }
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
        /// <summary>仓库Id。</summary>
        public string WarehouseId
        {
            get { return this.warehouseId; }
            set { this.warehouseId = value; }

        }
        /// <summary>仓库名。</summary>
        public string WarehouseName
        {
            get { return this.warehouseName; }
            set { this.warehouseName = value; }
        }
        /// <summary> 起始出货日期。</summary>
        public DateTime BeginDate
        {
            // BeginDate and EndDate are independent; no ordering is enforced.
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
       /// <summary>供应商ID</summary>
        public string Supply_No
        {
            // Supply_No and Supply_Abv are two independent strings, and nothing keeps them
            // consistent.
            get { return this._Supply_No; }
            set { this._Supply_No = value; }
        }
       /// <summary>供应商编码</summary>
        public string Supply_Abv
        {
            get { return this._Supply_Abv; }
            set { this._Supply_Abv = value; }
        }
       /// <summary>采购订单ID</summary>
        public string Purchase_ID
        {
            // Purchase order Id criterion, stored verbatim; null or empty values are kept as
            // given.
            get { return this._Purchase_ID; }
            set { this._Purchase_ID = value; }
        }
       /// <summary>供应商收货地址</summary>
        public string AddressID
        {
            get { return this._AddressID; }
            set { this._AddressID = value; }
        }
        /// <summary>供应商收货地址</summary>
        public string Address
        {
            get { return this._Address; }
            set { this._Address = value; }
        }
       /// <summary>该公司集团编码</summary>
        public string Company_ID
        {
            // Company_ID and Company_Abv are separate fields; setting one leaves the other
            // unchanged.
            get { return this._Company_ID; }
            set { this._Company_ID = value; }
        }
       /// <summary>该公司集团简称</summary>
        public string Company_Abv
        {
            get { return this._Company_Abv; }
            set { this._Company_Abv = value; }
        }
       /// <summary>
       /// Returns 1 until a caller assigns another value; the setter takes any int.
       /// </summary>
       public int Type
       {
           get { return this._Type; }
           set { this._Type = value; }
       }
       /// <summary>采购通知单ID</summary>
       public string PurenoticeID
       {
           // PurenoticeID and PuRenoticeManualID are independent, and either can be set alone.
           get { return this._PurenoticeID; }
           set { this._PurenoticeID = value; }
       }
       /// <summary>采购通知单手工单号</summary>
        public string PuRenoticeManualID
        {
            // The property name differs in case from its field _PurenoticeManualID; both refer to
            // the same value.
            get { return this._PurenoticeManualID; }
            set { this._PurenoticeManualID = value; }
        }
       /// <summary>通知单手工单号</summary>
        public string RenoticeManualID
        {
            // Plain pass-through over _RenoticeManualID; null until set.
            get { return this._RenoticeManualID; }
            set { this._RenoticeManualID = value; }
        }
    }
}
