/*
 * Holds one row of a shop sales query as plain stored properties: salesperson, goods, colour,
 * size, quantities, amounts, check status and VIP details. Prices and amounts sit side by side,
 * such as DpPrice with DpAmount, RetailPrice with RetailAmount, and Pre_DiscountPrice with
 * Pre_DiscountAmount. No amount is computed from a price and Quantity here, so whoever fills a row
 * decides whether they agree. Several time values are kept as strings.
 */
using System.Web;
using Dorvitec.BusinessInterface;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Policy;

namespace LorsaTix.Base{
	public  class QueryShopSales{
		public QueryShopSales(){}


		private ObjectState objectState;
		public ObjectState ObjectState{
			get{ return this.objectState; }
			set{ this.objectState = value; }
		}


		private string salesManId;
		public string SalesManId{
			get{ return this.salesManId; }
			set{ this.salesManId = value; }
		}

		private string salesManName;
		public string SalesManName{
			get{ return this.salesManName; }
			set{ this.salesManName = value; }
		}

		private string className;
		public string ClassName{
			get{ return this.className; }
			set{ this.className = value; }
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

		/// <summary>
		/// Quantity is an int and Amount a decimal. Neither constrains the other, and negative
		/// values are accepted as given.
		/// </summary>
		private int quantity;
		public int Quantity{
			get{ return this.quantity; }
			set{ this.quantity = value; }
		}

		private decimal amount;
		public decimal Amount{
			get{ return this.amount; }
			set{ this.amount = value; }
		}

		private string checkID;
		public string CheckID{
			get{ return this.checkID; }
			set{ this.checkID = value; }
		}

		private string status;
		public string Status{
			get{ return this.status; }
			set{ this.status = value; }
		}

		/// <summary>
		/// CheckTime is a string, so no date format or parsing is enforced; a row can carry any
		/// text or null.
		/// </summary>
		private string checkTime;
		public string CheckTime{
			get{ return this.checkTime; }
			set{ this.checkTime = value; }
		}

		private string manualId;
		public string ManualId {
			get{ return manualId; }
			set{ manualId = value; }
		}
		
		private string _VipCard;
		private string _GoodsLong;
		private string _GoodsSize;
		private string _Category;
		private string _MachineID;
		/// <summary>
		/// These decimal fields start at 0. For example, a row with RetailPrice 100 and Quantity 2
		/// still reports RetailAmount 0 until a caller sets RetailAmount itself.
		/// </summary>
		private decimal dpPrice;
		private decimal retailPrice;
		private decimal discountPrice;
		private decimal dpAmount;
		private decimal retailAmount;
		/// <summary>
		/// The Pre_ pair is held beside DiscountPrice, and no rule in this class links them.
		/// </summary>
		private decimal pre_DiscountPrice;
		private decimal pre_DiscountAmount;
		/// <summary>
		/// saledate and saletime are declared together as strings and exposed as SaleDate and
		/// SaleTime. They are stored separately, so combining them into one moment is left to the
		/// reader.
		/// </summary>
		private string saledate, saletime;
		/// <summary>
		/// vipname and vipmobiletel stay null unless set, and VipCard is stored apart from them
		/// with no lookup among the three.
		/// </summary>
		private string vipname, vipmobiletel;
		public string VipCard
		{
			get {
				return _VipCard;
			}
			set {
				_VipCard = value;
			}
		}
		public string GoodsLong
		{
			get {
				return _GoodsLong;
			}
			set {
				_GoodsLong = value;
			}
		}
		public string GoodsSize
		{
			get {
				return _GoodsSize;
			}
			set {
				_GoodsSize = value;
			}
		}
		public string Category
		{
			get {
				return _Category;
			}
			set {
				_Category = value;
			}
		}
		public string MachineID
		{
			get {
				return _MachineID;
			}
			set {
				_MachineID = value;
			}
		}
		
		public decimal DpPrice {
			get {
				return this.dpPrice;
			}
			set {
				this.dpPrice = value;
			}
		}

		public decimal RetailPrice {
			get {
				return this.retailPrice;
			}
			set {
				this.retailPrice = value;
			}
		}
		
		public decimal DiscountPrice {
			get {
				return this.discountPrice;
			}
			set {
				this.discountPrice = value;
			}
		}
		
		public decimal DpAmount {
			get {
				return this.dpAmount;
			}
			set {
				this.dpAmount = value;
			}
		}
		
		public decimal RetailAmount {
			get {
				return this.retailAmount;
			}
			set {
				this.retailAmount = value;
			}
		}
		
		public decimal Pre_DiscountPrice {
			get {
				return this.pre_DiscountPrice;
			}
			set {
				this.pre_DiscountPrice = value;
			}
		}

		public decimal Pre_DiscountAmount {
			get {
				return this.pre_DiscountAmount;
			}
			set {
				this.pre_DiscountAmount = value;
			}
		}
		
		public string SaleDate {
			get {
				return this.saledate;
			}
			set {
				this.saledate = value;
			}
		}
		public string SaleTime {
			get {
				return this.saletime;
			}
			set {
				this.saletime = value;
			}
		}
		
		public string VipName {
			get {
				return this.vipname;
			}
			set {
				this.vipname = value;
			}
		}
		public string VipMobileTel {
			get {
				return this.vipmobiletel;
			}
			set {
				this.vipmobiletel = value;
			}
		}
	}
}
