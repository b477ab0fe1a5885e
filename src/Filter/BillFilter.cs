/*
 * Holds bill filter criteria as plain fields with no checks: input, bill and posting date ranges,
 * plus two posting flags.
 */
using System;

namespace LorsaTix.Filter
{
	/// <summary>
	/// 单据过滤器
	/// </summary>
	public class BillFilter
	{
		public BillFilter(){}

		#region //成员
		DateTime _BeginInputDate;
		DateTime _EndInputDate;
		/// <summary>
		/// Unset DateTime bounds stay at DateTime.MinValue, and nothing here checks that a Begin
		/// value precedes its End value.
		/// </summary>
		DateTime _BeginBillDate;
		DateTime _EndBillDate;
		DateTime _BeginPostedDate;
		DateTime _EndPostedDate;
		/// <summary>
		/// UnPosted and Posted are separate flags that both start false, and both can be true or
		/// false at the same time.
		/// </summary>
		bool _UnPosted;
		bool _Posted;
		#endregion

		#region //属性访问器
		public DateTime BeginInputDate
		{
			get{ return _BeginInputDate; }
			set{ _BeginInputDate=value;} 
		}
		
		public DateTime EndInputDate
		{
			get{ return _EndInputDate; }
			set{ _EndInputDate=value;} 
		}
		
		public DateTime BeginBillDate
		{
			get{ return _BeginBillDate; }
			set{ _BeginBillDate=value;} 
		}
		
		public DateTime EndBillDate
		{
			get{ return _EndBillDate; }
			set{ _EndBillDate=value;} 
		}
		
		public DateTime BeginPostedDate
		{
			get{ return _BeginPostedDate; }
			set{ _BeginPostedDate=value;} 
		}
		
		public DateTime EndPostedDate
		{
			get{ return _EndPostedDate; }
			set{ _EndPostedDate=value;} 
		}
		
		public bool UnPosted
		{
			get{ return _UnPosted; }
			set{ _UnPosted=value;} 
		}
		
		public bool Posted
		{
			get{ return _Posted; }
			set{ _Posted=value;} 
		}
		#endregion
	}
}
