/*
 * Represents a group with its id, its name and a GroupRightAdd child array that starts empty. The
 * setter stores whatever array it is given, including null. Each child's own GroupID is not kept
 * in step with this group's GroupID.
 */
namespace LorsaTix.Base
{
	public class GroupRight
	{
		#region 对象方式
		private ObjectState objectState;
		public ObjectState ObjectState
		{
			get{return objectState;} 
			set{objectState = value;}
		}	
		#endregion
		#region 子表

		public GroupRightAdd[] GroupRightAdd
		{
			get{return this.groupRightAdd;} 
			set{this.groupRightAdd  = value;}
		}		
		#endregion
		
		#region 属性 
		
		private string groupID;
		public string GroupID
		{
			get{return this.groupID;} 
			set{this.groupID = value;}
		}
		
		private string groupName;
		public string GroupName
		{
			get{return this.groupName;} 
			set{this.groupName = value;}
		}
		
		private GroupRightAdd[] groupRightAdd = new GroupRightAdd[0];
		#endregion
	}
}
