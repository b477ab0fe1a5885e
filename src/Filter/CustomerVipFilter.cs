/*
 * Holds a flat set of member-card criteria: one comparison mode, many free-text fields, several
 * Begin/End DateTime pairs and two int codes. Each is exposed through a get/set property that
 * stores and returns its backing field unchanged. No member reads or checks another, so properties
 * may be set in any order and any subset may be left unset. Unset string fields stay null, unset
 * DateTime fields stay DateTime.MinValue and the int fields stay 0. Those defaults are the only
 * marker the object itself offers for a value that was never given.
 */
using System;
using LorsaTix.Base;
using LorsaTix;
namespace LorsaTix.Filter
{
	public class CustomerVipFilter
	{
		/// <summary>
		/// The constructor adds nothing beyond the field initializers, so a new instance starts
		/// with CompareType at Equels and every other member at its type default.
		/// </summary>
		public CustomerVipFilter()
		{}
		/// <summary>
		/// Initialized to Equels rather than left at the enum's zero value, so Equels is the mode
		/// in effect until a caller assigns another. There is one mode for the whole object, not
		/// one per field.
		/// </summary>
		private FilterType.CompareType compareType = FilterType.CompareType.Equels; // 比较类型
		public FilterType.CompareType CompareType
		{
			get{return compareType;}
			set{compareType = value;}
		}
		
		private string vipId; //会员卡编号
		public string VipId
		{
			get {return vipId;}
			set {vipId = value;}
		}
		
		private string vipName;//会员姓名
		public string VipName
		{
			get {return vipName;}
			set {vipName = value;}
		}
		
		/// <summary>
		/// Discount is kept as text here, so assigning it enforces no numeric range or format;
		/// "0.9" and "90%" are both stored as given.
		/// </summary>
		private string discount;//折扣
		public string Discount
		{
			get {return discount;}
			set {discount = value;}
		}
		
		/// <summary>
		/// The Begin/End start-date fields are two independent values. Nothing here orders them, so
		/// an End earlier than Begin is stored as given. Both begin at DateTime.MinValue, which is
		/// 0001-01-01 00:00:00.
		/// </summary>
		private DateTime beginBeginDate; //开始日期
		public DateTime BeginBeginDate
		{
			get {return beginBeginDate;}
			set {beginBeginDate = value;}
		}

		private DateTime endBeginDate; //开始日期结束
		public DateTime EndBeginDate
		{
			get { return endBeginDate;}
			set { endBeginDate = value;}
		}

		/// <summary>
		/// The expiry-date pair follows the same pattern: two unrelated fields, each
		/// DateTime.MinValue until assigned, with no check that Begin is at or before End.
		/// </summary>
		private DateTime beginExpireDate; //到期日期
		public DateTime BeginExpireDate
		{
			get { return beginExpireDate;}
			set { beginExpireDate = value;}
		}
		private DateTime endExpireDate; //到期日期结束
		public DateTime EndExpireDate 
		{
			get { return endExpireDate;}
			set { endExpireDate = value;}
		}
	
		private string sex;//性别
		public string Sex
		{
			get { return sex;}
			set { sex = value;}		
		}
		/// <summary>
		/// Height, weight, shoe size and the garment-size fields are all strings, so both "170" and
		/// "170cm" are accepted. No unit or numeric check happens on assignment.
		/// </summary>
		private string height;//身高
		public string Height
		{
			get {return height;}
			set {height = value;}
		}
		
		private string weight; // 体重
		/// <summary>
		/// The set accessor is declared before get; accessor order inside a property has no effect,
		/// and Weight behaves like the other properties.
		/// </summary>
		public string Weight
		{
			set {weight = value;}
			get {return weight;}
		}
	
		
		private string shoeSize;// 鞋码
		public string ShoeSize
		{
			get {return shoeSize;}
			set {shoeSize = value;}
		}

		private string tel; // 固定电话
		public string Tel
		{
			get {return tel;}
			set {tel = value;}
		}
		private string email; // 电子邮箱
		public string Email
		{
			get { return email;}
			set { email = value;}		
		}

		private string address;
		public string Address
		{
			get {return address;}
			set {address = value;}
		}
		private string remark;
		public string Remark
		{
			get {return remark;}
			set {remark = value;}
		}
		private string engName;
		public string EngName
		{
			get {return engName;}
			set {engName = value;}
		}
		private string idCard;
		public string IdCard
		{
			get {return idCard;}
			set {idCard = value;}
		}
		private string work;
		public string Work
		{
			get {return work;}
			set {work = value;}
		}
		private string earning;
		public string Earning
		{
			get {return earning;}
			set {earning = value;}
		}
		private string mobileTel;
		public string MobileTel
		{
			get {return mobileTel;}
			set {mobileTel = value;}
		}
		private string encryptVIP;
		public string EncryptVIP
		{
			get {return encryptVIP;}
			set {encryptVIP = value;}
		}
		private string frockSize;
		public string FrockSize
		{
			get {return frockSize;}
			set {frockSize = value;}
		}
		private string downSize;
		public string DownSize
		{
			get {return downSize;}
			set {downSize = value;}
		}
		private string leiBie;
		public string LeiBie
		{
			get {return leiBie;}
			set {leiBie = value;}
		}
		private string waistLine;
		public string WaistLine
		{
			get {return waistLine;}
			set {waistLine = value;}
		}
		private string customerId;
		public string CustomerId
		{
			get {return customerId;}
			set {customerId = value;}
		}
		private string group;
		public string Group
		{
			get {return group;}
			set {group = value;}
		}
		private string vipGrade;
		public string VipGrade
		{
			get {return vipGrade;}
			set {vipGrade = value;}
		}
		private string rgUser;
		public string RgUser
		{
			get {return rgUser;}
			set {rgUser = value;}
		}
		private string jbUser;
		public string JbUser
		{
			get {return jbUser;}
			set {jbUser = value;}
		}
		private string payCardUser;
		public string PayCardUser
		{
			get {return payCardUser;}
			set {payCardUser = value;}
		}
		private string useStatus;
		public string UseStatus
		{
			get {return useStatus;}
			set {useStatus = value;}
		}
		private string hisIntegral;
		public string HisIntegral
		{
			get {return hisIntegral;}
			set {hisIntegral = value;}
		}
		private string information;
		public string Information
		{
			get {return information;}
			set {information = value;}
		}
		private string imprest;
		public string Imprest
		{
			get {return imprest;}
			set {imprest = value;}
		}
		/// <summary>
		/// The input-date and birth-date pairs work like the start and expiry pairs: four more
		/// independent DateTime fields defaulting to DateTime.MinValue.
		/// </summary>
		private DateTime beginInputDate;
		public DateTime BeginInputDate
		{
			get {return beginInputDate;}
			set {beginInputDate = value;}
		}
		private DateTime endInputDate;
		public DateTime EndInputDate 
		{
			get { return endInputDate;}
			set { endInputDate = value;}
		}
		private DateTime beginBirthDate;
		public DateTime BeginBirthDate
		{
			get { return beginBirthDate;}
			set { beginBirthDate = value;}
		}
		private DateTime endBirthDate;
		public DateTime EndBirthDate 
		{
			get { return endBirthDate;}
			set { endBirthDate = value;}
		}
		private string userNo;
		public string UserNo
		{
			get { return userNo;}
			set { userNo = value;}
		}
		
		/// <summary>
		/// _Flag is a plain int that defaults to 0. This class defines no set of allowed values for
		/// it, so any int is accepted.
		/// </summary>
		private int _Flag;
		public int Flag
		{
			get{ return _Flag; }
			set{ _Flag = value; }
		}
		
		
		private string _OldVip;
		/// <summary>
		/// 过期的会员卡
		/// </summary>
		public string OldVip
		{
			get{ return _OldVip; }
			set{ _OldVip = value; }
		}
		
		private string mobileTel2;
		/// <summary>
		/// 移动电话2
		/// </summary>
		public string MobileTel2
		{
			get{ return mobileTel2; }
			set{ mobileTel2 = value; }
		}
		
		/// <summary>
		/// The summary on BeginLossReportTime describes a range, and _EndLossReportTime below is
		/// its other bound. Each defaults to DateTime.MinValue and is set separately.
		/// </summary>
		private DateTime _BeginLossReportTime;
		/// <summary>
		/// 挂失时间-范围
		/// </summary>
		public DateTime BeginLossReportTime
		{
			get{ return _BeginLossReportTime; }
			set{ _BeginLossReportTime = value; }
		}
		
		private DateTime _EndLossReportTime;
		public DateTime EndLossReportTime
		{
			get{ return _EndLossReportTime; }
			set{ _EndLossReportTime = value; }
		}
		
		private string _BusinessManID;
		/// <summary>
		/// 业务员编号
		/// </summary>
		public string BusinessManID
		{
			get{ return _BusinessManID; }
			set{ _BusinessManID = value; }
		}
		
		private string _BusinessManName;
		/// <summary>
		/// 业务员名称
		/// </summary>
		public string BusinessManName
		{
			get{ return _BusinessManName; }
			set{ _BusinessManName = value; }
		}
		
		/// <summary>
		/// Posted is an int here, so the posting status is a numeric code defaulting to 0.
		/// PureceiptFilter holds its posting status as a bool plus a PostState, and the other
		/// filters use PostState.
		/// </summary>
		private int _Posted;
		/// <summary>
		/// 过账状态
		/// </summary>
		public int Posted
		{
			get{ return _Posted; }
			set{ _Posted = value; }
		}
		
	}

}
