/*
 * Holds one detail line in a per-size layout and implements IBillDetail2. It shares goods, colour
 * and price fields with BillDetail and adds a SizeNumber array holding one quantity per slot.
 * Unlike BillDetail, every property here returns its field directly with no ConvertService step,
 * so unset strings read back as null.
 */
using LorsaTix.Base;
using Torvoza.Core;

namespace LorsaTix.Base
{
	public class BillDetail2: Dorvitec.BusinessInterface.IBillDetail2
	{
		#region //构造函数
		public BillDetail2()
		{
		}
		#endregion
		#region Public Properties/////////////////////////////
		private ObjectState objectState;
		private string sizeClass;
		/// <summary>
		/// Defaults to 0 and is never generated or assigned by this class.
		/// </summary>
		private int autoId;
		private string billId;
		private string detailId;
		private string goodsId;
		private string goodsName;
		private string colorId;
		private string colorName;
		private string goodsLong;
		private decimal unitPrice;
		private decimal retailPrice;
		private decimal balancePrice;
		private decimal factPrice;
		private decimal discount;
		/// <summary>
		/// Starts as an empty array, so a new line has zero size slots. Its length is not tied to
		/// SizeClass anywhere in this class.
		/// </summary>
		private int[] sizeNumber=new int[0];
		private string status;
		private string salesMan;


		public ObjectState ObjectState
		{
			get{return objectState;}
			set{objectState = value;}
		}
		public string SizeClass
		{
			get{return sizeClass;}
			set{sizeClass = value;}
		}

		public int AutoId
		{
			get{return autoId;}
			set{autoId = value;}
		}

		public string BillId
		{
			get{return billId;}
			set{billId = value;}
		}

		public string DetailId
		{
			get{return detailId;}
			set{detailId = value;}
		}

		public string GoodsId
		{
			get{return goodsId;}
			set{goodsId = value;}
		}

		public string GoodsName
		{
			get{return goodsName;}
			set{goodsName = value;}
		}

		public string ColorId
		{
			get{return colorId;}
			set{colorId = value;}
		}

		public string ColorName
		{
			get{return colorName;}
			set{colorName = value;}
		}

		public string GoodsLong
		{
			get{return goodsLong;}
			set{goodsLong = value;}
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

		/// <summary>
		/// The getter hands out the array itself, so writing elements through it changes this
		/// line's quantities in place.
		/// </summary>
		public int[] SizeNumber
		{
			get{return sizeNumber;}
			set{sizeNumber = value;}
		}

		public string Status
		{
			get{return status;}
			set{status = value;}
		}

		public string SalesMan
		{
			get{return salesMan;}
			set{salesMan = value;}
		}
		#endregion

		#region ///////////////new
		private string _ExtData;

		public string ExtData
		{
			get{ return _ExtData; }
			set{ _ExtData=value;} 
		}
		#endregion
	}
}
