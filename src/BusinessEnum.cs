using System;

namespace LorsaTix
{
	#region 状态类型

	/// <summary>
	/// 对象状态
	/// </summary>
	public enum ObjectState
	{ 
		/// <summary>
		/// Added is 0, so a field or variable of this type that is never assigned reads as Added.
		/// </summary>
		Added		= 0,
		Deleted		= 1,
		Modified	= 2,
		Unchanged	= 3
	}

	/// <summary>
	/// 布尔值状态
	/// </summary>
	public enum BoolState
	{ 
		/// <summary>
		/// Here All is 0, but in PostState, JiZhangState and DeposeState All is 2, so a filter
		/// default differs by enum type.
		/// </summary>
		All			= 0,
		TrueValue	= 1,
		FalseValue	= 2
	}

	/// <summary>
	/// 记账状态
	/// </summary>
	public enum PostState
	{
		/// <summary>
		/// Posted is 0, so an unassigned PostState means Posted rather than All.
		/// </summary>
		Posted		= 0,
		Unposted	= 1,
		All			= 2
	}



	/// <summary>
	/// 结账状态
	/// </summary>
	public enum JiZhangState
	{
		JiZhang		= 0,
		UnJiZhang	= 1,
		All			= 2
	}

	/// <summary>
	/// 报废状态
	/// </summary>
	public enum DeposeState
	{
		Deposed		= 0,
		/// <summary>
		/// The lowercase member name is part of the public surface; renaming it breaks callers and
		/// any stored name strings.
		/// </summary>
		usable		= 1,
		All			= 2
	}

	/// <summary>
	/// 婚姻状态
	/// </summary>
	public enum MarriageState
	{
		Married		=0,
		Unmarried	= 1,
		NONE		= 2,
	}
    /// <summary>
    /// ASC is 0 and NONE is 2; if the values are stored or serialized, inserting a member before
    /// NONE shifts them.
    /// </summary>
    [Serializable]
	public enum OrderType
	{
	
		/// <summary>
		/// These names may be used directly as SQL ORDER BY keywords, apart from NONE.
		/// </summary>
		ASC,
		DESC,
		NONE
	}

	#endregion

	/// <summary>
	/// 在数据字典功能里，字典的类型的列表
	/// </summary>
	public enum DictType
	{
		/// <summary>
		/// 品名 
		/// </summary>
		Goods_Name = 1,

        /// <summary>
        /// 杆弓/辅助材料
        /// </summary>
		Brand,

        /// <summary>
        /// 球杆类型
        /// </summary>
		Category,

        /// <summary>
        /// 整体状态
        /// </summary>
		 Range,

        /// <summary>
        /// 产品名称
        /// </summary>
        Pattern,

        /// <summary>
        /// 产品型号/颜色名称
        /// </summary>
        Item,

        /// <summary>
        /// 授权商
        /// </summary>
        Authorisation,

        /// <summary>
        /// 产品系列
        /// </summary>
        Season,

        /// <summary>
        /// 年份 
        /// </summary>
        Year,

        /// <summary>
        /// 性别 
        /// </summary>
        Sex,
        /// <summary>
        /// 单位
        /// </summary>
        Unit,

        /// <summary>
        /// 主材料
        /// </summary>
        Material,

        /// <summary>
        /// 内装材料 
        /// </summary>
        InsideMaterial,

        /// <summary>
        /// 填充材料
        /// </summary>
        FillMaterial,

        /// <summary>
        /// 面料材料 
        /// </summary>
        Material1,

        /// <summary>
        /// 夹层材料 
        /// </summary>
        Material2,

        /// <summary>
        /// 底层材料 
        /// </summary>
        Material3,

        /// <summary>
        /// 厂家 
        /// </summary>
        ManuFacturer,

        /// <summary>
        /// 产地 
        /// </summary>
        ProducingArea,

        /// <summary>
        /// 执行标准 
        /// </summary>
        ExecuteStandard,

        /// <summary>
        /// /备用材料1      
        /// </summary>
        Reserve1,

        /// <summary>
        /// /备用材料2      
        /// </summary>
        Reserve2,

        /// <summary>
        /// /备用材料3      
        /// </summary>
        Reserve3,

        /// <summary>
        /// /备用材料4      
        /// </summary>
        Reserve4,

        /// <summary>
        /// 省 
        /// </summary>
        Province,

        /// <summary>
        /// 市 
        /// </summary>
        City,

        /// <summary>
        /// 经办人
        /// </summary>
        FictitiousPerson,

        /// <summary>
        /// 分类 
        /// </summary>
        Sort,

        /// <summary>
        /// 地区 
        /// </summary>
        Region,

        /// <summary>
        /// 集团 
        /// </summary>
        Group,

        /// <summary>
        /// 国家  
        /// </summary>
        Country,

        /// <summary>
        /// 经营方式
        /// </summary>
        DealInPattern,

        /// <summary>
        /// 所属部门 
        /// </summary>
		Department,

		/// <summary>
		/// 销售方式 
		/// </summary>
		Mode,

		/// <summary>
		/// 物流公司
		/// </summary>
		FreightCorp,

		/// <summary>
		/// 运输方式
		/// </summary>
		FreightMode,

		/// <summary>
		/// 零售退货方式
		/// </summary>
		ReturnMode,

		/// <summary>
		/// 付款方式 
		/// </summary>
		PayWay,
        /// <summary>
        /// These members carry on the same implicit numbering after PayWay, so new members must
        /// only be added at the end.
        /// </summary>
        DictCurrency,   //币种设置 
        DictFundType,   //资金类型
        DictFeeItem,    //费用项目
        DictVipStatus,  //顾客状态
        DictNationality,//国籍
        DictCallText,   //回告单内容
        DictReCallUserType,//回告人类型
        DictDisposerType,//回告处理方式
        DictReCallResult,//回告处理结果
        DictLocation,//维修中心
        DictBusinessType, //维修业务类型
        DictTokenCoilType,//代金券类型
        DictCustomerGroup,//客户分组
        DictVipUseGroup,//会员使用分组
        DictStockQueryGroup,//库存查询分组
        DictBusinessManGroup,//业务人员分类
        DictSafeCategory  //安全类别
    }

	/// <summary>
	/// 业务模块名称
	/// </summary>
	public enum BusinessModule
	{
		/// <summary>
		/// Numbered implicitly from 0; All and None sit after Dressing, so any new module added
		/// before them shifts their values.
		/// </summary>
		ShopAccept1 = 0,
		ShopAccept2,
		ShopSales,
		ShopReturn,
		ShopBalance,
		ShopStocktake,
		ShopDelivery,
		ShopOrders,
		Pureceipt1,
		Pureceipt2,
		Pureceipt3,
		Delivery12,
		Delivery3,
		Balance1,
		Pureturn,
		PdStock1,
		Payment,
		Charges,
		ScBackstore,
		Renotice,
		ShopReturn2,
		ShopAccept3,
        Dressing,//整/换鞋
        All,
		None
	}
}
