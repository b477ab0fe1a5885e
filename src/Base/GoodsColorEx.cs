/*
 * Pairs a goods item's number and name with a colour id and colour text, all as plain strings.
 * Nothing links the row to a Color or Goods object, and ObjectState is stored but unused.
 */
namespace LorsaTix.Base
{
	public class GoodsColorEx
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
	    private string goods_No;
		public string Goods_No
		{
			get{return this.goods_No;} 
			set{this.goods_No = value;}
		}
		
		private string goods_Name;
		public string Goods_Name
		{
			get{return this.goods_Name;} 
			set{this.goods_Name = value;}
		}
		
		private string colorID;
		public string ColorID
		{
			get{return this.colorID;} 
			set{this.colorID = value;}
		}
		
		private string color;
		public string Color
		{
			get{return this.color;} 
			set{this.color = value;}
		}
	
		#endregion
	}
}
