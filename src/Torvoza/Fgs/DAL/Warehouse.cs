/*
 * Builds and runs a warehouse query from a condition table. A fixed SELECT gets a WHERE clause
 * that grows by one AND term for each recognised condition row, and agents also get a recursive
 * CTE placed ahead of the SELECT. The user number and the edit-right flag are read first, because
 * the loop over the rows needs them whatever order the rows arrive in. Values reach the server as
 * parameters collected in paraList; only the rights table name is written into the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Dorvitec.DB;
using LorsaTix;

namespace Torvoza.Fgs.DAL
{
    public static class Warehouse
    {
        /// <summary>
        /// 按条件查找仓库 (Warehouse_No, Warehouse_Na), as CustomerBusiness.Find finds customers. The condition's
        /// first table holds ID/Data rows: "__UserNo" keeps the warehouses the user has rights to in RightWare,
        /// or in RightWareEdit when "IsEditRight" is above 0 ('全部' grants them all); "IsAgent" = "1" keeps the
        /// warehouses of the user's channel and of the channels under it.
        /// </summary>
        public static DataSet Find(DataSet condition)
        {
            StringBuilder sbFrom = new StringBuilder();
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder mergeSql = new StringBuilder();
            sbFrom.AppendLine("SELECT a.Warehouse_No, a.Warehouse_Na FROM Warehouse a");
            string rightWareTable = "RightWare";
            string orderBy = " ORDER BY a.Warehouse_No ASC";
            List<IDataParameter> paraList = new List<IDataParameter>();

            DataAccess da = new DataAccess();
            if (condition != null)
            {
                string userNo = "";
                DataTable dt = condition.Tables[0];

                // These are read before the loop because the isagent case needs userNo and the
                // __userno case needs rightWareTable, even when those rows come later in the
                // table.
                DataRow[] userdr = dt.Select("ID = '__UserNo'");
                DataRow[] iseditrightdr = dt.Select("ID = 'IsEditRight'");
                if (userdr.Length > 0)
                {
                    userNo = userdr[0]["Data"].ToString();
                }
                if (iseditrightdr.Length > 0)
                {
                    // Convert.ToInt32 throws on Data that is not a whole number, such as an empty
                    // string; "0" or a negative value keeps RightWare.
                    if (Convert.ToInt32(iseditrightdr[0]["Data"].ToString()) > 0)
                    {
                        rightWareTable = "RightWareEdit";
                    }
                }

                // "1 = 1" lets every later term begin with AND. With a null condition no WHERE is
                // written, and every warehouse is returned in Warehouse_No order.
                sbWhere.AppendLine("WHERE 1 = 1");
                foreach (DataRow dr in dt.Rows)
                {
                    // ToLower lets the switch match IDs in any case; rows with any other ID add
                    // nothing to the query.
                    string fieldName = dr["ID"].ToString().ToLower();
                    object fieldValue = dr["Data"];
                    switch (fieldName)
                    {
                        case "__userno":
                            // The table name is written straight into the text, not passed as a
                            // parameter; the only values it can hold here are RightWare and
                            // RightWareEdit.
                            sbWhere.AppendFormat("        AND EXISTS (SELECT 1 FROM [{0}] WHERE (Warehouse_No = a.Warehouse_No OR Warehouse_No = '全部') AND UserNo = @UserNo)", rightWareTable);
                            sbWhere.AppendLine();
                            IDataParameter para = da.AddParameter("@UserNo", DataAccess.DataType.AnsiString);
                            para.Value = fieldValue.ToString();
                            paraList.Add(para);
                            break;
                        case "isagent":
                            if (fieldValue.ToString() == "1")
                            {
                                // When the channel comes back empty, no channel term is added, so
                                // IsAgent then narrows nothing.
                                string channel = RightBusiness.GetChannelByUserNo(userNo);
                                if (channel != "")
                                {
                                    // The CTE starts at the user's channel and keeps adding
                                    // customers whose ParentChannelID is a channel already found.
                                    // For example, channel C1 with child C2 and grandchild C3
                                    // yields C1, C2 and C3.
                                    mergeSql.AppendLine("With RootNodeCTE(Customer_id, ParentChannelID) ");
                                    mergeSql.AppendLine("As ");
                                    mergeSql.AppendLine("( ");
                                    mergeSql.AppendLine("SELECT Customer_id, ParentChannelID FROM Customer WHERE Customer_id = @ChannelID");
                                    mergeSql.AppendLine("UNION ALL");
                                    mergeSql.AppendLine("SELECT ct.Customer_id, ct.ParentChannelID FROM RootNodeCTE");
                                    mergeSql.AppendLine("     INNER JOIN Customer ct  ON RootNodeCTE.Customer_id = ct.ParentChannelID");
                                    mergeSql.AppendLine(") ");
                                    sbWhere.AppendLine("        AND a.ChannelID IN (SELECT Customer_ID FROM RootNodeCTE)");
                                    IDataParameter paraChannel = da.AddParameter("@ChannelID", DataAccess.DataType.AnsiString);
                                    paraChannel.Value = channel;
                                    paraList.Add(paraChannel);
                                }
                            }
                            break;
                    }
                }
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // The CTE text has to come first, since a WITH clause must open the statement that
            // uses it; mergeSql is empty unless the agent filter applied.
            cs.CommandText = mergeSql.ToString() + sbFrom.ToString() + sbWhere.ToString() + orderBy;
            cs.Parameters = paraList.ToArray();
            cs.CommandType = CommandType.Text;
            return da.ExecuteQueryDataSet(cs);
        }
    }
}
