/*
 * Holds one warehouse's master data, contact details, group and three flags as plain stored
 * properties with no validation.
 */
using Dorvitec.BusinessInterface;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Policy;

namespace LorsaTix.Base{
	public class Warehouse{
		public Warehouse(){}


		private ObjectState objectState;
		public ObjectState ObjectState {
			get{ return this.objectState; }
			set{ this.objectState = value; }
		}

		private string warehouseId;
		private string warehouseName;
		private string address;
		private string tele;
		private string zipcode;
		private string keyman;
		/// <summary>
		/// Tag, AllowMinusStock and ShutOut are bools that read false on a new Warehouse until a
		/// caller sets them; this class itself never reads these flags.
		/// </summary>
		private bool tag;
		private string e_mail;
		private string region;
		private string fax;
		private bool allowMinusStock;
		private bool shutOut;
		/// <summary>
		/// WareGroup is a free string, null until set, and no group list is checked here.
		/// </summary>
		private string _WareGroup;
		

		public string WarehouseId{
			get{ return warehouseId; }
			set{ warehouseId = value; }
		}

		public string WarehouseName{
			get{ return warehouseName; }
			set{ warehouseName = value; }
		}

		public string Address{
			get{ return address; }
			set{ address = value; }
		}

		public string Tele{
			get{ return tele; }
			set{ tele = value; }
		}

		public string Zipcode{
			get{ return zipcode; }
			set{ zipcode = value; }
		}

		public string Keyman{
			get{ return keyman; }
			set{ keyman = value; }
		}

		public bool Tag{
			get{ return tag; }
			set{ tag = value; }
		}

		public string E_mail{
			get{ return e_mail; }
			set{ e_mail = value; }
		}

		public string Region{
			get{ return region; }
			set{ region = value; }
		}

		public string Fax{
			get{ return fax; }
			set{ fax = value; }
		}

		public bool AllowMinusStock{
			get{ return allowMinusStock; }
			set{ allowMinusStock = value; }
		}

		public bool ShutOut {
			get{ return shutOut; }
			set{ shutOut = value; }
		}
		
		public string WareGroup {
			get{ return this._WareGroup; }
			set{ this._WareGroup = value; }
		}
		
	}
}
