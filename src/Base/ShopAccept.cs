/*
 * Describes a shop acceptance record and, in the same file, the BillDetail3 detail line that it
 * and Delivery both hold in arrays. ShopAccept carries header values: acceptance, delivery and
 * shop delivery ids, user, warehouse, two customer pairs, and supplier, purchase, arrival,
 * company, posting and JiZhang details. It also holds four detail arrays: ShopTinSSGoods and
 * BillDetail3 of BillDetail3 lines, and ShopTinSSDetail and BillDetail2 of BillDetail2 lines. All
 * four arrays start empty, and every property is a plain store with no validation, so the caller
 * keeps related values consistent.
 */
using System;
using System.Web;
using Dorvitec.BusinessInterface;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Policy;

namespace LorsaTix.Base{
	public  class ShopAccept{
		public ShopAccept(){}


		private ObjectState objectState;
		public ObjectState ObjectState{
			get{ return this.objectState; }
			set{ this.objectState = value; }
		}


		/// <summary>
		/// shopAcceptType keeps the default of its type until assigned.
		/// </summary>
		private Dorvitec.BusinessInterface.ShopAcceptType shopAcceptType ;
		private string acceptId;
		private string deliveryId;
		private string shopDeliveryId;
		private string userId;
		private string userName;
		private string warehouseId;
		private string warehouseName;
		private string customerId;
		private string customerAbbrev;
		/// <summary>
		/// CustomerId2 and CustomerAbbrev2 form a second customer pair, kept apart from CustomerId
		/// and CustomerAbbrev; nothing here relates the two pairs.
		/// </summary>
		private string customerId2;
		private string customerAbbrev2;
		/// <summary>
		/// Unset DateTime fields such as AcceptDate, PostedDate and JiZhangDate read back as
		/// DateTime.MinValue rather than null.
		/// </summary>
		private DateTime acceptDate;
		private DateTime inputDate;
		private bool posted;
		private string postedUser;
		private string postedUserName;
		private DateTime postedDate;
		private string manualId;
		private string remark;
		private string _Supply_No;
		private string _Supply_Abv;
        private string _Purchase_ID;
        private string _ArrivalID;
        private string _Company_ID;
        private string _Company_Abv;
		/// <summary>
		/// Here JiZhang is a plain bool, while Delivery stores a JiZhangState. Setting it does not
		/// fill JiZhangOperator or JiZhangDate.
		/// </summary>
		private bool _JiZhang;
		private string _JiZhangOperator;
		private DateTime _JiZhangDate;
		
		/// <summary>
		/// ShopTinSSGoods and BillDetail3 share an element type but have separate backing arrays,
		/// so lines put in one do not appear in the other. Both start empty, and each getter
		/// returns the stored array itself, not a copy.
		/// </summary>
		private BillDetail3[] _ShopTinSSGoods = new BillDetail3[0];
		public BillDetail3[] ShopTinSSGoods
		{
			get{ return _ShopTinSSGoods; }
			set{ _ShopTinSSGoods = value; }
		}

		/// <summary>
		/// ShopTinSSDetail and BillDetail2 follow the same pattern for BillDetail2 lines: two
		/// distinct arrays, empty by default, and either setter accepts null.
		/// </summary>
		private BillDetail2[] _ShopTinSSDetail = new BillDetail2[0];
		public BillDetail2[] ShopTinSSDetail
		{
			get{ return _ShopTinSSDetail; }
			set{ _ShopTinSSDetail = value; }
		}

		private BillDetail3[] billDetail3 = new BillDetail3[0];
		public BillDetail3[] BillDetail3{
			get{ return this.billDetail3; }
			set{ this.billDetail3 = value; }
		}

		private BillDetail2[] billDetail2 = new BillDetail2[0];
		public BillDetail2[] BillDetail2{
			get{ return this.billDetail2; }
			set{ this.billDetail2 = value; }
		}

		public Dorvitec.BusinessInterface.ShopAcceptType ShopAcceptType{
			get{ return this.shopAcceptType; }
			set{ this.shopAcceptType = value; }
		}

		public string AcceptId{
			get{ return this.acceptId; }
			set{ this.acceptId = value; }
		}

		public string DeliveryId{
			get{ return this.deliveryId; }
			set{ this.deliveryId = value; }
		}

		public string ShopDeliveryId{
			get{ return this.shopDeliveryId; }
			set{ this.shopDeliveryId = value; }
		}

		public string UserId{
			get{ return this.userId; }
			set{ this.userId = value; }
		}

		public string UserName{
			get{ return this.userName; }
			set{ this.userName = value; }
		}

		public string WarehouseId{
			get{ return this.warehouseId; }
			set{ this.warehouseId = value; }
		}

		public string WarehouseName{
			get{ return this.warehouseName; }
			set{ this.warehouseName = value; }
		}

		public string CustomerId{
			get{ return this.customerId; }
			set{ this.customerId = value; }
		}

		public string CustomerAbbrev{
			get{ return this.customerAbbrev; }
			set{ this.customerAbbrev = value; }
		}

		public string CustomerId2{
			get{ return this.customerId2; }
			set{ this.customerId2 = value; }
		}

		public string CustomerAbbrev2{
			get{ return this.customerAbbrev2; }
			set{ this.customerAbbrev2 = value; }
		}

		public DateTime AcceptDate{
			get{ return this.acceptDate; }
			set{ this.acceptDate = value; }
		}

		public DateTime InputDate{
			get{ return this.inputDate; }
			set{ this.inputDate = value; }
		}

		public bool Posted{
			get{ return this.posted; }
			set{ this.posted = value; }
		}

		public string PostedUser{
			get{ return this.postedUser; }
			set{ this.postedUser = value; }
		}

		public string PostedUserName{
			get{ return this.postedUserName; }
			set{ this.postedUserName = value; }
		}

		public DateTime PostedDate{
			get{ return this.postedDate; }
			set{ this.postedDate = value; }
		}

		public string ManualId {
			get{ return manualId; }
			set{ manualId = value; }
		}

		public string Remark {
			get{ return remark; }
			set{ remark = value; }
		}
		
		public string Supply_No {
			get{ return _Supply_No; }
			set{ _Supply_No = value; }
		}

		public string Supply_Abv {
			get{ return _Supply_Abv; }
			set{ _Supply_Abv = value; }
		}


        public string Purchase_ID {
            get{ return _Purchase_ID; }
            set{ _Purchase_ID = value; }
        }

        public string ArrivalID {
            get{ return _ArrivalID; }
            set{ _ArrivalID = value; }
        }

		public string Company_ID {
			get{ return _Company_ID; }
			set{ _Company_ID = value; }
		}

		public string Company_Abv {
			get{ return _Company_Abv; }
			set{ _Company_Abv = value; }
		}
		
		public bool JiZhang
		{
			get {
				return _JiZhang;
			}
			set {
				_JiZhang = value;
			}
		}

		public string JiZhangOperator
		{
			get {
				return _JiZhangOperator;
			}
			set {
				_JiZhangOperator = value;
			}
		}

		public DateTime JiZhangDate
		{
			get {
				return _JiZhangDate;
			}
			set {
				_JiZhangDate = value;
			}
		}
		
	}

	  /// <summary>
	  /// One detail line of a bill, which implements IBillDetail3 from Dorvitec.BusinessInterface
	  /// through its public properties. It holds goods identity, several price figures, a count and
	  /// line metadata, with no calculation among them.
	  /// </summary>
	  public class BillDetail3 : Dorvitec.BusinessInterface.IBillDetail3{
		public BillDetail3(){}

		private ObjectState objectState;
		public ObjectState ObjectState
		{
			get{ return this.objectState; }
			set{ this.objectState = value; }
		}
		private string remark;
		private string sizeClass;
		/// <summary>
		/// autoId, billId and detailId are stored as given; nothing here generates them or checks
		/// them for uniqueness.
		/// </summary>
		private int autoId;
		private string billId;
		private string detailId;
		private string goodsId;
		private string goodsName;
		/// <summary>
		/// The price fields (UnitPrice, RetailPrice, BalancePrice, BalancePrice2, FactPrice,
		/// LowerBalancePrice) and Discount are separate decimals that default to 0. Setting
		/// RetailPrice and Discount does not change FactPrice, which stays 0 until it is assigned.
		/// </summary>
		private decimal unitPrice;
		private decimal retailPrice;
		private decimal balancePrice;
		private decimal balancePrice2;
		private decimal factPrice;
		private decimal discount;
		/// <summary>
		/// Number is a plain int with no range check; zero or negative values are stored unchanged.
		/// </summary>
		private int number;
		private string status;
		private string salesMan;

		private string _Location;
		/// <summary>
		/// Deliver_Date reads DateTime.MinValue on a new line until it is assigned.
		/// </summary>
		private DateTime _Deliver_Date;
		private string _Pattern;
		private string _Item;
		private decimal _LowerBalancePrice;
		/// <summary>
		/// ExtData is a free string, and this class places no format on it.
		/// </summary>
		private string _ExtData;

		public string Remark
		{
			get{ return remark; }
			set{ remark = value; }
		}

		public string SizeClass
		{
			get{ return sizeClass; }
			set{ sizeClass = value; }
		}

		public int AutoId{
			get{ return autoId; }
			set{ autoId = value; }
		}

		public string BillId{
			get{ return billId; }
			set{ billId = value; }
		}

		public string DetailId{
			get{ return detailId; }
			set{ detailId = value; }
		}

		public string GoodsId{
			get{ return goodsId; }
			set{ goodsId = value; }
		}

		public string GoodsName{
			get{ return goodsName; }
			set{ goodsName = value; }
		}

		public decimal UnitPrice{
			get{ return unitPrice; }
			set{ unitPrice = value; }
		}

		public decimal RetailPrice{
			get{ return retailPrice; }
			set{ retailPrice = value; }
		}

		public decimal BalancePrice{
			get{ return balancePrice; }
			set{ balancePrice = value; }
		}

		public decimal BalancePrice2{
			get{ return this.balancePrice2; }
			set{ this.balancePrice2 = value; }
		}

		public decimal FactPrice{
			get{ return factPrice; }
			set{ factPrice = value; }
		}

		public decimal Discount{
			get{ return discount; }
			set{ discount = value; }
		}

		public int Number{
			get{ return number; }
			set{ number = value; }
		}

		public string Status {
			get{ return status; }
			set{ status = value; }
		}

		public string SalesMan {
			get{ return salesMan; }
			set{ salesMan = value; }
		}
		
		public string Location {
			get {
				return _Location;
			}
			set {
				_Location = value;
			}
		}

		public DateTime Deliver_Date {
			get {
				return _Deliver_Date;
			}
			set {
				_Deliver_Date = value;
			}
		}

		public string Pattern {
			get {
				return _Pattern;
			}
			set {
				_Pattern = value;
			}
		}

		public string Item {
			get {
				return _Item;
			}
			set {
				_Item = value;
			}
		}

		public decimal LowerBalancePrice {
			get {
				return _LowerBalancePrice;
			}
			set {
				_LowerBalancePrice = value;
			}
		}

		public string ExtData {
			get {
				return _ExtData;
			}
			set {
				_ExtData = value;
			}
		}
	}
}
