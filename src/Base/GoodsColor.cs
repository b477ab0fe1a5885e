/*
 * Holds one goods color as a ColorId and ColorName pair, each stored and returned unchanged, plus
 * an ObjectState that the other setters never modify.
 */
using System;
using Dorvitec.BusinessInterface;

namespace LorsaTix.Base
{
    /// <summary>
    /// 商品颜色
    /// </summary>
    public class GoodsColor : IGoodsColor
    {
        private ObjectState objectState;

        /// <summary>
        /// 对象状态
        /// </summary>
        public ObjectState ObjectState
        {
            get
            {
                return objectState;
            }
            set
            {
                objectState = value;
            }
        }

        /// <summary>
        /// ColorId accepts null or empty strings; no uniqueness or format check is made, and
        /// ColorName is not derived from it.
        /// </summary>
        private String colorId;

        /// <summary>
        /// 商品颜色编号
        /// </summary>
        public String ColorId
        {
            get
            {
                return colorId;
            }
            set
            {
                colorId = value;
            }
        }

        private String colorName;

        /// <summary>
        /// 商品颜色名称
        /// </summary>
        public String ColorName
        {
            get
            {
                return colorName;
            }
            set
            {
                colorName = value;
            }
        }
    }
}
