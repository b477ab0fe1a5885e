/*
 * Carries one attendance record as plain properties: company code, date, shift, employee, on-duty
 * time and agreed off-duty time, with no checks between them.
 */
using System;

namespace LorsaTix.Base
{
	/// <summary>
	/// CheckWork 的摘要说明。
	/// </summary>
	public class CheckWork
	{

        #region 生成代码时产生的变量定义

		private string _Customer_ID;
		private System.DateTime _CheckWorkDate;
		private string _Class;
		private string _Employee;
		/// <summary>
		/// DateTime is a value type, so an unset time reads as DateTime.MinValue, not null; that
		/// cannot be told apart from a time really set to that value.
		/// </summary>
		private System.DateTime _OnDuty;
		private System.DateTime _OffDuty;

        #endregion

        #region 生成代码时产生的属性定义
        
        /// <summary>
        /// 公司代码
        /// </summary>
		public string Customer_ID
		{
			get{return _Customer_ID;}
			set{_Customer_ID=value;}
		}
        /// <summary>
        /// 考勤日期
        /// </summary>
		public System.DateTime CheckWorkDate
		{
			get{return _CheckWorkDate;}
			set{_CheckWorkDate=value;}
		}
        /// <summary>
        /// 班次
        /// </summary>
		public string Class
		{
			get{return _Class;}
			set{_Class=value;}
		}
        /// <summary>
        /// 员工
        /// </summary>
		public string Employee
		{
			get{return _Employee;}
			set{_Employee=value;}
		}
        /// <summary>
        /// 上班时间
        /// </summary>
		public System.DateTime OnDuty
		{
			get{return _OnDuty;}
			set{_OnDuty=value;}
		}
        /// <summary>
        /// 约定下班时间
        /// </summary>
		public System.DateTime OffDuty
		{
			get{return _OffDuty;}
			set{_OffDuty=value;}
		}
        #endregion
        /// <summary>
        /// Sets nothing, so every string property starts as null.
        /// </summary>
        public CheckWork()
		{
		}
	}
}
