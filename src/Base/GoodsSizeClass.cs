/*
 * Holds one size entry for a size class: the class, the size, a field name, a display position and
 * a string array SizeHorz, all as plain stored properties with no checks.
 */
using Dorvitec.BusinessInterface;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Policy;

namespace LorsaTix.Base{
	public  class GoodsSizeClass{
		public GoodsSizeClass(){}


		private ObjectState objectState;
		public ObjectState ObjectState{
			get{ return this.objectState; }
			set{ this.objectState = value; }
		}


		private string sizeClass;
		public string SizeClass{
			get { return this.sizeClass; }
			set { this.sizeClass = value; }
		}

		private string size;
		public string Size{
			get{ return this.size; }
			set{ this.size = value; }
		}

		private string fieldName;
		public string FieldName {
			get{ return fieldName; }
			set{ fieldName = value; }
		}

		private int displayIndex;
		public int DisplayIndex{
			get{ return this.displayIndex; }
			set{ this.displayIndex = value; }
		}

		/// <summary>
		/// SizeHorz has no initializer, unlike the arrays in Delivery, so it reads back as null
		/// until assigned.
		/// </summary>
		private string[] sizeHorz;
		public string[] SizeHorz{
			get{ return this.sizeHorz; }
			set{ this.sizeHorz = value; }
		}
	}
}
