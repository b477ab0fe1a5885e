using System;

namespace LorsaTix.Base
{
    /// <summary>
    /// Plain data carrier for one token coil. TokenCoilBusiness maps it field by field to stored
    /// procedure parameters and back from result columns, so a renamed property must be renamed in
    /// both mappings. ObjectState from BusinessObject decides whether SaveTokenCoil inserts,
    /// updates or deletes.
    /// </summary>
    public class TokenCoil : BusinessObject
    {
        public TokenCoil()
        {
        }
        
        /// <summary>
        /// 代用券编号
        /// </summary>
        public string TokenCoilId
        {
            get;
            set;
        }
        
        /// <summary>
        /// 支付方式编号
        /// </summary>
        public string PaymentId
        {
            get;
            set;
        }
        
        /// <summary>
        /// 金额
        /// </summary>
        public decimal Amount
        {
            get;
            set;
        }
        
        /// <summary>
        /// 生效日期
        /// </summary>
        public System.DateTime TakeEffectDt
        {
            // DateTime.MinValue means "not set" for every date here. SaveTokenCoil then leaves the
            // parameter without a value, and the readers keep MinValue when the column is NULL or
            // fails to parse.
            get;
            set;
        }
        
        /// <summary>
        /// 失效日期
        /// </summary>
        public System.DateTime LapseDate
        {
            get;
            set;
        }
        
        /// <summary>
        /// 默认收款客户
        /// </summary>
        public string CustomerDefault
        {
            get;
            set;
        }
        
        /// <summary>
        /// 默认收款客户简称
        /// </summary>
        public string CustomerDefaultAbbrev { get; set; }
        
        /// <summary>
        /// 操作人编号
        /// </summary>
        public string UserId
        {
            get;
            set;
        }
        
        /// <summary>
        /// 操作人名称
        /// </summary>
        public string UserName { get; set; }
        
        /// <summary>
        /// 开券日期
        /// </summary>
        public System.DateTime InputDate
        {
            get;
            set;
        }
        
        /// <summary>
        /// 是否作废
        /// </summary>
        public bool Depose
        {
            // False also stands for a NULL column when the row is read back.
            get;
            set;
        }
        
        /// <summary>
        /// 作废日期
        /// </summary>
        public System.DateTime DeposeDate
        {
            get;
            set;
        }
        
        /// <summary>
        /// 作废人编号
        /// </summary>
        public string DeposeOperator
        {
            get;
            set;
        }
        
        /// <summary>
        /// 作废人名称
        /// </summary>
        public string DeposeOperatorName { get; set; }
        
        /// <summary>
        /// 是否审核
        /// </summary>
        public bool Posted
        {
            get;
            set;
        }
        
        /// <summary>
        /// 审核人编号
        /// </summary>
        public string PostedUser
        {
            get;
            set;
        }
        
        /// <summary>
        /// 审核人名称
        /// </summary>
        public string PostedUserName { get; set; }
        
        /// <summary>
        /// 审核日期
        /// </summary>
        public System.DateTime PostedDate
        {
            get;
            set;
        }
        
        /// <summary>
        /// 经手人编号
        /// </summary>
        public string SalesId
        {
            get;
            set;
        }
        
        /// <summary>
        /// 折扣
        /// </summary>
        public decimal Discount
        {
            get;
            set;
        }
        
        /// <summary>
        /// 客户编号
        /// </summary>
        public string CustomerId
        {
            get;
            set;
        }
        
        /// <summary>
        /// 客户简称
        /// </summary>
        public string CustomerAbbrev { get; set; }
        
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get;
            set;
        }
        
        /// <summary>
        /// 手工号
        /// </summary>
        public string ManualId
        {
            get;
            set;
        }

        /// <summary>
        /// No reader in TokenCoilBusiness fills this property or the next three, so on objects from
        /// GetTokenCoil they keep their defaults.
        /// </summary>
        public string CheckID { get; set; }

        public int Number { get; set; }

        public decimal LowerLimit { get; set; }

        /// <summary>
        /// Sent to pn_SaveTokenCoil as an INT parameter.
        /// </summary>
        public int IsOverlay { get; set; }
    }
}
