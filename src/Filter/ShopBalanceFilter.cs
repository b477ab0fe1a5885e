/*
 * Carries the query criteria for shop balance documents as a settable property bag with no methods
 * and no validation. Each property forwards to one private field; unset strings are null, unset
 * dates are DateTime.MinValue and both flags are false. Only compareType and the two flags have
 * initializers, so postedState starts at the zero member of PostState, unlike DeliveryFilter,
 * where it starts at All.
 */
using System;

namespace LorsaTix.Filter
{
    /// <summary>
    /// 功能：门店结算过滤器。
    /// </summary>
    public class ShopBalanceFilter
    {
        /// <summary>
        /// Equels is the starting comparison mode; the CompareType property below can replace it at
        /// any time.
        /// </summary>
        private FilterType.CompareType compareType = FilterType.CompareType.Equels;
        /// <summary>
        /// The balance document number and the manual number are independent strings; neither is
        /// derived from the other.
        /// </summary>
        private string balanceId;
        private string manualId;
        private string shop;
        private string shopAbbrev;
        /// <summary>
        /// Three begin/end date pairs, for the main date, input date and posted date; each bound is
        /// a DateTime value, so an unset bound shows up as DateTime.MinValue, not null.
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
        /// No initializer, so this holds PostState's zero member until assigned.
        /// </summary>
        private PostState postedState;
        private string remark;
        private string userNo;
        private string _GoodsNo;
        /// <summary>
        /// Both flags start false; the explicit initializers change nothing from the bool default.
        /// </summary>
        private bool _IsEditRight = false;
        private bool _IsAgent = false;   //是否为服务网点
        /// <summary>
        /// 精确查询标记
        /// </summary>
        public FilterType.CompareType CompareType
        {
            get { return this.compareType; }
            set { this.compareType = value; }
        }

        /// <summary>
        /// Plain pass-through; any string, including null or empty, is stored as given.
        /// </summary>
        public string BalanceId
        {
            get { return this.balanceId; }
            set { this.balanceId = value; }
        }
        public string ManualId
        {
            get { return this.manualId; }
            set { this.manualId = value; }
        }
        public string Shop
        {
            get { return this.shop; }
            set { this.shop = value; }
        }
        public string ShopAbbrev
        {
            get { return this.shopAbbrev; }
            set { this.shopAbbrev = value; }
        }
        /// <summary>
        /// BeginDate and EndDate are set independently and nothing orders them, so a begin later
        /// than the end is kept as is.
        /// </summary>
        public DateTime BeginDate
        {
            get { return this.beginDate; }
            set { this.beginDate = value; }
        }
        public DateTime BeginInputDate
        {
            get { return this.beginInputDate; }
            set { this.beginInputDate = value; }
        }
        public DateTime BeginPostedDate
        {
            get { return this.beginPostedDate; }
            set { this.beginPostedDate = value; }
        }
        public DateTime EndDate
        {
            get { return this.endDate; }
            set { this.endDate = value; }
        }
        public DateTime EndInputDate
        {
            get { return this.endInputDate; }
            set { this.endInputDate = value; }
        }
        public DateTime EndPostedDate
        {
            get { return this.endPostedDate; }
            set { this.endPostedDate = value; }
        }
        public string MakerId
        {
            get { return this.makerId; }
            set { this.makerId = value; }
        }
        public string MakerName
        {
            get { return this.makerName; }
            set { this.makerName = value; }
        }
        public string PostedUser
        {
            get { return this.postedUser; }
            set { this.postedUser = value; }
        }
        public string PostedUserName
        {
            get { return this.postedUserName; }
            set { this.postedUserName = value; }
        }
        public PostState PostedState
        {
            get { return this.postedState; }
            set { this.postedState = value; }
        }
        public string Remark
        {
            get { return this.remark; }
            set { this.remark = value; }
        }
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
    }
}
