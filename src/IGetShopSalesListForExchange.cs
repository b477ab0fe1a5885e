/*
 * Declares one method that returns shop-sales data as a DataSet, selected by ids, a date, two
 * flags and a dictionary of extra arguments.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace LorsaTix
{
    /// <summary>
    /// IGetShopSalesListForExchange 的摘要说明。
    /// </summary>
    public interface IGetShopSalesListForExchange
    {
        DataSet GetShopSalesListForExchange(string customer_ID, string checkID, DateTime date, bool isExchange, bool useVipSystem, string manualID, string marketCheckID, Dictionary<string,object> args);
    }
}
