/*
 * Holds the search criteria for delivery documents as a plain mutable object: each property reads
 * and writes one private field, with no validation, no derived values and no methods. A caller
 * fills in only the criteria it needs and passes the whole object on. Every unset string stays
 * null, every unset DateTime stays DateTime.MinValue, and the bool flags stay false. Two fields
 * start from explicit values instead of language defaults: the comparison mode and the posting
 * state. Because nothing checks consistency, a begin date later than its end date, or an empty
 * string, is stored as given.
 */
using System;

namespace LorsaTix.Filter
{
    /// <summary> 
    /// 功能:配货单过滤器。
    /// </summary>
    public class DeliveryFilter
    {
        /// <summary>
        /// Starts at the Equels member, so a new filter carries that comparison mode until a caller
        /// overrides it.
        /// </summary>
        private FilterType.CompareType compareType = FilterType.CompareType.Equels;
        /// <summary>
        /// Free-form text with no check on its content; null until set.
        /// </summary>
        private string mode;
        /// <summary>
        /// Holds a DeliveryType from Dorvitec.BusinessInterface, so this filter depends on that
        /// assembly; the unset value is the enum's zero member.
        /// </summary>
        private Dorvitec.BusinessInterface.DeliveryType deliveryType;
        /// <summary>
        /// The document number and the manual number are separate strings, and setting one does not
        /// clear or fill the other.
        /// </summary>
        private string deliveryId;
        private string manualId;
        private string sortingId;
        private string sortingManulId;
        /// <summary>
        /// The outgoing warehouse is kept as an Id and a name, independent of each other; the class
        /// never looks one up from the other, so they can disagree.
        /// </summary>
        private string warehouseId;
        private string warehouseName;
        /// <summary>
        /// The suffix 2 marks the receiving side of the warehouse pair, as the summaries on
        /// WarehouseId2 and WarehouseName2 state.
        /// </summary>
        private string warehouseId2;
        private string warehouseName2;
        private string shop;
        private string shopAbbrev;
        /// <summary>
        /// Six DateTime fields form three begin/end pairs: ship date, input date and posted date.
        /// DateTime is a value type, so an unset bound reads as DateTime.MinValue rather than null,
        /// and code reading this filter has to treat that value as no bound.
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
        /// Initialised to PostState.All, so a fresh filter starts from that state instead of the
        /// enum's zero member.
        /// </summary>
        private PostState postedState = PostState.All;
        private string orderId;
        private string cartonId;
        private string makerName;
        private string remark;
        private string postedUserName;
        private string freightCorp;
        private string freightMode;
        private string addressId;
        private string userNo;
        /// <summary>
        /// A plain int with no summary; it starts at zero and accepts any value, negative included.
        /// </summary>
        private int type;
        private string _GoodsNo;
        /// <summary>
        /// The explicit false matches the bool default, so a new filter starts with both flags off.
        /// </summary>
        private bool _IsEditRight = false;
        private bool _IsAgent = false;   //是否为服务网点
        private string _ApplyOutID;
        /// <summary>
        /// Getter and setter pass straight through to compareType, so reading it right after
        /// construction returns Equels.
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
        public Dorvitec.BusinessInterface.DeliveryType DeliveryType
        {
            get { return this.deliveryType; }
            set { this.deliveryType = value; }
        }
        /// <summary> 配货单号。</summary>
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
        /// <summary> 分拣单号。</summary>
        public string SortingId
        {
            get { return this.sortingId; }
            set { this.sortingId = value; }
        }
        /// <summary> 分拣单手工单号。</summary>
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
        /// <summary>客户/供应商Id。</summary>
        public string Shop
        {
            get { return this.shop; }
            set { this.shop = value; }
        }
        /// <summary>客户/供应商简称。</summary>
        public string ShopAbbrev
        {
            get { return this.shopAbbrev; }
            set { this.shopAbbrev = value; }
        }
        /// <summary> 起始出货日期。</summary>
        public DateTime BeginDate
        {
            // BeginDate and EndDate are separate properties, so setting one leaves the other at
            // whatever it held; for a one-sided range a caller sets just one and the other stays
            // DateTime.MinValue.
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
            // Returns PostState.All until a caller assigns another state.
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

        /// <summary> 物流公司Id。</summary>
        public string FreightCorp
        {
            get { return this.freightCorp; }
            set { this.freightCorp = value; }
        }
        /// <summary> 运送方式。</summary>
        public string FreightMode
        {
            get { return this.freightMode; }
            set { this.freightMode = value; }
        }
        /// <summary> 收货地址Id。</summary>
        public string AddressId
        {
            get { return this.addressId; }
            set { this.addressId = value; }
        }
        /// <summary> 经办人。</summary>
        public string UserNo
        {
            get { return this.userNo; }
            set { this.userNo = value; }
        }
        /// <summary>
        /// No summary documents this number; the getter returns exactly what was last stored, zero
        /// by default.
        /// </summary>
        public int Type
        {
            get { return this.type; }
            set { this.type = value; }
        }
       /// <summary>商品编号。</summary>
        public string GoodsNo
        {
            // Stored as given, so an empty string, null and whitespace remain distinct values
            // here.
            get { return this._GoodsNo; }
            set { this._GoodsNo = value; }
        }
       public bool IsEditRight
       {
           get { return this._IsEditRight; }
           set { this._IsEditRight = value; }
       }

       public bool IsAgent
       {
           get { return this._IsAgent; }
           set { this._IsAgent = value; }
       }

       /// <summary>
       /// Backed by the mixed-case field _ApplyOutID, which the property reads and writes directly;
       /// null by default.
       /// </summary>
       public string ApplyOutID
       {
           get { return this._ApplyOutID; }
           set { this._ApplyOutID = value; }
       }
    }

}
