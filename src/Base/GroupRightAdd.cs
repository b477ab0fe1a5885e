/*
 * Holds one group's flags for one module: six booleans for add, modify, delete, read, post and
 * add-in, plus ID, ParentID and Depth integers and the module name. All flags default to false, so
 * an entry that was never set has every flag off. GroupID and ModuleID are plain strings with no
 * check that they match a GroupRight or a module list.
 */
namespace LorsaTix.Base
{
	public class GroupRightAdd
	{
		#region 对象方式
		private ObjectState objectState;
		public ObjectState ObjectState
		{
			get{return objectState;} 
			set{objectState = value;}
		}	
		#endregion
		
		#region 属性 
		
		private string groupID;
		public string GroupID
		{
			get{return this.groupID;} 
			set{this.groupID = value;}
		}
		
		private string moduleID;
		public string ModuleID
		{
			get{return this.moduleID;} 
			set{this.moduleID = value;}
		}
		private bool addNew;
		public bool AddNew
		{
			get{ return this.addNew;} 
			set{this.addNew = value;}
		}

		private bool modify;
		public bool Modify
		{
			get{ return this.modify;} 
			set{this.modify = value;}
		}

		private bool deleteRec;
		public bool DeleteRec
		{
			get{ return this.deleteRec;} 
			set{this.deleteRec = value;}
		}

		private bool readRec;
		public bool ReadRec
		{
			get{ return this.readRec;} 
			set{this.readRec = value;}
		}

		private bool post;
		public bool Post
		{
			get{ return this.post;} 
			set{this.post = value;}
		}
		private bool addIn;
		public bool AddIn
		{
			get{ return this.addIn;} 
			set{this.addIn = value;}
		}
		/// <summary>
		/// ID, ParentID and Depth default to 0 and are stored as given. Nothing checks that
		/// ParentID matches another entry's ID or that Depth agrees with the parent chain.
		/// </summary>
		private int iD;
		public int ID
		{
			get{return this.iD;} 
			set{this.iD = value;}
		}
		
		private int parentID;
		public int ParentID
		{
			get{return this.parentID;} 
			set{this.parentID = value;}
		}
		
		private int depth;
		public int Depth
		{
			get{return this.depth;} 
			set{this.depth = value;}
		}

		private string moduleName;
		public string ModuleName
		{
			get{return this.moduleName;} 
			set{this.moduleName = value;}
		}
		#endregion
	}
}
