/*
 * Holds criteria for salesperson records: a comparison mode, text fields for identity, contact and
 * job details, two Begin/End DateTime pairs, a MarriageState and a BoolState. Each property stores
 * and returns its field without checks, so properties can be set in any order. Apart from
 * CompareType, which starts at Equels, every field begins at its type default.
 */
using System;
using LorsaTix.Base;
using LorsaTix;
namespace LorsaTix.Filter
{
	public class SalesManFilter
	{
		public SalesManFilter()
		{}
		
		private FilterType.CompareType compareType = FilterType.CompareType.Equels; // 比较类型
		public FilterType.CompareType CompareType
		{
			get{return compareType;}
			set{compareType = value;}
		}
		
		
		private string salesManId; // 姓名编号
		public string SalesManId
		{
			get {return salesManId;}
			set {salesManId = value;}
		}
		
		private string salesManName; // 姓名
		public string SalesManName
		{
			get {return salesManName;}
			set {salesManName = value;}
		}
		
		private string sex;//性别
		public string Sex
		{
			get {return sex;}
			set {sex = value;}
		}
		
		/// <summary>
		/// BeginWorkDate/EndWorkDate and the birth-date pair are four separate fields. An unset
		/// bound stays DateTime.MinValue, and no ordering between Begin and End is enforced.
		/// </summary>
		private DateTime beginWorkDate;// 开始日期
		public DateTime BeginWorkDate
		{
			get {return beginWorkDate;}
			set {beginWorkDate = value;}
		}
		
		private DateTime endWorkDate; // 结束日期
		public DateTime EndWorkDate
		{
			set {endWorkDate = value;}
			get {return endWorkDate;}
		}
	
		private DateTime beginBirthDate; // 开始日期
		public DateTime BeginBirthDate
		{
			get {return beginBirthDate;}
			set {beginBirthDate = value;}
		}
		
		private DateTime endBirthDate; // 结束日期
		public DateTime EndBirthDate
		{
			get {return endBirthDate;}
			set {endBirthDate = value;}
		}
		
		private string customerId;	// 客户ID
		public string CustomerId 
		{
			get {return customerId;}
			set {customerId = value;}
		}
	
		private string englishName; // 姓名英文
		public string EnglishName
		{
			get {return englishName;}
			set {englishName = value;}
		}
		
		private string nativePlace;// 籍贯
		public string NativePlace
		{
			get {return nativePlace;}
			set {nativePlace = value;}		
		}
		
		private string people;// 民族
		public string People
		{
			get {return people;}
			set {people = value;}
		}
		
		/// <summary>
		/// marriageState has no initializer, so it starts at MarriageState's zero value. The object
		/// cannot tell that value apart from the same value set explicitly.
		/// </summary>
		private MarriageState marriageState;// 婚姻状态
		public MarriageState MarriageState
		{
			get {return marriageState;}
			set {marriageState = value;}
		}
		
			private string idCard;// 身份证号
		public string IdCard
		{
			get {return idCard;}
			set {idCard = value;}
		}

		private string learning;// 学历
		public string Learning
		{
			get { return learning;}
			set { learning = value;}
		}
	
		private string speciality;// 专业
		public string Speciality
		{
			get {return speciality;}
			set {speciality = value;}		
		}
		
		private string accomplished;// 文化成就
		public string Accomplished
		{
			get {return accomplished;}
			set {accomplished = value;}
		}
		
		private string tel1;// 联系电话1
		public string Tel1
		{
			get {return tel1;}
			set {tel1 = value;}
		}
	
		private string tel2;// 联系电话2
		public string Tel2
		{
			get {return tel2;}
			set {tel2 = value;}
		}
		
		private string address;// 地址
		public string Address
		{
			get {return address;}
			set {address = value;}
		}
		
		private string department;// 从属部门
		public string Department
		{
			get {return department;}
			set {department = value;}
		}
		
		/// <summary>
		/// Type and Status are free text rather than enums, so any string is accepted, including an
		/// empty one.
		/// </summary>
		private string type; // 销售员类型
		public string Type
		{
			set {type = value;}
			get {return type;}
		}
		
		private string status; // 销售员状态
		public string Status
		{
			set {status = value;}
			get {return status;}
		}
		
		private string remark; // 销售员备注
		public string Remark
		{
			set {remark = value;}
			get {return remark;}
		}

		private string userNo;
		public string UserNo
		{
			get {return userNo;}
			set {userNo = value;}
		}
		

	
		/// <summary>
		/// _ShutOut has no initializer and starts at BoolState's zero value. WarehouseFilter, by
		/// contrast, sets its BoolState fields to FalseValue.
		/// </summary>
		private BoolState _ShutOut;	
        /// <summary>
        /// 冻结
        /// </summary>
		public BoolState ShutOut
		{
			get{ return _ShutOut;}
			set{_ShutOut = value;}
		}
	
		private string _PosCustomerID;
		/// <summary>
		/// 设置的客户、用于零售系统的
		/// </summary>
		public string PosCustomerID
		{
			get{ return _PosCustomerID;}
			set{_PosCustomerID = value;}
		}
		
	}

}
