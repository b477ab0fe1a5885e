/*
 * Represents a user account for the IUser interface. It holds identity, contact and default-scope
 * strings, several bool flags, a double Rebate and an array of RightAdd permission entries. Every
 * member is a plain get/set property with no logic.
 */
using Dorvitec.BusinessInterface;

namespace LorsaTix.Base
{
	public class User:IUser
	{
		/// <summary>
		/// Starts as a zero-length array, so a new user has no permission entries rather than a
		/// null array.
		/// </summary>
		private RightAdd[] rightAdd = new RightAdd[0];

		private ObjectState objectState;

		private string userId;

		private string userName;

		private string description;

		/// <summary>
		/// The setter stores the value unchanged; this class applies no transformation to it.
		/// </summary>
		private string password;

		private string warehouseID;

		private string customerID;

		private string zoneID;

		/// <summary>
		/// This flag and the five after it are bools that default to false.
		/// </summary>
		private bool superPower;

		private bool tranSet;

		private bool discount;

		private bool unPosted;

		private bool overCredit;

		private bool modiOrdersPrice;

		/// <summary>
		/// A double defaulting to 0; no range is enforced here.
		/// </summary>
		private double rebate;

		private string mobileTel;

		private string mobileTelType;



		public ObjectState ObjectState
		{
			get
			{
				return this.objectState;
			}
			set
			{
				this.objectState = value;
			}
		}



		public string UserId
		{
			get
			{
				return this.userId;
			}
			set
			{
				this.userId = value;
			}
		}


		public string UserName
		{
			get
			{
				return this.userName;
			}
			set
			{
				this.userName = value;
			}
		}


		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				this.description = value;
			}
		}


		public string Password
		{
			get
			{
				return this.password;
			}
			set
			{
				this.password = value;
			}
		}


		public string WarehouseID
		{
			get
			{
				return this.warehouseID;
			}
			set
			{
				this.warehouseID = value;
			}
		}


		public string CustomerID
		{
			get
			{
				return this.customerID;
			}
			set
			{
				this.customerID = value;
			}
		}


		public string ZoneID
		{
			get
			{
				return this.zoneID;
			}
			set
			{
				this.zoneID = value;
			}
		}


		public bool SuperPower
		{
			get
			{
				return this.superPower;
			}
			set
			{
				this.superPower = value;
			}
		}


		public bool TranSet
		{
			get
			{
				return this.tranSet;
			}
			set
			{
				this.tranSet = value;
			}
		}


		public bool Discount
		{
			get
			{
				return this.discount;
			}
			set
			{
				this.discount = value;
			}
		}


		public bool UnPosted
		{
			get
			{
				return this.unPosted;
			}
			set
			{
				this.unPosted = value;
			}
		}


		public bool OverCredit
		{
			get
			{
				return this.overCredit;
			}
			set
			{
				this.overCredit = value;
			}
		}


		public bool ModiOrdersPrice
		{
			get
			{
				return this.modiOrdersPrice;
			}
			set
			{
				this.modiOrdersPrice = value;
			}
		}


		public double Rebate
		{
			get
			{
				return this.rebate;
			}
			set
			{
				this.rebate = value;
			}
		}


		public string MobileTel
		{
			get
			{
				return this.mobileTel;
			}
			set
			{
				this.mobileTel = value;
			}
		}


		public string MobileTelType
		{
			get
			{
				return this.mobileTelType;
			}
			set
			{
				this.mobileTelType = value;
			}
		}


		/// <summary>
		/// The property shares its name with its type, which C# allows; the getter returns the
		/// stored array itself, and the setter accepts null.
		/// </summary>
		public RightAdd[] RightAdd
		{
			get
			{
				return this.rightAdd;
			}
			set 
			{
				this.rightAdd = value;
			}
		}

	}
}
