/*
 * Holds one stock line for a goods item in a warehouse, with colour, customer, a total Quantity,
 * per-size counts in SizeNumber and two prices. Properties only store and return values, and
 * nothing is computed from other fields.
 */
using Dorvitec.BusinessInterface;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Policy;

namespace LorsaTix.Base{
	public  class GoodsStock{
		public GoodsStock(){}


		private ObjectState objectState;
		public ObjectState ObjectState{
			get{ return this.objectState; }
			set{ this.objectState = value; }
		}


		/// <summary>
		/// Quantity is stored apart from SizeNumber. Nothing here keeps it equal to the sum of the
		/// per-size counts, so code that changes one must update the other itself.
		/// </summary>
		private int quantity;
		public int Quantity{
			get{ return this.quantity; }
			set{ this.quantity = value; }
		}

		/// <summary>
		/// Empty by default rather than null. Its length is not checked against any size list, and
		/// the getter hands out the stored array itself.
		/// </summary>
		private int[] sizeNumber = new int[0];
		public int[] SizeNumber{
			get{ return this.sizeNumber; }
			set{ this.sizeNumber = value; }
		}

		private string goodsId;
		public string GoodsId{
			get{ return this.goodsId; }
			set{ this.goodsId = value; }
		}

		private string goodsName;
		public string GoodsName{
			get{ return this.goodsName; }
			set{ this.goodsName = value; }
		}

		private string barcode;
		public string Barcode{
			get{ return this.barcode; }
			set{ this.barcode = value; }
		}

		private string colorId;
		public string ColorId{
			get{ return this.colorId; }
			set{ this.colorId = value; }
		}

		private string colorName;
		public string ColorName{
			get{ return this.colorName; }
			set{ this.colorName = value; }
		}

		private string goodsLong;
		public string GoodsLong {
			get{ return goodsLong; }
			set{ goodsLong = value; }
		}

		private string goodsSize;
		public string GoodsSize {
			get{ return goodsSize; }
			set{ goodsSize = value; }
		}

		private string warehouseId;
		public string WarehouseId{
			get{ return this.warehouseId; }
			set{ this.warehouseId = value; }
		}

		private string warehouseName;
		public string WarehouseName{
			get{ return this.warehouseName; }
			set{ this.warehouseName = value; }
		}

		private string customerId;
		public string CustomerId{
			get{ return this.customerId; }
			set{ this.customerId = value; }
		}

		private string customerAbbrev;
		public string CustomerAbbrev{
			get{ return this.customerAbbrev; }
			set{ this.customerAbbrev = value; }
		}
		
		/// <summary>
		/// DpPrice and RetailPrice default to 0, which looks the same as a real zero price.
		/// </summary>
		private decimal _DpPrice;
		public decimal DpPrice{
			get{ return this._DpPrice; }
			set{ this._DpPrice = value; }
		}

		private decimal _RetailPrice;
		public decimal RetailPrice{
			get{ return this._RetailPrice; }
			set{ this._RetailPrice = value; }
		}
	}
}
