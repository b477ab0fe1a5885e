/*
 * Holds one member card's record for the ICustomerVip contract, with each private field declared
 * directly above the property that reads and writes it without checks or side effects. There is no
 * constructor, so a new card starts with null strings, zero Discount, Integral and Flag, false
 * IsExchange and DateTime.MinValue in every date. Several values that look numeric, such as
 * Height, Weight, HisIntegral and Imprest, are strings, while Discount and Integral are decimal,
 * so callers choose how to parse or format them. Pairs such as BeginDate and ExpireDate, or
 * ExchangeCard and ExchangeDate, are never kept consistent by the class.
 */
using System;
using Dorvitec.BusinessInterface;

namespace LorsaTix.Base
{
    public class CustomerVip : ICustomerVip
    {
        /// <summary>
        /// Kept as given and never changed by the other setters, so updating a field such as VipId
        /// does not alter ObjectState.
        /// </summary>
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
        /// VipId is stored with no format or uniqueness check; the earlier numbers in ExchangeCard
        /// and OldVip are separate fields and are not filled in when VipId changes.
        /// </summary>
        private String vipId;
        /// <summary>
        /// 会员卡编号
        /// </summary>
        public String VipId
        {
            get
            {
                return vipId;
            }
            set
            {
                vipId = value;
            }
        }

        private String vipName;
        /// <summary>
        /// 会员卡姓名
        /// </summary>
        public String VipName
        {
            get
            {
                return vipName;
            }
            set
            {
                vipName = value;
            }
        }

        /// <summary>
        /// Discount is a decimal, so base-10 fractions stay exact: 0.1m + 0.2m equals 0.3m, unlike
        /// the Double discounts on Customer. No range check is made, so 0.9 and 90 are both
        /// accepted.
        /// </summary>
        private decimal discount;
        /// <summary>
        /// 会员折扣
        /// </summary>
        public decimal Discount
        {
            get
            {
                return discount;
            }
            set
            {
                discount = value;
            }
        }

        /// <summary>
        /// BeginDate and ExpireDate are independent; an ExpireDate earlier than BeginDate is stored
        /// without complaint, and nothing here compares either date with the current time.
        /// </summary>
        private DateTime beginDate;
        /// <summary>
        /// 办卡日期
        /// </summary>
        public DateTime BeginDate
        {
            get
            {
                return beginDate;
            }
            set
            {
                beginDate = value;
            }
        }

        private DateTime expireDate;
        /// <summary>
        /// 有效日期
        /// </summary>
        public DateTime ExpireDate
        {
            get
            {
                return expireDate;
            }
            set
            {
                expireDate = value;
            }
        }

        private String sex;
        /// <summary>
        /// 性别
        /// </summary>
        public String Sex
        {
            get
            {
                return sex;
            }
            set
            {
                sex = value;
            }
        }

        /// <summary>
        /// BirthDate reads DateTime.MinValue when never set; AgeBound is a separate string and is
        /// not derived from it.
        /// </summary>
        private DateTime birthDate;
        /// <summary>
        /// 出生日期
        /// </summary>
        public DateTime BirthDate
        {
            get
            {
                return birthDate;
            }
            set
            {
                birthDate = value;
            }
        }

        /// <summary>
        /// Height and Weight are free text, so values like 170 and 170cm are both stored;
        /// arithmetic on them needs parsing first.
        /// </summary>
        private String height;
        /// <summary>
        /// 身高
        /// </summary>
        public String Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        private String weight;
        /// <summary>
        /// 体重
        /// </summary>
        public String Weight
        {
            get
            {
                return weight;
            }
            set
            {
                weight = value;
            }
        }

        /// <summary>
        /// ShoeSize, FrockSize, DownSize and WaistLine are strings with no size table behind them
        /// in this class.
        /// </summary>
        private String shoeSize;
        /// <summary>
        /// 鞋号
        /// </summary>
        public String ShoeSize
        {
            get
            {
                return shoeSize;
            }
            set
            {
                shoeSize = value;
            }
        }

        /// <summary>
        /// Tel, MobileTel, MobileTel2 and MobileTel3 are four separate strings; setting one never
        /// copies into another, and none is checked for digits.
        /// </summary>
        private String tel;
        /// <summary>
        /// 联系电话
        /// </summary>
        public String Tel
        {
            get
            {
                return tel;
            }
            set
            {
                tel = value;
            }
        }

        private String email;
        /// <summary>
        /// Email地址
        /// </summary>
        public String Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
            }
        }

        private String address;
        /// <summary>
        /// 地址
        /// </summary>
        public String Address
        {
            get
            {
                return address;
            }
            set
            {
                address = value;
            }
        }

        private String remark;
        /// <summary>
        /// 备注
        /// </summary>
        public String Remark
        {
            get
            {
                return remark;
            }
            set
            {
                remark = value;
            }
        }

        private String engName;
        /// <summary>
        /// 会员卡英文名
        /// </summary>
        public String EngName
        {
            get
            {
                return engName;
            }
            set
            {
                engName = value;
            }
        }

        /// <summary>
        /// IdCard is stored exactly as given, with no length or checksum test.
        /// </summary>
        private String idCard;
        /// <summary>
        /// 证件号码
        /// </summary>
        public String IdCard
        {
            get
            {
                return idCard;
            }
            set
            {
                idCard = value;
            }
        }

        private String work;
        /// <summary>
        /// 工作
        /// </summary>
        public String Work
        {
            get
            {
                return work;
            }
            set
            {
                work = value;
            }
        }

        private String earning;
        /// <summary>
        /// 收入
        /// </summary>
        public String Earning
        {
            get
            {
                return earning;
            }
            set
            {
                earning = value;
            }
        }

        private String mobileTel;
        /// <summary>
        /// 移动电话
        /// </summary>
        public String MobileTel
        {
            get
            {
                return mobileTel;
            }
            set
            {
                mobileTel = value;
            }
        }

        /// <summary>
        /// EncryptVIP is held as received; this class performs no encryption or decryption, so the
        /// string a caller sets is the string it gets back.
        /// </summary>
        private String encryptVIP;
        /// <summary>
        /// 加密后的会员卡密码
        /// </summary>
        public String EncryptVIP
        {
            get
            {
                return encryptVIP;
            }
            set
            {
                encryptVIP = value;
            }
        }

        private String frockSize;
        /// <summary>
        /// 上衣号
        /// </summary>
        public String FrockSize
        {
            get
            {
                return frockSize;
            }
            set
            {
                frockSize = value;
            }
        }

        private String downSize;
        /// <summary>
        /// 下装号
        /// </summary>
        public String DownSize
        {
            get
            {
                return downSize;
            }
            set
            {
                downSize = value;
            }
        }

        /// <summary>
        /// LeiBie and MarketCodeType are both free strings; neither is checked against a list of
        /// card types here.
        /// </summary>
        private String leiBie;
        /// <summary>
        /// 会员卡类型
        /// </summary>
        public String LeiBie
        {
            get
            {
                return leiBie;
            }
            set
            {
                leiBie = value;
            }
        }

        private String waistLine;
        /// <summary>
        /// 腰围
        /// </summary>
        public String WaistLine
        {
            get
            {
                return waistLine;
            }
            set
            {
                waistLine = value;
            }
        }

        /// <summary>
        /// CustomerId links the card to a trading unit only by value; no Customer object is held,
        /// so a change to Customer.CustomerId is not reflected here.
        /// </summary>
        private String customerId;
        /// <summary>
        /// 往来单位编号
        /// </summary>
        public String CustomerId
        {
            get
            {
                return customerId;
            }
            set
            {
                customerId = value;
            }
        }

        /// <summary>
        /// Group and VipGrade are separate strings; changing one does not update the other.
        /// </summary>
        private String group;
        /// <summary>
        /// 会员等级
        /// </summary>
        public String Group
        {
            get
            {
                return group;
            }
            set
            {
                group = value;
            }
        }

        private String vipGrade;
        /// <summary>
        /// 会员卡等级
        /// </summary>
        public String VipGrade
        {
            get
            {
                return vipGrade;
            }
            set
            {
                vipGrade = value;
            }
        }

        /// <summary>
        /// RgUser, JbUser and PayCardUser are plain strings and are not resolved to SalesMan
        /// records by this class.
        /// </summary>
        private String rgUser;
        /// <summary>
        /// 发展人员
        /// </summary>
        public String RgUser
        {
            get
            {
                return rgUser;
            }
            set
            {
                rgUser = value;
            }
        }

        private String jbUser;
        /// <summary>
        /// 经办人员
        /// </summary>
        public String JbUser
        {
            get
            {
                return jbUser;
            }
            set
            {
                jbUser = value;
            }
        }

        private String payCardUser;
        /// <summary>
        /// 核卡人员
        /// </summary>
        public String PayCardUser
        {
            get
            {
                return payCardUser;
            }
            set
            {
                payCardUser = value;
            }
        }

        /// <summary>
        /// UseStatus and Status are two independent strings with no shared set of values enforced
        /// here.
        /// </summary>
        private String useStatus;
        /// <summary>
        /// 方式
        /// </summary>
        public String UseStatus
        {
            get
            {
                return useStatus;
            }
            set
            {
                useStatus = value;
            }
        }

        /// <summary>
        /// HisIntegral is a string while Integral is a decimal; neither is derived from the other,
        /// so a card can report different numbers in the two fields.
        /// </summary>
        private String hisIntegral;
        /// <summary>
        /// 办卡积分
        /// </summary>
        public String HisIntegral
        {
            get
            {
                return hisIntegral;
            }
            set
            {
                hisIntegral = value;
            }
        }

        private String information;
        /// <summary>
        /// 收集信息度
        /// </summary>
        public String Information
        {
            get
            {
                return information;
            }
            set
            {
                information = value;
            }
        }

        /// <summary>
        /// Imprest holds an amount as text; turning it into a number needs a parse such as
        /// decimal.Parse, which by default follows the current culture, so "12.50" and "12,50" are
        /// read differently under different cultures.
        /// </summary>
        private String imprest;
        /// <summary>
        /// 会员预存款余额
        /// </summary>
        public String Imprest
        {
            get
            {
                return imprest;
            }
            set
            {
                imprest = value;
            }
        }

        /// <summary>
        /// InputDate is not filled automatically on creation; a new instance reads
        /// DateTime.MinValue until set.
        /// </summary>
        private DateTime inputDate;
        /// <summary>
        /// 输入日期
        /// </summary>
        public DateTime InputDate
        {
            get
            {
                return inputDate;
            }
            set
            {
                inputDate = value;
            }
        }

        /// <summary>
        /// The fields from here on use a leading underscore but follow the same pass-through
        /// pattern as the ones above.
        /// </summary>
        private String _PostalCode;
        /// <summary>
        /// 邮政编码
        /// </summary>
        public String PostalCode
        {
            get { return _PostalCode; }
            set { _PostalCode = value; }
        }

        private String _Nationality;
        /// <summary>
        /// 会员国籍
        /// </summary>
        public String Nationality
        {
            get { return _Nationality; }
            set { _Nationality = value; }
        }

        private String _MobileTel2;
        /// <summary>
        /// 联系电话2
        /// </summary>
        public String MobileTel2
        {
            get { return _MobileTel2; }
            set { _MobileTel2 = value; }
        }

        private String _MarketCodeType;
        /// <summary>
        /// 卡类型
        /// </summary>
        public String MarketCodeType
        {
            get { return _MarketCodeType; }
            set { _MarketCodeType = value; }
        }

        private String _Status;
        /// <summary>
        /// 会员卡状态
        /// </summary>
        public String Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        private String _FeedBackMode;
        /// <summary>
        /// 反馈方式
        /// </summary>
        public String FeedBackMode
        {
            get { return _FeedBackMode; }
            set { _FeedBackMode = value; }
        }

        /// <summary>
        /// ExchangeCard and ExchangeDate are stored independently, so a card can carry a previous
        /// number while ExchangeDate is still DateTime.MinValue.
        /// </summary>
        private String _ExchangeCard;
        /// <summary>
        /// 换卡前的卡号
        /// </summary>
        public String ExchangeCard
        {
            get { return _ExchangeCard; }
            set { _ExchangeCard = value; }
        }

        private DateTime _ExchangeDate;
        /// <summary>
        /// 换卡时间
        /// </summary>
        public DateTime ExchangeDate
        {
            get { return _ExchangeDate; }
            set { _ExchangeDate = value; }
        }

        /// <summary>
        /// Passwords is a plain string kept exactly as set, separate from EncryptVIP; the class
        /// does not derive one from the other.
        /// </summary>
        private String _Passwords;
        /// <summary>
        /// 会员密码
        /// </summary>
        public String Passwords
        {
            get { return _Passwords; }
            set { _Passwords = value; }
        }

        /// <summary>
        /// OriginalCustomer is a string independent of CustomerId, so changing CustomerId leaves it
        /// untouched.
        /// </summary>
        private String _OriginalCustomer;
        /// <summary>
        /// 消费卡初始往来编号
        /// </summary>
        public String OriginalCustomer
        {
            get { return _OriginalCustomer; }
            set { _OriginalCustomer = value; }
        }

        /// <summary>
        /// Flag is an int here, unlike the Boolean Flag on Customer, so any integer value is
        /// accepted.
        /// </summary>
        private int _Flag;
        /// <summary>
        /// 会员卡标志
        /// </summary>
        public int Flag
        {
            get { return _Flag; }
            set { _Flag = value; }
        }

        /// <summary>
        /// Integral is a decimal with no lower bound, so a negative point balance is stored as
        /// given.
        /// </summary>
        private decimal _Integral;
        /// <summary>
        /// 积分数
        /// </summary>
        public decimal Integral
        {
            get { return _Integral; }
            set { _Integral = value; }
        }

        /// <summary>
        /// UpdateTime is not refreshed when other properties change; it holds only what a caller
        /// assigns.
        /// </summary>
        private DateTime _UpdateTime;
        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime UpdateTime
        {
            get { return _UpdateTime; }
            set { _UpdateTime = value; }
        }

        /// <summary>
        /// LossReportTime reads DateTime.MinValue for a card that has no loss report set.
        /// </summary>
        private DateTime _LossReportTime;
        /// <summary>
        /// 挂失日期
        /// </summary>
        public DateTime LossReportTime
        {
            get { return _LossReportTime; }
            set { _LossReportTime = value; }
        }

        private String _OldVip;
        /// <summary>
        /// 以前会员卡编号
        /// </summary>
        public String OldVip
        {
            get { return _OldVip; }
            set { _OldVip = value; }
        }

        private String _AgeBound;
        /// <summary>
        /// 年龄层次
        /// </summary>
        public String AgeBound
        {
            get { return _AgeBound; }
            set { _AgeBound = value; }
        }

        /// <summary>
        /// IsExchange starts false on a new instance.
        /// </summary>
        private bool _IsExchange;
        /// <summary>
        /// 是否兑换生日蛋糕
        /// </summary>
        public bool IsExchange
        {
            get { return _IsExchange; }
            set { _IsExchange = value; }
        }

        private String _MobileTel3;
        /// <summary>
        /// 联系电话3
        /// </summary>
        public String MobileTel3
        {
            get { return _MobileTel3; }
            set { _MobileTel3 = value; }
        }
    }
}
