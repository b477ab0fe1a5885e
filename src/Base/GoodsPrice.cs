/*
 * Holds one goods number together with nine decimal prices as a plain settable record with no
 * behavior of its own. Each property reads and writes its private field directly, with no
 * validation, rounding or link between prices, so a reader gets back exactly the last value
 * assigned. A new instance has a null goods number and every price at zero.
 */
using System.Data.SqlClient;
using System.Security.Cryptography;
using Dorvitec.TCommons;
using LorsaTix;

using Torvoza.Common.Bll;
using Torvoza.Common.Dal;
using LorsaTix.SPromoEx;

namespace LorsaTix.Base
{
    public class GoodsPrice
    {
        /// <summary>
        /// Stays null until assigned, and prices set without it are still kept.
        /// </summary>
        private string goods_No;

        public string Goods_No
        {
            get { return goods_No; }
            set { goods_No = value; }
        }

        /// <summary>
        /// Zero is both the default and a value that can be stored, so an unset price cannot be
        /// told apart from one set to 0.
        /// </summary>
        private decimal dpPrice;

        public decimal DpPrice
        {
            get { return dpPrice; }
            set { dpPrice = value; }
        }

        private decimal dpPrice2;

        public decimal DpPrice2
        {
            get { return dpPrice2; }
            set { dpPrice2 = value; }
        }

        private decimal dpPrice3;

        public decimal DpPrice3
        {
            get { return dpPrice3; }
            set { dpPrice3 = value; }
        }

        private decimal dpPrice4;

        public decimal DpPrice4
        {
            get { return dpPrice4; }
            set { dpPrice4 = value; }
        }

        private decimal dpPrice5;

        public decimal DpPrice5
        {
            get { return dpPrice5; }
            set { dpPrice5 = value; }
        }

        private decimal dpPrice6;

        public decimal DpPrice6
        {
            get { return dpPrice6; }
            set { dpPrice6 = value; }
        }

        private decimal retailPrice;

        public decimal RetailPrice
        {
            get { return retailPrice; }
            set { retailPrice = value; }
        }

        private decimal balancePrice;

        public decimal BalancePrice
        {
            get { return balancePrice; }
            set { balancePrice = value; }
        }


        private decimal futuresPrice;

        public decimal FuturesPrice
        {
            get { return futuresPrice; }
            set { futuresPrice = value; }
        }
    }
}
