/*
 * Holds one delivery record as plain get/set properties over private fields, with no validation,
 * derivation or behaviour of its own. Header values such as ids, warehouses, customer, dates and
 * posting details sit beside two detail-line arrays, BillDetail3 and BillDetail2, which start
 * empty. Every setter stores its value as given, so the code that fills the object must keep
 * related properties consistent, such as an id and its name, or Posted and the posting user and
 * date. Unset fields keep C# defaults: null strings, false, and DateTime.MinValue.
 */
using System;
using Dorvitec.BusinessInterface;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Policy;

namespace LorsaTix.Base{
	public class Delivery{
		public Delivery(){}


		/// <summary>
		/// ObjectState starts at the default value of its type, and nothing in this class changes
		/// it when other properties are set.
		/// </summary>
		private ObjectState objectState;
		public ObjectState ObjectState{
			get{ return this.objectState; }
			set{ this.objectState = value; }
		}

		/// <summary>
		/// Starts as an empty array, so a new Delivery can be enumerated without a null check. The
		/// setter keeps whatever reference it is given, including null, and the getter returns that
		/// same array, so edits to its elements change this object.
		/// </summary>
		private BillDetail3[] billDetail3 = new BillDetail3[0];
		public BillDetail3[] BillDetail3{
			get{ return this.billDetail3; }
			set{ this.billDetail3 = value; }
		}

		/// <summary>
		/// Follows the same rules as BillDetail3: it is empty by default, nothing is copied on get
		/// or set, and null is accepted.
		/// </summary>
		private BillDetail2[] billDetail2 = new BillDetail2[0];
		public BillDetail2[] BillDetail2{
			get{ return this.billDetail2; }
			set{ this.billDetail2 = value; }
		}

		private string address;
		private string mode;
		private string orderId;
		private string cartonId;
		private string customerAbbrev;
		/// <summary>
		/// An unset instance keeps the default value of this Dorvitec.BusinessInterface type.
		/// </summary>
		private Dorvitec.BusinessInterface.DeliveryType deliveryType;
		private string deliveryId;
		private string sortingId;
		private string userId;
		private string userName;
		private string warehouseId;
		private string warehouseName;
		private string customerId;
		private string customerName;
		/// <summary>
		/// WarehouseId2 and WarehouseName2 are separate from WarehouseId and WarehouseName; nothing
		/// here links or compares the two pairs.
		/// </summary>
		private string warehouseId2;
		private string warehouseName2;
		/// <summary>
		/// The DateTime fields are value types, so an unset date reads back as DateTime.MinValue,
		/// not null; callers needing an "unset" state must test for that value.
		/// </summary>
		private DateTime deliveryDate;
		private DateTime inputDate;
		/// <summary>
		/// Posted is not tied to PostedUser, PostedUserName or PostedDate: setting it neither fills
		/// nor clears them.
		/// </summary>
		private bool posted;
		private string postedUser;
		private string postedUserName;
		private DateTime postedDate;
		private string manualId;
		private string remark;
		private string applyOutId;
		private string wareLoadOutCartonId;
		private string freightCorp;
		private string freightMode;
		private string addressId;
		
		
		private int _ReceiptUnitType;
		private string _ReceiptUnit;
		private string _ReceiptUnitAbv;
		/// <summary>
		/// In ShopAccept JiZhang is a bool, but here it holds a JiZhangState value.
		/// </summary>
		private JiZhangState _JiZhang;

		public string Address{
			get{ return address; }
			set{ address = value; }
		}

		public string Mode{
			get{ return mode; }
			set{ mode = value; }
		}

		public string OrderId{
			get{ return orderId; }
			set{ orderId = value; }
		}

		public string CartonId{
			get{ return cartonId; }
			set{ cartonId = value; }
		}

		public string CustomerAbbrev{
			get{ return customerAbbrev; }
			set{ customerAbbrev = value; }
		}



		public Dorvitec.BusinessInterface.DeliveryType DeliveryType{
			get{ return this.deliveryType; }
			set{ this.deliveryType = value; }
		}

		public string DeliveryId{
			get{ return this.deliveryId; }
			set{ this.deliveryId = value; }
		}

		public string SortingId{
			get{ return this.sortingId; }
			set{ this.sortingId = value; }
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

		public string CustomerName{
			get{ return this.customerName; }
			set{ this.customerName = value; }
		}

		public string WarehouseId2{
			get{ return this.warehouseId2; }
			set{ this.warehouseId2 = value; }
		}

		public string WarehouseName2{
			get{ return this.warehouseName2; }
			set{ this.warehouseName2 = value; }
		}

		public DateTime DeliveryDate{
			get{ return this.deliveryDate; }
			set{ this.deliveryDate = value; }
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

		public string ApplyOutId {
			get{ return applyOutId; }
			set{ applyOutId = value; }
		}

		public string WareLoadOutCartonId {
			get{ return wareLoadOutCartonId; }
			set{ wareLoadOutCartonId = value; }
		}

		public string FreightCorp
		{
			get{ return freightCorp; }
			set{ freightCorp = value; }
		}

		public string FreightMode
		{
			get{ return freightMode; }
			set{ freightMode = value; }
		}

		public string AddressId
		{
			get{ return addressId; }
			set{ addressId = value; }
		}
		
		public int ReceiptUnitType {
			get{ return this._ReceiptUnitType; }
			set{ this._ReceiptUnitType = value; }
		}

		public string ReceiptUnit {
			get{ return this._ReceiptUnit; }
			set{ this._ReceiptUnit = value; }
		}

		public string ReceiptUnitAbv {
			get{ return this._ReceiptUnitAbv; }
			set{ this._ReceiptUnitAbv = value; }
		}
		
		public JiZhangState JiZhang {
			get{ return this._JiZhang; }
			set{ this._JiZhang = value; }
		}
		
	}
}
