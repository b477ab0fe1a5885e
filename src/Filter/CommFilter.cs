/*
 * Holds query values in plain mutable classes, one group of fields per kind of record, each read
 * and written through a get/set property that stores and returns the value unchanged, with no
 * checks or logic. Eight of these classes carry a FilterType.CompareType field set to Equels at
 * construction; FilterType itself only supplies that two-value enum. No state is shared between
 * instances, and no call order is needed: a caller creates an object, sets the properties it cares
 * about, and reads them back. Any member left unset keeps the language default (null strings, zero
 * numbers, false bools, DateTime.MinValue dates) unless its field declares an initializer.
 */
using System;
using Dorvitec.BusinessInterface;
namespace LorsaTix.Filter
{
	/// <summary>
	/// Holds goods values: text fields, double price fields, one DateTime and one BoolState. Every
	/// property is a direct pass-through to its field. A new instance reads CompareType Equels,
	/// UnitPrice 0.0, Brand null and Input_Date DateTime.MinValue.
	/// </summary>
	public class GoodsFilter
	{
        /// <summary>
        /// Starts as Equels, not the enum's zero value Like, because of this initializer. Removing
        /// it would make every new GoodsFilter read Like.
        /// </summary>
        private FilterType.CompareType compareType = FilterType.CompareType.Equels;
        private string userNo;
		private string goods_no;
        private string brand;
        private string category;
        private string range;
        private string pattern;
        private string year;
        private string season;
        private string material;
        private string style;
        private string sex;
        private string item;
        private string authorisation;
        private string goods_name;
        private string size_class;
        private string unit;
        private string newOld;
        /// <summary>
        /// Double with no initializer, so it reads 0.0 until set. A reader cannot tell an unset
        /// price from a price set to zero.
        /// </summary>
        private double unitPrice;
        private string picture;
        /// <summary>
        /// A single date, not a begin/end pair. Until set it holds DateTime.MinValue.
        /// </summary>
        private DateTime input_Date;
        private string producingArea;
        private string executeStandard;
        private string material1;
        private string material2;
        private string material3;
        private string insideMaterial;
        private string fillMaterial;
        private string reserve1;
        private string reserve2;
        private string reserve3;
        private string reserve4;
        private string manuFacturer;
        private string supply_No;
        private double wholeSalePrice;
        private string goodsRemark;
        private string helpRemember;
        private string sizeTypeID;
        /// <summary>
        /// Numbered price fields are declared in two runs, dpPrice2 and dpPrice3 here and dpPrice4
        /// to dpPrice6 after shutOut. The properties follow the same order.
        /// </summary>
        private double dpPrice2;
        private double dpPrice3;
        private double buPrice;
        private double qiPrice;
        private double puPrice;
        private double maiPrice;
        /// <summary>
        /// BoolState comes from the Dorvitec.BusinessInterface namespace imported above. With no
        /// initializer this field holds default(BoolState) until ShutOut is set.
        /// </summary>
        private BoolState shutOut;
		private double dpPrice4;
		private double dpPrice5;
		private double dpPrice6;
		
		/// <summary>
		/// Does nothing. All values arrive through the property setters after construction, for
		/// example with an object initializer.
		/// </summary>
		public GoodsFilter()
		{
		}

		/// <summary>
		/// Chooses between Like and Equels for this instance only. The getter returns exactly what
		/// was last set, or Equels if nothing was set.
		/// </summary>
		public FilterType.CompareType CompareType
		{
			get
			{
				return compareType;
			}
			set
			{
				compareType = value;
			}
		}
		
		public string UserNo
		{
			get
			{
				return userNo;
			}
			set
			{
				// Stores the value as given; null and empty strings are both accepted and kept.
				userNo = value ;
			}
		}

		public string Goods_no
		{
			get
			{
				return goods_no ;
			}
			set
			{
				goods_no  = value ;
			}
		}

		public string Brand
		{
			get
			{
				return brand ;
			}
			set
			{
				brand  = value ;
			}
		}

		public string Category
		{
			get
			{
				return category ;
			}
			set
			{
				category  = value ;
			}
		}

		/// <summary>
		/// Holds text, not a numeric span; nothing here pairs it with a lower or upper bound.
		/// </summary>
		public string Range
		{
			get
			{
				return range  ;
			}
			set
			{
				range   = value ;
			}
		}

		public string Pattern
		{
			get
			{
				return  pattern ;
			}
			set
			{
				pattern  = value ;
			}
		}

		public string Year
		{
			get
			{
				return year  ;
			}
			set
			{
				year   = value ;
			}
		}

		public string Season
		{
			get
			{
				return season ;
			}
			set
			{
				season  = value ;
			}
		}

		public string Material
		{
			get
			{
				return material ;
			}
			set
			{
				material  = value ;
			}
		}

		public string Style
		{
			get
			{
				return style ;
			}
			set
			{
				style  = value ;
			}
		}

		public string Sex
		{
			get
			{
				return sex ;
			}
			set
			{
				sex  = value ;
			}
		}

		public string Item
		{
			get
			{
				return item  ;
			}
			set
			{
				item   = value ;
			}
		}

		public string Authorisation
		{
			get
			{
				return authorisation ;
			}
			set
			{
				authorisation  = value ;
			}
		}

		public string Goods_name
		{
			get
			{
				return goods_name ;
			}
			set
			{
				goods_name  = value ;
			}
		}

		public string Size_class
		{
			get
			{
				return size_class ;
			}
			set
			{
				size_class  = value ;
			}
		}

		public string Unit
		{
			get
			{
				return unit ;
			}
			set
			{
				unit  = value ;
			}
		}

		public string NewOld
		{
			get
			{
				return newOld ;
			}
			set
			{
				newOld  = value ;
			}
		}

		/// <summary>
		/// Any double is kept as given, including negative values, NaN and infinities.
		/// </summary>
		public double UnitPrice
		{
			get
			{
				return unitPrice ;
			}
			set
			{
				unitPrice  = value ;
			}
		}

		public string Picture
		{
			get
			{
				return picture ;
			}
			set
			{
				picture  = value ;
			}
		}

		/// <summary>
		/// Returns DateTime.MinValue if never set, so readers that need "unset" must compare
		/// against that value.
		/// </summary>
		public DateTime Input_Date
		{
			get
			{
				return input_Date  ;
			}
			set
			{
				input_Date   = value ;
			}
		}

		public string ProducingArea
		{
			get
			{
				return producingArea ;
			}
			set
			{
				producingArea  = value ;
			}
		}

		public string ExecuteStandard
		{
			get
			{
				return executeStandard ;
			}
			set
			{
				executeStandard  = value ;
			}
		}

		public string Material1
		{
			get
			{
				return material1 ;
			}
			set
			{
				material1  = value ;
			}
		}

		public string Material2
		{
			get
			{
				return material2 ;
			}
			set
			{
				material2  = value ;
			}
		}

		public string Material3
		{
			get
			{
				return material3  ;
			}
			set
			{
				material3   = value ;
			}
		}

		public string InsideMaterial
		{
			get
			{
				return insideMaterial  ;
			}
			set
			{
				insideMaterial   = value ;
			}
		}

		public string FillMaterial
		{
			get
			{
				return fillMaterial ;
			}
			set
			{
				fillMaterial  = value ;
			}
		}

		/// <summary>
		/// Reserve1 to Reserve4 are four independent strings with identical pass-through behavior;
		/// none is derived from another.
		/// </summary>
		public string Reserve1
		{
			get
			{
				return reserve1 ;
			}
			set
			{
				reserve1  = value ;
			}
		}

		public string Reserve2
		{
			get
			{
				return reserve2 ;
			}
			set
			{
				reserve2  = value ;
			}
		}

		public string Reserve3
		{
			get
			{
				return reserve3 ;
			}
			set
			{
				reserve3  = value ;
			}
		}

		public string Reserve4
		{
			get
			{
				return reserve4 ;
			}
			set
			{
				reserve4  = value ;
			}
		}

		public string ManuFacturer
		{
			get
			{
				return manuFacturer  ;
			}
			set
			{
				manuFacturer   = value ;
			}
		}

		public string Supply_No
		{
			get
			{
				return supply_No ;
			}
			set
			{
				supply_No  = value ;
			}
		}

		public double WholeSalePrice
		{
			get
			{
				return wholeSalePrice  ;
			}
			set
			{
				wholeSalePrice   = value ;
			}
		}

		public string GoodsRemark
		{
			get
			{
				return goodsRemark  ;
			}
			set
			{
				goodsRemark   = value ;
			}
		}

		public string HelpRemember
		{
			get
			{
				return helpRemember ;
			}
			set
			{
				helpRemember  = value ;
			}
		}

		public string SizeTypeID
		{
			get
			{
				return sizeTypeID  ;
			}
			set
			{
				sizeTypeID   = value ;
			}
		}

		public double DpPrice2
		{
			get
			{
				return dpPrice2  ;
			}
			set
			{
				dpPrice2   = value ;
			}
		}

		public double DpPrice3
		{
			get
			{
				return dpPrice3  ;
			}
			set
			{
				dpPrice3   = value ;
			}
		}

		public double BuPrice
		{
			get
			{
				return buPrice ;
			}
			set
			{
				buPrice  = value ;
			}
		}

		public double QiPrice
		{
			get
			{
				return qiPrice ;
			}
			set
			{
				qiPrice  = value ;
			}
		}

		public double PuPrice
		{
			get
			{
				return puPrice ;
			}
			set
			{
				puPrice  = value ;
			}
		}

		public double MaiPrice
		{
			get
			{
				return maiPrice  ;
			}
			set
			{
				maiPrice   = value ;
			}
		}

		/// <summary>
		/// Returns default(BoolState) until assigned.
		/// </summary>
		public BoolState ShutOut
		{
			get
			{
				return shutOut ;
			}
			set
			{
				shutOut  = value ;
			}
		}

		/// <summary>
		/// Like DpPrice2 and DpPrice3, this is a plain double with no link to the other price
		/// properties; setting one changes no other.
		/// </summary>
		public double DpPrice4
		{
			get
			{
				return dpPrice4 ;
			}
			set
			{
				dpPrice4 = value;
			}
		}

		public double DpPrice5
		{
			get
			{
				return dpPrice5;
			}
			set
			{
				dpPrice5 = value;
			}
		}

		public double DpPrice6
		{
			get
			{
				return dpPrice6 ;
			}
			set
			{
				dpPrice6  = value ;
			}
		}
	} 

	/// <summary>
	/// Holds customer values of mixed types: strings, doubles, ints, BoolState flags and plain
	/// bools. It adds FilterString and three plain bool and string members at the end. As in the
	/// other classes, every property only stores and returns its field.
	/// </summary>
	public class CustomerFilter
	{
		/// <summary>
		/// Explicit Equels default. Without it the enum's zero value, Like, would apply.
		/// </summary>
		private FilterType.CompareType compareType = FilterType.CompareType.Equels;
		/// <summary>
		/// A single free-form string kept alongside the per-field values. Nothing in this class
		/// parses or combines it with the other members.
		/// </summary>
		private string filterString;
		private string userNo;
		private string customer_id;
		private string customer_na;
		private string abbrev;
		private string address;
		private string tel1;
		private string tel2;
		private string zipcode;
		private string fax;
		private string keyman;
		private string mathod;
		/// <summary>
		/// saletarget, area and fee are doubles that read 0.0 until set.
		/// </summary>
		private double saletarget;
		private double area;
		private double fee;
		/// <summary>
		/// Like the other BoolState fields here, it holds default(BoolState) until assigned.
		/// </summary>
		private BoolState flag;
		private string email;
		private double credit;
		private double discount;
		private string region;
		private string group;
		private string warehouse_No;
		/// <summary>
		/// An int, so it reads 0 until set.
		/// </summary>
		private int calulate;
		private string saleMan;
		private double fdiscount;
		private string formulaId;
		private BoolState overCrdt;
		private double exchangeRate;
		/// <summary>
		/// Declared as double, while qiExchangeCyc, buExchangeCyc and puExchangeCyc below are int.
		/// Callers assigning to these must match each property's type.
		/// </summary>
		private double exchangeCyc;
		private double exchangeFirst;
		private int level;
		private string city;
		private string fictitiousPerson;
		private string sort;
		private int sortCycDays;
		private string province;
		private string remark;
		private double puDiscount;
		private double maiDiscount;
		private string dealInPattern;
		private double deposit;
		private BoolState shutOut;
		private double qiExchangeRate;
		/// <summary>
		/// The qi, bu and pu pairs each combine a double rate with an int cycle; the pairs are
		/// independent of exchangeRate and exchangeCyc above.
		/// </summary>
		private int qiExchangeCyc;
		private double buExchangeRate;
		private int buExchangeCyc;
		private double puExchangeRate;
		private int puExchangeCyc;
		private string dpPriceType;
		private BoolState balancePriceGetFromGoods;
		private BoolState allowMinusStock;
		private double marketPlaceDiscount;
		private string balancePriceType;
		private string country;
        /// <summary>
        /// Explicitly false, which is the same value a bool field would get without an initializer.
        /// </summary>
        private bool _IsEditRight = false;
        /// <summary>
        /// No initializer, so it starts false like _IsEditRight.
        /// </summary>
        private bool _IsContainsDownLine;
        /// <summary>
        /// Null until set.
        /// </summary>
        private string _Company_ID;
		/// <summary>
		/// A string, so a level here is text and is not compared numerically by this class.
		/// </summary>
		private string _PropertyLevel;


		/// <summary>
		/// Empty. The field initializers above (CompareType Equels, _IsEditRight false) have
		/// already run when this body executes.
		/// </summary>
		public CustomerFilter()
		{
		}

		public FilterType.CompareType CompareType
		{
			get
			{
				return compareType;
			}
			set
			{
				compareType = value;
			}
		}

		/// <summary>
		/// Returns exactly the string last assigned, or null.
		/// </summary>
		public string FilterString
		{
			get
			{
				return filterString ;
			}
			set
			{
				filterString  = value ;
			}
		}

		public string UserNo
		{
			get
			{
				return userNo ;
			}
			set
			{
				userNo  = value ;
			}
		}

		public string Customer_id
		{
			get
			{
				return customer_id ;
			}
			set
			{
				customer_id  = value ;
			}
		}

		public string Customer_na
		{
			get
			{
				return customer_na ;
			}
			set
			{
				customer_na  = value ;
			}
		}

		public string Abbrev
		{
			get
			{
				return abbrev ;
			}
			set
			{
				abbrev  = value ;
			}
		}

		public string Address
		{
			get
			{
				return address ;
			}
			set
			{
				address  = value ;
			}
		}

		public string Tel1
		{
			get
			{
				return tel1 ;
			}
			set
			{
				tel1  = value ;
			}
		}

		public string Tel2
		{
			get
			{
				return tel2 ;
			}
			set
			{
				tel2  = value ;
			}
		}

		public string Zipcode
		{
			get
			{
				return zipcode ;
			}
			set
			{
				zipcode  = value ;
			}
		}

		public string Fax
		{
			get
			{
				return fax ;
			}
			set
			{
				fax  = value ;
			}
		}

		public string Keyman
		{
			get
			{
				return keyman ;
			}
			set
			{
				keyman  = value ;
			}
		}

		public string Mathod
		{
			get
			{
				return mathod ;
			}
			set
			{
				mathod  = value ;
			}
		}

		public double Saletarget
		{
			get
			{
				return saletarget ;
			}
			set
			{
				saletarget  = value ;
			}
		}

		public double Area
		{
			get
			{
				return area ;
			}
			set
			{
				area  = value ;
			}
		}

		public double Fee
		{
			get
			{
				return fee ;
			}
			set
			{
				fee  = value ;
			}
		}

		public BoolState Flag
		{
			get
			{
				return flag ;
			}
			set
			{
				flag  = value ;
			}
		}

		public string Email
		{
			get
			{
				return email ;
			}
			set
			{
				email  = value ;
			}
		}

		public double Credit
		{
			get
			{
				return credit ;
			}
			set
			{
				credit  = value ;
			}
		}

		public double Discount
		{
			get
			{
				return discount ;
			}
			set
			{
				discount  = value ;
			}
		}

		public string Region
		{
			get
			{
				return region ;
			}
			set
			{
				region  = value ;
			}
		}

		public string Group
		{
			get
			{
				return group ;
			}
			set
			{
				group  = value ;
			}
		}

		public string Warehouse_No
		{
			get
			{
				return warehouse_No ;
			}
			set
			{
				warehouse_No  = value ;
			}
		}

		/// <summary>
		/// Reads 0 until set.
		/// </summary>
		public int Calulate
		{
			get
			{
				return calulate ;
			}
			set
			{
				calulate  = value ;
			}
		}

		public string SaleMan
		{
			get
			{
				return saleMan ;
			}
			set
			{
				saleMan  = value ;
			}
		}

		public double Fdiscount
		{
			get
			{
				return fdiscount ;
			}
			set
			{
				fdiscount  = value ;
			}
		}

		public string FormulaId
		{
			get
			{
				return formulaId ;
			}
			set
			{
				formulaId  = value ;
			}
		}

		public BoolState OverCrdt
		{
			get
			{
				return overCrdt ;
			}
			set
			{
				overCrdt  = value ;
			}
		}

		public double ExchangeRate
		{
			get
			{
				return exchangeRate ;
			}
			set
			{
				exchangeRate  = value ;
			}
		}

		/// <summary>
		/// Double, unlike the int cycle properties further down; an int assigned here widens to
		/// double.
		/// </summary>
		public double ExchangeCyc
		{
			get
			{
				return exchangeCyc ;
			}
			set
			{
				exchangeCyc  = value ;
			}
		}

		public double ExchangeFirst
		{
			get
			{
				return exchangeFirst ;
			}
			set
			{
				exchangeFirst  = value ;
			}
		}

		public int Level
		{
			get
			{
				return level ;
			}
			set
			{
				level  = value ;
			}
		}

		public string City
		{
			get
			{
				return city ;
			}
			set
			{
				city  = value ;
			}
		}

		public string FictitiousPerson
		{
			get
			{
				return fictitiousPerson ;
			}
			set
			{
				fictitiousPerson  = value ;
			}
		}

		public string Sort
		{
			get
			{
				return sort ;
			}
			set
			{
				sort  = value ;
			}
		}

		public int SortCycDays
		{
			get
			{
				return sortCycDays ;
			}
			set
			{
				sortCycDays  = value ;
			}
		}

		public string Province
		{
			get
			{
				return province ;
			}
			set
			{
				province  = value ;
			}
		}

		public string Remark
		{
			get
			{
				return remark ;
			}
			set
			{
				remark  = value ;
			}
		}

		public double PuDiscount
		{
			get
			{
				return puDiscount ;
			}
			set
			{
				puDiscount  = value ;
			}
		}

		public double MaiDiscount
		{
			get
			{
				return maiDiscount ;
			}
			set
			{
				maiDiscount  = value ;
			}
		}

		public string DealInPattern
		{
			get
			{
				return dealInPattern ;
			}
			set
			{
				dealInPattern  = value ;
			}
		}

		public double Deposit
		{
			get
			{
				return deposit ;
			}
			set
			{
				deposit  = value ;
			}
		}

		public BoolState ShutOut
		{
			get
			{
				return shutOut ;
			}
			set
			{
				shutOut  = value ;
			}
		}

		public double QiExchangeRate
		{
			get
			{
				return qiExchangeRate ;
			}
			set
			{
				qiExchangeRate  = value ;
			}
		}

		/// <summary>
		/// Int, so a fractional value must be converted by the caller before assignment.
		/// </summary>
		public int QiExchangeCyc
		{
			get
			{
				return qiExchangeCyc  ;
			}
			set
			{
				qiExchangeCyc   = value ;
			}
		}

		public double BuExchangeRate
		{
			get
			{
				return buExchangeRate ;
			}
			set
			{
				buExchangeRate  = value ;
			}
		}

		public int BuExchangeCyc
		{
			get
			{
				return buExchangeCyc  ;
			}
			set
			{
				buExchangeCyc   = value ;
			}
		}

		public double PuExchangeRate
		{
			get
			{
				return puExchangeRate ;
			}
			set
			{
				puExchangeRate  = value ;
			}
		}

		public int PuExchangeCyc
		{
			get
			{
				return puExchangeCyc  ;
			}
			set
			{
				puExchangeCyc   = value ;
			}
		}

		public string DpPriceType
		{
			get
			{
				return dpPriceType ;
			}
			set
			{
				dpPriceType  = value ;
			}
		}

		/// <summary>
		/// Returns default(BoolState) until set, like Flag, OverCrdt, ShutOut and AllowMinusStock.
		/// </summary>
		public BoolState BalancePriceGetFromGoods
		{
			get
			{
				return balancePriceGetFromGoods ;
			}
			set
			{
				balancePriceGetFromGoods  = value ;
			}
		}

		public BoolState AllowMinusStock
		{
			get
			{
				return allowMinusStock  ;
			}
			set
			{
				allowMinusStock   = value ;
			}
		}

		public double MarketPlaceDiscount
		{
			get
			{
				return marketPlaceDiscount ;
			}
			set
			{
				marketPlaceDiscount  = value ;
			}
		}

		public string BalancePriceType
		{
			get
			{
				return balancePriceType  ;
			}
			set
			{
				balancePriceType   = value ;
			}
		}

		public string Country
		{
			get
			{
				return country ;
			}
			set
			{
				country  = value ;
			}
		}

        /// <summary>
        /// 是否需要进行权限判断
        /// </summary>
        public bool IsEditRight
        {
            // Returns false until a caller sets it, because the backing field is initialized
            // false.
            get
            {
                return _IsEditRight;
            }
            set
            {
                _IsEditRight = value;
            }
        }

        /// <summary>
        /// 是否包含下级单位
        /// </summary>
        public bool IsContainsDownLine
        {
            // Returns false until set.
            get
            {
                return _IsContainsDownLine;
            }
            set
            {
                _IsContainsDownLine = value;
            }
        }

        /// <summary>
        /// Kept as given; null until assigned.
        /// </summary>
        public string Company_ID
        {
            get
            {
                return _Company_ID;
            }
            set
            {
                _Company_ID = value;
            }
        }

		/// <summary>
		/// Returns the string last assigned, or null.
		/// </summary>
		public string PropertyLevel
		{
			get
			{
				return _PropertyLevel;
			}
			set
			{
				_PropertyLevel = value;
			}
		}
	} 

	/// <summary>
	/// Pairs a color identifier with a color text, plus the shared CompareType choice.
	/// </summary>
	public class ColorFilter
	{
		/// <summary>
		/// Explicit Equels default, as in the other classes.
		/// </summary>
		private FilterType.CompareType compareType = FilterType.CompareType.Equels;
		private string colorID;
		private string color;
		
		/// <summary>
		/// Empty; values are set through the properties.
		/// </summary>
		public ColorFilter()
		{
		}

		public FilterType.CompareType CompareType
		{
			get
			{
				return compareType ;
			}
			set
			{
				compareType  = value ;
			}
		}

		/// <summary>
		/// Stores the identifier as given; null until set.
		/// </summary>
		public string ColorID
		{
			get
			{
				return colorID ;
			}
			set
			{
				colorID  = value ;
			}
		}

		/// <summary>
		/// A property named Color of type string.
		/// </summary>
		public string Color
		{
			get
			{
				return color ;
			}
			set
			{
				color  = value ;
			}
		}
	} 

	/// <summary>
	/// Combines goods identity fields with color fields in one object, each stored independently.
	/// </summary>
	public class GoodsColorFilter
	{
		private FilterType.CompareType compareType = FilterType.CompareType.Equels;
		/// <summary>
		/// Spelled goods_No here, while GoodsFilter uses goods_no and exposes Goods_no. Code
		/// switching between the two classes must use each one's own property name.
		/// </summary>
		private string goods_No;
		private string goods_Name;
		private string colorID;
		private string color;

		/// <summary>
		/// Empty; all five values come from the setters.
		/// </summary>
		public GoodsColorFilter()
		{
		}

		/// <summary>
		/// Defaults to Equels through the field initializer.
		/// </summary>
		public FilterType.CompareType CompareType
		{
			get
			{
				return compareType ;
			}
			set
			{
				compareType  = value ;
			}
		}

		public string Goods_No
		{
			get
			{
				return goods_No ;
			}
			set
			{
				goods_No  = value ;
			}
		}

		public string Goods_Name
		{
			get
			{
				return goods_Name ;
			}
			set
			{
				goods_Name  = value ;
			}
		}

		public string ColorID
		{
			get
			{
				return colorID ;
			}
			set
			{
				colorID  = value ;
			}
		}

		public string Color
		{
			get
			{
				return color ;
			}
			set
			{
				color  = value ;
			}
		}
	} 

	/// <summary>
	/// Holds one string value, exposed as Long, with the shared CompareType choice.
	/// </summary>
	public class LongFilter
	{
		private FilterType.CompareType compareType = FilterType.CompareType.Equels;
		/// <summary>
		/// A string despite the property name Long; no numeric parsing or range check happens here.
		/// </summary>
		private string sLong;

		/// <summary>
		/// Empty constructor; sLong stays null until Long is set.
		/// </summary>
		public LongFilter()
		{
		}
		
		public FilterType.CompareType CompareType
		{
			get
			{
				return compareType ;
			}
			set
			{
				compareType  = value ;
			}
		}

		/// <summary>
		/// Returns the stored text unchanged. A caller needing a number must convert it.
		/// </summary>
		public string Long
		{
			get
			{
				return sLong ;
			}
			set
			{
				sLong  = value ;
			}
		}
	}

	/// <summary>
	/// Has no fields or instance members. It only scopes the CompareType enum that the other
	/// classes reference as FilterType.CompareType.
	/// </summary>
	public class FilterType
	{
		/// <summary>
		/// Creating an instance gives an object with no state; only the nested enum is used
		/// elsewhere in this file.
		/// </summary>
		public FilterType()
		{

		}

		/// <summary>
		/// Members take implicit values Like = 0 and Equels = 1, so default(CompareType) is Like.
		/// That is why each class's compareType field sets Equels explicitly.
		/// </summary>
		public enum CompareType
		{
			/// <summary>
			/// Value 0.
			/// </summary>
			Like,
			/// <summary>
			/// Value 1. The spelling Equels is the member name and must be used as written.
			/// </summary>
			Equels
		}
	}

	/// <summary>
	/// Holds balance values: identifiers, names, single dates, three begin/end date pairs, a posted
	/// flag and a PostState, plus permission and agent flags. Properties are pure pass-throughs.
	/// </summary>
	public class BalanceFilter
	{
		/// <summary>
		/// Nested enum with implicit values Balance1 = 0 and Balance2 = 1.
		/// </summary>
		public enum BalanceType
		{
			Balance1,
			Balance2
		}
		/// <summary>
		/// Explicit Equels default, as elsewhere.
		/// </summary>
		private FilterType.CompareType compareType = FilterType.CompareType.Equels;
		/// <summary>
		/// No initializer, so a new instance reads Balance1, the zero member.
		/// </summary>
		private BalanceType balanceType;
		private string abbrev;
		private string warehouse_Na;
		private string userName;
		private string postedUserName;
		private string _BalanceID;
		private string _Warehouse_No;
		private string _Customer_Id;
		/// <summary>
		/// The single-date fields _Balance_Date, _Modi_Date, _PostedDate and _Input_Date are
		/// separate from the begin/end pairs below and read DateTime.MinValue until set.
		/// </summary>
		private DateTime _Balance_Date;
		private DateTime _Modi_Date;
		private string _Operator;
		private string _Remark;
		/// <summary>
		/// A short. Values outside -32768 to 32767 must be narrowed by the caller before
		/// assignment.
		/// </summary>
		private short _Type;
		/// <summary>
		/// A plain bool kept separately from postedState below; setting one does not change the
		/// other.
		/// </summary>
		private bool _Posted;
		private DateTime _PostedDate;
		private string _PostUser;
		private DateTime _Input_Date;
		private string _Manual_ID;
		/// <summary>
		/// The begin fields pair with the end fields declared after them, one pair each for the
		/// record date, input date and posted date. Nothing checks that a begin value is not after
		/// its end value.
		/// </summary>
		private DateTime beginDate;
		private DateTime beginInputDate;
		private DateTime beginPostedDate;
		private DateTime endDate;
		private DateTime endInputDate;
		private DateTime endPostedDate;
		/// <summary>
		/// Starts as PostState.All rather than the enum's default value.
		/// </summary>
		private PostState postedState = PostState.All;
		private string userNo;
		private string _GoodsNo;

        private bool _IsEditRight;
        private bool _IsAgent;

		/// <summary>
		/// Empty. When it runs, compareType is Equels and postedState is All from the field
		/// initializers.
		/// </summary>
		public BalanceFilter()
		{
		}

		public FilterType.CompareType CompareType
		{
			get
			{
				return compareType ;
			}
			set
			{
				compareType  = value ;
			}
		}

		/// <summary>
		/// Cannot be named BalanceType, because that name already belongs to the nested enum in
		/// this class. It returns Balance1 until set.
		/// </summary>
		public BalanceType BalanceType1
		{
			get
			{
				return balanceType ;
			}
			set
			{
				balanceType  = value ;
			}
		}

		public string Abbrev
		{
			get
			{
				return abbrev ;
			}
			set
			{
				abbrev  = value ;
			}
		}

		public string Warehouse_Na
		{
			get
			{
				return warehouse_Na ;
			}
			set
			{
				warehouse_Na  = value ;
			}
		}

		
		public string UserName
		{
			get
			{
				return userName ;
			}
			set
			{
				userName  = value ;
			}
		}

		public string PostedUserName
		{
			get
			{
				return postedUserName ;
			}
			set
			{
				postedUserName  = value ;
			}
		}

		/// <summary>
		/// Stores the identifier string as given.
		/// </summary>
		public string BalanceID
		{
			get
			{
				return _BalanceID ;
			}
			set
			{
				_BalanceID  = value ;
			}
		}

		public string Warehouse_No
		{
			get
			{
				return _Warehouse_No  ;
			}
			set
			{
				_Warehouse_No   = value ;
			}
		}

		public string Customer_Id
		{
			get
			{
				return _Customer_Id ;
			}
			set
			{
				_Customer_Id  = value ;
			}
		}

		public DateTime Balance_Date
		{
			get
			{
				return _Balance_Date ;
			}
			set
			{
				_Balance_Date  = value ;
			}
		}

		public DateTime Modi_Date
		{
			get
			{
				return _Modi_Date  ;
			}
			set
			{
				_Modi_Date   = value ;
			}
		}

		public string Operator
		{
			get
			{
				return _Operator ;
			}
			set
			{
				_Operator  = value ;
			}
		}

		public string Remark
		{
			get
			{
				return _Remark ;
			}
			set
			{
				_Remark  = value ;
			}
		}

		/// <summary>
		/// Returns 0 until set.
		/// </summary>
		public short Type
		{
			get
			{
				return _Type ;
			}
			set
			{
				_Type  = value ;
			}
		}

		/// <summary>
		/// Independent of PostedState; a caller can set Posted true while PostedState still reads
		/// All.
		/// </summary>
		public bool Posted
		{
			get
			{
				return _Posted ;
			}
			set
			{
				_Posted  = value ;
			}
		}

		public DateTime PostedDate
		{
			get
			{
				return _PostedDate  ;
			}
			set
			{
				_PostedDate   = value ;
			}
		}

		public string PostUser
		{
			get
			{
				return _PostUser ;
			}
			set
			{
				_PostUser  = value ;
			}
		}

		public DateTime Input_Date
		{
			get
			{
				return _Input_Date ;
			}
			set
			{
				_Input_Date  = value ;
			}
		}

		public string Manual_ID
		{
			get
			{
				return _Manual_ID  ;
			}
			set
			{
				_Manual_ID   = value ;
			}
		}

		/// <summary>
		/// Returns DateTime.MinValue until set. For example, setting only EndDate leaves BeginDate
		/// at MinValue, so the pair spans from MinValue to that end date.
		/// </summary>
		public DateTime BeginDate
		{
			get
			{
				return beginDate ;
			}
			set
			{
				beginDate  = value ;
			}
		}

		public DateTime BeginInputDate
		{
			get
			{
				return beginInputDate ;
			}
			set
			{
				beginInputDate  = value ;
			}
		}

		public DateTime BeginPostedDate
		{
			get
			{
				return beginPostedDate  ;
			}
			set
			{
				beginPostedDate   = value ;
			}
		}

		public DateTime EndDate
		{
			get
			{
				return endDate  ;
			}
			set
			{
				endDate   = value ;
			}
		}

		public DateTime EndInputDate
		{
			get
			{
				return endInputDate ;
			}
			set
			{
				endInputDate  = value ;
			}
		}

		public DateTime EndPostedDate
		{
			get
			{
				return endPostedDate ;
			}
			set
			{
				endPostedDate  = value ;
			}
		}

		/// <summary>
		/// Reads PostState.All until a caller assigns another value.
		/// </summary>
		public PostState PostedState
		{
			get
			{
				return postedState  ;
			}
			set
			{
				postedState   = value ;
			}
		}

		public string UserNo
		{
			get
			{
				return userNo ;
			}
			set
			{
				userNo  = value ;
			}
		}

		/// <summary>
		/// Null until set.
		/// </summary>
		public string GoodsNo
		{
			get
			{
				return _GoodsNo ;
			}
			set
			{
				_GoodsNo  = value ;
			}
		}

        /// <summary>
        /// 是否需要进行权限判断
        /// </summary>
        public bool IsEditRight
        {
            // Returns false until set, since the bool field has no initializer.
            get
            {
                return _IsEditRight;
            }
            set
            {
                _IsEditRight = value;
            }
        }

        /// <summary>
        /// 是否代理商
        /// </summary>
        public bool IsAgent
        {
            // Returns false until set.
            get
            {
                return _IsAgent;
            }
            set
            {
                _IsAgent = value;
            }
        }
	}

    /// <summary>
    /// Holds the values of an accept record: several identifier pairs, warehouse and two shop
    /// entries, three begin/end date pairs, maker and poster names, and a PostState. Properties
    /// only store and return their fields.
    /// </summary>
    public class ShopAcceptFilter
    {
		/// <summary>
		/// Explicit Equels default, as in the other classes.
		/// </summary>
		private FilterType.CompareType compareType = FilterType.CompareType.Equels;

        /// <summary>
        /// ShopAcceptType comes from the imported namespace and holds default(ShopAcceptType) until
        /// set.
        /// </summary>
        private ShopAcceptType shopAcceptType;

        private string acceptId;
        private string manualId;
        private string deliveryId;
        /// <summary>
        /// Field and property keep the spelling deliveryManulId / DeliveryManulId, unlike
        /// shopDeliveryManualId below; callers must use each name as written.
        /// </summary>
        private string deliveryManulId;
        private string shopDeliveryId;
        private string shopDeliveryManualId;
        private string warehouseId;
        private string warehouseName;
        private string shop;
        private string shopAbbrev;
        /// <summary>
        /// shop2 and shop2Abbrev form a second shop entry, stored independently of shop and
        /// shopAbbrev.
        /// </summary>
        private string shop2;
        private string shop2Abbrev;
        /// <summary>
        /// As in BalanceFilter, each begin field pairs with an end field for the record, input and
        /// posted dates. All read DateTime.MinValue until set, and their order is not checked.
        /// </summary>
        private DateTime beginDate;
        private DateTime beginInputDate;
        private DateTime beginPostedDate;
        private DateTime endDate;
        private DateTime endInputDate;
        private DateTime endPostedDate;
        private string makerId;
        private string makerName;
        private string postedUser;
        private string postedUserName;
        /// <summary>
        /// No initializer here, so this holds default(PostState), whereas BalanceFilter and
        /// PaymentFilter start at PostState.All.
        /// </summary>
        private PostState postedState;
        private string remark;
        private string userNo;
        private string _GoodsNo;
        private bool _IsEditRight;
        private bool _IsAgent;

        /// <summary>
        /// Empty. Only compareType has an initializer in this class.
        /// </summary>
        public ShopAcceptFilter()
        {
        }

        public FilterType.CompareType CompareType
        {
            get
            {
                return compareType;
            }
            set
            {
                compareType = value;
            }
        }

        /// <summary>
        /// A property named after its own type is allowed here because the type is declared outside
        /// this class.
        /// </summary>
        public ShopAcceptType ShopAcceptType
        {
            get
            {
                return shopAcceptType;
            }
            set
            {
                shopAcceptType = value;
            }
        }

        public string AcceptId
        {
            get
            {
                return acceptId;
            }
            set
            {
                acceptId = value;
            }
        }

        public string ManualId
        {
            get
            {
                return manualId;
            }
            set
            {
                manualId = value;
            }
        }

        public string DeliveryId
        {
            get
            {
                return deliveryId;
            }
            set
            {
                deliveryId = value;
            }
        }

        public string DeliveryManulId
        {
            get
            {
                return deliveryManulId;
            }
            set
            {
                deliveryManulId = value;
            }
        }

        public string ShopDeliveryId
        {
            get
            {
                return shopDeliveryId;
            }
            set
            {
                shopDeliveryId = value;
            }
        }

        public string ShopDeliveryManualId
        {
            get
            {
                return shopDeliveryManualId;
            }
            set
            {
                shopDeliveryManualId = value;
            }
        }

        public string WarehouseId
        {
            get
            {
                return warehouseId;
            }
            set
            {
                warehouseId = value;
            }
        }

        public string WarehouseName
        {
            get
            {
                return warehouseName;
            }
            set
            {
                warehouseName = value;
            }
        }

        public string Shop
        {
            get
            {
                return shop;
            }
            set
            {
                shop = value;
            }
        }

        public string ShopAbbrev
        {
            get
            {
                return shopAbbrev;
            }
            set
            {
                shopAbbrev = value;
            }
        }

        public string Shop2
        {
            get
            {
                return shop2;
            }
            set
            {
                shop2 = value;
            }
        }

        public string Shop2Abbrev
        {
            get
            {
                return shop2Abbrev;
            }
            set
            {
                shop2Abbrev = value;
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue until set.
        /// </summary>
        public DateTime BeginDate
        {
            get
            {
                return beginDate;
            }
            set
            {
                beginDate = value;
            }
        }

        public DateTime BeginInputDate
        {
            get
            {
                return beginInputDate;
            }
            set
            {
                beginInputDate = value;
            }
        }

        public DateTime BeginPostedDate
        {
            get
            {
                return beginPostedDate;
            }
            set
            {
                beginPostedDate = value;
            }
        }

        public DateTime EndDate
        {
            get
            {
                return endDate;
            }
            set
            {
                endDate = value;
            }
        }

        public DateTime EndInputDate
        {
            get
            {
                return endInputDate;
            }
            set
            {
                endInputDate = value;
            }
        }

        public DateTime EndPostedDate
        {
            get
            {
                return endPostedDate;
            }
            set
            {
                endPostedDate = value;
            }
        }

        public string MakerId
        {
            get
            {
                return makerId;
            }
            set
            {
                makerId = value;
            }
        }

        public string MakerName
        {
            get
            {
                return makerName;
            }
            set
            {
                makerName = value;
            }
        }

        public string PostedUser
        {
            get
            {
                return postedUser;
            }
            set
            {
                postedUser = value;
            }
        }

        public string PostedUserName
        {
            get
            {
                return postedUserName;
            }
            set
            {
                postedUserName = value;
            }
        }

        /// <summary>
        /// Returns default(PostState) until a caller assigns one.
        /// </summary>
        public PostState PostedState
        {
            get
            {
                return postedState;
            }
            set
            {
                postedState = value;
            }
        }

        public string Remark
        {
            get
            {
                return remark;
            }
            set
            {
                remark = value;
            }
        }

        public string UserNo
        {
            get
            {
                return userNo;
            }
            set
            {
                userNo = value;
            }
        }

        public string GoodsNo
        {
            get
            {
                return _GoodsNo;
            }
            set
            {
                _GoodsNo = value;
            }
        }

        /// <summary>
        /// False until set.
        /// </summary>
        public bool IsEditRight
        {
            get
            {
                return _IsEditRight;
            }
            set
            {
                _IsEditRight = value;
            }
        }

        /// <summary>
        /// False until set.
        /// </summary>
        public bool IsAgent
        {
            get
            {
                return _IsAgent;
            }
            set
            {
                _IsAgent = value;
            }
        }
    }

    /// <summary>
    /// Holds payment values: identifiers, a decimal amount, account and bank text, single dates,
    /// three begin/end date pairs, a posted flag, a PostState and a permission flag. It declares no
    /// constructor, so C# supplies a public parameterless one and `new PaymentFilter()` works as
    /// for the other classes.
    /// </summary>
    public class PaymentFilter
    {
        /// <summary>
        /// Explicit Equels default, as in the other classes.
        /// </summary>
        private FilterType.CompareType compareType = FilterType.CompareType.Equels;

        private string abbrev;
        private string userName;
        private string postedUserName;
        private string _Payment_No;
        private string _Customer_ID;
        private DateTime _Received_Date;
        /// <summary>
        /// Decimal, unlike the double price fields elsewhere; assigning a double needs an explicit
        /// cast.
        /// </summary>
        private decimal _Amount;
        /// <summary>
        /// Read and written through the property Payment1.
        /// </summary>
        private string _Payment;
        private string _Remarks;
        private string _Operator;
        private bool _Posted;
        private string _PostUser;
        private string _BillNo;
        private DateTime _Input_Date;
        private string _Manual_ID;
        private string _DeliveryID;
        private string _Accounts;
        private string _Bank;
        private string _AccountsName;
        private DateTime _PostedDate;
        private string _Currency;
        private string _FundType;
        /// <summary>
        /// Begin/end pairs for the record, input and posted dates. All read DateTime.MinValue until
        /// set, with no order check.
        /// </summary>
        private DateTime beginDate;
        private DateTime beginInputDate;
        private DateTime beginPostedDate;
        private DateTime endDate;
        private DateTime endInputDate;
        private DateTime endPostedDate;
        /// <summary>
        /// Starts as PostState.All.
        /// </summary>
        private PostState postedState = PostState.All;
        private string userNo;
        /// <summary>
        /// No initializer, so it starts false.
        /// </summary>
        private bool _IsEditRight;


        public FilterType.CompareType CompareType
        {
            get
            {
                return compareType;
            }
            set
            {
                compareType = value;
            }
        }

        public string Abbrev
        {
            get
            {
                return abbrev;
            }
            set
            {
                abbrev = value;
            }
        }

        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }

        public string PostedUserName
        {
            get
            {
                return postedUserName;
            }
            set
            {
                postedUserName = value;
            }
        }

        public string Payment_No
        {
            get
            {
                return _Payment_No;
            }
            set
            {
                _Payment_No = value;
            }
        }

        public string Customer_ID
        {
            get
            {
                return _Customer_ID;
            }
            set
            {
                _Customer_ID = value;
            }
        }

        public DateTime Received_Date
        {
            get
            {
                return _Received_Date;
            }
            set
            {
                _Received_Date = value;
            }
        }

        /// <summary>
        /// Returns 0m until set.
        /// </summary>
        public decimal Amount
        {
            get
            {
                return _Amount;
            }
            set
            {
                _Amount = value;
            }
        }

        /// <summary>
        /// Property name for the _Payment field; it stores the string unchanged.
        /// </summary>
        public string Payment1
        {
            get
            {
                return _Payment;
            }
            set
            {
                _Payment = value;
            }
        }

        public string Remarks
        {
            get
            {
                return _Remarks;
            }
            set
            {
                _Remarks = value;
            }
        }

        public string Operator
        {
            get
            {
                return _Operator;
            }
            set
            {
                _Operator = value;
            }
        }

        /// <summary>
        /// Independent of PostedState; both can be set to any combination.
        /// </summary>
        public bool Posted
        {
            get
            {
                return _Posted;
            }
            set
            {
                _Posted = value;
            }
        }

        public string PostUser
        {
            get
            {
                return _PostUser;
            }
            set
            {
                _PostUser = value;
            }
        }

        public string BillNo
        {
            get
            {
                return _BillNo;
            }
            set
            {
                _BillNo = value;
            }
        }

        public DateTime Input_Date
        {
            get
            {
                return _Input_Date;
            }
            set
            {
                _Input_Date = value;
            }
        }

        public string Manual_ID
        {
            get
            {
                return _Manual_ID;
            }
            set
            {
                _Manual_ID = value;
            }
        }

        public string DeliveryID
        {
            get
            {
                return _DeliveryID;
            }
            set
            {
                _DeliveryID = value;
            }
        }

        public string Accounts
        {
            get
            {
                return _Accounts;
            }
            set
            {
                _Accounts = value;
            }
        }

        public string Bank
        {
            get
            {
                return _Bank;
            }
            set
            {
                _Bank = value;
            }
        }

        public string AccountsName
        {
            get
            {
                return _AccountsName;
            }
            set
            {
                _AccountsName = value;
            }
        }

        public DateTime PostedDate
        {
            get
            {
                return _PostedDate;
            }
            set
            {
                _PostedDate = value;
            }
        }

        public string Currency
        {
            get
            {
                return _Currency;
            }
            set
            {
                _Currency = value;
            }
        }

        public string FundType
        {
            get
            {
                return _FundType;
            }
            set
            {
                _FundType = value;
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue until set.
        /// </summary>
        public DateTime BeginDate
        {
            get
            {
                return beginDate;
            }
            set
            {
                beginDate = value;
            }
        }

        public DateTime BeginInputDate
        {
            get
            {
                return beginInputDate;
            }
            set
            {
                beginInputDate = value;
            }
        }

        public DateTime BeginPostedDate
        {
            get
            {
                return beginPostedDate;
            }
            set
            {
                beginPostedDate = value;
            }
        }

        public DateTime EndDate
        {
            get
            {
                return endDate;
            }
            set
            {
                endDate = value;
            }
        }

        public DateTime EndInputDate
        {
            get
            {
                return endInputDate;
            }
            set
            {
                endInputDate = value;
            }
        }

        public DateTime EndPostedDate
        {
            get
            {
                return endPostedDate;
            }
            set
            {
                endPostedDate = value;
            }
        }

        /// <summary>
        /// Reads PostState.All until changed.
        /// </summary>
        public PostState PostedState
        {
            get
            {
                return postedState;
            }
            set
            {
                postedState = value;
            }
        }

        public string UserNo
        {
            get
            {
                return userNo;
            }
            set
            {
                userNo = value;
            }
        }

        /// <summary>
        /// 是否需要进行权限判断
        /// </summary>
        public bool IsEditRight
        {
            // Returns false until set, since the field has no initializer.
            get
            {
                return _IsEditRight;
            }
            set
            {
                _IsEditRight = value;
            }
        }
    }
}
