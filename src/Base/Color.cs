/*
 * Pairs a colour id with its name. The property ColorName reads and writes the field color, and
 * ObjectState is stored but never used here.
 */
namespace LorsaTix.Base
{
	public class Color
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
		private string colorID;
		public string ColorID
		{
			get{return colorID;} 
			set{colorID = value;}
		}
		private string color;
		public string ColorName
		{
			get{return color;} 
			set{color = value;}
		}
		#endregion
	}
}
