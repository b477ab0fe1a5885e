/*
 * Stores per-customer prices for one goods number: a customer id, a goods number and several
 * decimal price columns. Each price is its own field and none is computed from another, so setting
 * DpPrice does not change OriginalDpPrice or UnitPrice.
 */
namespace LorsaTix.Base
{
    public class CustomerGoodsPrice
    {
        #region 属性 
        private string customer_Id;
        public string Customer_Id
        {
            get { return customer_Id; }
            set { customer_Id = value; }
        }

        private string goods_No;
        public string Goods_No
        {
            get { return goods_No; }
            set { goods_No = value; }
        }

        /// <summary>
        /// Unset prices read as 0m, so a stored zero cannot be told apart from a price that was
        /// never assigned.
        /// </summary>
        private decimal originalDpPrice;
        public decimal OriginalDpPrice
        {
            get { return originalDpPrice; }
            set { originalDpPrice = value; }
        }
        private decimal dpPrice;
        public decimal DpPrice
        {
            get { return dpPrice; }
            set { dpPrice = value; }
        }

        private decimal unitPrice;
        public decimal UnitPrice
        {
            get { return unitPrice; }
            set { unitPrice = value; }
        }

        /// <summary>
        /// BuPrice, QiPrice, PuPrice and MaiPrice share their names with the matching properties of
        /// Goods and Goods2. Nothing here links them.
        /// </summary>
        private decimal buPrice;
        public decimal BuPrice
        {
            get { return buPrice; }
            set { buPrice = value; }
        }

        private decimal qiPrice;
        public decimal QiPrice
        {
            get { return qiPrice; }
            set { qiPrice = value; }
        }

        private decimal puPrice;
        public decimal PuPrice
        {
            get { return puPrice; }
            set { puPrice = value; }
        }

        private decimal maiPrice;
        public decimal MaiPrice
        {
            get { return maiPrice; }
            set { maiPrice = value; }
        }

        #endregion
    }
}
