using System;
using Dorvitec.BusinessInterface;
using System.Data;

namespace LorsaTix.Base
{
    /// <summary>
    /// Sales receipt header that carries its lines, payments, coupons and card usage together, so a
    /// whole sale can be saved as one object.
    /// </summary>
    public class ShopSales : IShopSales
    {
        #region 旧代码

        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 客户ID
        /// </summary>
        public string CustomerId { get; set; }

        /// <summary>
        /// 销售日期
        /// </summary>
        public DateTime SalesDate { get; set; }

        /// <summary>
        /// 输入日期
        /// </summary>
        public DateTime InputDate { get; set; }

        /// <summary>
        /// 销售时间
        /// </summary>
        public DateTime SalesTime { get; set; }

        /// <summary>
        /// 会员ID
        /// </summary>
        public string VipId { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public string PostedUser { get; set; }

        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime PostedDate { get; set; }

        /// <summary>
        /// 手工单号
        /// </summary>
        public string ManualId { get; set; }

        /// <summary>
        /// String with no checks, passed through as given.
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 累计积分
        /// </summary>
        public decimal CounteractIntegral { get; set; }

        /// <summary>
        /// 累计金额
        /// </summary>
        public decimal CounteractAmount { get; set; }

        /// <summary>
        /// 积分消费金额
        /// </summary>
        public decimal IntegralAmount { get; set; }

        /// <summary>
        /// 机器编号
        /// </summary>
        public string MachineID { get; set; }

        /// <summary>
        /// 是否启用会员积分系统
        /// </summary>
        public bool UseVipSystem { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string PaymentWay { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string PaymentWay1 { get; set; }

        /// <summary>
        /// 付款方式
        /// </summary>
        public SalesPay[] SalesPay
        {
            // The getter returns the stored array itself, not a copy. Changes a caller makes to
            // its elements show up in this receipt.
            get { return salesPay; }
            set { salesPay = value; }
        }

        /// <summary>
        /// 折扣券优惠券
        /// </summary>
        public string DiscountTicketID { get; set; }

        /// <summary>
        /// 是否重新核对
        /// </summary>
        public bool Recheck { get; set; }

        /// <summary>
        /// 提成对象人数
        /// </summary>
        public DataTable CheckScale { get; set; }

        /// <summary>
        /// 是否领取新会员卡
        /// </summary>
        public bool IsNewVipCard { get; set; }

        /// <summary>
        /// 附加专柜促销活动的ID集合
        /// </summary>
        public DataTable CheckSPromoEx { get; set; }

        /// <summary>
        /// 会员营销刷卡码
        /// </summary>
        public DataTable DepositCardUse { get; set; }

        /// <summary>
        /// 存送得积分金额
        /// </summary>
        public decimal Money3 { get; set; }

        /// <summary>
        /// 市场营销零售码
        /// </summary>
        public string MarketCheckID { get; set; }

        /// <summary>
        /// 会员市场营销零售码
        /// </summary>
        public string MarketVip { get; set; }

        /// <summary>
        /// 商场刷卡码
        /// </summary>
        public string MarketSPromoID { get; set; }

        /// <summary>
        /// 订单
        /// </summary>
        public string CheckOrderID { get; set; }

        /// <summary>
        /// 天气
        /// </summary>
        public string Weather { get; set; }

        /// <summary>
        /// 温度1
        /// </summary>
        public int Temperature1 { get; set; }

        /// <summary>
        /// 温度2
        /// </summary>
        public int Temperature2 { get; set; }

        /// <summary>
        /// 商品标签
        /// </summary>
        public DataTable GoodsLabelBill { get; set; }

        /// <summary>
        /// 办卡成本
        /// </summary>
        public decimal CreateVipFee { get; set; }

        /// <summary>
        /// 新VIP卡
        /// </summary>
        public string NewVip { get; set; }

        /// <summary>
        /// 刷卡支付
        /// </summary>
        public DataTable CheckBankCardTran { get; set; }

        /// <summary>
        /// 扩展信息
        /// </summary>
        public string ExtData { get; set; }

        /// <summary>
        /// 扩展信息
        /// </summary>
        public System.Data.DataSet ExtDataSet { get; set; }

        /// <summary>
        /// 零售单据流水号
        /// </summary>
        public string RetailOrderID { get; set; }

        /// <summary>
        /// 支付状态
        /// </summary>
        public int PaymentStatusID { get; set; }

        /// <summary>
        /// 折扣前的成交价
        /// </summary>
        public decimal Pre_DiscountPrice { get; set; }

        /// <summary>
        /// 折扣前的成交金额
        /// </summary>
        public decimal Pre_DiscountAmount { get; set; }
        #endregion 



        /// <summary>
        /// 对象状态
        /// </summary>
        public ObjectState ObjectState{get;set;}
       
        /// <summary>
        /// 会员营销刷卡码
        /// </summary>
        public CheckVipAmount[] CheckVipAmount
        {
            // Starts as an empty array, so it can be iterated without a null check. A caller can
            // still assign null.
            get { return checkVipAmount; }
            set { checkVipAmount = value; }
        }

        /// <summary>
        /// 优惠券
        /// </summary>
        public TokenCoil[] TokenCoil
        {
            get { return tokenCoil; }
            set { tokenCoil = value; }
        }

        /// <summary>
        /// 明细
        /// </summary>
        public BillDetail[] Detail
        {
            get { return detail; }
            set { detail = value; }
        }

        /// <summary>
        /// The four collections start empty, not null, so a receipt with no lines, payments or
        /// coupons still gives loops zero items.
        /// </summary>
        private CheckVipAmount[] checkVipAmount = new CheckVipAmount[0];
        private TokenCoil[] tokenCoil = new TokenCoil[0];
        private BillDetail[] detail = new BillDetail[0];
        private SalesPay[] salesPay = new SalesPay[0];

        #region BillKey接口实现

        /// <summary>
        /// 零售单编号
        /// </summary>
        public string SalesId { get; set; }

        /// <summary>
        /// 核销优惠券
        /// </summary>
        public string[] ReturnTokenCoil
        {
            get { return returnTokenCoil; }
            set { returnTokenCoil = value; }
        }

        #endregion


        /// <summary>
        /// This is an empty array by default, like the other collections. Setting it to null
        /// removes that guarantee.
        /// </summary>
        private string[] returnTokenCoil = new string[0];
    }
}
