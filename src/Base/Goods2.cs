/*
 * Combines the goods data of Goods with the per-barcode data of GoodsBarcode in one object, so a
 * single instance can be handed to code expecting IGoods2, IGoods or IGoodsBarcode. The goods
 * region holds the same properties as Goods except Material and SizeTypeID. The barcode region
 * adds Barcode, ColorId, ColorName, GoodsLong and GoodsSize, which together with GoodsId and
 * GoodsName cover every GoodsBarcode property. Each name has only one backing field, so a value
 * set through one interface view is the value read through any other view exposing that property.
 * Unassigned members keep type defaults.
 */
using System;
using Dorvitec.BusinessInterface;

namespace LorsaTix.Base
{
    /// <summary>
    /// Goods2 包含条码
    /// </summary>
    public class Goods2 : IGoods2, IGoods, IGoodsBarcode
    {
        #region 对象方式
        /// <summary>
        /// ObjectState is stored, but no member here reads or changes it.
        /// </summary>
        private ObjectState objectState;
        public ObjectState ObjectState
        {
            get { return objectState; }
            set { objectState = value; }
        }
        #endregion

        #region 属性
        #region Goods
        /// <summary>
        /// GoodsId and GoodsName are declared once here, and the barcode region has no copies of
        /// its own. Because of that, the goods id and name cannot disagree with the barcode data
        /// held in the same object.
        /// </summary>
        private string goodsId;
        public string GoodsId
        {
            get { return goodsId; }
            set { goodsId = value; }
        }

        private string goodsName;
        public string GoodsName
        {
            get { return goodsName; }
            set { goodsName = value; }
        }

        private string brand;
        public string Brand
        {
            get { return brand; }
            set { brand = value; }
        }

        private string category;
        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        private string range;
        public string Range
        {
            get { return range; }
            set { range = value; }
        }

        private string pattern;
        public string Pattern
        {
            get { return pattern; }
            set { pattern = value; }
        }

        /// <summary>
        /// Year is a string, so under ordinal comparison "2" is greater than "10".
        /// </summary>
        private string year;
        public string Year
        {
            get { return year; }
            set { year = value; }
        }

        private string season;
        public string Season
        {
            get { return season; }
            set { season = value; }
        }

        private string style;
        public string Style
        {
            get { return style; }
            set { style = value; }
        }

        private string sex;
        public string Sex
        {
            get { return sex; }
            set { sex = value; }
        }
        
        private string item;
        public string Item
        {
            get { return item; }
            set { item = value; }
        }

        private string sizeClass;
        public string SizeClass
        {
            get { return sizeClass; }
            set { sizeClass = value; }
        }

        private string authorisation;
        public string Authorisation
        {
            get { return authorisation; }
            set { authorisation = value; }
        }

        private string unit;
        public string Unit
        {
            get { return unit; }
            set { unit = value; }
        }

        private string newOld;
        public string NewOld
        {
            get { return newOld; }
            set { newOld = value; }
        }

        private string picture;
        public string Picture
        {
            get { return picture; }
            set { picture = value; }
        }

        /// <summary>
        /// InputDate is DateTime.MinValue until assigned, not null.
        /// </summary>
        private DateTime inputDate;
        public DateTime InputDate
        {
            get { return inputDate; }
            set { inputDate = value; }
        }

        private string producingArea;
        public string ProducingArea
        {
            get { return producingArea; }
            set { producingArea = value; }
        }

        private string executeStandard;
        public string ExecuteStandard
        {
            get { return executeStandard; }
            set { executeStandard = value; }
        }

        private string material1;
        public string Material1
        {
            get { return material1; }
            set { material1 = value; }
        }

        private string material2;
        public string Material2
        {
            get { return material2; }
            set { material2 = value; }
        }

        private string material3;
        public string Material3
        {
            get { return material3; }
            set { material3 = value; }
        }

        private string insideMaterial;
        public string InsideMaterial
        {
            get { return insideMaterial; }
            set { insideMaterial = value; }
        }

        private string fillMaterial;
        public string FillMaterial
        {
            get { return fillMaterial; }
            set { fillMaterial = value; }
        }

        private string reserve1;
        public string Reserve1
        {
            get { return reserve1; }
            set { reserve1 = value; }
        }

        private string reserve2;
        public string Reserve2
        {
            get { return reserve2; }
            set { reserve2 = value; }
        }

        private string reserve3;
        public string Reserve3
        {
            get { return reserve3; }
            set { reserve3 = value; }
        }

        private string reserve4;
        public string Reserve4
        {
            get { return reserve4; }
            set { reserve4 = value; }
        }

        private string manuFacturer;
        public string ManuFacturer
        {
            get { return manuFacturer; }
            set { manuFacturer = value; }
        }

        /// <summary>
        /// Supply_no holds the supply number as text, and nothing checks it.
        /// </summary>
        private string supply_no;
        public string Supply_no
        {
            get { return supply_no; }
            set { supply_no = value; }
        }

        private string goodsRemark;
        public string GoodsRemark
        {
            get { return goodsRemark; }
            set { goodsRemark = value; }
        }

        private string helpRemember;
        public string HelpRemember
        {
            get { return helpRemember; }
            set { helpRemember = value; }
        }

        /// <summary>
        /// Prices are independent decimals with 0m as the unset value. For example, UnitPrice 0 and
        /// RetailPrice 0 look the same whether they were set to zero or never loaded.
        /// </summary>
        private decimal unitPrice;
        public decimal UnitPrice
        {
            get { return unitPrice; }
            set { unitPrice = value; }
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

        private decimal wholeSalePrice;
        public decimal WholeSalePrice
        {
            get { return wholeSalePrice; }
            set { wholeSalePrice = value; }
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

        /// <summary>
        /// BuPrice, QiPrice, PuPrice and MaiPrice mirror the same-named members of Goods and
        /// CustomerGoodsPrice. Any transfer between those classes has to go by name, because
        /// nothing links them.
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

        #region barcode
        /// <summary>
        /// Barcode is text, so leading zeros are kept. For example, "0123" stays four characters
        /// rather than becoming 123.
        /// </summary>
        private string barcode;
        public string Barcode
        {
            get { return barcode; }
            set { barcode = value; }
        }

        /// <summary>
        /// ColorId and ColorName are separate strings. Setting one does not look up or update the
        /// other, so the two can disagree.
        /// </summary>
        private string colorId;
        public string ColorId
        {
            get { return colorId; }
            set { colorId = value; }
        }

        private string  colorName;
        public string ColorName
        {
            get { return colorName; }
            set { colorName = value; }
        }

        /// <summary>
        /// GoodsLong and GoodsSize are strings with no check against SizeClass or any size list.
        /// </summary>
        private string goodsLong;
        public string GoodsLong
        {
            get { return goodsLong; }
            set { goodsLong = value; }
        }

        private string goodsSize;
        public string GoodsSize
        {
            get { return goodsSize; }
            set { goodsSize = value; }
        }

        #endregion

        /// <summary>
        /// SpecPrice sits outside the goods and barcode regions but is the same plain flag as in
        /// Goods. Listing the setter before the getter has no effect.
        /// </summary>
        private bool _SpecPrice;
        public bool SpecPrice
        {
            set { this._SpecPrice = value; }
            get { return this._SpecPrice; }
        }
        #endregion 
    }
}
