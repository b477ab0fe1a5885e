/*
 * Holds one barcode row for a goods item, with its colour id and name, GoodsLong and GoodsSize,
 * and exposes them through IGoodsBarcode. Each property just stores its field, and unset strings
 * read as null. Goods2 declares all of these property names too, and both classes implement
 * IGoodsBarcode, so either can serve code written against that interface.
 */
using Dorvitec.BusinessInterface;

namespace LorsaTix.Base
{
	public class GoodsBarcode:IGoodsBarcode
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
		private string goodsId;
		public string GoodsId
		{
			get{return goodsId;} 
			set{goodsId = value;}
		}

		private string goodsName;
		public string GoodsName
		{
			get{return goodsName;} 
			set{goodsName = value;}
		}

		private string barcode;
		public string Barcode
		{
			get{return barcode;} 
			set{barcode = value;}
		}
        
		private string colorId;
		public string ColorId
		{
			get{return colorId;} 
			set{colorId = value;}
		}

		private string colorName;
		public string ColorName
		{
			get{return colorName;} 
			set{colorName = value;}
		}

		private string goodsLong;
		public string GoodsLong
		{
			get{return goodsLong;} 
			set{goodsLong = value;}
		}

		private string goodsSize;
		public string GoodsSize
		{
			get{return goodsSize;} 
			set{goodsSize = value;}
		}
        #endregion //属性
    }
}
