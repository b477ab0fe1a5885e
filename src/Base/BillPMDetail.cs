/*
 * Holds one detail line of a bill as plain get/set properties: goods, colour, length, size class,
 * a quantity per size, and carton data. No property checks its value or depends on another, so
 * callers may fill and read them in any order.
 */
namespace LorsaTix.Base
{
	public class BillPMDetail
	{
		#region 内部变量
        private string								sizeClass;
    
        private string                              billId;
    
        private string                              goodsId;
    
        private string                              goodsName;
    
        private string                              colorId;
    
        private string                              colorName;
    
        private string                              goodsLong;

        /// <summary>
        /// Starts as an empty array rather than null, so a fresh instance can be looped over as
        /// zero sizes; the setter can still store null afterwards.
        /// </summary>
        private int[]                               sizeNumber = new int[0];
    
        private string                              boxType;
    
        private string                              boxExplain;
        
        private int                                 cartonQt;       //箱装数量
        
		#endregion

        #region 属性
        public string SizeClass
        {
            get { return sizeClass; }
            set { sizeClass = value; }
        }

        public string BillId
        {
            get { return billId; }
            set { billId = value; }
        }

        public string GoodsId
        {
            get { return goodsId; }
            set { goodsId = value; }
        }

        public string GoodsName
        {
            get { return goodsName; }
            set { goodsName = value; }
        }

        public string ColorId
        {
            get { return colorId; }
            set { colorId = value; }
        }

        public string ColorName
        {
            get { return colorName; }
            set { colorName = value; }
        }

        public string GoodsLong
        {
            get { return goodsLong; }
            set { goodsLong = value; }
        }

        /// <summary>
        /// Both accessors pass the array reference straight through, so changes made through the
        /// caller's array or through this property show up in both places.
        /// </summary>
        public int[] SizeNumber
        {
            get { return sizeNumber; }
            set { sizeNumber = value; }
        }

        public string BoxType
        {
            get { return boxType; }
            set { boxType = value; }
        }

        public string BoxExplain
        {
            get { return boxExplain; }
            set { boxExplain = value; }
        }

        /// <summary>
        /// Reads 0 until set, and nothing here rejects negative values.
        /// </summary>
        public int CartonQt
        {
            get { return cartonQt; }
            set { cartonQt = value; }
        }

        #endregion

	}
}
