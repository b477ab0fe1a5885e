/*
 * Describes one payment method for the IRetailPayment contract through pass-through properties: an
 * id, a name and three flags that all start false on a new instance. No value is checked or
 * derived, and ObjectState changes only when a caller sets it.
 */
using System;
using Dorvitec.BusinessInterface;

namespace LorsaTix.Base
{
    /// <summary>
    /// 收款方式
    /// </summary>
    public class RetailPayment : IRetailPayment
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
        /// 收款方式名称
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

        /// <summary>
        /// IsDefault is per instance; nothing here stops several payment methods from all reporting
        /// true, or all false.
        /// </summary>
        private Boolean isDefault;

        /// <summary>
        /// 是否为默认
        /// </summary>
        public Boolean IsDefault
        {
            get
            {
                return isDefault;
            }
            set
            {
                isDefault = value;
            }
        }

        /// <summary>
        /// IsReturnChange is stored without reference to IsDefault, so both flags may be true at
        /// once.
        /// </summary>
        private Boolean isReturnChange;

        /// <summary>
        /// 是否为找零方式
        /// </summary>
        public Boolean IsReturnChange
        {
            get
            {
                return isReturnChange;
            }
            set
            {
                isReturnChange = value;
            }
        }

        /// <summary>
        /// IsNoIntegral uses an underscore field but behaves like the other flags, reading false
        /// until set.
        /// </summary>
        private Boolean _IsNoIntegral;

        /// <summary>
        /// 不计入积分
        /// </summary>
        public Boolean IsNoIntegral
        {
            get { return _IsNoIntegral; }
            set { _IsNoIntegral = value; }
        }
    }
}
