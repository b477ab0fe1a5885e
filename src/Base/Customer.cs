/*
 * Holds one trading unit's master record for the ICustomer contract as private fields, each behind
 * a property whose getter returns the field and whose setter stores the value exactly as given.
 * With no constructor, validation or change notification, a new instance starts with null strings,
 * zero numbers, false flags and DateTime.MinValue dates, and null, empty or negative input is kept
 * unchanged. Related values such as ShutOut and ShutOutDate, or Credit and OverCrdt, are never
 * kept in step by the class, so whoever fills the object sets each one, in any order.
 */
using System;
using Dorvitec.BusinessInterface;

namespace LorsaTix.Base
{
    /// <summary>
    /// 往来单位
    /// </summary>
    public class Customer : ICustomer
    {
        #region 旧代码

        /// <summary>
        /// No other setter updates this field, so changing CustomerId or any other property leaves
        /// ObjectState as it was; a caller that relies on it to track edits must set it explicitly.
        /// </summary>
        private ObjectState objectState;
        private String customerId;
        private String customerAbbrev;
        private String customerName;
        private String address;
        private String tel1;
        private String tel2;
        private String zipcode;
        private String fax;
        private String keyman;
        private String mathod;
        /// <summary>
        /// Saletarget, Area and Fee are held as binary Double values, so sums of fractions can
        /// drift: 0.1 + 0.2 gives 0.30000000000000004, and exact equality tests on derived amounts
        /// may not match.
        /// </summary>
        private Double saletarget;
        private Double area;
        private Double fee;
        private Boolean flag;
        private String email;
        /// <summary>
        /// Credit is only stored; nothing in this class compares it with any balance, so a limit of
        /// 5000 has no effect on OverCrdt, which keeps whatever a caller last set.
        /// </summary>
        private Double credit;
        /// <summary>
        /// Discount accepts any Double without a range check, so the class fixes no scale: 0.85 and
        /// 85 are both stored as given, and the same holds for Fdiscount, PuDiscount, MaiDiscount
        /// and MarketPlaceDiscount.
        /// </summary>
        private Double discount;
        private String region;
        private String group;
        private String warehouse_No;
        /// <summary>
        /// Calulate is a plain Int32 with no enumeration behind it in this class, so any integer is
        /// accepted, including 0 on a new instance or a negative number.
        /// </summary>
        private Int32 calulate;
        private String saleMan;
        private Double fdiscount;
        private String formulaId;
        private Boolean overCrdt;
        private Double exchangeRate;
        /// <summary>
        /// ExchangeCyc is a Double while QiExchangeCyc, BuExchangeCyc and PuExchangeCyc are Int32,
        /// so this cycle can carry a fraction such as 7.5 that the other three cannot hold.
        /// </summary>
        private Double exchangeCyc;
        /// <summary>
        /// ExchangeFirst is also a Double rather than a DateTime, so it carries a number; no
        /// conversion to or from a date happens in this class.
        /// </summary>
        private Double exchangeFirst;
        /// <summary>
        /// Level is a plain Int32 and reads 0 on a new instance until set.
        /// </summary>
        private Int32 level;
        private String city;
        private String fictitiousPerson;
        private String sort;
        private Int32 sortCycDays;
        private String province;
        private String remark;
        private Double puDiscount;
        private Double maiDiscount;
        private String dealInPattern;
        /// <summary>
        /// PractiseDate and ShutOutDate are non-nullable DateTime values, so an unset date reads as
        /// DateTime.MinValue rather than null; code that needs to know whether a date was given
        /// must compare against that value.
        /// </summary>
        private DateTime practiseDate;
        private DateTime shutOutDate;
        private Double deposit;
        /// <summary>
        /// ShutOut is independent of ShutOutDate: setting ShutOut true leaves ShutOutDate at
        /// DateTime.MinValue unless a caller also assigns it, and changing the date does not touch
        /// the flag.
        /// </summary>
        private Boolean shutOut;
        private Double qiExchangeRate;
        private Int32 qiExchangeCyc;
        private Double buExchangeRate;
        private Int32 buExchangeCyc;
        private Double puExchangeRate;
        private Int32 puExchangeCyc;
        private String dpPriceType;
        /// <summary>
        /// BalancePriceGetFromGoods and BalancePriceType are stored side by side with no rule
        /// linking them; a true flag is accepted together with any type string, including null.
        /// </summary>
        private Boolean balancePriceGetFromGoods;
        /// <summary>
        /// AllowMinusStock reads false on a new instance, so the permission stays off until a
        /// caller sets it.
        /// </summary>
        private Boolean allowMinusStock;
        private Double marketPlaceDiscount;
        private String balancePriceType;
        private String country;
        private String parentChannelID;
        /// <summary>
        /// Uses a leading-underscore name unlike the fields above, but PrintPosSmallBill reads and
        /// writes it in the same pass-through way.
        /// </summary>
        private bool _PrintPosSmallBill;
        /// <summary>
        /// NotIntegral, NotDiscount and NotSendMobileMsg all start false, so each reads false until
        /// a caller sets it.
        /// </summary>
        private bool notIntegral;
        private bool notDiscount;
        private bool notSendMobileMsg;


        /// <summary>
        /// 对象状态
        /// </summary>
        public ObjectState ObjectState
        {
            // Returns the stored state with no side effect; reading it neither resets nor
            // recomputes it.
            get { return this.objectState; }
            set { this.objectState = value; }
        }

        /// <summary>
        /// 往来单位编号
        /// </summary>
        public String CustomerId
        {
            // CustomerId is stored without trimming or format checks, so null and an empty string
            // are both kept. CustomerVip.CustomerId and SalesMan.CustomerId carry fields with the
            // same name and description, and nothing in these classes links those values, so any
            // matching between records is done by callers.
            get { return this.customerId; }
            set { this.customerId = value; }
        }

        /// <summary>
        /// 往来单位简称
        /// </summary>
        public String CustomerAbbrev
        {
            get { return this.customerAbbrev; }
            set { this.customerAbbrev = value; }
        }

        /// <summary>
        /// 往来单位名称
        /// </summary>
        public String CustomerName
        {
            // CustomerName and CustomerAbbrev are separate fields; setting one never fills in or
            // shortens the other.
            get { return this.customerName; }
            set { this.customerName = value; }
        }

        /// <summary>
        /// 往来单位地址
        /// </summary>
        public String Address
        {
            get { return this.address; }
            set { this.address = value; }
        }

        /// <summary>
        /// 电话1
        /// </summary>
        public String Tel1
        {
            // Tel1, Tel2 and Fax accept any string; no digit or length check is made.
            get { return this.tel1; }
            set { this.tel1 = value; }
        }

        /// <summary>
        /// 电话2
        /// </summary>
        public String Tel2
        {
            get { return this.tel2; }
            set { this.tel2 = value; }
        }

        /// <summary>
        /// 邮编
        /// </summary>
        public String Zipcode
        {
            get { return this.zipcode; }
            set { this.zipcode = value; }
        }

        /// <summary>
        /// 传真
        /// </summary>
        public String Fax
        {
            get { return this.fax; }
            set { this.fax = value; }
        }

        /// <summary>
        /// 联系人
        /// </summary>
        public String Keyman
        {
            get { return this.keyman; }
            set { this.keyman = value; }
        }

        /// <summary>
        /// 经营方式
        /// </summary>
        public String Mathod
        {
            get { return this.mathod; }
            set { this.mathod = value; }
        }

        /// <summary>
        /// 销售目标
        /// </summary>
        public Double Saletarget
        {
            get { return this.saletarget; }
            set { this.saletarget = value; }
        }

        /// <summary>
        /// 面积
        /// </summary>
        public Double Area
        {
            get { return this.area; }
            set { this.area = value; }
        }

        /// <summary>
        /// 费用定额
        /// </summary>
        public Double Fee
        {
            get { return this.fee; }
            set { this.fee = value; }
        }

        /// <summary>
        /// 标志
        /// </summary>
        public Boolean Flag
        {
            // Flag is a Boolean here, while CustomerVip.Flag is an int, so the two values cannot
            // be copied between the types without a conversion.
            get { return this.flag; }
            set { this.flag = value; }
        }

        /// <summary>
        /// 邮箱
        /// </summary>
        public String Email
        {
            get { return this.email; }
            set { this.email = value; }
        }

        /// <summary>
        /// 信用额度
        /// </summary>
        public Double Credit
        {
            get { return this.credit; }
            set { this.credit = value; }
        }

        /// <summary>
        /// 客户折扣
        /// </summary>
        public Double Discount
        {
            get { return this.discount; }
            set { this.discount = value; }
        }

        /// <summary>
        /// 地区
        /// </summary>
        public String Region
        {
            // Region, City, Province and Country are four independent strings; the class does not
            // check that a city belongs to the province or country stored beside it.
            get { return this.region; }
            set { this.region = value; }
        }

        /// <summary>
        /// 输入人
        /// </summary>
        public String Group
        {
            get { return this.group; }
            set { this.group = value; }
        }

        /// <summary>
        /// 目的库
        /// </summary>
        public String Warehouse_No
        {
            get { return this.warehouse_No; }
            set { this.warehouse_No = value; }
        }

        /// <summary>
        /// 计息方式
        /// </summary>
        public Int32 Calulate
        {
            get { return this.calulate; }
            set { this.calulate = value; }
        }

        /// <summary>
        /// 业务员
        /// </summary>
        public String SaleMan
        {
            // SaleMan holds a plain string; nothing here resolves it to a SalesMan instance or
            // checks that a matching SalesManId exists.
            get { return this.saleMan; }
            set { this.saleMan = value; }
        }

        /// <summary>
        /// 整单折扣
        /// </summary>
        public Double Fdiscount
        {
            get { return this.fdiscount; }
            set { this.fdiscount = value; }
        }

        /// <summary>
        /// 公式编号
        /// </summary>
        public String FormulaId
        {
            get { return this.formulaId; }
            set { this.formulaId = value; }
        }

        /// <summary>
        /// 超出信用额度
        /// </summary>
        public Boolean OverCrdt
        {
            get { return this.overCrdt; }
            set { this.overCrdt = value; }
        }
        
        /// <summary>
        /// 换货比率
        /// </summary>
        public Double ExchangeRate
        {
            // ExchangeRate is an unchecked Double, so values above 1 or below 0 are stored as
            // given.
            get { return this.exchangeRate; }
            set { this.exchangeRate = value; }
        }

        /// <summary>
        /// 换货周期
        /// </summary>
        public Double ExchangeCyc
        {
            get { return this.exchangeCyc; }
            set { this.exchangeCyc = value; }
        }

        /// <summary>
        /// 首次换货日期
        /// </summary>
        public Double ExchangeFirst
        {
            get { return this.exchangeFirst; }
            set { this.exchangeFirst = value; }
        }

        /// <summary>
        /// 客户等级
        /// </summary>
        public Int32 Level
        {
            get { return this.level; }
            set { this.level = value; }
        }

        /// <summary>
        /// 城市
        /// </summary>
        public String City
        {
            get { return this.city; }
            set { this.city = value; }
        }

        /// <summary>
        /// 法人代表
        /// </summary>
        public String FictitiousPerson
        {
            get { return this.fictitiousPerson; }
            set { this.fictitiousPerson = value; }
        }

        /// <summary>
        /// 尺码分类
        /// </summary>
        public String Sort
        {
            get { return this.sort; }
            set { this.sort = value; }
        }

        /// <summary>
        /// 销售周期
        /// </summary>
        public Int32 SortCycDays
        {
            // SortCycDays is an Int32 count that the class does not relate to ExchangeCyc or any
            // other cycle field.
            get { return this.sortCycDays; }
            set { this.sortCycDays = value; }
        }

        /// <summary>
        /// 省份
        /// </summary>
        public String Province
        {
            get { return this.province; }
            set { this.province = value; }
        }

        /// <summary>
        /// 备注
        /// </summary>
        public String Remark
        {
            get { return this.remark; }
            set { this.remark = value; }
        }

        /// <summary>
        /// 进货折扣
        /// </summary>
        public Double PuDiscount
        {
            get { return this.puDiscount; }
            set { this.puDiscount = value; }
        }

        /// <summary>
        /// 批发折扣
        /// </summary>
        public Double MaiDiscount
        {
            get { return this.maiDiscount; }
            set { this.maiDiscount = value; }
        }

        /// <summary>
        /// 经营合作模式
        /// </summary>
        public String DealInPattern
        {
            get { return this.dealInPattern; }
            set { this.dealInPattern = value; }
        }

        /// <summary>
        /// 营业执照办理日期
        /// </summary>
        public DateTime PractiseDate
        {
            get { return this.practiseDate; }
            set { this.practiseDate = value; }
        }

        /// <summary>
        /// 销户日期
        /// </summary>
        public DateTime ShutOutDate
        {
            get { return this.shutOutDate; }
            set { this.shutOutDate = value; }
        }

        /// <summary>
        /// 押金金额
        /// </summary>
        public Double Deposit
        {
            // Deposit is a Double with no lower bound, so a negative amount is kept as given.
            get { return this.deposit; }
            set { this.deposit = value; }
        }

        /// <summary>
        /// 是否已经销户
        /// </summary>
        public Boolean ShutOut
        {
            get { return this.shutOut; }
            set { this.shutOut = value; }
        }

        /// <summary>
        /// 留仓比率
        /// </summary>
        public Double QiExchangeRate
        {
            get
            {
                // The block-bodied accessors from here on behave exactly like the single-line ones
                // above: the getter returns the field and the setter stores the value.
                return this.qiExchangeRate;
            }
            set
            {
                this.qiExchangeRate = value;
            }
        }

        /// <summary>
        /// 留仓保留周期-天数
        /// </summary>
        public Int32 QiExchangeCyc
        {
            get
            {
                return this.qiExchangeCyc;
            }
            set
            {
                this.qiExchangeCyc = value;
            }
        }

        /// <summary>
        /// 仓库留样比率
        /// </summary>
        public Double BuExchangeRate
        {
            get
            {
                return this.buExchangeRate;
            }
            set
            {
                this.buExchangeRate = value;
            }
        }

        /// <summary>
        /// 仓库留样保留周期
        /// </summary>
        public Int32 BuExchangeCyc
        {
            get
            {
                return this.buExchangeCyc;
            }
            set
            {
                this.buExchangeCyc = value;
            }
        }

        /// <summary>
        /// 进货比率
        /// </summary>
        public Double PuExchangeRate
        {
            get
            {
                return this.puExchangeRate;
            }
            set
            {
                this.puExchangeRate = value;
            }
        }

        /// <summary>
        /// 进货保留周期
        /// </summary>
        public Int32 PuExchangeCyc
        {
            get
            {
                return this.puExchangeCyc;
            }
            set
            {
                this.puExchangeCyc = value;
            }
        }

        /// <summary>
        /// 配货原则
        /// </summary>
        public String DpPriceType
        {
            get
            {
                // DpPriceType is an open string; no set of allowed values is enforced here.
                return this.dpPriceType;
            }
            set
            {
                this.dpPriceType = value;
            }
        }

        /// <summary>
        /// 平衡价计算是否从商品信息获取
        /// </summary>
        public Boolean BalancePriceGetFromGoods
        {
            get
            {
                return this.balancePriceGetFromGoods;
            }
            set
            {
                this.balancePriceGetFromGoods = value;
            }
        }

        /// <summary>
        /// 允许负库存
        /// </summary>
        public Boolean AllowMinusStock
        {
            get
            {
                return this.allowMinusStock;
            }
            set
            {
                this.allowMinusStock = value;
            }
        }

        /// <summary>
        /// 超市折扣
        /// </summary>
        public Double MarketPlaceDiscount
        {
            get
            {
                return this.marketPlaceDiscount;
            }
            set
            {
                this.marketPlaceDiscount = value;
            }
        }

        /// <summary>
        /// 平衡价类型
        /// </summary>
        public String BalancePriceType
        {
            get
            {
                return this.balancePriceType;
            }
            set
            {
                this.balancePriceType = value;
            }
        }

        /// <summary>
        /// 国家
        /// </summary>
        public String Country
        {
            get
            {
                return this.country;
            }
            set
            {
                this.country = value;
            }
        }

        /// <summary>
        /// 销售渠道ID
        /// </summary>
        public String ParentChannelID
        {
            get
            {
                // ParentChannelID is stored as given; the class does not check that the referenced
                // channel exists.
                return this.parentChannelID;
            }
            set
            {
                this.parentChannelID = value;
            }
        }

        /// <summary>
        /// 打印POS机小票
        /// </summary>
        public bool PrintPosSmallBill
        {
            get { return _PrintPosSmallBill; }
            set { _PrintPosSmallBill = value; }
        }

        /// <summary>
        /// 不进行积分操作
        /// </summary>
        public bool NotIntegral
        {
            get { return this.notIntegral; }
            set { this.notIntegral = value; }
        }

        /// <summary>
        /// 不进行折扣操作
        /// </summary>
        public bool NotDiscount
        {
            get { return this.notDiscount; }
            set { this.notDiscount = value; }
        }

        /// <summary>
        /// 不发送手机信息
        /// </summary>
        public bool NotSendMobileMsg
        {
            get { return this.notSendMobileMsg; }
            set { this.notSendMobileMsg = value; }
        }

        #endregion
    }
}
