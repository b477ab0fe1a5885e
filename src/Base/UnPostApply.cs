/*
 * Carries one request to cancel the posting of a bill as plain properties: who asked and when, the
 * bill type and number, who cancelled it and when, and the table, key column and date column where
 * the bill lives. The Obsolete attribute steers callers toward a type of the same name in another
 * assembly. No property checks its value or another property.
 */
using System;

namespace LorsaTix.Base
{
	/// <summary>
	/// 取消记账申请单
	/// </summary>
    [System.Obsolete("请使用Torvoza.Fgs.DAL.UnPostApply.dll中的UnPostApply")]
	public class UnPostApply
	{

        #region 生成代码时产生的变量定义

		private string _UnPostApplyID;
		private string _UnPostApplyUser;
		/// <summary>
		/// Reads as DateTime.MinValue until set, since DateTime cannot be null.
		/// </summary>
		private System.DateTime _UnPostApplyDate;
		private string _BillType;
		private string _BillNo;
		private string _Remark;
		private string _UnPostedUser;
		/// <summary>
		/// Independent of UnPostApplyDate; nothing here requires the cancel date to come after the
		/// request date.
		/// </summary>
		private System.DateTime _UnPostedDate;
		/// <summary>
		/// This and the next two hold the names of a table and its columns, not row values, so a
		/// caller can point at the bill's row in whatever table it sits in.
		/// </summary>
		private string _TableName;
		private string _IDName;
		private string _TableDate;

        #endregion

        #region 生成代码时产生的属性定义
        
        /// <summary>
        /// 申请单号
        /// </summary>
		public string UnPostApplyID
		{
			get{return _UnPostApplyID;}
			set{_UnPostApplyID=value;}
		}
        /// <summary>
        /// 申请人
        /// </summary>
		public string UnPostApplyUser
		{
			get{return _UnPostApplyUser;}
			set{_UnPostApplyUser=value;}
		}
        /// <summary>
        /// 申请日期
        /// </summary>
		public System.DateTime UnPostApplyDate
		{
			get{return _UnPostApplyDate;}
			set{_UnPostApplyDate=value;}
		}
        /// <summary>
        /// 待取消记账单据类型
        /// </summary>
		public string BillType
		{
			get{return _BillType;}
			set{_BillType=value;}
		}
        /// <summary>
        /// 待取消记账单据号
        /// </summary>
		public string BillNo
		{
			get{return _BillNo;}
			set{_BillNo=value;}
		}
        /// <summary>
        /// 备注
        /// </summary>
		public string Remark
		{
			get{return _Remark;}
			set{_Remark=value;}
		}
        /// <summary>
        /// 取消记账人
        /// </summary>
		public string UnPostedUser
		{
			get{return _UnPostedUser;}
			set{_UnPostedUser=value;}
		}
        /// <summary>
        /// 取消记账日期
        /// </summary>
		public System.DateTime UnPostedDate
		{
			get{return _UnPostedDate;}
			set{_UnPostedDate=value;}
		}
        /// <summary>
        /// 所在表的表名
        /// </summary>
		public string TableName
		{
			get{return _TableName;}
			set{_TableName=value;}
		}
        /// <summary>
        /// 所在表的主键名
        /// </summary>
		public string IDName
		{
			get{return _IDName;}
			set{_IDName=value;}
		}
        /// <summary>
        /// 所在表的单据日期名
        /// </summary>
		public string TableDate
		{
			get{return _TableDate;}
			set{_TableDate=value;}
		}

        #endregion
		/// <summary>
		/// Sets nothing, so every string starts as null and both dates read as DateTime.MinValue.
		/// </summary>
		public UnPostApply()
		{

		}
	}
}
