/*
 * Holds one bill detail line as a mutable data object that implements IBillDetail. Most string
 * properties pass their stored field through ConvertService.ConvertToString on every read, so the
 * value read back can differ from the value that was set. Numeric, DataSet and ObjectState
 * properties return their fields untouched. Goods identity (goods, colour, length, size), quantity
 * and several price figures sit side by side with no rule linking them; for example, FactPrice is
 * never computed here from UnitPrice and Discount.
 */
using LorsaTix.Base;
using Torvoza.Core;
using System.Data;

namespace LorsaTix.Base
{
	public class BillDetail: Dorvitec.BusinessInterface.IBillDetail
	{
        #region //构造函数
		public BillDetail()
		{
		}
        #endregion
		#region Public Properties/////////////////////////////
		private ObjectState objectState;
        private string goodsId;
        private string colorId;
        private string goodsLong;
        private string goodsSize;
        private int number;
        private decimal unitPrice;
        private decimal retailPrice;
        private decimal balancePrice;
        private decimal factPrice;
        private decimal discount;
        private string explain;
        private string status;
        private string salesMan;
        private decimal _Integral;

	    /// <summary>
	    /// Given the literal 0.0m, whose scale of one makes ToString return "0.0", where an unset
	    /// decimal field would return "0".
	    /// </summary>
	    private decimal _pre_discountprice = 0.0m;
		
		/// <summary>
		/// 零售小票的积分
		/// </summary>
		public decimal Integral
		{
			get{ return _Integral; }
			set{ _Integral=value;} 
		}

        public ObjectState ObjectState
		{
			get{return objectState;}
			set{objectState = value;}
		}

        public string GoodsId
		{
            // Only the getter converts. The setter stores the raw value, so the field itself holds
            // whatever was assigned, including null.
            get { return ConvertService.ConvertToString(goodsId); }
			set{goodsId = value;}
		}

        public string ColorId
		{
            get { return ConvertService.ConvertToString(colorId); }
			set{colorId = value;}
		}

        public string GoodsLong
		{
            get { return ConvertService.ConvertToString(goodsLong); }
			set{goodsLong = value;}
		}

        public string GoodsSize
		{
            get { return ConvertService.ConvertToString(goodsSize); }
			set{goodsSize = value;}
		}

        /// <summary>
        /// A plain int with no range check, so zero and negative quantities are accepted.
        /// </summary>
        public int Number
		{
			get{return number;}
			set{number = value;}
		}

        public decimal UnitPrice
		{
			get{return unitPrice;}
			set{unitPrice = value;}
		}

        public decimal RetailPrice
		{
			get{return retailPrice;}
			set{retailPrice = value;}
		}

        public decimal BalancePrice
		{
			get{return balancePrice;}
			set{balancePrice = value;}
		}

        public decimal FactPrice
		{
			get{return factPrice;}
			set{factPrice = value;}
		}

        public decimal Discount
		{
			get{return discount;}
			set{discount = value;}
		}

        public string Status
		{
            get { return ConvertService.ConvertToString(status); }
			set{status = value;}
		}

        public string SalesMan
		{
            get { return ConvertService.ConvertToString(salesMan); }
			set{salesMan = value;}
		}
#endregion

		#region Private Instance Variables/////////////////////
		private string _ShouQuanRen;

		private string _SizeField;

		private decimal _PurchasePrice;

		private string _ExtData;

		private int _SaleTypeID;

		/// <summary>
		/// Holds the DataSet reference passed to the setter, so changes made through that reference
		/// are visible through this property.
		/// </summary>
		private DataSet _ExtDataSet;

		private string _Barcode;

		private string _Warehouse_No;
		#endregion

		#region //属性////////////////////////////////
        public string ShouQuanRen
		{
            get { return ConvertService.ConvertToString(_ShouQuanRen); }
			set{ _ShouQuanRen=value;} 
		}

        public string SizeField
		{
            get { return ConvertService.ConvertToString(_SizeField); }
			set{ _SizeField=value;} 
		}

        /// <summary>
        /// Its backing field, explain, is declared in the earlier region together with the other
        /// line fields.
        /// </summary>
        public string Explain
		{
            get { return ConvertService.ConvertToString(explain); }
			set{ explain=value;} 
		}

		public decimal PurchasePrice
		{
			get{ return _PurchasePrice; }
			set{ _PurchasePrice=value;} 
		}

        public string ExtData
		{
            get { return ConvertService.ConvertToString(_ExtData); }
			set{ _ExtData=value;} 
		}

		public int SaleTypeID
		{
			get{ return _SaleTypeID; }
			set{ _SaleTypeID=value;} 
		}

		public DataSet ExtDataSet
		{
			get{ return _ExtDataSet; }
			set{ _ExtDataSet=value;} 
		}

        public string Barcode
		{
            get { return ConvertService.ConvertToString(_Barcode); }
			set{ _Barcode=value;} 
		}

        public string Warehouse_No
		{
			get{ return ConvertService.ConvertToString(_Warehouse_No); }
			set{ _Warehouse_No=value;} 
		}
		#endregion

	    #region IBillDetail implementation

	    /// <summary>
	    /// Unlike the converted string members, this decimal is returned exactly as stored.
	    /// </summary>
	    public decimal Pre_DiscountPrice
		{
			get{ return _pre_discountprice; }
			set{ _pre_discountprice=value;} 
		}
        #endregion

        private string _SPromoInfo;
		private string _RetailOrderID;

		public string SPromoInfo
		{
			get {return ConvertService.ConvertToString(_SPromoInfo);}
			set {_SPromoInfo=value;}
		}
		public string RetailOrderID
		{
			get {return ConvertService.ConvertToString(_RetailOrderID);}
			set {_RetailOrderID=value;}
		}
	}
}
