/*
 * Holds warehouse criteria: a comparison mode, a free-form FilterString, descriptive text fields
 * and three BoolState flags. It has no DateTime members and imports nothing from System. Each
 * property stores and returns its field. This class does not combine FilterString with the
 * individual fields, and no member depends on another.
 */
using LorsaTix.Base;
using LorsaTix;
namespace LorsaTix.Filter
{
	public class WarehouseFilter
	{
		public WarehouseFilter()
		{}
		private FilterType.CompareType compareType = FilterType.CompareType.Equels; // 比较类型
		public FilterType.CompareType CompareType
		{
			get{return compareType;}
			set{compareType = value;}
		}
	
		/// <summary>
		/// filterString is stored alongside the individual fields, and setting it clears or changes
		/// none of them.
		/// </summary>
		private string filterString;
		public string FilterString
		{
			get { return filterString;}
			set { filterString = value;}
		}

		private string userNo;
		public string UserNo
		{
			get {return userNo;}
			set {userNo = value;}
		}
		
		private string warehouseId;// 仓库编码
		public string WarehouseId
		{
			get {return warehouseId;}
			set {warehouseId = value;}
		}
		
		private string warehouseName;// 仓库名称
		public string WarehouseName
		{
			get {return warehouseName;}
			set {warehouseName = value;}	
		}

		private string address; // 地址
		public string Address
		{
			get {return address;}
			set {address = value;}
		}
		
		private string tele; // 电话
		public string Tele
		{
			get {return tele;}
			set {tele = value;}
		}
		private string zipcode; // 邮编
		public string Zipcode
		{
			get { return zipcode;}
			set { zipcode = value;}		
		}
		private string keyman;
		public string Keyman
		{
			get {return keyman;}
			set {keyman = value;}
		}
		/// <summary>
		/// tag, allowMinusStock and shutOut are all initialized to FalseValue rather than to the
		/// enum's zero value. A new filter therefore carries FalseValue for each, and any other
		/// state must be assigned explicitly.
		/// </summary>
		private BoolState tag = BoolState.FalseValue; // 默认仓
		public BoolState Tag
		{
			get { return tag;}
			set { tag = value;}		
		}
		private string e_mail; // 电子邮件
		public string E_mail
		{
			get {return e_mail;}
			set {e_mail = value;}
		}

		private string region; // 区域
		public string Region
		{
			get {return region;}
			set {region = value;}
		}
		private string fax;
		public string Fax
		{
			get {return fax;}
			set {fax = value;}
		}
		private BoolState allowMinusStock = BoolState.FalseValue; // 允许负库存
		public BoolState AllowMinusStock
		{
			get { return allowMinusStock;}
			set { allowMinusStock = value;}
		}
		
		private BoolState shutOut = BoolState.FalseValue; // 冻结仓库
		public BoolState ShutOut
		{
			get { return shutOut;}
			set { shutOut = value;}
		}
		
		/// <summary>
		/// _WareGroup has no initializer and stays null until set.
		/// </summary>
		private string _WareGroup;
		public string WareGroup
		{
			get{ return _WareGroup; }
			set{ _WareGroup = value; }
		}
		
	}

}
