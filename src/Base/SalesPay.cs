/*
 * Records one payment line of a retail sale: which method was used, its name and the amounts, each
 * held in a field and exposed unchanged. ShopSales.SalesPay keeps an array of these that starts
 * with zero entries, so a sale with no payments has an empty array rather than null.
 */
using System;
using Dorvitec.BusinessInterface;

namespace LorsaTix.Base
{
    /// <summary>
    /// 零售付款
    /// </summary>
    public class SalesPay : ISalesPay
    {
        private ObjectState objectState;

        /// <summary>
        /// 对象状态
        /// </summary>
        public ObjectState ObjectState
        {
            get
            {
                return objectState;
            }
            set
            {
                objectState = value;
            }
        }

        #region NBear实体属性

        private String salesId;

        /// <summary>
        /// 零售单编号
        /// </summary>
        public String SalesId
        {
            get
            {
                return salesId;
            }
            set
            {
                salesId = value;
            }
        }

        /// <summary>
        /// PaymentId and PaymentName are stored separately; setting the id does not look up or
        /// refresh the name from a RetailPayment.
        /// </summary>
        private String paymentId;

        /// <summary>
        /// 收款方式编号
        /// </summary>
        public String PaymentId
        {
            get
            {
                return paymentId;
            }
            set
            {
                paymentId = value;
            }
        }

        private String paymentName;

        /// <summary>
        /// 付款方式
        /// </summary>
        public String PaymentName
        {
            get
            {
                return paymentName;
            }
            set
            {
                paymentName = value;
            }
        }

        private Decimal payMoney;

        /// <summary>
        /// 支付的金额
        /// </summary>
        public Decimal PayMoney
        {
            get
            {
                return payMoney;
            }
            set
            {
                payMoney = value;
            }
        }

        /// <summary>
        /// Balance is not computed from PayMoney; for a 100 payment on a 92.50 sale, it reads 7.50
        /// only if the caller assigns that value. Both are decimal, so such differences stay exact.
        /// </summary>
        private Decimal balance;

        /// <summary>
        /// 找零金额
        /// </summary>
        public Decimal Balance
        {
            get
            {
                return balance;
            }
            set
            {
                balance = value;
            }
        }
        #endregion
    }
}
