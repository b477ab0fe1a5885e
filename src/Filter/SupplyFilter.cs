/*
 * Holds search criteria for supplier records as plain settable fields. These are a comparison
 * mode, the UserNo, one string per supplier attribute, and a ShutOut selector. All properties
 * store and return values unchanged, so unset strings read back as null.
 */
using LorsaTix.Base;

namespace LorsaTix.Filter
{
	public class SupplyFilter
	{
		/// <summary>
		/// Starts at Equels; every other field starts at its type default.
		/// </summary>
		private FilterType.CompareType compareType = FilterType.CompareType.Equels;
		private string userNo;
		private string _Supply_No;
		private string _Supply_Na;
		private string _Supply_Abv;
		private string _Address;
		private string _Tele1;
		private string _Tele2;
		private string _Zipcode;
		private string _Fax;
		private string _Keyman;
		private string _E_mail;
		private string _Accounts;
		/// <summary>
		/// Has no initializer, so it starts at the BoolState value whose underlying number is zero,
		/// unlike the string fields, which start as null.
		/// </summary>
		private BoolState shutOut;
		private string _Bank;
		private string _AccountsName;
		private string _WebAddress;
		private string _Status;
		private string _Remark;
		private string _Recipients;
		/// <summary>
		/// Region, Group, Province and City are independent strings; nothing here checks that a
		/// city belongs to its province.
		/// </summary>
		private string _Region;
		private string _Group;
		private string _Province;
		private string _City;
		private string _Sort;

		public SupplyFilter()
		{
		}
		#region Public Properties/////////////////////////////
		public FilterType.CompareType CompareType
		{
			get{return compareType;}
			set{compareType = value;}
		}
		public string UserNo
		{
			get{return userNo;}
			set{userNo = value;}
		}
		public string Supply_No
		{
			get{ return _Supply_No; }
			set{ _Supply_No=value;} 
		}

		public string Supply_Na
		{
			get{ return _Supply_Na; }
			set{ _Supply_Na=value;} 
		}

		public string Supply_Abv
		{
			get{ return _Supply_Abv; }
			set{ _Supply_Abv=value;} 
		}

		public string Address
		{
			get{ return _Address; }
			set{ _Address=value;} 
		}

		public string Tele1
		{
			get{ return _Tele1; }
			set{ _Tele1=value;} 
		}

		public string Tele2
		{
			get{ return _Tele2; }
			set{ _Tele2=value;} 
		}

		public string Zipcode
		{
			get{ return _Zipcode; }
			set{ _Zipcode=value;} 
		}

		public string Fax
		{
			get{ return _Fax; }
			set{ _Fax=value;} 
		}

		public string Keyman
		{
			get{ return _Keyman; }
			set{ _Keyman=value;} 
		}

		public string E_mail
		{
			get{ return _E_mail; }
			set{ _E_mail=value;} 
		}

		public string Accounts
		{
			get{ return _Accounts; }
			set{ _Accounts=value;} 
		}

		public BoolState ShutOut
		{
			get{ return shutOut; }
			set{ shutOut=value;} 
		}

		public string Bank
		{
			get{ return _Bank; }
			set{ _Bank=value;} 
		}

		public string AccountsName
		{
			get{ return _AccountsName; }
			set{ _AccountsName=value;} 
		}

		public string WebAddress
		{
			get{ return _WebAddress; }
			set{ _WebAddress=value;} 
		}

		public string Status
		{
			get{ return _Status; }
			set{ _Status=value;} 
		}

		public string Remark
		{
			get{ return _Remark; }
			set{ _Remark=value;} 
		}

		public string Recipients
		{
			get{ return _Recipients; }
			set{ _Recipients=value;} 
		}

		public string Region
		{
			get{ return _Region; }
			set{ _Region=value;} 
		}

		public string Group
		{
			get{ return _Group; }
			set{ _Group=value;} 
		}

		public string Province
		{
			get{ return _Province; }
			set{ _Province=value;} 
		}

		public string City
		{
			get{ return _City; }
			set{ _City=value;} 
		}

		public string Sort
		{
			get{ return _Sort; }
			set{ _Sort=value;} 
		}
		#endregion
	}
}
