/*
 * Reads, searches and writes customer master records and their child tables in a SQL Server
 * database, mostly through the DataAccess helper. Reads come back in one of two forms: raw
 * DataSets whose table order is fixed by the order of the SELECTs, or Customer objects filled
 * field by field from each row. Many queries first ask GenericBusiness whether a table or column
 * exists, so the same code runs on schemas with or without ParentChannelID, OrganizationID,
 * CustomerGroup or UpdateTimeStamp. SaveCustomerDataSet reads its input tables by the same
 * positions that GetCustomerDataSet assigns. Per-user visibility comes from RightCust or
 * RightCustEdit rows, where a row holding '全部' matches every customer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Collections;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.SqlClient;
using Dorvitec.DB;
using Dorvitec.Io;
using LorsaTix.Base;
using LorsaTix.Filter;
using Torvoza.Core;
namespace LorsaTix
{
    /// <summary>
    /// The class has no fields. Each method creates its own DataAccess (or Enterprise Library
    /// Database) and its own command objects, so no state carries over between calls. Static and
    /// instance methods therefore do not depend on one another's side effects, except ParseFilter,
    /// which calls the static Find.
    /// </summary>
    public class CustomerBusiness
    {
        /// <summary>
        /// 删除客户档案
        /// </summary>
        /// <param name="customerId">客户编号</param>
        public void RemoveCustomer(string customerId)
        {
            // Deletes the Customer row and the rows in ten child tables that share the same
            // Customer_Id. All eleven statements go to the server as one text batch that uses the
            // single @customerId parameter. The batch text contains no BEGIN TRAN of its own. An
            // id with no rows makes every DELETE affect nothing and raises no error.
            StringBuilder sbCommand = new StringBuilder();

            sbCommand.AppendLine("DELETE FROM Customer WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("DELETE FROM CustomerAddress WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("DELETE FROM CustomerMachine WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("DELETE FROM CustomerBrandDiscount WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("DELETE FROM RGAdjustByBand WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("DELETE FROM CustomerBrandMarketPlaceDiscount WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("DELETE FROM CustomerAccounts WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("DELETE FROM CustomerFreightCorp WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("DELETE FROM CustomerMovingSetting WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("DELETE FROM CustBrand WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("DELETE FROM OffSeasonSetting WHERE Customer_Id = @customerId");

            // One parameter object serves all eleven statements because each one refers to
            // @customerId. It is typed AnsiString, as customer ids are everywhere in this class.
            DataAccess dao = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[]{
                dao.AddParameter("@customerId", DataAccess.DataType.AnsiString)
            };
            parameters[0].Value = customerId;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sbCommand.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = parameters;

            dao.ExecuteNonQuery(cs);
        }

        /// <summary>
        /// 根据客户ID获取客户档案数据集
        /// </summary>
        /// <param name="customerId">客户ID</param>
        /// <returns>返回客户档案数据集</returns>
        public DataSet GetCustomerDataSet(string customerId)
        {
            // Builds one batch of SELECTs whose result sets arrive in statement order. The
            // renaming block below depends on that order, and SaveCustomerDataSet reads its input
            // by the same positions. A new SELECT therefore belongs after the optional
            // CustomerGroup query; inserting it anywhere else shifts every later index.
            StringBuilder sbCommand = new StringBuilder();
            // Checked once and reused for both the extra SELECT and the extra table name, so the
            // two stay in step. If they disagreed, Tables[11] would either be missing when renamed
            // or be left with its default name.
            bool isHasCustomerGroup = GenericBusiness.ExistsTable("CustomerGroup");
                         
            sbCommand.AppendLine("SELECT a.*,RO.Organization");
            // The ParentAbbrev column and the self-join aliased b are added under the same column
            // check. If only one of them were added, the SQL would either refer to an undefined
            // alias b or carry a join whose columns are never selected.
            if (GenericBusiness.IsExistsTableColumn("Customer", "ParentChannelID"))
            {
                sbCommand.AppendLine("     ,b.Abbrev AS ParentAbbrev");
            }
            // The second self-join, aliased ac, supplies the abbreviation of the customer named in
            // AccountCustomer_ID. Because it is a LEFT JOIN, a missing or NULL AccountCustomer_ID
            // gives NULL in AccountCustomerAbbrev and does not drop the customer row.
            sbCommand.AppendLine(",ac.Abbrev AccountCustomerAbbrev");
            sbCommand.AppendLine("FROM Customer a");
            // The LEFT JOIN keeps the customer even when OrganizationID is NULL or matches no
            // RightOrganization row; Organization is then NULL.
            sbCommand.AppendLine("LEFT JOIN RightOrganization RO ON a.OrganizationID = RO.ID");
            if (GenericBusiness.IsExistsTableColumn("Customer", "ParentChannelID"))
            {
                sbCommand.AppendLine("         LEFT JOIN Customer b ON a.ParentChannelID = b.Customer_ID");
            }
            sbCommand.AppendLine("LEFT JOIN Customer ac ON a.AccountCustomer_ID=ac.Customer_ID");
            sbCommand.AppendLine("WHERE a.Customer_Id = @customerId");
            sbCommand.AppendLine("SELECT * FROM CustomerAddress WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("SELECT * FROM CustomerMachine WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("SELECT * FROM CustomerBrandDiscount WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("SELECT * FROM RGAdjustByBand WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("SELECT * FROM CustomerBrandMarketPlaceDiscount WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("SELECT * FROM CustomerAccounts WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("SELECT * FROM CustomerFreightCorp WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("SELECT * FROM CustomerMovingSetting WHERE Customer_Id = @customerId");
            sbCommand.AppendLine("SELECT * FROM CustBrand WHERE Customer_Id=@customerId");
            sbCommand.AppendLine("SELECT * FROM OffSeasonSetting WHERE Customer_Id=@customerId");
            // Appended last so that CustomerGroup, when the table exists, is always result set 11,
            // after the fixed eleven sets 0 to 10.
            if (isHasCustomerGroup) sbCommand.AppendLine("SELECT * FROM CustomerGroup WHERE Customer_Id=@customerId");
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[]{
                dataAccess.AddParameter("@customerId", DataAccess.DataType.AnsiString)
            };
            parameters[0].Value = customerId;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sbCommand.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = parameters;

            // A null DataSet from ExecuteQueryDataSet is returned to the caller as null. Otherwise
            // the batch yields 11 tables, or 12 when CustomerGroup exists, and each table is
            // renamed to its source table name by position.
            DataSet ds = dataAccess.ExecuteQueryDataSet(cs);
            if (ds == null) return null;

            ds.Tables[0].TableName = "Customer";
            ds.Tables[1].TableName = "CustomerAddress";
            ds.Tables[2].TableName = "CustomerMachine";
            ds.Tables[3].TableName = "CustomerBrandDiscount";
            ds.Tables[4].TableName = "RGAdjustByBand";
            ds.Tables[5].TableName = "CustomerBrandMarketPlaceDiscount";
            ds.Tables[6].TableName = "CustomerAccounts";
            ds.Tables[7].TableName = "CustomerFreightCorp";
            ds.Tables[8].TableName = "CustomerMovingSetting";
            ds.Tables[9].TableName = "CustBrand";
            ds.Tables[10].TableName = "OffSeasonSetting";
            // Index 11 exists only when the CustomerGroup SELECT was appended, which is decided by
            // the same flag.
            if (isHasCustomerGroup) ds.Tables[11].TableName = "CustomerGroup";
            return ds;
        }
        /// <summary>
        /// 根据ID获取客户档案数据集
        /// </summary>
        /// <param name="customerID">客户ID</param>
        /// <returns>返回客户档案数据集</returns>
        public static DataSet GetCustomerInfoByID(string customerID)
       {
           // Returns a one-table DataSet named Customer that always has five columns: Customer_ID,
           // Abbrev, Customer_Na, Level and ParentChannelID. On a schema without the
           // ParentChannelID column, that column is still returned, holding an empty string.
           StringBuilder sbCommand = new StringBuilder();
           sbCommand.AppendLine("SELECT Customer_ID, Abbrev, Customer_Na, Level");
           if (GenericBusiness.IsExistsTableColumn("Customer", "ParentChannelID"))
           {
               sbCommand.AppendLine("     , ParentChannelID");
           }
           else
           {
               // The constant placeholder keeps the result shape identical across schemas, so
               // readers of ParentChannelID need no column check.
               sbCommand.AppendLine("     ,'' AS ParentChannelID");
           }

           sbCommand.AppendLine("FROM Customer");
           sbCommand.AppendLine("WHERE Customer_ID = @Customer_ID");

           DataAccess dao = new DataAccess();
           IDataParameter[] parameters = new IDataParameter[]{
                dao.AddParameter("@Customer_ID", DataAccess.DataType.AnsiString)
           };
           parameters[0].Value = customerID;

           DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
           cs.CommandText = sbCommand.ToString();
           cs.CommandType = CommandType.Text;
           cs.Parameters = parameters;

           DataSet ds = dao.ExecuteQueryDataSet(cs);
           ds.Tables[0].TableName = "Customer";
           return ds;
        }

        /// <summary>
        /// Lists the customers that are not shut out and that the user may see through a RightCust
        /// row naming the customer or holding '全部'. When the Right table has a ChannelID column and
        /// the user has a non-empty channel, the list is narrowed further. It keeps only the
        /// channel's own customer and every descendant reachable through ParentChannelID.
        /// </summary>
        [Obsolete("请使用Torvoza.Fgs.DAL.Common.dll中的Customer.GetCustomerInfoByUserNoWithChannel")]
        public static DataSet GetCustomerInfoByUserNoWithChannel(string userNo)
        {
            StringBuilder sbCommand = new StringBuilder();
            StringBuilder sbChannelParentCommand = new StringBuilder();
            // Stays empty when Right has no ChannelID column. An empty value selects the plain
            // branch below, which uses only @UserNo.
            string channelByUserNo = "";
            DataAccess dao = new DataAccess();

            if (GenericBusiness.IsExistsTableColumn("Right", "ChannelID"))
            {
                // Looked up only when the column exists; an empty result also means the plain
                // branch is used.
                channelByUserNo = RightBusiness.GetChannelByUserNo(userNo);
            }

            sbCommand.AppendLine("SELECT Customer_ID, Abbrev, Customer_Na");
            sbCommand.AppendLine("FROM Customer a");
            // ISNULL(a.ShutOut,0)=0 treats a NULL ShutOut as open, so such customers are listed.
            sbCommand.AppendLine("WHERE ISNULL(a.ShutOut,0)=0 AND EXISTS (SELECT 1 FROM RightCust WHERE (Customer_ID = a.Customer_ID OR Customer_ID = '全部') ");
            sbCommand.AppendLine("                                             AND UserNo = @UserNo)");

            IDataParameter[] parameters;
            // In the no-channel case the CTE builder stays empty and adds nothing to the final
            // text; only @UserNo is bound.
            if (channelByUserNo == "")
            {
                parameters = new IDataParameter[]{
                    dao.AddParameter("@UserNo", DataAccess.DataType.AnsiString)
                };
                parameters[0].Value = userNo;
            }
            else
            {
                // The recursive CTE walks down the channel tree. The anchor row is the channel's
                // own customer, and each recursive step adds customers whose ParentChannelID
                // equals a Customer_id already found. Example: channel C1 with children C2 and C3,
                // where C2 has child C4, yields C1, C2, C3 and C4, so the channel itself is
                // included.
                sbChannelParentCommand.AppendLine("Declare @Customer_id VARCHAR(10) ");
                // SQL Server requires the statement before WITH to end with a semicolon. That is
                // why this SET line carries one, since the CTE follows directly.
                sbChannelParentCommand.AppendLine("Set @Customer_id = @ChannelID;");
                sbChannelParentCommand.AppendLine("With RootNodeCTE(Customer_id, ParentChannelID) ");

                sbChannelParentCommand.AppendLine("As ");
                sbChannelParentCommand.AppendLine("( ");
                sbChannelParentCommand.AppendLine("SELECT Customer_id, ParentChannelID FROM Customer WHERE Customer_id = @Customer_id");
                sbChannelParentCommand.AppendLine("UNION ALL");
                sbChannelParentCommand.AppendLine("SELECT ct.Customer_id, ct.ParentChannelID FROM RootNodeCTE");
                sbChannelParentCommand.AppendLine("     INNER JOIN Customer ct  ON RootNodeCTE.Customer_id = ct.ParentChannelID");
                sbChannelParentCommand.AppendLine(") ");

                // This EXISTS refers to RootNodeCTE. It compiles only because the CTE text is
                // placed ahead of the SELECT when the two builders are concatenated below.
                sbCommand.AppendLine("      AND EXISTS (SELECT 1 FROM RootNodeCTE WHERE Customer_ID = a.Customer_ID)");
                parameters = new IDataParameter[]{
                    dao.AddParameter("@UserNo", DataAccess.DataType.AnsiString),
                    dao.AddParameter("@channelID", DataAccess.DataType.AnsiString)
                };
                parameters[0].Value = userNo;
                // Both values are bound in this branch: the CTE prefix refers to the channel id
                // and the SELECT refers to the user number.
                parameters[1].Value = channelByUserNo;
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // The order matters: the CTE prefix comes first, followed by the SELECT that uses it.
            // In the no-channel branch the prefix is an empty string.
            cs.CommandText = sbChannelParentCommand.ToString() + sbCommand.ToString();
            cs.CommandType = System.Data.CommandType.Text;
            cs.Parameters = parameters;

            DataSet dsCustomer = dao.ExecuteQueryDataSet(cs);
            dsCustomer.Tables[0].TableName = "Customer";
            return dsCustomer;
        }

        /// <summary>
        /// 按条件查找客户
        /// </summary>
        /// <param name="dsFindCondition">查找条件数据集</param>
        /// <returns>返回客户数据集</returns>
        public static DataSet Find(DataSet dsFindCondition)
        {
            // Searches customers using a condition DataSet whose first table holds ID/Data rows.
            // Each recognised ID adds one WHERE clause and usually a parameter, and unrecognised
            // IDs are ignored. A null condition DataSet returns every customer ordered by
            // Customer_ID. The final text is the CTE prefix, then the SELECT/FROM, then the WHERE,
            // then ORDER BY.
            bool isExistOrganizationID = GenericBusiness.IsExistsTableColumn("Customer", "OrganizationID");
            StringBuilder sbFrom = new StringBuilder();
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder mergeSql = new StringBuilder();
            // When OrganizationID exists, the select list gains OrganizationID and Organization,
            // and a LEFT JOIN to RightOrganization is added under the alias RO. Otherwise both
            // placeholders are empty strings, giving "SELECT a.Customer_ID, a.Abbrev,
            // a.Customer_Na  FROM Customer a ".
            sbFrom.AppendLine(string.Format("SELECT a.Customer_ID, a.Abbrev, a.Customer_Na {0} FROM Customer a {1}", (isExistOrganizationID ? ",a.OrganizationID,RO.Organization" : ""), (isExistOrganizationID ? " LEFT JOIN RightOrganization RO ON RO.ID = a.OrganizationID" : "")));
            // The permission table name, switched below to rightCustEdit when IsEditRight is a
            // positive integer. It is spliced into the SQL text because table names cannot be
            // passed as parameters.
            string rightCustTable = "rightCust";
            string orderBy = " ORDER BY a.Customer_ID ASC";
            List<IDataParameter> paraList = new List<IDataParameter>();

            DataAccess da = new DataAccess();
            // Set before any command runs and cleared in the finally block together with Close. As
            // a result, the temp-table load after the loop and the search itself go through this
            // one DataAccess instance.
            da.ManualConnection = true;
            if (dsFindCondition != null)
            {
                string userNo = "";
                // Only the first table of the condition DataSet is read. Its rows need an ID
                // column and a Data column, and each row is one condition.
                DataTable dt = dsFindCondition.Tables[0];

                 // 生成临时表,维护全局权限
                DataRow[] userdr = dt.Select("ID = '__UserNo'");
                // These control rows are read before the main loop, so their effect does not
                // depend on row order. userNo is already known when an IsAgent row comes first,
                // and the organisation id is already known when __UserNo is processed.
                DataRow[] iseditrightdr = dt.Select("ID = 'IsEditRight'");
                if (userdr.Length > 0)
                {
                    // Only the first __UserNo row feeds the channel lookups of IsAgent and
                    // OnlyChildren. The loop still handles every __UserNo row it meets.
                    userNo = userdr[0]["Data"].ToString();
                }
                bool not_check_right = false;
                DataRow[] not_check_rightdr = dt.Select("ID = 'NotCheckRight'");
                if (not_check_rightdr.Length > 0)
                {
                    // Only the exact text "1" disables the permission clause. Any other value,
                    // "true" included, leaves the clause in place.
                    not_check_right = (not_check_rightdr[0]["Data"].ToString() == "1");
                }
                if (iseditrightdr.Length > 0)
                {
                    // Convert.ToInt32 throws on text that is not an integer, such as "true". A
                    // value above zero selects the edit-permission table; zero or a negative value
                    // keeps rightCust.
                    if (Convert.ToInt32(iseditrightdr[0]["Data"].ToString()) > 0)
                    {
                        rightCustTable = "rightCustEdit";
                    }
                }
                string organizationId = string.Empty;
                bool isFindByOrgId = false;
                // DataTable.Select compares using the table's CaseSensitive setting, which is
                // false by default, so a row whose ID is 'OrganizationID' also matches here.
                DataRow[] organizationIdDr = dt.Select("ID = 'organizationid'");
                if (organizationIdDr.Length > 0)
                {
                    isFindByOrgId = true;
                    // Taken from the first organizationid row. The row's presence alone switches
                    // __UserNo to the organisation-aware clause, even when its value is empty.
                    organizationId = organizationIdDr[0]["Data"].ToString();
                }
                bool isTmpTable = false;
                // A name is drawn up front even when no multi-value key appears. The table itself
                // is created only when isTmpTable becomes true.
                string tmpTableName = DatabaseService.NewTempTableName();
                // Records each ID already handled, so that a repeated multi-value key adds its
                // EXISTS clause only once.
                List<string> listFieldName = new List<string>(); 
                // Every later clause begins with AND, so this always-true seed keeps the WHERE
                // valid whatever follows, including when nothing does.
                sbWhere.AppendLine("WHERE 1 = 1");
                foreach (DataRow dr in dt.Rows)
                {
                    // IDs are lower-cased before the switch, so 'Customer_ID', 'CUSTOMER_ID' and
                    // 'customer_id' all reach the same case. DataRow lookup by column name falls
                    // back to a case-insensitive match, so a column named Data is found under
                    // "DATA".
                    string fieldName = dr["ID"].ToString().ToLower();
                    object fieldValue = dr["DATA"];
                    switch (fieldName)
                    {
                        case "__userno":
                            // A permission clause is added only when a __UserNo row is present and
                            // NotCheckRight is not "1". Without a __UserNo row, no permission test
                            // is applied at all.
                            if (!not_check_right)
                            {
                                //添加组织条件
                                if (isFindByOrgId)
                                {
                                    // With an organisation id, visibility is the union of four
                                    // sources: customers named for the user, every customer when
                                    // the user has a '全部' row, customers in any organisation
                                    // linked to the user in [Right], and customers of the
                                    // requested organisation. The last source compares
                                    // OrganizationID cast to VARCHAR(72) with the parameter text.
                                    sbWhere.AppendLine(" AND EXISTS(SELECT 1 FROM ");
                                    sbWhere.AppendLine("    (SELECT A.Customer_ID FROM " + rightCustTable + " A ");
                                    sbWhere.AppendLine("     WHERE A.UserNo = @UserNo");
                                    sbWhere.AppendLine("     AND A.Customer_ID <> '全部'");
                                    sbWhere.AppendLine("     UNION ");
                                    // This branch is a cross join filtered only on B. When the
                                    // user's '全部' row exists, it returns every customer, and UNION
                                    // removes the duplicates that result.
                                    sbWhere.AppendLine("     SELECT A.Customer_ID FROM Customer A," + rightCustTable + " B ");
                                    sbWhere.AppendLine("     WHERE B.Customer_ID = '全部' ");
                                    sbWhere.AppendLine("     AND B.UserNo = @UserNo");
                                    sbWhere.AppendLine("     UNION ");
                                    sbWhere.AppendLine("     SELECT S.Customer_ID FROM Customer S ");
                                    sbWhere.AppendLine("     WHERE EXISTS(SELECT 1 FROM [Right] R WHERE S.OrganizationID = R.OrganizationID AND R.UserNo = @UserNo)");                                   
                                    sbWhere.AppendLine("     UNION ");
                                    sbWhere.AppendLine("     SELECT A.Customer_ID FROM Customer A ");
                                    sbWhere.AppendLine("     WHERE CAST(A.OrganizationID AS VARCHAR(72)) = @OrganizationID");
                                    sbWhere.AppendLine("     ) AS Z ");
                                    sbWhere.AppendLine("     WHERE a.Customer_ID = Z.Customer_ID)");
                                    sbWhere.AppendLine();
                                    // @OrganizationID is created only on this branch, the only one
                                    // whose SQL refers to it.
                                    IDataParameter paraOrganizationId = da.AddParameter("@OrganizationID", DataAccess.DataType.AnsiString);
                                    paraOrganizationId.Value = organizationId;
                                    paraList.Add(paraOrganizationId);
                                }
                                else
                                {
                                    // Without an organisation id a single EXISTS is enough: some
                                    // permission row for the user either names this customer or
                                    // holds '全部'.
                                    sbWhere.AppendFormat("        AND EXISTS (SELECT 1 FROM [{0}]  WHERE (Customer_ID = a.Customer_ID OR Customer_ID = '全部') AND UserNo = @UserNo)", rightCustTable);
                                    sbWhere.AppendLine();
                                }
                                // @UserNo is added after either branch because both branches refer
                                // to it. It takes the value of the row being processed.
                                IDataParameter para = da.AddParameter("@UserNo", DataAccess.DataType.AnsiString);
                                para.Value = fieldValue.ToString();
                                paraList.Add(para);
                            }
                            break;
                        case "isagent":
                            // The agent filter needs the user's channel. When RightBusiness
                            // returns an empty channel, no clause and no parameter are added, and
                            // the result is not narrowed.
                            if (fieldValue.ToString() == "1")
                            {
                                // Uses the userNo read before the loop, not this row's Data, which
                                // is just the "1" flag.
                                string channel = RightBusiness.GetChannelByUserNo(userNo);
                                if (channel != "")
                                {
                                    // The CTE goes into mergeSql, which the final text places
                                    // ahead of the SELECT, because WITH has to open the statement.
                                    // The CTE yields the channel's own customer plus every
                                    // descendant through ParentChannelID.
                                    mergeSql.AppendLine("With RootNodeCTE(Customer_id, ParentChannelID) ");
                                    mergeSql.AppendLine("As ");
                                    mergeSql.AppendLine("( ");
                                    mergeSql.AppendLine("SELECT Customer_id, ParentChannelID FROM Customer WHERE Customer_id = @ChannelID");
                                    mergeSql.AppendLine("UNION ALL");
                                    mergeSql.AppendLine("SELECT ct.Customer_id, ct.ParentChannelID FROM RootNodeCTE");
                                    mergeSql.AppendLine("     INNER JOIN Customer ct  ON RootNodeCTE.Customer_id = ct.ParentChannelID");
                                    mergeSql.AppendLine(") ");
                                    // Keeps only customers inside the channel's subtree, the
                                    // channel customer included.
                                    sbWhere.AppendLine("        AND ISNULL(a.Customer_ID,'') IN (SELECT Customer_ID FROM RootNodeCTE)");
                                    IDataParameter para = da.AddParameter("@ChannelID", DataAccess.DataType.AnsiString);
                                    para.Value = channel;
                                    paraList.Add(para);
                                }
                            }
                            break;
                        case "onlychildren":
                            if (fieldValue.ToString() == "1")
                            {
                                string channel = RightBusiness.GetChannelByUserNo(userNo);
                                if (channel != "")
                                {
                                    // This is the same tree walk under a second CTE name and a
                                    // second parameter, so its names do not clash with the IsAgent
                                    // ones.
                                    mergeSql.AppendLine("With RootNodeCTE2(Customer_id, ParentChannelID) ");
                                    mergeSql.AppendLine("As ");
                                    mergeSql.AppendLine("( ");
                                    mergeSql.AppendLine("SELECT Customer_id, ParentChannelID FROM Customer WHERE Customer_id = @ChannelID2");
                                    mergeSql.AppendLine("UNION ALL");
                                    mergeSql.AppendLine("SELECT ct.Customer_id, ct.ParentChannelID FROM RootNodeCTE2");
                                    mergeSql.AppendLine("     INNER JOIN Customer ct  ON RootNodeCTE2.Customer_id = ct.ParentChannelID");
                                    mergeSql.AppendLine(") ");
                                    // Unlike IsAgent, this excludes the channel's own customer and
                                    // leaves only its descendants. Example: for the tree C1→C2→C4
                                    // with channel C1, the result is C2 and C4.
                                    sbWhere.AppendLine("        AND a.Customer_ID<>@ChannelID2 AND a.Customer_ID IN (SELECT Customer_ID FROM RootNodeCTE2)");
                                    IDataParameter para = da.AddParameter("@ChannelID2", DataAccess.DataType.AnsiString);
                                    para.Value = channel;
                                    paraList.Add(para);
                                }
                            }
                            break;
                        case "customer_id":
                            // A substring match: the value is wrapped in % on both sides, so 'A1'
                            // becomes '%A1%' and matches 'XA12'. Any % or _ in the input keeps its
                            // LIKE wildcard meaning.
                            sbWhere.AppendLine("        AND a.Customer_ID LIKE @Customer_ID");
                            IDataParameter para1 = da.AddParameter("@Customer_ID", DataAccess.DataType.AnsiString);
                            para1.Value = "%" + fieldValue + "%";
                            paraList.Add(para1);
                            break;
                        case "abbrev":
                            sbWhere.AppendLine(" AND a.Abbrev LIKE @Abbrev");
                            IDataParameter para2 = da.AddParameter("@Abbrev", DataAccess.DataType.AnsiString);
                            para2.Value = "%" + fieldValue + "%";
                            paraList.Add(para2);
                            break;
                        case "customer_na":
                            sbWhere.AppendLine(" AND a.Customer_Na LIKE @Customer_Na");
                            IDataParameter para3 = da.AddParameter("@Customer_Na", DataAccess.DataType.AnsiString);
                            para3.Value = "%" + fieldValue + "%";
                            paraList.Add(para3);
                            break;
                        case "parentchannelid":
                            // An exact match on ParentChannelID, unlike the LIKE cases around it.
                            sbWhere.AppendLine(" AND a.ParentChannelID = @ParentChannelID");
                            IDataParameter para4 = da.AddParameter("@ParentChannelID", DataAccess.DataType.AnsiString);
                            para4.Value = fieldValue.ToString();
                            paraList.Add(para4);
                            break;
                        case "address":
                            sbWhere.AppendLine(" AND a.Address LIKE @Address");
                            IDataParameter para5 = da.AddParameter("@Address", DataAccess.DataType.AnsiString);
                            para5.Value = "%" + fieldValue + "%";
                            paraList.Add(para5);
                            break;
                        case "tel1":
                            sbWhere.AppendLine(" AND a.Tel1 LIKE @Tel1");
                            IDataParameter para6 = da.AddParameter("@Tel1", DataAccess.DataType.AnsiString);
                            para6.Value = "%" + fieldValue + "%";
                            paraList.Add(para6);
                            break;
                        case "tel2":
                            sbWhere.AppendLine(" AND a.Tel2 LIKE @Tel2");
                            IDataParameter para7 = da.AddParameter("@Tel2", DataAccess.DataType.AnsiString);
                            para7.Value = "%" + fieldValue + "%";
                            paraList.Add(para7);
                            break;
                        case "region":
                            sbWhere.AppendLine(" AND a.Region LIKE @Region");
                            IDataParameter para8 = da.AddParameter("@Region", DataAccess.DataType.AnsiString);
                            para8.Value = "%" + fieldValue + "%";
                            paraList.Add(para8);
                            break;
                        case "group":
                            // [Group] is bracketed because GROUP is a reserved word in T-SQL.
                            sbWhere.AppendLine(" AND a.[Group] LIKE @Group");
                            IDataParameter para9 = da.AddParameter("@Group", DataAccess.DataType.AnsiString);
                            para9.Value = "%" + fieldValue + "%";
                            paraList.Add(para9);
                            break;
                        case "mathod":
                            // Builds a literal IN list rather than parameters because the number
                            // of values varies, doubling any single quote in each item. Example:
                            // "A,B" gives ", 'A', 'B'"; removing the first character leaves " 'A',
                            // 'B'".
                            string mathod = "";
                            string[] methodArray = fieldValue.ToString().Split(',');//按逗号分割
                            // Split returns at least one element even for empty input. An empty
                            // value therefore produces IN (''), which matches only an empty
                            // Mathod.
                            if (methodArray.Length > 0)
                            {
                                foreach (string item in methodArray)
                                {
                                    // Items are not trimmed, so "A, B" looks for " B" with its
                                    // leading space.
                                    mathod += ", '" + item.Replace("'", "''") + "'";
                                }
                                if (mathod.Length > 0)
                                {
                                    mathod = mathod.Remove(0, 1);
                                }
                                sbWhere.AppendFormat(" AND a.Mathod IN ({0})", mathod);
                                sbWhere.AppendLine();
                            }
                            break;
                        case "shutout":
                            // ISNULL makes a NULL ShutOut compare as 0. The Data value is bound as
                            // given to an Integer parameter, so it must convert to a number.
                            sbWhere.AppendLine(" AND ISNULL(a.[ShutOut],0) = @ShutOut");
                            IDataParameter para10 = da.AddParameter("@ShutOut", DataAccess.DataType.Integer);
                            para10.Value = fieldValue;
                            paraList.Add(para10);
                            break;
                        case "accountcustomerflag":
                            // An exact integer comparison with no ISNULL, so a NULL
                            // AccountCustomerFlag never matches, whatever the parameter value.
                            sbWhere.AppendLine(" AND a.[AccountCustomerFlag] = @AccountCustomerFlag");
                            IDataParameter paraAccountCustomerFlag = da.AddParameter("@AccountCustomerFlag", DataAccess.DataType.Integer);
                            paraAccountCustomerFlag.Value = fieldValue;
                            paraList.Add(paraAccountCustomerFlag);
                            break;
                        case "accountcustomer_id":
                            sbWhere.AppendLine(" AND a.[AccountCustomer_ID] LIKE @AccountCustomer_ID");
                            IDataParameter paraAccountCustomer_ID = da.AddParameter("@AccountCustomer_ID", DataAccess.DataType.AnsiString);
                            paraAccountCustomer_ID.Value = "%" + fieldValue + "%";
                            paraList.Add(paraAccountCustomer_ID);
                            break;
                         case "company_id":
                            sbWhere.AppendLine(" AND a.[Company_ID] LIKE @Company_ID");
                            IDataParameter para_Company_ID = da.AddParameter("@Company_ID", DataAccess.DataType.AnsiString);
                            para_Company_ID.Value = "%" + fieldValue + "%";
                            paraList.Add(para_Company_ID);
                            break;
                        case "propertylevel":
                            sbWhere.AppendLine(" AND a.[PropertyLevel] LIKE @PropertyLevel");
                            IDataParameter para_PropertyLevel = da.AddParameter("@PropertyLevel", DataAccess.DataType.AnsiString);
                            para_PropertyLevel.Value = "%" + fieldValue + "%";
                            paraList.Add(para_PropertyLevel);
                            break;
                        case "saleman":
                            sbWhere.AppendLine(" AND a.[SaleMan] LIKE @SaleMan");
                            IDataParameter para_SaleMan = da.AddParameter("@SaleMan", DataAccess.DataType.AnsiString);
                            para_SaleMan.Value = "%" + fieldValue + "%";
                            paraList.Add(para_SaleMan);
                            break;
                        case "keyman":
                            sbWhere.AppendLine(" AND a.[KeyMan] LIKE @KeyMan");
                            IDataParameter para_KeyMan = da.AddParameter("@KeyMan", DataAccess.DataType.AnsiString);
                            para_KeyMan.Value = "%" + fieldValue + "%";
                            paraList.Add(para_KeyMan);
                            break;
                        case "sort":
                            sbWhere.AppendLine(" AND a.[Sort] LIKE @Sort");
                            IDataParameter para_Sort = da.AddParameter("@Sort", DataAccess.DataType.AnsiString);
                            para_Sort.Value = "%" + fieldValue + "%";
                            paraList.Add(para_Sort);
                            break;
                        case "dealinpattern":
                            sbWhere.AppendLine(" AND a.[DealInPattern] LIKE @DealInPattern");
                            IDataParameter para_DealInPattern = da.AddParameter("@DealInPattern", DataAccess.DataType.AnsiString);
                            para_DealInPattern.Value = "%" + fieldValue + "%";
                            paraList.Add(para_DealInPattern);
                            break;
                        case "printpossmallbill":
                            // Also exact with no ISNULL; rows whose PrintPosSmallBill is NULL are
                            // never matched.
                            sbWhere.AppendLine(" AND a.[PrintPosSmallBill] = @PrintPosSmallBill");
                            IDataParameter para_PrintPosSmallBill = da.AddParameter("@PrintPosSmallBill", DataAccess.DataType.Integer);
                            para_PrintPosSmallBill.Value = fieldValue;
                            paraList.Add(para_PrintPosSmallBill);
                            break;
                        // This row was already read before the loop, where it switched the
                        // permission clause to the organisation-aware form, so nothing is added
                        // here.
                        case "organizationid"://组织条件
                            break;
                        case "organization"://根据组织名称查找
                            // RO exists in the FROM text only through the LEFT JOIN that sbFrom
                            // adds when the OrganizationID column is present.
                            sbWhere.AppendLine(" AND RO.[organization] LIKE @organization");
                            IDataParameter paraOrganizationName = da.AddParameter("@organization", DataAccess.DataType.AnsiString);
                            paraOrganizationName.Value = "%" + fieldValue + "%";
                            paraList.Add(paraOrganizationName);
                            break;
                        case "isaccountcustomer":
                            // With the value 1, keeps customers whose AccountCustomerFlag is 1 or
                            // whose AccountCustomer_ID is NULL or empty. Any other value adds
                            // nothing.
                            if (ConvertService.ConvertToInt(fieldValue) == 1)
                            {
                                sbWhere.AppendLine(" AND (ISNULL(AccountCustomerFlag,0) = 1 OR ISNULL(AccountCustomer_ID,'')  = '')");
                            }
                            break;
                        // Multi-value keys: after the loop the whole condition table is copied to
                        // a temp table, and the clause matches when any row with this ID holds the
                        // customer's value. Example: rows m_region=East and m_region=West give one
                        // EXISTS that accepts Region East or West. The m_r_/m_ pairs are distinct
                        // IDs with their own clauses, so both lists must match.
                        case "m_c_customer_id":
                        case "m_customer_id":
                            if (!listFieldName.Contains(fieldName))
                            {
                                isTmpTable = true;
                                // By this point fieldName is one of the fixed case labels, so only
                                // those literal strings are written into the SQL text.
                                sbWhere.AppendLine(" and exists( select 1 from [" + tmpTableName + "] where ID = '" + fieldName + "' and DATA = a.Customer_ID)");
                            }
                            break;
                        case "m_m_mathod":
                        case "m_mathod":
                            if (!listFieldName.Contains(fieldName))
                            {
                                isTmpTable = true;
                                sbWhere.AppendLine(" and exists( select 1 from [" + tmpTableName + "] where ID = '" + fieldName + "' and DATA = a.Mathod)");
                            }
                            break;
                        case "m_r_region":
                        case "m_region":
                            if (!listFieldName.Contains(fieldName))
                            {
                                isTmpTable = true;
                                sbWhere.AppendLine(" and exists( select 1 from [" + tmpTableName + "] where ID = '" + fieldName + "' and DATA = a.Region)");
                            }
                            break;
                        case "m_g_group":
                        case "m_group":
                            if (!listFieldName.Contains(fieldName))
                            {
                                isTmpTable = true;
                                sbWhere.AppendLine(" and exists( select 1 from [" + tmpTableName + "] where ID = '" + fieldName + "' and DATA = a.[Group])");
                            }
                            break;
                        case "m_c_company_id":
                        case "m_company_id":
                            if (!listFieldName.Contains(fieldName))
                            {
                                isTmpTable = true;
                                sbWhere.AppendLine(" AND EXISTS( SELECT 1 FROM [" + tmpTableName + "] WHERE ID = '" + fieldName + "' AND DATA = a.Company_ID)");
                            }
                            break;
                    }
                    // Recorded after the switch so that the first occurrence of a key still adds
                    // its clause. Recording it before the switch would make every multi-value key
                    // look already seen.
                    if (!listFieldName.Contains(fieldName))
                        listFieldName.Add(fieldName);
                }
                // The temp table is filled only after all clauses are written, and only when some
                // multi-value key needs it.
                if (isTmpTable)
                {
                    // All rows of the condition table are copied, control rows included. This is
                    // why each EXISTS clause filters on its own ID.
                    da.DataTableToSqlTmpTable(tmpTableName, dt);
                }
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // mergeSql has to come first so that any WITH opens the statement, and ORDER BY
            // Customer_ID always comes last.
            cs.CommandText = mergeSql.ToString() + sbFrom.ToString() + sbWhere.ToString() + orderBy;
            cs.Parameters = paraList.ToArray();
            cs.CommandType = CommandType.Text;
            // The finally block runs whether the query returns or throws. It closes the connection
            // and puts the instance back into automatic connection handling.
            try
            {
                return da.ExecuteQueryDataSet(cs);
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }
        }

        /// <summary>
        /// 保存客户档案DataSet
        /// </summary>
        /// <param name="customerId">客户Id</param>
        /// <param name="dsCustomer">客户档案DataSet</param>
        /// <param name="isModify">是否是修改状态,true为修改状态</param>
        public void SaveCustomerDataSet(string customerId, DataSet dsCustomer, bool isModify)
        {
            // Saves a customer in two phases on one open connection. First, each incoming
            // DataTable is copied through a SqlDataAdapter into an empty global temp table shaped
            // like its target. Then one batch inside BEGIN TRAN optionally deletes the customer's
            // existing rows and inserts everything from the temp tables. Input positions are: 0
            // Customer, 1 CustomerAddress, 2 CustomerMachine, 3 CustomerBrandDiscount, 4
            // RGAdjustByBand, 5 CustomerBrandMarketPlaceDiscount, 6 CustomerAccounts, 7
            // CustomerFreightCorp, 8 CustomerMovingSetting, 9 CustBrand, 10 OffSeasonSetting, 11
            // CustomerGroup.
            DataAccess da = new DataAccess();

            try
            {
                // ManualConnection plus Open keeps a single connection for the whole method. The
                // adapters below are built on da.Connection, so every step runs on the connection
                // that created the temp tables.
                da.ManualConnection = true;
                da.Open();
                bool isHasCustomerGroup = GenericBusiness.ExistsTable("CustomerGroup");
                #region 生成临时表
                StringBuilder sbCommand = new StringBuilder();
                // Each temp table gets a ## prefix followed by a fresh GUID with its dashes
                // removed. That makes it a global temp table whose name does not clash with a save
                // running at the same time. ToString("N") on the CustBrand line gives the same
                // dash-free form.
                string customerTempTable = "##" + Guid.NewGuid().ToString().Replace("-","");
                string customerAddressTempTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
                string customerMachineTempTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
                string customerBrandDiscountTempTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
                string rgAdjustByBandTempTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
                string customerBrandMarketPlaceDiscountTempTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
                string customerAccountsTempTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
                string customerFreightCorpTempTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
                string customerMovingSettingTEmpTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
                string custBrandTempTable = "##" + Guid.NewGuid().ToString("N");
                string customerMovingOffsetTEmpTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
                string custCustomerGroupTempTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
                // SELECT TOP 0 * INTO copies only the column layout of each real table. The temp
                // tables start empty but with the same column order and types as their targets.
                // The CustomerGroup copy is made only when that table exists.
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * INTO [{0}] FROM Customer", customerTempTable));
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * INTO [{0}] FROM CustomerAddress", customerAddressTempTable));
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * INTO [{0}] FROM CustomerMachine", customerMachineTempTable));
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * INTO [{0}] FROM CustomerBrandDiscount", customerBrandDiscountTempTable));
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * INTO [{0}] FROM RGAdjustByBand", rgAdjustByBandTempTable));
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * INTO [{0}] FROM CustomerBrandMarketPlaceDiscount", customerBrandMarketPlaceDiscountTempTable));
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * INTO [{0}] FROM CustomerAccounts", customerAccountsTempTable));
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * INTO [{0}] FROM CustomerFreightCorp", customerFreightCorpTempTable));
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * INTO [{0}] FROM CustomerMovingSetting", customerMovingSettingTEmpTable));
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * INTO [{0}] FROM CustBrand", custBrandTempTable));
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * INTO [{0}] FROM OffSeasonSetting", customerMovingOffsetTEmpTable));
                if (isHasCustomerGroup) sbCommand.AppendLine(string.Format("SELECT TOP 0 * INTO [{0}] FROM CustomerGroup", custCustomerGroupTempTable));

                // All the temp tables are created in one round trip before any data is copied into
                // them.
                da.ExecuteNonQuery(sbCommand.ToString());
                #endregion

                // Customer表
                string customerFields = string.Empty;
                sbCommand.Length = 0;
                DataTable dtCustomer = dsCustomer.Tables[0];// Customer表
                // ParentAbbrev comes from the self-join in GetCustomerDataSet and is not a
                // Customer column, so it is removed. Because dtCustomer is the caller's own table,
                // the caller's DataSet loses the column as well.
                if (dtCustomer.Columns.Contains("ParentAbbrev"))
                {
                    dtCustomer.Columns.Remove("ParentAbbrev");
                }
                // Builds the bracketed column list for the final INSERT INTO Customer, skipping
                // UpdateTimestamp in any letter case. Example: the columns Customer_ID, Abbrev and
                // UpdateTimestamp give ",[Customer_ID],[Abbrev]", which becomes
                // "[Customer_ID],[Abbrev]" once the first comma is removed.
                foreach (DataColumn dc in dtCustomer.Columns)
                {
                    //判断时间戳字段不执行字段名拼接
                    if (dc.ColumnName.ToLower() == "UpdateTimestamp".ToLower())
                    {
                    }
                    else sbCommand.AppendFormat(",[{0}]", dc.ColumnName);
                }
                // An empty builder means there were no columns to list. The list then stays empty
                // rather than Remove being called on an empty string.
                if (sbCommand.Length < 1)
                    customerFields = sbCommand.ToString();
                else
                    customerFields = sbCommand.Remove(0, 1).ToString();

                sbCommand.Length = 0;
                // Selecting TOP 0 from the temp table hands the adapter the temp table's schema.
                // SqlCommandBuilder derives from that SELECT the INSERT command that Update uses
                // for Added rows.
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * FROM [{0}]", customerTempTable));
                // SqlDataAdapter and SqlCommandBuilder need a SqlConnection, so the DataAccess
                // connection is cast to one.
                SqlDataAdapter daCustomer = new SqlDataAdapter(sbCommand.ToString(), (SqlConnection)da.Connection);
                SqlCommandBuilder scbCustomer = new SqlCommandBuilder(daCustomer);
                DataSet dsTempCustomer = new DataSet();
                daCustomer.Fill(dsTempCustomer);
                DataTable dtCustomerToSave = dsCustomer.Tables[0];
                foreach (DataRow dr in dtCustomerToSave.Rows)
                {
                    // Rows are copied by position through ItemArray, so the source columns must
                    // match the temp table in number and order. A NULL ShutOut is set to false on
                    // the caller's row before the copy.
                    if (dr["ShutOut"] == DBNull.Value)// 致命错误,怎么会有是null值得,null值与false是不一样的
                        dr["ShutOut"] = false;
                    // Rows.Add creates Added rows in the temp DataTable, so Update issues one
                    // INSERT per row into the temp table. The real Customer table is not touched
                    // at this stage.
                    dsTempCustomer.Tables[0].Rows.Add(dr.ItemArray);
                }
                // This writes only to the Customer temp table; the real table changes later,
                // inside the merge batch.
                daCustomer.Update(dsTempCustomer);


                // CustomerAddress表
                sbCommand.Length = 0;
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * FROM [{0}]", customerAddressTempTable));
                SqlDataAdapter daCustomerAddress = new SqlDataAdapter(sbCommand.ToString(), (SqlConnection)da.Connection);
                SqlCommandBuilder scbCustomerAddress = new SqlCommandBuilder(daCustomerAddress);
                DataSet dsTempCustomerAddress = new DataSet();
                daCustomerAddress.Fill(dsTempCustomerAddress);
                // Every child table follows the same pattern: fill with an empty schema, copy each
                // row by position, then Update to insert the rows into the matching temp table. An
                // empty source table leaves its temp table empty, and the later INSERT … SELECT
                // then adds nothing.
                DataTable dt = dsCustomer.Tables[1];// CustomerAddress表
                foreach (DataRow dr in dt.Rows)
                    dsTempCustomerAddress.Tables[0].Rows.Add(dr.ItemArray);
                daCustomerAddress.Update(dsTempCustomerAddress);

                // customerMachine表
                sbCommand.Length = 0;
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * FROM [{0}]", customerMachineTempTable));
                SqlDataAdapter daCustomerMachine = new SqlDataAdapter(sbCommand.ToString(), (SqlConnection)da.Connection);
                SqlCommandBuilder scbCustomerMachine = new SqlCommandBuilder(daCustomerMachine);
                DataSet dsTempCustomerMachine = new DataSet();
                daCustomerMachine.Fill(dsTempCustomerMachine);
                DataTable dt2 = dsCustomer.Tables[2];// customerMachine表
                foreach (DataRow dr in dt2.Rows)
                    dsTempCustomerMachine.Tables[0].Rows.Add(dr.ItemArray);
                daCustomerMachine.Update(dsTempCustomerMachine);

                // customerBrandDiscount表
                sbCommand.Length = 0;
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * FROM [{0}]", customerBrandDiscountTempTable));
                SqlDataAdapter daCustomerBrandDiscount = new SqlDataAdapter(sbCommand.ToString(), (SqlConnection)da.Connection);
                SqlCommandBuilder scbCustomerBrandDiscount = new SqlCommandBuilder(daCustomerBrandDiscount);
                DataSet dsTempCustomerBrandDiscount = new DataSet();
                daCustomerBrandDiscount.Fill(dsTempCustomerBrandDiscount);
                DataTable dt3 = dsCustomer.Tables[3];// customerBrandDiscount表
                foreach (DataRow dr in dt3.Rows)
                    dsTempCustomerBrandDiscount.Tables[0].Rows.Add(dr.ItemArray);
                daCustomerBrandDiscount.Update(dsTempCustomerBrandDiscount);

                // rgAdjustByBand表
                sbCommand.Length = 0;
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * FROM [{0}]", rgAdjustByBandTempTable));
                SqlDataAdapter daRgAdjustByBand = new SqlDataAdapter(sbCommand.ToString(), (SqlConnection)da.Connection);
                SqlCommandBuilder scbRgAdjustByBand = new SqlCommandBuilder(daRgAdjustByBand);
                DataSet dsTempRgAdjustByBand = new DataSet();
                daRgAdjustByBand.Fill(dsTempRgAdjustByBand);
                DataTable dt4 = dsCustomer.Tables[4];// rgAdjustByBand表
                foreach (DataRow dr in dt4.Rows)
                    dsTempRgAdjustByBand.Tables[0].Rows.Add(dr.ItemArray);
                daRgAdjustByBand.Update(dsTempRgAdjustByBand);

                // customerBrandMarketPlaceDiscount表
                sbCommand.Length = 0;
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * FROM [{0}]", customerBrandMarketPlaceDiscountTempTable));
                SqlDataAdapter daCustomerBrandMarketPlaceDiscount = new SqlDataAdapter(sbCommand.ToString(), (SqlConnection)da.Connection);
                SqlCommandBuilder scbCustomerBrandMarketPlaceDiscount = new SqlCommandBuilder(daCustomerBrandMarketPlaceDiscount);
                DataSet dsTempCustomerBrandMarketPlaceDiscount = new DataSet();
                daCustomerBrandMarketPlaceDiscount.Fill(dsTempCustomerBrandMarketPlaceDiscount);
                DataTable dt5 = dsCustomer.Tables[5];// customerBrandMarketPlaceDiscount表
                foreach (DataRow dr in dt5.Rows)
                    dsTempCustomerBrandMarketPlaceDiscount.Tables[0].Rows.Add(dr.ItemArray);
                daCustomerBrandMarketPlaceDiscount.Update(dsTempCustomerBrandMarketPlaceDiscount);

                // customerAccounts表
                sbCommand.Length = 0;
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * FROM [{0}]", customerAccountsTempTable));
                SqlDataAdapter daCustomerAccounts = new SqlDataAdapter(sbCommand.ToString(), (SqlConnection)da.Connection);
                SqlCommandBuilder scbCustomerAccounts = new SqlCommandBuilder(daCustomerAccounts);
                DataSet dsTempCustomerAccounts = new DataSet();
                daCustomerAccounts.Fill(dsTempCustomerAccounts);
                DataTable dt6 = dsCustomer.Tables[6];// customerAccounts表
                foreach (DataRow dr in dt6.Rows)
                    dsTempCustomerAccounts.Tables[0].Rows.Add(dr.ItemArray);
                daCustomerAccounts.Update(dsTempCustomerAccounts);

                // customerFreightCorp表
                sbCommand.Length = 0;
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * FROM [{0}]", customerFreightCorpTempTable));
                SqlDataAdapter daCustomerFreightCorp = new SqlDataAdapter(sbCommand.ToString(), (SqlConnection)da.Connection);
                SqlCommandBuilder scbCustomerFreightCorp = new SqlCommandBuilder(daCustomerFreightCorp);
                DataSet dsTempCustomerFreightCorp = new DataSet();
                daCustomerFreightCorp.Fill(dsTempCustomerFreightCorp);
                DataTable dt7 = dsCustomer.Tables[7];// customerFreightCorp表
                foreach (DataRow dr in dt7.Rows)
                    dsTempCustomerFreightCorp.Tables[0].Rows.Add(dr.ItemArray);
                daCustomerFreightCorp.Update(dsTempCustomerFreightCorp);

                // customerMovingSetting表
                sbCommand.Length = 0;
                sbCommand.AppendLine(string.Format("SELECT TOP 0 * FROM [{0}]", customerMovingSettingTEmpTable));
                SqlDataAdapter daCustomerMovingSetting = new SqlDataAdapter(sbCommand.ToString(), (SqlConnection)da.Connection);
                SqlCommandBuilder scbCustomerMovingSetting = new SqlCommandBuilder(daCustomerMovingSetting);
                DataSet dsTempCustomerMovingSetting = new DataSet();
                daCustomerMovingSetting.Fill(dsTempCustomerMovingSetting);
                DataTable dt8 = dsCustomer.Tables[8];// customerMovingSetting表
                foreach (DataRow dr in dt8.Rows)
                    dsTempCustomerMovingSetting.Tables[0].Rows.Add(dr.ItemArray);
                daCustomerMovingSetting.Update(dsTempCustomerMovingSetting);

                // custBrand表，需要兼容 ipaddr 版本。
                if (dsCustomer.Tables.Count >= 10)
                {
                    // Index 9 is copied only when the DataSet holds at least ten tables. Otherwise
                    // the CustBrand temp table stays empty, and with isModify the customer's
                    // CustBrand rows are deleted with nothing inserted in their place.
                    sbCommand.Length = 0;
                    sbCommand.AppendLine(string.Format("SELECT TOP 0 * FROM [{0}]", custBrandTempTable));
                    SqlDataAdapter daCustBrand = new SqlDataAdapter(sbCommand.ToString(), (SqlConnection)da.Connection);
                    SqlCommandBuilder scbCustBrand = new SqlCommandBuilder(daCustBrand);
                    DataSet dsTempCustBrand = new DataSet();
                    daCustBrand.Fill(dsTempCustBrand);
                    DataTable dt9 = dsCustomer.Tables[9];// custBrand表
                    foreach (DataRow dr in dt9.Rows)
                        dsTempCustBrand.Tables[0].Rows.Add(dr.ItemArray);
                    daCustBrand.Update(dsTempCustBrand);
                }

                if (dsCustomer.Tables.Count >= 11)
                {
                    // Index 10, OffSeasonSetting, follows the same count rule and needs at least
                    // eleven tables. The local variable names reuse the CustBrand wording, but
                    // this adapter targets the off-season temp table.
                    sbCommand.Length = 0;
                    sbCommand.AppendLine(string.Format("SELECT TOP 0 * FROM [{0}]", customerMovingOffsetTEmpTable));
                    SqlDataAdapter daCustBrand = new SqlDataAdapter(sbCommand.ToString(), (SqlConnection)da.Connection);
                    SqlCommandBuilder scbCustBrand = new SqlCommandBuilder(daCustBrand);
                    DataSet dsTempCustBrand = new DataSet();
                    daCustBrand.Fill(dsTempCustBrand);
                    DataTable dt10 = dsCustomer.Tables[10];// offSeasonSetting表
                    foreach (DataRow dr in dt10.Rows)
                        dsTempCustBrand.Tables[0].Rows.Add(dr.ItemArray);
                    daCustBrand.Update(dsTempCustBrand);
                }

                //客户组
                if (isHasCustomerGroup)
                {
                    // Unlike the two blocks above, this one is gated on the table existing in the
                    // database rather than on the DataSet's table count. So when CustomerGroup
                    // exists, dsCustomer must carry a twelfth table.
                    sbCommand.Length = 0;
                    sbCommand.AppendLine(string.Format("SELECT TOP 0 * FROM [{0}]", custCustomerGroupTempTable));
                    SqlDataAdapter daCustomerGroup = new SqlDataAdapter(sbCommand.ToString(), (SqlConnection)da.Connection);
                    SqlCommandBuilder scbCustomerGroup = new SqlCommandBuilder(daCustomerGroup);
                    DataSet dsTempCustomerGroup = new DataSet();
                    daCustomerGroup.Fill(dsTempCustomerGroup);
                    DataTable dt11 = dsCustomer.Tables[11];// customerGroup表
                    foreach (DataRow dr in dt11.Rows)
                        dsTempCustomerGroup.Tables[0].Rows.Add(dr.ItemArray);
                    daCustomerGroup.Update(dsTempCustomerGroup);
                }
                #region 合并数据并删除临时表
                // The merge runs as one batch inside an explicit transaction. After each statement
                // @@ERROR is checked; on any error the batch rolls back and RETURN stops it, so
                // the deletes and inserts either all take effect or none do.
                sbCommand.AppendLine("BEGIN TRAN");

                #region 删除原有数据
                // For an edit, every existing row of the customer is deleted first and the full
                // set is reinserted from the temp tables. For a new customer this delete step is
                // skipped.
                if (isModify)
                {
                    sbCommand.AppendLine("DELETE FROM Customer WHERE Customer_Id=@Customer_Id");
                    // The same check follows every DELETE and INSERT. Dropping one would let the
                    // batch carry on past a failed statement.
                    sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                    sbCommand.AppendLine("DELETE FROM CustomerAddress WHERE Customer_Id=@Customer_Id");
                    sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                    sbCommand.AppendLine("DELETE FROM CustomerMachine WHERE Customer_Id=@Customer_Id");
                    sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                    sbCommand.AppendLine("DELETE FROM CustomerBrandDiscount WHERE Customer_Id=@Customer_Id");
                    sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                    sbCommand.AppendLine("DELETE FROM RGAdjustByBand WHERE Customer_Id=@Customer_Id");
                    sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                    sbCommand.AppendLine("DELETE FROM CustomerBrandMarketPlaceDiscount WHERE Customer_Id=@Customer_Id");
                    sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                    sbCommand.AppendLine("DELETE FROM CustomerAccounts WHERE Customer_Id=@Customer_Id");
                    sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                    sbCommand.AppendLine("DELETE FROM CustomerFreightCorp WHERE Customer_Id=@Customer_Id");
                    sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                    sbCommand.AppendLine("DELETE FROM CustomerMovingSetting WHERE Customer_Id=@Customer_Id");
                    sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                    sbCommand.AppendLine("DELETE FROM CustBrand WHERE Customer_Id=@Customer_Id");
                    sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                    sbCommand.AppendLine("DELETE FROM OffSeasonSetting WHERE Customer_Id=@Customer_Id");
                    sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                    // The CustomerGroup delete is added only when the table exists, matching the
                    // temp table and the insert created under the same flag.
                    if (isHasCustomerGroup)
                    {
                        sbCommand.AppendLine("DELETE FROM CustomerGroup WHERE Customer_Id=@Customer_Id");
                        sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                    }
                }
                #endregion

                // Customer表
                sbCommand.AppendLine(string.Format("INSERT INTO Customer ({0}) SELECT {0} FROM [{1}]", customerFields, customerTempTable));
                // The Customer insert uses the column list built earlier, so UpdateTimestamp is
                // never inserted. CustomerAddress through CustomerBrandMarketPlaceDiscount copy
                // with SELECT *, which relies on the temp and real tables having identical column
                // order.
                sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                // CustomerAddress表
                sbCommand.AppendLine(string.Format("INSERT INTO CustomerAddress SELECT * FROM [{0}]", customerAddressTempTable));
                sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                // customerMachine表
                sbCommand.AppendLine(string.Format("INSERT INTO CustomerMachine SELECT * FROM [{0}]", customerMachineTempTable));
                sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                // customerBrandDiscount表
                sbCommand.AppendLine(string.Format("INSERT INTO CustomerBrandDiscount SELECT * FROM [{0}]", customerBrandDiscountTempTable));
                sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                // rgAdjustByBand表
                sbCommand.AppendLine(string.Format("INSERT INTO RGAdjustByBand SELECT * FROM [{0}]", rgAdjustByBandTempTable));
                sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                // customerBrandMarketPlaceDiscount表
                sbCommand.AppendLine(string.Format("INSERT INTO CustomerBrandMarketPlaceDiscount SELECT * FROM [{0}]", customerBrandMarketPlaceDiscountTempTable));
                sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                // customerAccounts表
                sbCommand.AppendLine(string.Format("INSERT INTO CustomerAccounts (Customer_ID, Bank, Accounts, AccountsName) SELECT Customer_ID, Bank, Accounts, AccountsName FROM [{0}]", customerAccountsTempTable));
                // From CustomerAccounts onward, explicit column lists are used. Any other columns
                // of these tables are left to the database to fill rather than copied from the
                // DataTable.
                sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                // customerFreightCorp表
                sbCommand.AppendLine(string.Format("INSERT INTO CustomerFreightCorp (Customer_ID, FreightCorp) SELECT Customer_ID, FreightCorp FROM [{0}]", customerFreightCorpTempTable));
                sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                // customerMovingSetting表
                sbCommand.AppendLine(string.Format("INSERT INTO CustomerMovingSetting (Customer_ID, LinkCustomer_ID) SELECT Customer_ID, LinkCustomer_ID FROM [{0}]", customerMovingSettingTEmpTable));
                sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                // custBrand表
                sbCommand.AppendLine(string.Format("INSERT INTO CustBrand (Customer_ID, Brand) SELECT Customer_ID, Brand FROM [{0}]", custBrandTempTable));
                sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                // OffSeasonSetting copies its ID column from the DataTable. This statement runs
                // whether or not Tables[10] was copied, inserting nothing when its temp table is
                // empty.
                sbCommand.AppendLine(string.Format("INSERT INTO OffSeasonSetting (ID, Customer_ID, Brand, [Year], Category, Season) SELECT ID, Customer_ID, Brand, [Year], Category, Season FROM [{0}]", customerMovingOffsetTEmpTable));
                sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                
                //客户组
                if (isHasCustomerGroup)
                {
                    sbCommand.AppendLine(string.Format("INSERT INTO CustomerGroup (Customer_ID, CustomerGroup) SELECT Customer_ID, CustomerGroup FROM [{0}]", custCustomerGroupTempTable));
                    sbCommand.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
                }

                // COMMIT is reached only when no IF @@ERROR branch has returned.
                sbCommand.AppendLine("COMMIT");
                #endregion

                #region 保存并删除临时表
                // @Customer_Id is referenced only by the DELETE statements, which exist only when
                // isModify is true. The parameter is supplied in both cases.
                IDataParameter[] parameters = new IDataParameter[]{
                    da.AddParameter("@Customer_Id", DataAccess.DataType.AnsiString)
               };
                parameters[0].Value = customerId;

                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = sbCommand.ToString();
                cs.CommandType = CommandType.Text;
                cs.Parameters = parameters;

                da.ExecuteNonQuery(cs);
                #endregion
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                // Runs after success or failure. It returns the instance to automatic connection
                // handling and closes the connection, which ends the session that created the ##
                // temp tables; SQL Server then drops them once no other session uses them.
                da.ManualConnection = false;
                da.Close();
            }
        }

        /// <summary>
        /// 保存客户
        /// </summary>
        /// <param name="customer"></param>
        /// <param name="machineNo"></param>
        /// <returns></returns>
        public string SaveCustomer(LorsaTix.Base.Customer customer, string[] machineNo)
        {
            // Maps the object state to the @billState code passed to pn_SaveCustomer: Added is 1,
            // Modified is 2 and Deleted is 3. Unchanged, or any other state, returns the id at
            // once without touching the database.
            int billState = 0;
            switch (customer.ObjectState)
            {
                case ObjectState.Added:
                    billState = 1;
                    break;
                case ObjectState.Modified:
                    billState = 2;
                    break;
                case ObjectState.Deleted:
                    billState = 3;
                    break;
                case ObjectState.Unchanged:
                default:
                    return customer.CustomerId;
            }

            DataAccess dataAccess = new DataAccess();
            // Commands are collected in execution order and handed together to ExecuteTran at the
            // end.
            ArrayList commandss = new ArrayList();

            // On the delete path the Customer row is removed first, then the CustomerMachine rows
            // below. pn_SaveCustomer and the machine inserts are both skipped.
            if (billState == 3)
            {
                DataAccess.CommandStruct myCommandStruct = new DataAccess.CommandStruct();
                myCommandStruct.CommandText = "DELETE FROM Customer WHERE Customer_ID = @Customer_ID";
                myCommandStruct.CommandType = CommandType.Text;
                myCommandStruct.Parameters = new IDataParameter[] { dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.AnsiString) };
                myCommandStruct.Parameters[0].Value = customer.CustomerId;
                commandss.Add(myCommandStruct);
            }

            // This DELETE runs in every state that reaches here. On a save it clears the old
            // machine links so that the array below replaces them completely. Example: old
            // machines M1 and M2 with machineNo {M2, M3} leave exactly M2 and M3.
            DataAccess.CommandStruct myCommandStruct2 = new DataAccess.CommandStruct();
            myCommandStruct2.CommandText = "DELETE FROM CustomerMachine WHERE Customer_ID = @Customer_ID";
            myCommandStruct2.CommandType = CommandType.Text;
            myCommandStruct2.Parameters = new IDataParameter[] { dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.AnsiString) };
            myCommandStruct2.Parameters[0].Value = customer.CustomerId;
            commandss.Add(myCommandStruct2);            

            if (billState != 3)
            {

                // Exactly 57 slots, indices 0 to 56, each filled below. A new procedure argument
                // needs a larger array, or writing its index throws IndexOutOfRangeException.
                IDataParameter[] parametersw = new IDataParameter[57];
                parametersw[0] = dataAccess.AddParameter("@billState", DataAccess.DataType.Integer);
                parametersw[0].Value = billState;
                parametersw[1] = dataAccess.AddParameter("@Customer_id", DataAccess.DataType.AnsiString);
                parametersw[1].Value = customer.CustomerId;
                parametersw[2] = dataAccess.AddParameter("@Customer_na", DataAccess.DataType.AnsiString);
                parametersw[2].Value = customer.CustomerName;
                parametersw[3] = dataAccess.AddParameter("@Abbrev", DataAccess.DataType.AnsiString);
                parametersw[3].Value = customer.CustomerAbbrev;
                parametersw[4] = dataAccess.AddParameter("@Address", DataAccess.DataType.AnsiString);
                parametersw[4].Value = customer.Address;
                parametersw[5] = dataAccess.AddParameter("@Tel1", DataAccess.DataType.AnsiString);
                parametersw[5].Value = customer.Tel1;
                parametersw[6] = dataAccess.AddParameter("@Tel2", DataAccess.DataType.AnsiString);
                parametersw[6].Value = customer.Tel2;
                parametersw[7] = dataAccess.AddParameter("@Zipcode", DataAccess.DataType.AnsiString);
                parametersw[7].Value = customer.Zipcode;
                parametersw[8] = dataAccess.AddParameter("@Fax", DataAccess.DataType.AnsiString);
                parametersw[8].Value = customer.Fax;
                parametersw[9] = dataAccess.AddParameter("@Keyman", DataAccess.DataType.AnsiString);
                parametersw[9].Value = customer.Keyman;
                parametersw[10] = dataAccess.AddParameter("@Mathod", DataAccess.DataType.AnsiString);
                parametersw[10].Value = customer.Mathod;
                parametersw[11] = dataAccess.AddParameter("@Saletarget", DataAccess.DataType.Double);
                parametersw[11].Value = customer.Saletarget;
                parametersw[12] = dataAccess.AddParameter("@Area", DataAccess.DataType.Double);
                parametersw[12].Value = customer.Area;
                parametersw[13] = dataAccess.AddParameter("@Fee", DataAccess.DataType.Double);
                parametersw[13].Value = customer.Fee;
                parametersw[14] = dataAccess.AddParameter("@Flag", DataAccess.DataType.Integer);
                // Boolean properties go through Integer parameters as 1 or 0. The same applies to
                // OverCrdt, ShutOut, BalancePriceGetFromGoods, AllowMinusStock and
                // PrintPosSmallBill.
                parametersw[14].Value = customer.Flag ? 1 : 0;
                parametersw[15] = dataAccess.AddParameter("@Email", DataAccess.DataType.AnsiString);
                parametersw[15].Value = customer.Email;
                parametersw[16] = dataAccess.AddParameter("@Credit", DataAccess.DataType.Double);
                parametersw[16].Value = customer.Credit;
                parametersw[17] = dataAccess.AddParameter("@Discount", DataAccess.DataType.Double);
                parametersw[17].Value = customer.Discount;
                parametersw[18] = dataAccess.AddParameter("@Region", DataAccess.DataType.AnsiString);
                parametersw[18].Value = customer.Region;
                parametersw[19] = dataAccess.AddParameter("@Group", DataAccess.DataType.AnsiString);
                parametersw[19].Value = customer.Group;
                parametersw[20] = dataAccess.AddParameter("@Warehouse_No", DataAccess.DataType.AnsiString);
                parametersw[20].Value = customer.Warehouse_No;
                parametersw[21] = dataAccess.AddParameter("@Calulate", DataAccess.DataType.Integer);
                parametersw[21].Value = customer.Calulate;
                parametersw[22] = dataAccess.AddParameter("@SaleMan", DataAccess.DataType.AnsiString);
                parametersw[22].Value = customer.SaleMan;
                parametersw[23] = dataAccess.AddParameter("@Fdiscount", DataAccess.DataType.Double);
                parametersw[23].Value = customer.Fdiscount;
                parametersw[24] = dataAccess.AddParameter("@FormulaId", DataAccess.DataType.AnsiString);
                parametersw[24].Value = customer.FormulaId;
                parametersw[25] = dataAccess.AddParameter("@OverCrdt", DataAccess.DataType.Integer);
                parametersw[25].Value = customer.OverCrdt ? 1 : 0;
                parametersw[26] = dataAccess.AddParameter("@ExchangeRate", DataAccess.DataType.Double);
                parametersw[26].Value = customer.ExchangeRate;
                parametersw[27] = dataAccess.AddParameter("@ExchangeCyc", DataAccess.DataType.Double);
                parametersw[27].Value = customer.ExchangeCyc;
                parametersw[28] = dataAccess.AddParameter("@ExchangeFirst", DataAccess.DataType.Double);
                parametersw[28].Value = customer.ExchangeFirst;
                parametersw[29] = dataAccess.AddParameter("@Level", DataAccess.DataType.Integer);
                parametersw[29].Value = customer.Level;
                parametersw[30] = dataAccess.AddParameter("@City", DataAccess.DataType.AnsiString);
                parametersw[30].Value = customer.City;
                parametersw[31] = dataAccess.AddParameter("@FictitiousPerson", DataAccess.DataType.AnsiString);
                parametersw[31].Value = customer.FictitiousPerson;
                parametersw[32] = dataAccess.AddParameter("@Sort", DataAccess.DataType.AnsiString);
                parametersw[32].Value = customer.Sort;
                parametersw[33] = dataAccess.AddParameter("@SortCycDays", DataAccess.DataType.Integer);
                parametersw[33].Value = customer.SortCycDays;
                parametersw[34] = dataAccess.AddParameter("@Province", DataAccess.DataType.AnsiString);
                parametersw[34].Value = customer.Province;
                parametersw[35] = dataAccess.AddParameter("@Remark", DataAccess.DataType.AnsiString);
                parametersw[35].Value = customer.Remark;
                parametersw[36] = dataAccess.AddParameter("@PuDiscount", DataAccess.DataType.Double);
                parametersw[36].Value = customer.PuDiscount;
                parametersw[37] = dataAccess.AddParameter("@MaiDiscount", DataAccess.DataType.Double);
                parametersw[37].Value = customer.MaiDiscount;
                parametersw[38] = dataAccess.AddParameter("@DealInPattern", DataAccess.DataType.AnsiString);
                parametersw[38].Value = customer.DealInPattern;
                // Both dates are passed straight from the object as DateTime values. The read
                // methods leave these properties untouched when the column is NULL.
                parametersw[39] = dataAccess.AddParameter("@PractiseDate", DataAccess.DataType.DateTime);
                parametersw[39].Value = customer.PractiseDate;
                parametersw[40] = dataAccess.AddParameter("@ShutOutDate", DataAccess.DataType.DateTime);
                parametersw[40].Value = customer.ShutOutDate;
                parametersw[41] = dataAccess.AddParameter("@Deposit", DataAccess.DataType.Double);
                parametersw[41].Value = customer.Deposit;
                parametersw[42] = dataAccess.AddParameter("@ShutOut", DataAccess.DataType.Integer);
                parametersw[42].Value = customer.ShutOut ? 1 : 0;
                parametersw[43] = dataAccess.AddParameter("@QiExchangeRate", DataAccess.DataType.Double);
                parametersw[43].Value = customer.QiExchangeRate;
                parametersw[44] = dataAccess.AddParameter("@QiExchangeCyc", DataAccess.DataType.Integer);
                parametersw[44].Value = customer.QiExchangeCyc;
                parametersw[45] = dataAccess.AddParameter("@BuExchangeRate", DataAccess.DataType.Double);
                parametersw[45].Value = customer.BuExchangeRate;
                parametersw[46] = dataAccess.AddParameter("@BuExchangeCyc", DataAccess.DataType.Integer);
                parametersw[46].Value = customer.BuExchangeCyc;
                parametersw[47] = dataAccess.AddParameter("@PuExchangeRate", DataAccess.DataType.Double);
                parametersw[47].Value = customer.PuExchangeRate;
                parametersw[48] = dataAccess.AddParameter("@PuExchangeCyc", DataAccess.DataType.Integer);
                parametersw[48].Value = customer.PuExchangeCyc;
                parametersw[49] = dataAccess.AddParameter("@DpPriceType", DataAccess.DataType.AnsiString);
                parametersw[49].Value = customer.DpPriceType;
                parametersw[50] = dataAccess.AddParameter("@BalancePriceGetFromGoods", DataAccess.DataType.Integer);
                parametersw[50].Value = customer.BalancePriceGetFromGoods ? 1 : 0;
                parametersw[51] = dataAccess.AddParameter("@AllowMinusStock", DataAccess.DataType.Integer);
                parametersw[51].Value = customer.AllowMinusStock ? 1 : 0;
                parametersw[52] = dataAccess.AddParameter("@MarketPlaceDiscount", DataAccess.DataType.Double);
                parametersw[52].Value = customer.MarketPlaceDiscount;
                //批发价类型
                parametersw[53] = dataAccess.AddParameter("@BalancePriceType", DataAccess.DataType.AnsiString);
                parametersw[53].Value = customer.BalancePriceType;
                parametersw[54] = dataAccess.AddParameter("@Country", DataAccess.DataType.AnsiString);
                parametersw[54].Value = customer.Country;
                // 小票机
                parametersw[55] = dataAccess.AddParameter("@PrintPosSmallBill", DataAccess.DataType.Integer);
                parametersw[55].Value = customer.PrintPosSmallBill ? 1 : 0;

                // ParentChannelID is always sent. GetCustomer reads it back only when the
                // procedure returns that column.
                parametersw[56] = dataAccess.AddParameter("@ParentChannelID", DataAccess.DataType.AnsiString);
                parametersw[56].Value = customer.ParentChannelID;
                DataAccess.CommandStruct mcommands2;
                mcommands2 = new DataAccess.CommandStruct();
                // All field values go to pn_SaveCustomer in a single stored-procedure call, with
                // @billState carrying the Added or Modified code.
                mcommands2.CommandText = "pn_SaveCustomer";
                mcommands2.Parameters = parametersw;
                mcommands2.CommandType = CommandType.StoredProcedure;
                commandss.Add(mcommands2);
            }

            if (billState != 3)
            {
                // machineNo must not be null for Added or Modified objects, because its Length is
                // read here. An empty array leaves the customer with no machine rows. One INSERT
                // is queued per entry, so a repeated machine id is queued twice.
                for (int i = 0; i < machineNo.Length; i++)
                {
                    DataAccess.CommandStruct myCommandStruct3 = new DataAccess.CommandStruct();
                    myCommandStruct3.CommandText = "INSERT INTO CustomerMachine(Customer_ID, MachineID) VALUES(@Customer_ID, @MachineID)";
                    myCommandStruct3.CommandType = CommandType.Text;
                    myCommandStruct3.Parameters = new IDataParameter[] {
                        dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.AnsiString),
                        dataAccess.AddParameter("@MachineID", DataAccess.DataType.AnsiString)
                    };
                    // Each queued insert has its own parameter objects, so later loop passes do
                    // not overwrite the values of earlier commands.
                    myCommandStruct3.Parameters[0].Value = customer.CustomerId;
                    myCommandStruct3.Parameters[1].Value = machineNo[i];
                    commandss.Add(myCommandStruct3);
                }
            }

            // When DB logging is on, the queued command texts are joined with commas into one log
            // line. The list always holds at least the CustomerMachine delete, so Substring(1)
            // always has a leading comma to strip.
            if (GlobalResource.IoLogDB == true)
            {
                string SQLstr = "";
                foreach (DataAccess.CommandStruct cs in commandss)
                {
                    SQLstr += "," + cs.CommandText;
                }

                SQLstr = SQLstr.Substring(1);
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行了多个存储过程" + SQLstr + "。");
            }

            // Runs only once every command is built. The success log below is written only if
            // ExecuteTran returns without throwing.
            dataAccess.ExecuteTran(commandss);
            if (GlobalResource.IoLogBusinessMethod == true)
            {
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行SaveCustomer(customer:object)。");
            }
            // The returned id is the one taken from the object, not a value produced by the
            // database.
            return customer.CustomerId;
        }

        /// <summary>
        /// 获取客户资料
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public LorsaTix.Base.Customer GetCustomer(string customerId)
        {
            // Reads one customer through pn_GetCustomer and copies the first returned row into a
            // new Customer. With no rows the method returns null, and any extra rows are ignored.
            LorsaTix.Base.Customer customer = null;
            DataAccess dataAccess = new DataAccess();
            // The empty array is replaced at once by a one-element array; only the second array is
            // sent.
            IDataParameter[] parametersw = new IDataParameter[]{};

            parametersw = new IDataParameter[1];
            parametersw[0] = dataAccess.AddParameter("@customerId", DataAccess.DataType.AnsiString);
            parametersw[0].Value = customerId;

            DataAccess.CommandStruct mcommands;
            mcommands = new DataAccess.CommandStruct();
            mcommands.CommandText = "pn_GetCustomer";
            mcommands.CommandType = CommandType.StoredProcedure;
            mcommands.Parameters = parametersw;

            // When DB logging is on, the log line includes the raw customer id.
            if (GlobalResource.IoLogDB == true)
            {
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetCustomer(@customerId:" + customerId + ")。");
            }
            DataTable myTable = dataAccess.ExecuteQueryDataTable(mcommands);

            if (myTable.Rows.Count >= 1)
            {
                customer = new LorsaTix.Base.Customer();
                customer.CustomerId = myTable.Rows[0]["customer_id"].ToString();
                customer.CustomerAbbrev = myTable.Rows[0]["abbrev"].ToString();
                customer.CustomerName = myTable.Rows[0]["customer_na"].ToString();
                customer.Address = myTable.Rows[0]["Address"].ToString();
                customer.Tel1 = myTable.Rows[0]["Tel1"].ToString();
                customer.Tel2 = myTable.Rows[0]["Tel2"].ToString();
                customer.Zipcode = myTable.Rows[0]["Zipcode"].ToString();
                customer.Fax = myTable.Rows[0]["Fax"].ToString();
                customer.Keyman = myTable.Rows[0]["Keyman"].ToString();
                customer.Mathod = myTable.Rows[0]["Mathod"].ToString();
                customer.Saletarget = Common.ToDouble(myTable.Rows[0]["Saletarget"].ToString());
                customer.Area = Common.ToDouble(myTable.Rows[0]["Area"].ToString());
                customer.Fee = Common.ToDouble(myTable.Rows[0]["Fee"].ToString());
                customer.Flag = Common.ToBool(myTable.Rows[0]["Flag"].ToString());
                customer.Email = myTable.Rows[0]["Email"].ToString();
                customer.Credit = Common.ToDouble(myTable.Rows[0]["Credit"].ToString());
                customer.Discount = Common.ToDouble(myTable.Rows[0]["Discount"].ToString());
                customer.Region = myTable.Rows[0]["Region"].ToString();
                customer.Group = myTable.Rows[0]["Group"].ToString();
                customer.Warehouse_No = myTable.Rows[0]["Warehouse_No"].ToString();
                customer.Calulate = Common.ToInt(myTable.Rows[0]["Calulate"].ToString());
                customer.SaleMan = myTable.Rows[0]["SaleMan"].ToString();
                customer.Fdiscount = Common.ToDouble(myTable.Rows[0]["Fdiscount"].ToString());
                customer.FormulaId = myTable.Rows[0]["FormulaId"].ToString();
                customer.OverCrdt = Common.ToBool(myTable.Rows[0]["OverCrdt"].ToString());
                customer.ExchangeRate = Common.ToDouble(myTable.Rows[0]["ExchangeRate"].ToString());
                customer.ExchangeCyc = Common.ToDouble(myTable.Rows[0]["ExchangeCyc"].ToString());
                customer.ExchangeFirst = Common.ToDouble(myTable.Rows[0]["ExchangeFirst"].ToString());
                customer.Level = Common.ToInt(myTable.Rows[0]["Level"].ToString());
                customer.City = myTable.Rows[0]["City"].ToString();
                customer.FictitiousPerson = myTable.Rows[0]["FictitiousPerson"].ToString();
                customer.Sort = myTable.Rows[0]["Sort"].ToString();
                customer.SortCycDays = Common.ToInt(myTable.Rows[0]["SortCycDays"].ToString());
                customer.Province = myTable.Rows[0]["Province"].ToString();
                customer.Remark = myTable.Rows[0]["Remark"].ToString();
                customer.PuDiscount = Common.ToDouble(myTable.Rows[0]["PuDiscount"].ToString());
                customer.MaiDiscount = Common.ToDouble(myTable.Rows[0]["MaiDiscount"].ToString());
                customer.DealInPattern = myTable.Rows[0]["DealInPattern"].ToString();
                // NULL dates leave the property at its current value. For a non-NULL value,
                // DateTime.TryParse always assigns its out argument, so text that fails to parse
                // yields DateTime.MinValue.
                if (myTable.Rows[0]["PractiseDate"] != DBNull.Value)
                {
                    DateTime practiseDate = customer.PractiseDate;
                    DateTime.TryParse(myTable.Rows[0]["PractiseDate"].ToString(), out practiseDate);
                    customer.PractiseDate = practiseDate;
                }
                if (myTable.Rows[0]["ShutOutDate"] != DBNull.Value)
                {
                    DateTime shutOutDate = customer.ShutOutDate;
                    DateTime.TryParse(myTable.Rows[0]["ShutOutDate"].ToString(), out shutOutDate);
                    customer.ShutOutDate = shutOutDate;
                }
                customer.Deposit = Common.ToDouble(myTable.Rows[0]["Deposit"].ToString());
                customer.ShutOut = Common.ToBool(myTable.Rows[0]["ShutOut"].ToString());
                customer.QiExchangeRate = Common.ToDouble(myTable.Rows[0]["QiExchangeRate"].ToString());
                customer.QiExchangeCyc = Common.ToInt(myTable.Rows[0]["QiExchangeCyc"].ToString());
                customer.BuExchangeRate = Common.ToDouble(myTable.Rows[0]["BuExchangeRate"].ToString());
                customer.BuExchangeCyc = Common.ToInt(myTable.Rows[0]["BuExchangeCyc"].ToString());
                customer.PuExchangeRate = Common.ToDouble(myTable.Rows[0]["PuExchangeRate"].ToString());
                customer.PuExchangeCyc = Common.ToInt(myTable.Rows[0]["PuExchangeCyc"].ToString());
                customer.DpPriceType = myTable.Rows[0]["DpPriceType"].ToString();
                customer.BalancePriceGetFromGoods = Common.ToBool(myTable.Rows[0]["BalancePriceGetFromGoods"].ToString());
                customer.AllowMinusStock = Common.ToBool(myTable.Rows[0]["AllowMinusStock"].ToString());
                customer.MarketPlaceDiscount = Common.ToDouble(myTable.Rows[0]["MarketPlaceDiscount"].ToString());
                //批发价类型
                customer.BalancePriceType = myTable.Rows[0]["BalancePriceType"].ToString();
                customer.Country = myTable.Rows[0]["Country"].ToString();
                // PrintPosSmallBill and ParentChannelID are read only when the procedure returns
                // those columns. Otherwise the properties keep their defaults.
                if (myTable.Columns.Contains("PrintPosSmallBill")) customer.PrintPosSmallBill=Common.ToBool(myTable.Rows[0]["PrintPosSmallBill"].ToString());
                if (myTable.Columns.Contains("ParentChannelID")) customer.ParentChannelID = myTable.Rows[0]["ParentChannelID"].ToString();
            }

            return customer;
        }

        /// <summary>
        /// 通过用户i的得到客户列表
        /// </summary>
        /// <param name="userId">用户id</param>
        /// <returns>机构资料数组</returns>
        public LorsaTix.Base.Customer[] GetCustomerListByUser(string userId)
        {
            // Calls pn_GetCustomerByUser with only @userId and maps every returned row. With no
            // rows it returns an empty array, never null. Unlike GetCustomer, it does not read
            // PrintPosSmallBill or ParentChannelID.
            LorsaTix.Base.Customer[] customers = new LorsaTix.Base.Customer[] { };
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parametersw = new IDataParameter[]{};

            parametersw = new IDataParameter[1];
            parametersw[0] = dataAccess.AddParameter("@userId", DataAccess.DataType.AnsiString);
            parametersw[0].Value = userId;

            DataAccess.CommandStruct mcommands;
            mcommands = new DataAccess.CommandStruct();
            mcommands.CommandText = "pn_GetCustomerByUser";
            mcommands.CommandType = CommandType.StoredProcedure;
            mcommands.Parameters = parametersw;

            if (GlobalResource.IoLogDB == true)
            {
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetCustomerByUser(@userId:" + userId + ")。");
            }
            DataTable myTable = dataAccess.ExecuteQueryDataTable(mcommands);

            if (myTable.Rows.Count >= 1)
            {
                // The array is sized to the row count and filled by index, so customers[i] matches
                // row i in the order the procedure returns them.
                customers = new LorsaTix.Base.Customer[myTable.Rows.Count];
                for (int i = 0; i < myTable.Rows.Count; i++)
                {
                    customers[i] = new LorsaTix.Base.Customer();
                    customers[i].CustomerId = myTable.Rows[i]["customer_id"].ToString();
                    customers[i].CustomerAbbrev = myTable.Rows[i]["abbrev"].ToString();
                    customers[i].CustomerName = myTable.Rows[i]["customer_na"].ToString();
                    customers[i].Address = myTable.Rows[i]["Address"].ToString();
                    customers[i].Tel1 = myTable.Rows[i]["Tel1"].ToString();
                    customers[i].Tel2 = myTable.Rows[i]["Tel2"].ToString();
                    customers[i].Zipcode = myTable.Rows[i]["Zipcode"].ToString();
                    customers[i].Fax = myTable.Rows[i]["Fax"].ToString();
                    customers[i].Keyman = myTable.Rows[i]["Keyman"].ToString();
                    customers[i].Mathod = myTable.Rows[i]["Mathod"].ToString();
                    customers[i].Saletarget = Common.ToDouble(myTable.Rows[i]["Saletarget"].ToString());
                    customers[i].Area = Common.ToDouble(myTable.Rows[i]["Area"].ToString());
                    customers[i].Fee = Common.ToDouble(myTable.Rows[i]["Fee"].ToString());
                    customers[i].Flag = Common.ToBool(myTable.Rows[i]["Flag"].ToString());
                    customers[i].Email = myTable.Rows[i]["Email"].ToString();
                    customers[i].Credit = Common.ToDouble(myTable.Rows[i]["Credit"].ToString());
                    customers[i].Discount = Common.ToDouble(myTable.Rows[i]["Discount"].ToString());
                    customers[i].Region = myTable.Rows[i]["Region"].ToString();
                    customers[i].Group = myTable.Rows[i]["Group"].ToString();
                    customers[i].Warehouse_No = myTable.Rows[i]["Warehouse_No"].ToString();
                    customers[i].Calulate = Common.ToInt(myTable.Rows[i]["Calulate"].ToString());
                    customers[i].SaleMan = myTable.Rows[i]["SaleMan"].ToString();
                    customers[i].Fdiscount = Common.ToDouble(myTable.Rows[i]["Fdiscount"].ToString());
                    customers[i].FormulaId = myTable.Rows[i]["FormulaId"].ToString();
                    customers[i].OverCrdt = Common.ToBool(myTable.Rows[i]["OverCrdt"].ToString());
                    customers[i].ExchangeRate = Common.ToDouble(myTable.Rows[i]["ExchangeRate"].ToString());
                    customers[i].ExchangeCyc = Common.ToDouble(myTable.Rows[i]["ExchangeCyc"].ToString());
                    customers[i].ExchangeFirst = Common.ToDouble(myTable.Rows[i]["ExchangeFirst"].ToString());
                    customers[i].Level = Common.ToInt(myTable.Rows[i]["Level"].ToString());
                    customers[i].City = myTable.Rows[i]["City"].ToString();
                    customers[i].FictitiousPerson = myTable.Rows[i]["FictitiousPerson"].ToString();
                    customers[i].Sort = myTable.Rows[i]["Sort"].ToString();
                    customers[i].SortCycDays = Common.ToInt(myTable.Rows[i]["SortCycDays"].ToString());
                    customers[i].Province = myTable.Rows[i]["Province"].ToString();
                    customers[i].Remark = myTable.Rows[i]["Remark"].ToString();
                    customers[i].PuDiscount = Common.ToDouble(myTable.Rows[i]["PuDiscount"].ToString());
                    customers[i].MaiDiscount = Common.ToDouble(myTable.Rows[i]["MaiDiscount"].ToString());
                    customers[i].DealInPattern = myTable.Rows[i]["DealInPattern"].ToString();
                    if (myTable.Rows[i]["PractiseDate"] != DBNull.Value)
                    {
                        DateTime practiseDate = customers[i].PractiseDate;
                        DateTime.TryParse(myTable.Rows[i]["PractiseDate"].ToString(), out practiseDate);
                        customers[i].PractiseDate = practiseDate;
                    }
                    if (myTable.Rows[i]["ShutOutDate"] != DBNull.Value)
                    {
                        DateTime shutOutDate = customers[i].ShutOutDate;
                        DateTime.TryParse(myTable.Rows[i]["ShutOutDate"].ToString(), out shutOutDate);
                        customers[i].ShutOutDate = shutOutDate;
                    }
                    customers[i].Deposit = Common.ToDouble(myTable.Rows[i]["Deposit"].ToString());
                    customers[i].ShutOut = Common.ToBool(myTable.Rows[i]["ShutOut"].ToString());
                    customers[i].QiExchangeRate = Common.ToDouble(myTable.Rows[i]["QiExchangeRate"].ToString());
                    customers[i].QiExchangeCyc = Common.ToInt(myTable.Rows[i]["QiExchangeCyc"].ToString());
                    customers[i].BuExchangeRate = Common.ToDouble(myTable.Rows[i]["BuExchangeRate"].ToString());
                    customers[i].BuExchangeCyc = Common.ToInt(myTable.Rows[i]["BuExchangeCyc"].ToString());
                    customers[i].PuExchangeRate = Common.ToDouble(myTable.Rows[i]["PuExchangeRate"].ToString());
                    customers[i].PuExchangeCyc = Common.ToInt(myTable.Rows[i]["PuExchangeCyc"].ToString());
                    customers[i].DpPriceType = myTable.Rows[i]["DpPriceType"].ToString();
                    customers[i].BalancePriceGetFromGoods = Common.ToBool(myTable.Rows[i]["BalancePriceGetFromGoods"].ToString());
                    customers[i].AllowMinusStock = Common.ToBool(myTable.Rows[i]["AllowMinusStock"].ToString());
                    customers[i].MarketPlaceDiscount = Common.ToDouble(myTable.Rows[i]["MarketPlaceDiscount"].ToString());
                    customers[i].BalancePriceType = myTable.Rows[i]["BalancePriceType"].ToString();
                    customers[i].Country = myTable.Rows[i]["Country"].ToString();
                }
            }
            // The success log is written after mapping, even when the array is empty.
            if (GlobalResource.IoLogBusinessMethod == true)
            {
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetCustomerListByUser(userId:" + userId + ")。");
            }
            return customers;
        }

        /// <summary>
        /// 通过用户id 客户编号,得到可编辑的客户列表(只用于验证编辑权限)
        /// </summary>
        /// <param name="userId">用户id</param>
        /// <returns>机构资料数组</returns>
        public LorsaTix.Base.Customer[] GetCustomerEditListByUser(string userId)
        {
            // Uses the same field mapping as GetCustomerListByUser but goes through
            // pn_GetCustomerEditByUser and writes no log. No rows gives an empty array.
            LorsaTix.Base.Customer[] customers = new LorsaTix.Base.Customer[] { };
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parametersw = new IDataParameter[]{};

            parametersw = new IDataParameter[1];
            parametersw[0] = dataAccess.AddParameter("@userId", DataAccess.DataType.AnsiString);
            parametersw[0].Value = userId;

            DataAccess.CommandStruct mcommands;
            mcommands = new DataAccess.CommandStruct();
            mcommands.CommandText = "pn_GetCustomerEditByUser";
            mcommands.CommandType = CommandType.StoredProcedure;
            mcommands.Parameters = parametersw;

            DataTable myTable = dataAccess.ExecuteQueryDataTable(mcommands);

            if (myTable.Rows.Count >= 1)
            {
                customers = new LorsaTix.Base.Customer[myTable.Rows.Count];
                for (int i = 0; i < myTable.Rows.Count; i++)
                {
                    customers[i] = new LorsaTix.Base.Customer();
                    customers[i].CustomerId = myTable.Rows[i]["customer_id"].ToString();
                    customers[i].CustomerAbbrev = myTable.Rows[i]["abbrev"].ToString();
                    customers[i].CustomerName = myTable.Rows[i]["customer_na"].ToString();
                    customers[i].Address = myTable.Rows[i]["Address"].ToString();
                    customers[i].Tel1 = myTable.Rows[i]["Tel1"].ToString();
                    customers[i].Tel2 = myTable.Rows[i]["Tel2"].ToString();
                    customers[i].Zipcode = myTable.Rows[i]["Zipcode"].ToString();
                    customers[i].Fax = myTable.Rows[i]["Fax"].ToString();
                    customers[i].Keyman = myTable.Rows[i]["Keyman"].ToString();
                    customers[i].Mathod = myTable.Rows[i]["Mathod"].ToString();
                    customers[i].Saletarget = Common.ToDouble(myTable.Rows[i]["Saletarget"].ToString());
                    customers[i].Area = Common.ToDouble(myTable.Rows[i]["Area"].ToString());
                    customers[i].Fee = Common.ToDouble(myTable.Rows[i]["Fee"].ToString());
                    customers[i].Flag = Common.ToBool(myTable.Rows[i]["Flag"].ToString());
                    customers[i].Email = myTable.Rows[i]["Email"].ToString();
                    customers[i].Credit = Common.ToDouble(myTable.Rows[i]["Credit"].ToString());
                    customers[i].Discount = Common.ToDouble(myTable.Rows[i]["Discount"].ToString());
                    customers[i].Region = myTable.Rows[i]["Region"].ToString();
                    customers[i].Group = myTable.Rows[i]["Group"].ToString();
                    customers[i].Warehouse_No = myTable.Rows[i]["Warehouse_No"].ToString();
                    customers[i].Calulate = Common.ToInt(myTable.Rows[i]["Calulate"].ToString());
                    customers[i].SaleMan = myTable.Rows[i]["SaleMan"].ToString();
                    customers[i].Fdiscount = Common.ToDouble(myTable.Rows[i]["Fdiscount"].ToString());
                    customers[i].FormulaId = myTable.Rows[i]["FormulaId"].ToString();
                    customers[i].OverCrdt = Common.ToBool(myTable.Rows[i]["OverCrdt"].ToString());
                    customers[i].ExchangeRate = Common.ToDouble(myTable.Rows[i]["ExchangeRate"].ToString());
                    customers[i].ExchangeCyc = Common.ToDouble(myTable.Rows[i]["ExchangeCyc"].ToString());
                    customers[i].ExchangeFirst = Common.ToDouble(myTable.Rows[i]["ExchangeFirst"].ToString());
                    customers[i].Level = Common.ToInt(myTable.Rows[i]["Level"].ToString());
                    customers[i].City = myTable.Rows[i]["City"].ToString();
                    customers[i].FictitiousPerson = myTable.Rows[i]["FictitiousPerson"].ToString();
                    customers[i].Sort = myTable.Rows[i]["Sort"].ToString();
                    customers[i].SortCycDays = Common.ToInt(myTable.Rows[i]["SortCycDays"].ToString());
                    customers[i].Province = myTable.Rows[i]["Province"].ToString();
                    customers[i].Remark = myTable.Rows[i]["Remark"].ToString();
                    customers[i].PuDiscount = Common.ToDouble(myTable.Rows[i]["PuDiscount"].ToString());
                    customers[i].MaiDiscount = Common.ToDouble(myTable.Rows[i]["MaiDiscount"].ToString());
                    customers[i].DealInPattern = myTable.Rows[i]["DealInPattern"].ToString();
                    if (myTable.Rows[i]["PractiseDate"] != DBNull.Value)
                    {
                        DateTime practiseDate = customers[i].PractiseDate;
                        DateTime.TryParse(myTable.Rows[i]["PractiseDate"].ToString(), out practiseDate);
                        customers[i].PractiseDate = practiseDate;
                    }
                    if (myTable.Rows[i]["ShutOutDate"] != DBNull.Value)
                    {
                        DateTime shutOutDate = customers[i].ShutOutDate;
                        DateTime.TryParse(myTable.Rows[i]["ShutOutDate"].ToString(), out shutOutDate);
                        customers[i].ShutOutDate = shutOutDate;
                    }
                    customers[i].Deposit = Common.ToDouble(myTable.Rows[i]["Deposit"].ToString());
                    customers[i].ShutOut = Common.ToBool(myTable.Rows[i]["ShutOut"].ToString());
                    customers[i].QiExchangeRate = Common.ToDouble(myTable.Rows[i]["QiExchangeRate"].ToString());
                    customers[i].QiExchangeCyc = Common.ToInt(myTable.Rows[i]["QiExchangeCyc"].ToString());
                    customers[i].BuExchangeRate = Common.ToDouble(myTable.Rows[i]["BuExchangeRate"].ToString());
                    customers[i].BuExchangeCyc = Common.ToInt(myTable.Rows[i]["BuExchangeCyc"].ToString());
                    customers[i].PuExchangeRate = Common.ToDouble(myTable.Rows[i]["PuExchangeRate"].ToString());
                    customers[i].PuExchangeCyc = Common.ToInt(myTable.Rows[i]["PuExchangeCyc"].ToString());
                    customers[i].DpPriceType = myTable.Rows[i]["DpPriceType"].ToString();
                    customers[i].BalancePriceGetFromGoods = Common.ToBool(myTable.Rows[i]["BalancePriceGetFromGoods"].ToString());
                    customers[i].AllowMinusStock = Common.ToBool(myTable.Rows[i]["AllowMinusStock"].ToString());
                    customers[i].MarketPlaceDiscount = Common.ToDouble(myTable.Rows[i]["MarketPlaceDiscount"].ToString());
                    customers[i].BalancePriceType = myTable.Rows[i]["BalancePriceType"].ToString();
                    customers[i].Country = myTable.Rows[i]["Country"].ToString();
                }
            }
            return customers;
        }

        /// <summary>
        /// 通过用户id 客户编号,得到客户列表,用于二级发货
        /// </summary>
        /// <param name="userId">用户id</param>
        /// <returns>机构资料数组</returns>
        public LorsaTix.Base.Customer[] GetCustomerListByUserForMoveIO(string userId, string customerId)
        {
            // Passes both @userId and @customerId to pn_GetCustomerByUserByMoveIO and maps every
            // row with the shared field list. An empty result gives an empty array.
            LorsaTix.Base.Customer[] customers = new LorsaTix.Base.Customer[] { };
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parametersw = new IDataParameter[]{};

            parametersw = new IDataParameter[2];
            parametersw[0] = dataAccess.AddParameter("@userId", DataAccess.DataType.AnsiString);
            parametersw[0].Value = userId;
            parametersw[1] = dataAccess.AddParameter("@customerId", DataAccess.DataType.AnsiString);
            parametersw[1].Value = customerId;

            DataAccess.CommandStruct mcommands;
            mcommands = new DataAccess.CommandStruct();
            mcommands.CommandText = "pn_GetCustomerByUserByMoveIO";
            mcommands.CommandType = CommandType.StoredProcedure;
            mcommands.Parameters = parametersw;

            DataTable myTable = dataAccess.ExecuteQueryDataTable(mcommands);

            if (myTable.Rows.Count >= 1)
            {
                customers = new LorsaTix.Base.Customer[myTable.Rows.Count];
                for (int i = 0; i < myTable.Rows.Count; i++)
                {
                    customers[i] = new LorsaTix.Base.Customer();
                    customers[i].CustomerId = myTable.Rows[i]["customer_id"].ToString();
                    customers[i].CustomerAbbrev = myTable.Rows[i]["abbrev"].ToString();
                    customers[i].CustomerName = myTable.Rows[i]["customer_na"].ToString();
                    customers[i].Address = myTable.Rows[i]["Address"].ToString();
                    customers[i].Tel1 = myTable.Rows[i]["Tel1"].ToString();
                    customers[i].Tel2 = myTable.Rows[i]["Tel2"].ToString();
                    customers[i].Zipcode = myTable.Rows[i]["Zipcode"].ToString();
                    customers[i].Fax = myTable.Rows[i]["Fax"].ToString();
                    customers[i].Keyman = myTable.Rows[i]["Keyman"].ToString();
                    customers[i].Mathod = myTable.Rows[i]["Mathod"].ToString();
                    customers[i].Saletarget = Common.ToDouble(myTable.Rows[i]["Saletarget"].ToString());
                    customers[i].Area = Common.ToDouble(myTable.Rows[i]["Area"].ToString());
                    customers[i].Fee = Common.ToDouble(myTable.Rows[i]["Fee"].ToString());
                    customers[i].Flag = Common.ToBool(myTable.Rows[i]["Flag"].ToString());
                    customers[i].Email = myTable.Rows[i]["Email"].ToString();
                    customers[i].Credit = Common.ToDouble(myTable.Rows[i]["Credit"].ToString());
                    customers[i].Discount = Common.ToDouble(myTable.Rows[i]["Discount"].ToString());
                    customers[i].Region = myTable.Rows[i]["Region"].ToString();
                    customers[i].Group = myTable.Rows[i]["Group"].ToString();
                    customers[i].Warehouse_No = myTable.Rows[i]["Warehouse_No"].ToString();
                    customers[i].Calulate = Common.ToInt(myTable.Rows[i]["Calulate"].ToString());
                    customers[i].SaleMan = myTable.Rows[i]["SaleMan"].ToString();
                    customers[i].Fdiscount = Common.ToDouble(myTable.Rows[i]["Fdiscount"].ToString());
                    customers[i].FormulaId = myTable.Rows[i]["FormulaId"].ToString();
                    customers[i].OverCrdt = Common.ToBool(myTable.Rows[i]["OverCrdt"].ToString());
                    customers[i].ExchangeRate = Common.ToDouble(myTable.Rows[i]["ExchangeRate"].ToString());
                    customers[i].ExchangeCyc = Common.ToDouble(myTable.Rows[i]["ExchangeCyc"].ToString());
                    customers[i].ExchangeFirst = Common.ToDouble(myTable.Rows[i]["ExchangeFirst"].ToString());
                    customers[i].Level = Common.ToInt(myTable.Rows[i]["Level"].ToString());
                    customers[i].City = myTable.Rows[i]["City"].ToString();
                    customers[i].FictitiousPerson = myTable.Rows[i]["FictitiousPerson"].ToString();
                    customers[i].Sort = myTable.Rows[i]["Sort"].ToString();
                    customers[i].SortCycDays = Common.ToInt(myTable.Rows[i]["SortCycDays"].ToString());
                    customers[i].Province = myTable.Rows[i]["Province"].ToString();
                    customers[i].Remark = myTable.Rows[i]["Remark"].ToString();
                    customers[i].PuDiscount = Common.ToDouble(myTable.Rows[i]["PuDiscount"].ToString());
                    customers[i].MaiDiscount = Common.ToDouble(myTable.Rows[i]["MaiDiscount"].ToString());
                    customers[i].DealInPattern = myTable.Rows[i]["DealInPattern"].ToString();
                    if (myTable.Rows[i]["PractiseDate"] != DBNull.Value)
                    {
                        DateTime practiseDate = customers[i].PractiseDate;
                        DateTime.TryParse(myTable.Rows[i]["PractiseDate"].ToString(), out practiseDate);
                        customers[i].PractiseDate = practiseDate;
                    }
                    if (myTable.Rows[i]["ShutOutDate"] != DBNull.Value)
                    {
                        DateTime shutOutDate = customers[i].ShutOutDate;
                        DateTime.TryParse(myTable.Rows[i]["ShutOutDate"].ToString(), out shutOutDate);
                        customers[i].ShutOutDate = shutOutDate;
                    }
                    customers[i].Deposit = Common.ToDouble(myTable.Rows[i]["Deposit"].ToString());
                    customers[i].ShutOut = Common.ToBool(myTable.Rows[i]["ShutOut"].ToString());
                    customers[i].QiExchangeRate = Common.ToDouble(myTable.Rows[i]["QiExchangeRate"].ToString());
                    customers[i].QiExchangeCyc = Common.ToInt(myTable.Rows[i]["QiExchangeCyc"].ToString());
                    customers[i].BuExchangeRate = Common.ToDouble(myTable.Rows[i]["BuExchangeRate"].ToString());
                    customers[i].BuExchangeCyc = Common.ToInt(myTable.Rows[i]["BuExchangeCyc"].ToString());
                    customers[i].PuExchangeRate = Common.ToDouble(myTable.Rows[i]["PuExchangeRate"].ToString());
                    customers[i].PuExchangeCyc = Common.ToInt(myTable.Rows[i]["PuExchangeCyc"].ToString());
                    customers[i].DpPriceType = myTable.Rows[i]["DpPriceType"].ToString();
                    customers[i].BalancePriceGetFromGoods = Common.ToBool(myTable.Rows[i]["BalancePriceGetFromGoods"].ToString());
                    customers[i].AllowMinusStock = Common.ToBool(myTable.Rows[i]["AllowMinusStock"].ToString());
                    customers[i].MarketPlaceDiscount = Common.ToDouble(myTable.Rows[i]["MarketPlaceDiscount"].ToString());
                    customers[i].BalancePriceType = myTable.Rows[i]["BalancePriceType"].ToString();
                    customers[i].Country = myTable.Rows[i]["Country"].ToString();
                }
            }
            return customers;
        }

        /// <summary>
        /// 通过用户id 客户编号,得到用户关系表数据
        /// </summary>
        /// <param name="userId">用户id</param>
        /// <returns>机构资料数组</returns>
        public LorsaTix.Base.Customer GetCustomerByUser(string userId, string customer_ID)
        {
            // Calls the same pn_GetCustomerByUser procedure as GetCustomerListByUser, adding
            // @Customer_ID as a second parameter. It keeps only the first row and returns null
            // when there are none.
            LorsaTix.Base.Customer customer = null;
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parametersw = new IDataParameter[]{};

            parametersw = new IDataParameter[2];
            parametersw[0] = dataAccess.AddParameter("@userId", DataAccess.DataType.AnsiString);
            parametersw[0].Value = userId;
            // Length - 1 is index 1 here, since the array was sized to two just above.
            parametersw[parametersw.Length - 1] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.AnsiString);
            parametersw[parametersw.Length - 1].Value = customer_ID;

            DataAccess.CommandStruct mcommands;
            mcommands = new DataAccess.CommandStruct();
            mcommands.CommandText = "pn_GetCustomerByUser";
            mcommands.CommandType = CommandType.StoredProcedure;
            mcommands.Parameters = parametersw;

            DataTable myTable = dataAccess.ExecuteQueryDataTable(mcommands);

            if (myTable.Rows.Count >= 1)
            {
                customer = new LorsaTix.Base.Customer();
                customer.CustomerId = myTable.Rows[0]["customer_id"].ToString();
                customer.CustomerAbbrev = myTable.Rows[0]["abbrev"].ToString();
                customer.CustomerName = myTable.Rows[0]["customer_na"].ToString();
                customer.Address = myTable.Rows[0]["Address"].ToString();
                customer.Tel1 = myTable.Rows[0]["Tel1"].ToString();
                customer.Tel2 = myTable.Rows[0]["Tel2"].ToString();
                customer.Zipcode = myTable.Rows[0]["Zipcode"].ToString();
                customer.Fax = myTable.Rows[0]["Fax"].ToString();
                customer.Keyman = myTable.Rows[0]["Keyman"].ToString();
                customer.Mathod = myTable.Rows[0]["Mathod"].ToString();
                customer.Saletarget = Common.ToDouble(myTable.Rows[0]["Saletarget"].ToString());
                customer.Area = Common.ToDouble(myTable.Rows[0]["Area"].ToString());
                customer.Fee = Common.ToDouble(myTable.Rows[0]["Fee"].ToString());
                customer.Flag = Common.ToBool(myTable.Rows[0]["Flag"].ToString());
                customer.Email = myTable.Rows[0]["Email"].ToString();
                customer.Credit = Common.ToDouble(myTable.Rows[0]["Credit"].ToString());
                customer.Discount = Common.ToDouble(myTable.Rows[0]["Discount"].ToString());
                customer.Region = myTable.Rows[0]["Region"].ToString();
                customer.Group = myTable.Rows[0]["Group"].ToString();
                customer.Warehouse_No = myTable.Rows[0]["Warehouse_No"].ToString();
                customer.Calulate = Common.ToInt(myTable.Rows[0]["Calulate"].ToString());
                customer.SaleMan = myTable.Rows[0]["SaleMan"].ToString();
                customer.Fdiscount = Common.ToDouble(myTable.Rows[0]["Fdiscount"].ToString());
                customer.FormulaId = myTable.Rows[0]["FormulaId"].ToString();
                customer.OverCrdt = Common.ToBool(myTable.Rows[0]["OverCrdt"].ToString());
                customer.ExchangeRate = Common.ToDouble(myTable.Rows[0]["ExchangeRate"].ToString());
                customer.ExchangeCyc = Common.ToDouble(myTable.Rows[0]["ExchangeCyc"].ToString());
                customer.ExchangeFirst = Common.ToDouble(myTable.Rows[0]["ExchangeFirst"].ToString());
                customer.Level = Common.ToInt(myTable.Rows[0]["Level"].ToString());
                customer.City = myTable.Rows[0]["City"].ToString();
                customer.FictitiousPerson = myTable.Rows[0]["FictitiousPerson"].ToString();
                customer.Sort = myTable.Rows[0]["Sort"].ToString();
                customer.SortCycDays = Common.ToInt(myTable.Rows[0]["SortCycDays"].ToString());
                customer.Province = myTable.Rows[0]["Province"].ToString();
                customer.Remark = myTable.Rows[0]["Remark"].ToString();
                customer.PuDiscount = Common.ToDouble(myTable.Rows[0]["PuDiscount"].ToString());
                customer.MaiDiscount = Common.ToDouble(myTable.Rows[0]["MaiDiscount"].ToString());
                customer.DealInPattern = myTable.Rows[0]["DealInPattern"].ToString();
                if (myTable.Rows[0]["PractiseDate"] != DBNull.Value)
                {
                    DateTime practiseDate = customer.PractiseDate;
                    DateTime.TryParse(myTable.Rows[0]["PractiseDate"].ToString(), out practiseDate);
                    customer.PractiseDate = practiseDate;
                }
                if (myTable.Rows[0]["ShutOutDate"] != DBNull.Value)
                {
                    DateTime shutOutDate = customer.ShutOutDate;
                    DateTime.TryParse(myTable.Rows[0]["ShutOutDate"].ToString(), out shutOutDate);
                    customer.ShutOutDate = shutOutDate;
                }
                customer.Deposit = Common.ToDouble(myTable.Rows[0]["Deposit"].ToString());
                customer.ShutOut = Common.ToBool(myTable.Rows[0]["ShutOut"].ToString());
                customer.QiExchangeRate = Common.ToDouble(myTable.Rows[0]["QiExchangeRate"].ToString());
                customer.QiExchangeCyc = Common.ToInt(myTable.Rows[0]["QiExchangeCyc"].ToString());
                customer.BuExchangeRate = Common.ToDouble(myTable.Rows[0]["BuExchangeRate"].ToString());
                customer.BuExchangeCyc = Common.ToInt(myTable.Rows[0]["BuExchangeCyc"].ToString());
                customer.PuExchangeRate = Common.ToDouble(myTable.Rows[0]["PuExchangeRate"].ToString());
                customer.PuExchangeCyc = Common.ToInt(myTable.Rows[0]["PuExchangeCyc"].ToString());
                customer.DpPriceType = myTable.Rows[0]["DpPriceType"].ToString();
                customer.BalancePriceGetFromGoods = Common.ToBool(myTable.Rows[0]["BalancePriceGetFromGoods"].ToString());
                customer.AllowMinusStock = Common.ToBool(myTable.Rows[0]["AllowMinusStock"].ToString());
                customer.MarketPlaceDiscount = Common.ToDouble(myTable.Rows[0]["MarketPlaceDiscount"].ToString());
                customer.BalancePriceType = myTable.Rows[0]["BalancePriceType"].ToString();
                customer.Country = myTable.Rows[0]["Country"].ToString();
            }

            return customer;
        }

        /// <summary>
        /// 组合客户过滤器参数
        /// </summary>
        /// <param name="filter">客户过滤器</param>
        /// <returns>返回参数字符串</returns>
        private string ParseFilter(LorsaTix.Filter.CustomerFilter filter)
        {
            // Turns a CustomerFilter into a SQL fragment of " AND …" clauses, embedding values as
            // quoted literals with single quotes doubled. s and e wrap each text value: by default
            // they form a substring LIKE, and Equels makes it exact equality. Example: Customer_id
            // "A'1" gives " AND Customer_id like '%A''1%'" with Like, or " AND Customer_id='A''1'"
            // with Equels.
            string s = " like '%";
            string e = "%'";
            // Only Equels and Like are handled. Any other CompareType keeps the LIKE defaults set
            // above.
            switch (filter.CompareType)
            {
                case FilterType.CompareType.Equels:
                    s = "='";
                    e = "'";
                    break;
                case FilterType.CompareType.Like:
                    s = " like '%";
                    e = "%'";
                    break;
            }
            // The permission table is chosen by IsEditRight and spliced into the text.
            string rightCustTable = "RightCust";
            if (filter.IsEditRight)
            {
                rightCustTable = "RightCustEdit";
            }
            string sWhere = "";
            // A user number adds two EXISTS tests joined by OR: a permission row naming this
            // customer, or a '全部' row for the user, which matches every customer. A null or empty
            // UserNo adds no permission test.
            if (!string.IsNullOrEmpty(filter.UserNo))
            {
                sWhere += " AND (EXISTS (SELECT * FROM " + rightCustTable + " WHERE Customer_id=a.Customer_id AND UserNo='" + filter.UserNo.Replace("'", "''") + "') OR EXISTS (SELECT * FROM "+rightCustTable+" WHERE Customer_id='全部' AND UserNo='" + filter.UserNo.Replace("'", "''") + "'))";
            }
           
            // Each text field is skipped when it is null or empty, so only filled fields narrow
            // the result.
            if (filter.Customer_id != null)
            {
                if (!filter.Customer_id.Equals("")) sWhere += " AND Customer_id" + s + filter.Customer_id.Replace("'", "''") + e;
            }
            if (filter.Customer_na != null)
            {
                if (!filter.Customer_na.Equals("")) sWhere += " AND Customer_na" + s + filter.Customer_na.Replace("'", "''") + e;
            }
            if (filter.Abbrev != null)
            {
                if (!filter.Abbrev.Equals("")) sWhere += " AND Abbrev" + s + filter.Abbrev.Replace("'", "''") + e;
            }
            if (filter.Address != null)
            {
                if (!filter.Address.Equals("")) sWhere += " AND Address" + s + filter.Address.Replace("'", "''") + e;
            }
            if (filter.Tel1 != null)
            {
                if (!filter.Tel1.Equals("")) sWhere += " AND Tel1" + s + filter.Tel1.Replace("'", "''") + e;
            }
            if (filter.Tel2 != null)
            {
                if (!filter.Tel2.Equals("")) sWhere += " AND Tel2" + s + filter.Tel2.Replace("'", "''") + e;
            }
            if (filter.Zipcode != null)
            {
                if (!filter.Zipcode.Equals("")) sWhere += " AND Zipcode" + s + filter.Zipcode.Replace("'", "''") + e;
            }
            if (filter.Fax != null)
            {
                if (!filter.Fax.Equals("")) sWhere += " AND Fax" + s + filter.Fax.Replace("'", "''") + e;
            }
            if (filter.Keyman != null)
            {
                if (!filter.Keyman.Equals("")) sWhere += " AND Keyman" + s + filter.Keyman.Replace("'", "''") + e;
            }
            if (filter.Mathod != null)
            {
                if (!filter.Mathod.Equals("")) sWhere += " AND Mathod" + s + filter.Mathod.Replace("'", "''") + e;
            }
            // These are three-state flags. All adds nothing; TrueValue compares IsNull(column,0)
            // with 1, and any other value compares it with 0, so a NULL column counts as false.
            if (filter.Flag != BoolState.All)
            {
                sWhere += " AND IsNull(Flag,0)= " + (filter.Flag == BoolState.TrueValue ? "1" : "0");
            }
            if (filter.Email != null)
            {
                if (!filter.Email.Equals("")) sWhere += " AND Email" + s + filter.Email.Replace("'", "''") + e;
            }
            if (filter.Region != null)
            {
                if (!filter.Region.Equals("")) sWhere += " AND Region" + s + filter.Region.Replace("'", "''") + e;
            }
            if (filter.Group != null)
            {
                if (!filter.Group.Equals("")) sWhere += " AND [Group]" + s + filter.Group.Replace("'", "''") + e;
            }
            if (filter.Warehouse_No != null)
            {
                if (!filter.Warehouse_No.Equals("")) sWhere += " AND Warehouse_No" + s + filter.Warehouse_No.Replace("'", "''") + e;
            }
            if (filter.SaleMan != null)
            {
                if (!filter.SaleMan.Equals("")) sWhere += " AND SaleMan" + s + filter.SaleMan.Replace("'", "''") + e;
            }
            if (filter.FormulaId != null)
            {
                if (!filter.FormulaId.Equals("")) sWhere += " AND FormulaId" + s + filter.FormulaId.Replace("'", "''") + e;
            }
            if (filter.OverCrdt != BoolState.All)
            {
                sWhere += " AND IsNull(OverCrdt,0)= " + (filter.OverCrdt == BoolState.TrueValue ? "1" : "0");
            }
            if (filter.City != null)
            {
                if (!filter.City.Equals("")) sWhere += " AND City" + s + filter.City.Replace("'", "''") + e;
            }
            if (filter.FictitiousPerson != null)
            {
                if (!filter.FictitiousPerson.Equals("")) sWhere += " AND FictitiousPerson" + s + filter.FictitiousPerson.Replace("'", "''") + e;
            }
            if (filter.Sort != null)
            {
                if (!filter.Sort.Equals("")) sWhere += " AND Sort" + s + filter.Sort.Replace("'", "''") + e;
            }
            if (filter.Province != null)
            {
                if (!filter.Province.Equals("")) sWhere += " AND Province" + s + filter.Province.Replace("'", "''") + e;
            }
            if (filter.Remark != null)
            {
                if (!filter.Remark.Equals("")) sWhere += " AND Remark" + s + filter.Remark.Replace("'", "''") + e;
            }
            if (filter.DealInPattern != null)
            {
                if (!filter.DealInPattern.Equals("")) sWhere += " AND DealInPattern" + s + filter.DealInPattern.Replace("'", "''") + e;
            }
            if (filter.ShutOut != BoolState.All)
            {
                sWhere += " AND IsNull(ShutOut,0)= " + (filter.ShutOut == BoolState.TrueValue ? "1" : "0");
            }
            if (filter.DpPriceType != null)
            {
                if (!filter.DpPriceType.Equals("")) sWhere += " AND DpPriceType" + s + filter.DpPriceType.Replace("'", "''") + e;
            }
            if (filter.BalancePriceGetFromGoods != BoolState.All)
            {
                sWhere += " AND IsNull(BalancePriceGetFromGoods,0)= " + (filter.BalancePriceGetFromGoods == BoolState.TrueValue ? "1" : "0");
            }
            if (filter.AllowMinusStock != BoolState.All)
            {
                sWhere += " AND IsNull(AllowMinusStock,0)= " + (filter.AllowMinusStock == BoolState.TrueValue ? "1" : "0");
            }
            if (filter.BalancePriceType != null)
            {
                if (!filter.BalancePriceType.Equals("")) sWhere += " AND BalancePriceType" + s + filter.BalancePriceType.Replace("'", "''") + e;
            }
            if (filter.Country != null)
            {
                if (!filter.Country.Equals("")) sWhere += " AND Country" + s + filter.Country.Replace("'", "''") + e;
            }
            // FilterString is appended exactly as given, with no quoting, after the field clauses.
            if (!string.IsNullOrEmpty(filter.FilterString))
            {
                sWhere += filter.FilterString;
            }

            //如果包含下级客户
            if (filter.IsContainsDownLine)
            {
                // Down-line customers are found by calling Find with a synthetic condition table
                // of __UserNo, IsAgent=1 and IsEditRight, so Find applies the user's permission
                // check and the channel subtree. When the user has no channel, Find returns every
                // customer the user may see. The resulting ids become a quoted IN list, e.g. C1
                // and C2 give " AND a.Customer_id IN ('C1','C2')".
                System.Data.DataSet ds = new DataSet();
                System.Data.DataTable tbl = new DataTable();

                tbl.Columns.Add("ID", typeof(string));
                tbl.Columns.Add("Data", typeof(string));
                tbl.Rows.Add(new object[] { "__UserNo", filter.UserNo});
                tbl.Rows.Add(new object[] { "IsAgent", "1" });
                tbl.Rows.Add(new object[] { "IsEditRight", filter.IsEditRight?"1":"0" });
                ds.Tables.Add(tbl);

                // Find runs its own query here, before the outer procedure call, and only table 0
                // of its result is read.
                DataTable tblC = Find(ds).Tables[0];
                string strInCustomers = "";
                foreach (DataRow dr in tblC.Rows)
                {
                    strInCustomers += ",'" + dr["Customer_ID"].ToString().Replace("'", "''") + "'";
                }
                // An empty IN () list is not valid T-SQL, so the empty case takes the else branch.
                if (strInCustomers.Length > 0)
                {
                    strInCustomers = strInCustomers.Remove(0, 1);
                    sWhere += " AND a.Customer_id IN ("+strInCustomers+")";
                }else
                {
                    sWhere += " AND 1 = 2";//防止下级搜索为空时自动搜索全部
                }
            }

            // Company_ID and PropertyLevel come after the down-line clause. Their position does
            // not change the result, because every clause is joined with AND.
            if (filter.Company_ID != null)
            {
                if (!filter.Company_ID.Equals("")) sWhere += " AND Company_ID" + s + filter.Company_ID.Replace("'", "''") + e;
            }
            if (filter.PropertyLevel != null)
            {
                if (!filter.PropertyLevel.Equals("")) sWhere += " AND PropertyLevel" + s + filter.PropertyLevel.Replace("'", "''") + e;
            }

            return sWhere;
        }

        /// <summary>
        /// 根据客户过滤器得到客户列表
        /// </summary>
        /// <param name="filter">客户过滤器</param>
        /// <returns>客户列表</returns>
        public LorsaTix.Base.Customer[] GetCustomerListByFilter(LorsaTix.Filter.CustomerFilter filter)
        {
            // Passes the fragment from ParseFilter as the single @filter string to
            // pn_GetCustomerList and maps every returned row. No rows gives an empty array.
            LorsaTix.Base.Customer[] customers = new LorsaTix.Base.Customer[] { };
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parametersw = new IDataParameter[]{};

            parametersw = new IDataParameter[] { dataAccess.AddParameter("@filter", DataAccess.DataType.AnsiString) };
            // When IsContainsDownLine is set, ParseFilter runs Find, and so a database query,
            // before this procedure call is made.
            parametersw[0].Value = ParseFilter(filter);

            DataAccess.CommandStruct mcommands;
            mcommands = new DataAccess.CommandStruct();
            mcommands.CommandText = "pn_GetCustomerList";
            mcommands.CommandType = CommandType.StoredProcedure;
            mcommands.Parameters = parametersw;
            if (GlobalResource.IoLogDB == true)
            {
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetCustomerList()。");
            }
            DataTable myTable = dataAccess.ExecuteQueryDataTable(mcommands);
            if (myTable.Rows.Count >= 1)
            {
                customers = new LorsaTix.Base.Customer[myTable.Rows.Count];
                for (int i = 0; i < myTable.Rows.Count; i++)
                {
                    customers[i] = new LorsaTix.Base.Customer();
                    customers[i].CustomerId = myTable.Rows[i]["Customer_id"].ToString();
                    customers[i].CustomerName = myTable.Rows[i]["Customer_na"].ToString();
                    customers[i].CustomerAbbrev = myTable.Rows[i]["Abbrev"].ToString();
                    customers[i].Address = myTable.Rows[i]["Address"].ToString();
                    customers[i].Tel1 = myTable.Rows[i]["Tel1"].ToString();
                    customers[i].Tel2 = myTable.Rows[i]["Tel2"].ToString();
                    customers[i].Zipcode = myTable.Rows[i]["Zipcode"].ToString();
                    customers[i].Fax = myTable.Rows[i]["Fax"].ToString();
                    customers[i].Keyman = myTable.Rows[i]["Keyman"].ToString();
                    customers[i].Mathod = myTable.Rows[i]["Mathod"].ToString();
                    customers[i].Saletarget = Common.ToDouble(myTable.Rows[i]["Saletarget"].ToString());
                    customers[i].Area = Common.ToDouble(myTable.Rows[i]["Area"].ToString());
                    customers[i].Fee = Common.ToDouble(myTable.Rows[i]["Fee"].ToString());
                    customers[i].Flag = Common.ToBool(myTable.Rows[i]["Flag"].ToString());
                    customers[i].Email = myTable.Rows[i]["Email"].ToString();
                    customers[i].Credit = Common.ToDouble(myTable.Rows[i]["Credit"].ToString());
                    customers[i].Discount = Common.ToDouble(myTable.Rows[i]["Discount"].ToString());
                    customers[i].Region = myTable.Rows[i]["Region"].ToString();
                    customers[i].Group = myTable.Rows[i]["Group"].ToString();
                    customers[i].Warehouse_No = myTable.Rows[i]["Warehouse_No"].ToString();
                    customers[i].Calulate = Common.ToInt(myTable.Rows[i]["Calulate"].ToString());
                    customers[i].SaleMan = myTable.Rows[i]["SaleMan"].ToString();
                    customers[i].Fdiscount = Common.ToDouble(myTable.Rows[i]["Fdiscount"].ToString());
                    customers[i].FormulaId = myTable.Rows[i]["FormulaId"].ToString();
                    customers[i].OverCrdt = Common.ToBool(myTable.Rows[i]["OverCrdt"].ToString());
                    customers[i].ExchangeRate = Common.ToDouble(myTable.Rows[i]["ExchangeRate"].ToString());
                    customers[i].ExchangeCyc = Common.ToDouble(myTable.Rows[i]["ExchangeCyc"].ToString());
                    customers[i].ExchangeFirst = Common.ToDouble(myTable.Rows[i]["ExchangeFirst"].ToString());
                    customers[i].Level = Common.ToInt(myTable.Rows[i]["Level"].ToString());
                    customers[i].City = myTable.Rows[i]["City"].ToString();
                    customers[i].FictitiousPerson = myTable.Rows[i]["FictitiousPerson"].ToString();
                    customers[i].Sort = myTable.Rows[i]["Sort"].ToString();
                    customers[i].SortCycDays = Common.ToInt(myTable.Rows[i]["SortCycDays"].ToString());
                    customers[i].Province = myTable.Rows[i]["Province"].ToString();
                    customers[i].Remark = myTable.Rows[i]["Remark"].ToString();
                    customers[i].PuDiscount = Common.ToDouble(myTable.Rows[i]["PuDiscount"].ToString());
                    customers[i].MaiDiscount = Common.ToDouble(myTable.Rows[i]["MaiDiscount"].ToString());
                    customers[i].DealInPattern = myTable.Rows[i]["DealInPattern"].ToString();
                    if (myTable.Rows[i]["PractiseDate"] != DBNull.Value)
                    {
                        DateTime practiseDate = customers[i].PractiseDate;
                        DateTime.TryParse(myTable.Rows[i]["PractiseDate"].ToString(), out practiseDate);
                        customers[i].PractiseDate = practiseDate;
                    }
                    if (myTable.Rows[i]["ShutOutDate"] != DBNull.Value)
                    {
                        DateTime shutOutDate = customers[i].ShutOutDate;
                        DateTime.TryParse(myTable.Rows[i]["ShutOutDate"].ToString(), out shutOutDate);
                        customers[i].ShutOutDate = shutOutDate;
                    }
                    customers[i].Deposit = Common.ToDouble(myTable.Rows[i]["Deposit"].ToString());
                    customers[i].ShutOut = Common.ToBool(myTable.Rows[i]["ShutOut"].ToString());
                    customers[i].QiExchangeRate = Common.ToDouble(myTable.Rows[i]["QiExchangeRate"].ToString());
                    customers[i].QiExchangeCyc = Common.ToInt(myTable.Rows[i]["QiExchangeCyc"].ToString());
                    customers[i].BuExchangeRate = Common.ToDouble(myTable.Rows[i]["BuExchangeRate"].ToString());
                    customers[i].BuExchangeCyc = Common.ToInt(myTable.Rows[i]["BuExchangeCyc"].ToString());
                    customers[i].PuExchangeRate = Common.ToDouble(myTable.Rows[i]["PuExchangeRate"].ToString());
                    customers[i].PuExchangeCyc = Common.ToInt(myTable.Rows[i]["PuExchangeCyc"].ToString());
                    customers[i].DpPriceType = myTable.Rows[i]["DpPriceType"].ToString();
                    customers[i].BalancePriceGetFromGoods = Common.ToBool(myTable.Rows[i]["BalancePriceGetFromGoods"].ToString());
                    customers[i].AllowMinusStock = Common.ToBool(myTable.Rows[i]["AllowMinusStock"].ToString());
                    customers[i].MarketPlaceDiscount = Common.ToDouble(myTable.Rows[i]["MarketPlaceDiscount"].ToString());
                    customers[i].BalancePriceType = myTable.Rows[i]["BalancePriceType"].ToString();
                    customers[i].Country = myTable.Rows[i]["Country"].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod == true)
            {
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetCustomerListByFilter()。");
            }
            return customers;
        }

        /// <summary>
        /// 返回此客户的进货单中最新的日期
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public DateTime GetCustomerHStockMaxDate(string customerId)
        {
            // Returns StockDate from the first row returned by pn_GetCustomerHStockMaxDate. A null
            // table, no rows, or a NULL StockDate all give DateTime.MinValue.
            DateTime outDate = DateTime.MinValue;

            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parametersw = new IDataParameter[]{};
            parametersw = new IDataParameter[1];
            parametersw[0] = dataAccess.AddParameter("@customerId", DataAccess.DataType.AnsiString);
            parametersw[0].Value = customerId;

            
            DataAccess.CommandStruct mcommands;
            mcommands = new DataAccess.CommandStruct();
            mcommands.CommandText = "pn_GetCustomerHStockMaxDate";
            mcommands.CommandType = CommandType.StoredProcedure;
            mcommands.Parameters = parametersw;

            DataTable myTable = dataAccess.ExecuteQueryDataTable(mcommands);

            if (myTable != null && myTable.Rows.Count > 0)
            {
                if (myTable.Rows[0]["StockDate"] != System.DBNull.Value)
                {
                    outDate = System.Convert.ToDateTime(myTable.Rows[0]["StockDate"]);
                }
            }

            return outDate;

        }

        /// <summary>
        /// 获取多张业务表用于库存一盘清
        /// </summary>
        /// <param name="timestamp">时间戳</param>
        /// <returns></returns>
        public DataSet GetCustomerDataSetByTimestamp(long timestamp)
        {
            // Returns four result sets: customers, their machines, their market-place discounts
            // and their ChannelOptions of type Customer. When Customer has UpdateTimeStamp, each
            // set is limited to customers whose stamp, cast to BIGINT, is greater than timestamp,
            // and is ordered by that stamp. Without the column every row is returned.
            bool isExistTimestamp = new GenericBusiness().IsExistColumn("Customer", "UpdateTimeStamp");
            StringBuilder sb = new StringBuilder();
            // The extra _UpdateTimeStamp column is present in both schemas and is NULL when the
            // column is missing. Example: with timestamp 1000, a customer stamped 1001 is returned
            // and one stamped 1000 is not.
            sb.AppendLine("SELECT *,CAST(" + (isExistTimestamp ? "UpdateTimeStamp" : "NULL") + " AS BIGINT) _UpdateTimeStamp FROM Customer");
            if (isExistTimestamp)
            {
                // timestamp is a long, so formatting it into the text produces only digits and an
                // optional minus sign.
                sb.AppendFormat("WHERE CAST(UpdateTimeStamp AS BIGINT)>{0} \n", timestamp);
                sb.AppendLine("ORDER BY UpdateTimeStamp");
            }
            // Child rows are chosen through an INNER JOIN on Customer, so they follow their
            // parent's stamp filter. A child row with no Customer row is never returned.
            sb.AppendLine("SELECT cm.* FROM CustomerMachine cm INNER JOIN Customer ct ON cm.Customer_ID=ct.Customer_ID");
            if (isExistTimestamp)
            {
                sb.AppendFormat("WHERE CAST(ct.UpdateTimeStamp AS BIGINT)>{0} \n", timestamp);
                sb.AppendLine("ORDER BY ct.UpdateTimeStamp");
            }
            sb.AppendLine("SELECT cm.* FROM CustomerBrandMarketPlaceDiscount cm INNER JOIN Customer ct ON cm.Customer_ID=ct.Customer_ID");
            if (isExistTimestamp)
            {
                sb.AppendFormat("WHERE CAST(ct.UpdateTimeStamp AS BIGINT)>{0} \n", timestamp);
                sb.AppendLine("ORDER BY ct.UpdateTimeStamp");
            }
            // This query already has a WHERE for OptionType, so its stamp condition below begins
            // with AND. ChannelID is upper-cased and right-trimmed in the output.
            sb.AppendLine(@"SELECT co.OptionType,UPPER(RTRIM(co.ChannelID)) ChannelID,co.Name,co.Data FROM ChannelOptions co
                                INNER JOIN Customer ct ON co.ChannelID=ct.Customer_ID
                            WHERE co.OptionType='Customer'");
            if (isExistTimestamp)
            {
                sb.AppendFormat("AND CAST(ct.UpdateTimeStamp AS BIGINT)>{0} \n", timestamp);
                sb.AppendLine("ORDER BY ct.UpdateTimeStamp");
            }
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sb.ToString();
            cs.CommandType = CommandType.Text;
            // No parameters are bound, since the only variable value is the numeric timestamp
            // written into the text. A null DataSet is returned as null; otherwise the four tables
            // are renamed in query order.
            DataSet ds = da.ExecuteQueryDataSet(cs);
            if (ds == null) return null;
            ds.Tables[0].TableName = "Customer";
            ds.Tables[1].TableName = "CustomerMachine";
            ds.Tables[2].TableName = "CustomerBrandMarketPlaceDiscount";
            ds.Tables[3].TableName = "ChannelOptions";
            return ds;
        }
        /// <summary>
        /// 通过用户id 客户编号列表 得到客户列表(验证客户的模式符不符合要求)
        /// </summary>
        /// <param name="userId">用户id</param>
        /// <returns>机构资料数组</returns>
        public LorsaTix.Base.Customer[] GetCustomerListByUserAndMathod(string userId, string customerId)
        {
            // Sends @userId and @customerId to pn_GetCustomerListByUserAndMathod and maps each
            // returned row. Any selection by Mathod happens inside that procedure, not here.
            LorsaTix.Base.Customer[] customers = new LorsaTix.Base.Customer[] { };
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parametersw = new IDataParameter[]{};

            parametersw = new IDataParameter[2];
            parametersw[0] = dataAccess.AddParameter("@userId", DataAccess.DataType.AnsiString);
            parametersw[0].Value = userId;
            parametersw[1] = dataAccess.AddParameter("@customerId", DataAccess.DataType.AnsiString);
            parametersw[1].Value = customerId;

            DataAccess.CommandStruct mcommands;
            mcommands = new DataAccess.CommandStruct();
            mcommands.CommandText = "pn_GetCustomerListByUserAndMathod";
            mcommands.CommandType = CommandType.StoredProcedure;
            mcommands.Parameters = parametersw;

            DataTable myTable = dataAccess.ExecuteQueryDataTable(mcommands);
            if (myTable.Rows.Count >= 1)
            {
                customers = new LorsaTix.Base.Customer[myTable.Rows.Count];
                for (int i = 0; i < myTable.Rows.Count; i++)
                {
                    customers[i] = new LorsaTix.Base.Customer();
                    customers[i].CustomerId = myTable.Rows[i]["customer_id"].ToString();
                    customers[i].CustomerAbbrev = myTable.Rows[i]["abbrev"].ToString();
                    customers[i].CustomerName = myTable.Rows[i]["customer_na"].ToString();
                    customers[i].Address = myTable.Rows[i]["Address"].ToString();
                    customers[i].Tel1 = myTable.Rows[i]["Tel1"].ToString();
                    customers[i].Tel2 = myTable.Rows[i]["Tel2"].ToString();
                    customers[i].Zipcode = myTable.Rows[i]["Zipcode"].ToString();
                    customers[i].Fax = myTable.Rows[i]["Fax"].ToString();
                    customers[i].Keyman = myTable.Rows[i]["Keyman"].ToString();
                    customers[i].Mathod = myTable.Rows[i]["Mathod"].ToString();
                    customers[i].Saletarget = Common.ToDouble(myTable.Rows[i]["Saletarget"].ToString());
                    customers[i].Area = Common.ToDouble(myTable.Rows[i]["Area"].ToString());
                    customers[i].Fee = Common.ToDouble(myTable.Rows[i]["Fee"].ToString());
                    customers[i].Flag = Common.ToBool(myTable.Rows[i]["Flag"].ToString());
                    customers[i].Email = myTable.Rows[i]["Email"].ToString();
                    customers[i].Credit = Common.ToDouble(myTable.Rows[i]["Credit"].ToString());
                    customers[i].Discount = Common.ToDouble(myTable.Rows[i]["Discount"].ToString());
                    customers[i].Region = myTable.Rows[i]["Region"].ToString();
                    customers[i].Group = myTable.Rows[i]["Group"].ToString();
                    customers[i].Warehouse_No = myTable.Rows[i]["Warehouse_No"].ToString();
                    customers[i].Calulate = Common.ToInt(myTable.Rows[i]["Calulate"].ToString());
                    customers[i].SaleMan = myTable.Rows[i]["SaleMan"].ToString();
                    customers[i].Fdiscount = Common.ToDouble(myTable.Rows[i]["Fdiscount"].ToString());
                    customers[i].FormulaId = myTable.Rows[i]["FormulaId"].ToString();
                    customers[i].OverCrdt = Common.ToBool(myTable.Rows[i]["OverCrdt"].ToString());
                    customers[i].ExchangeRate = Common.ToDouble(myTable.Rows[i]["ExchangeRate"].ToString());
                    customers[i].ExchangeCyc = Common.ToDouble(myTable.Rows[i]["ExchangeCyc"].ToString());
                    customers[i].ExchangeFirst = Common.ToDouble(myTable.Rows[i]["ExchangeFirst"].ToString());
                    customers[i].Level = Common.ToInt(myTable.Rows[i]["Level"].ToString());
                    customers[i].City = myTable.Rows[i]["City"].ToString();
                    customers[i].FictitiousPerson = myTable.Rows[i]["FictitiousPerson"].ToString();
                    customers[i].Sort = myTable.Rows[i]["Sort"].ToString();
                    customers[i].SortCycDays = Common.ToInt(myTable.Rows[i]["SortCycDays"].ToString());
                    customers[i].Province = myTable.Rows[i]["Province"].ToString();
                    customers[i].Remark = myTable.Rows[i]["Remark"].ToString();
                    customers[i].PuDiscount = Common.ToDouble(myTable.Rows[i]["PuDiscount"].ToString());
                    customers[i].MaiDiscount = Common.ToDouble(myTable.Rows[i]["MaiDiscount"].ToString());
                    customers[i].DealInPattern = myTable.Rows[i]["DealInPattern"].ToString();
                    if (myTable.Rows[i]["PractiseDate"] != DBNull.Value)
                    {
                        DateTime practiseDate = customers[i].PractiseDate;
                        DateTime.TryParse(myTable.Rows[i]["PractiseDate"].ToString(), out practiseDate);
                        customers[i].PractiseDate = practiseDate;
                    }
                    if (myTable.Rows[i]["ShutOutDate"] != DBNull.Value)
                    {
                        DateTime shutOutDate = customers[i].ShutOutDate;
                        DateTime.TryParse(myTable.Rows[i]["ShutOutDate"].ToString(), out shutOutDate);
                        customers[i].ShutOutDate = shutOutDate;
                    }
                    customers[i].Deposit = Common.ToDouble(myTable.Rows[i]["Deposit"].ToString());
                    customers[i].ShutOut = Common.ToBool(myTable.Rows[i]["ShutOut"].ToString());
                    customers[i].QiExchangeRate = Common.ToDouble(myTable.Rows[i]["QiExchangeRate"].ToString());
                    customers[i].QiExchangeCyc = Common.ToInt(myTable.Rows[i]["QiExchangeCyc"].ToString());
                    customers[i].BuExchangeRate = Common.ToDouble(myTable.Rows[i]["BuExchangeRate"].ToString());
                    customers[i].BuExchangeCyc = Common.ToInt(myTable.Rows[i]["BuExchangeCyc"].ToString());
                    customers[i].PuExchangeRate = Common.ToDouble(myTable.Rows[i]["PuExchangeRate"].ToString());
                    customers[i].PuExchangeCyc = Common.ToInt(myTable.Rows[i]["PuExchangeCyc"].ToString());
                    customers[i].DpPriceType = myTable.Rows[i]["DpPriceType"].ToString();
                    customers[i].BalancePriceGetFromGoods = Common.ToBool(myTable.Rows[i]["BalancePriceGetFromGoods"].ToString());
                    customers[i].AllowMinusStock = Common.ToBool(myTable.Rows[i]["AllowMinusStock"].ToString());
                    customers[i].MarketPlaceDiscount = Common.ToDouble(myTable.Rows[i]["MarketPlaceDiscount"].ToString());
                    customers[i].BalancePriceType = myTable.Rows[i]["BalancePriceType"].ToString();
                    customers[i].Country = myTable.Rows[i]["Country"].ToString();
                }
            }
            return customers;
        }

        /// <summary>
        /// 获取客户地址列表
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public DataSet GetCustomerAddressList(string customerId)
        {
            // Returns only AddressID and Address for the customer, as a DataSet whose table is not
            // renamed. A customer with no addresses gives an empty table.
            StringBuilder sbCommand = new StringBuilder();
            sbCommand.AppendLine("SELECT AddressID,Address FROM CustomerAddress WHERE Customer_Id = @customerId");
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[]{
                dataAccess.AddParameter("@customerId", DataAccess.DataType.AnsiString)
            };
            parameters[0].Value = customerId;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sbCommand.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = parameters;

            return dataAccess.ExecuteQueryDataSet(cs);
        }

        /// <summary> 
        /// 判断此客户是否打印小票
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public bool IsPrintPosSmallBill(string customerId)
        {
            // The batch sets @Exists to 1. Only if Customer has a PrintPosSmallBill column does it
            // run dynamic SQL that resets @Exists to 0 unless the customer's flag is 1. A schema
            // without the column therefore reports true for every customer, and an unknown id
            // reports false when the column exists.
            StringBuilder sbCommand = new StringBuilder();
            sbCommand.AppendLine("SET @Exists = 1");
            sbCommand.AppendLine("IF EXISTS(SELECT * FROM syscolumns");
            sbCommand.AppendLine("WHERE id=OBJECT_ID('Customer') AND Name='PrintPosSmallBill')");
            sbCommand.AppendLine("BEGIN");
            // sp_executesql is used because a static reference to PrintPosSmallBill fails to
            // compile on schemas without the column, even inside the IF. The inner batch receives
            // @CustomerId and writes back through its own @Exists OUTPUT.
            sbCommand.AppendLine("EXEC sp_executesql N'IF NOT EXISTS(SELECT * FROM Customer");
            sbCommand.AppendLine("WHERE Customer_ID=@CustomerId AND PrintPosSmallBill=1)");
            sbCommand.AppendLine("SET @Exists = 0',N'@CustomerId VARCHAR(50),@Exists BIT OUTPUT',@CustomerId,@Exists OUTPUT");
            sbCommand.AppendLine("END");
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[]{
                da.AddParameter("@CustomerId", DataAccess.DataType.AnsiString),
                da.AddParameter("@Exists", DataAccess.DataType.Integer,4)
            };
            parameters[0].Value = customerId;
            // Marked as output so the value set by the batch can be read from this parameter
            // object after ExecuteNonQuery returns.
            parameters[1].Direction = ParameterDirection.Output;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sbCommand.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = parameters;

            da.ExecuteNonQuery(cs);

            // result stays 0 for null or DBNull, and for any value whose text is not a whole
            // number. Only a parsed value of 1 or more gives true.
            int result = 0;
            object tempResult = parameters[1].Value;
            if (tempResult != DBNull.Value && tempResult != null) int.TryParse(tempResult.ToString(),out result);
            return result >= 1;
        }

        /// <summary>
        /// 判断此客户是否自营
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public bool IsSelfCustomer(string customerId)
        {
            // Counts rows for this id whose Mathod is one of the two listed values. True when at
            // least one row matches; false for an unknown id or any other Mathod.
            DataAccess dao = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "SELECT COUNT(0) FROM Customer WHERE Mathod IN ('自营','专柜') And Customer_ID=@Customer_ID";
            cs.CommandType = System.Data.CommandType.Text;
            cs.Parameters = new IDataParameter[] { 
                dao.AddParameter("@Customer_Id", DataAccess.DataType.AnsiString)
            };
            cs.Parameters[0].Value = customerId;


            object result = dao.ExecuteScalar(cs);
            int count = 0;
            // A null or DBNull scalar leaves count at 0, so the method returns false.
            if (result != DBNull.Value && result != null) int.TryParse(result.ToString(), out count);
            return count >= 1;
        }

        /// <summary>
        /// 判断此客户是否存在
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public bool IsExistsCustomer(string customerId)
        {
            // COUNT always returns one row, so the scalar is the number of Customer rows with this
            // id, and true means at least one.
            DataAccess dao = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "SELECT COUNT(0) FROM Customer WHERE Customer_ID=@Customer_ID";
            cs.CommandType = System.Data.CommandType.Text;
            cs.Parameters = new IDataParameter[] { 
                dao.AddParameter("@Customer_Id", DataAccess.DataType.AnsiString)
            };
            cs.Parameters[0].Value = customerId;


            object result = dao.ExecuteScalar(cs);
            int count = 0;
            if (result != DBNull.Value && result != null) int.TryParse(result.ToString(), out count);
            return count >= 1;
        }

        /// <summary>
        /// 此客户在开指令单后自动组建成销售预订单、成品91销售出库单
        /// </summary>
        /// <param name="customerId">客户编号</param>
        /// <returns></returns>
        [Obsolete("请使用Torvoza.Fgs.DAL.Common.dll中的Customer.IsAutoBuildBill")]
        public bool IsAutoBuildBill(string customerId)
        {
            // ISNULL maps a NULL IsAutoBuildBill to 0. An unknown id returns no row and a null
            // scalar, and so false.
            DataAccess dataAccess = new DataAccess();
            DataAccess.CommandStruct mcommands = new DataAccess.CommandStruct();
            mcommands.CommandText = "SELECT ISNULL(IsAutoBuildBill, 0) AS IsAutoBuildBill FROM Customer WHERE Customer_ID = @Customer_ID";
            mcommands.CommandType = CommandType.Text;
            mcommands.Parameters = new IDataParameter[1];
            mcommands.Parameters[0] = dataAccess.AddParameter("@Customer_Id", DataAccess.DataType.AnsiString);
            mcommands.Parameters[0].Value = customerId;
            object result = dataAccess.ExecuteScalar(mcommands);
            bool outBool = false;
            if (result != DBNull.Value && result != null) outBool = Common.ToBool(result);
            return outBool;
        }

        /// <summary>
        /// 通过客户组得到客户信息
        /// </summary>
        /// <param name="customer_ID"></param>
        /// <returns></returns>
        public LorsaTix.Base.Customer[] GetCustomerListByCustomerGroupForMoveIO(string customer_ID)
        {
            // Finds the other customers that share at least one CustomerGroup row with
            // customer_ID. The outer EXISTS goes through each group of a candidate, and the inner
            // EXISTS checks that customer_ID belongs to that same group. The customer itself is
            // excluded, as are rows whose ShutOut is 1 or NULL, since NULL<>1 is not true.
            // Example: X in G1 and G2, Y in G2, Z in G3 gives only Y.
            string sql = @"SELECT a.* FROM Customer a
                WHERE a.ShutOut<>1 AND a.Customer_ID<>@Customer_ID 
                    AND EXISTS(SELECT * FROM CustomerGroup cg
                        WHERE cg.Customer_ID=a.Customer_ID 
                            AND EXISTS(SELECT * FROM CustomerGroup WHERE CustomerGroup=cg.CustomerGroup
                                AND Customer_ID=@Customer_ID)
                    )
            ";
            // This query uses the Enterprise Library Database object instead of DataAccess and
            // binds customer_ID as an AnsiString input parameter.
            Database db = DatabaseService.NewDatabase();
            DbCommand dbCommand = db.GetSqlStringCommand(sql);
            db.AddInParameter(dbCommand, "Customer_ID", DbType.AnsiString, customer_ID);
            // Only the first result table is used, and an empty table gives an empty array.
            DataTable myTable = db.ExecuteDataSet(dbCommand).Tables[0];

            LorsaTix.Base.Customer[] customers = new LorsaTix.Base.Customer[] { };
            StringBuilder sbCommand = new StringBuilder();
            if (myTable.Rows.Count >= 1)
            {
                customers = new LorsaTix.Base.Customer[myTable.Rows.Count];
                for (int i = 0; i < myTable.Rows.Count; i++)
                {
                    customers[i] = new LorsaTix.Base.Customer();
                    customers[i].CustomerId = myTable.Rows[i]["Customer_id"].ToString();
                    customers[i].CustomerAbbrev = myTable.Rows[i]["Abbrev"].ToString();
                    customers[i].CustomerName = myTable.Rows[i]["Customer_na"].ToString();
                    customers[i].Address = myTable.Rows[i]["Address"].ToString();
                    customers[i].Tel1 = myTable.Rows[i]["Tel1"].ToString();
                    customers[i].Tel2 = myTable.Rows[i]["Tel2"].ToString();
                    customers[i].Zipcode = myTable.Rows[i]["Zipcode"].ToString();
                    customers[i].Fax = myTable.Rows[i]["Fax"].ToString();
                    customers[i].Keyman = myTable.Rows[i]["Keyman"].ToString();
                    customers[i].Mathod = myTable.Rows[i]["Mathod"].ToString();
                    customers[i].Saletarget = Common.ToDouble(myTable.Rows[i]["Saletarget"].ToString());
                    customers[i].Area = Common.ToDouble(myTable.Rows[i]["Area"].ToString());
                    customers[i].Fee = Common.ToDouble(myTable.Rows[i]["Fee"].ToString());
                    customers[i].Flag = Common.ToBool(myTable.Rows[i]["Flag"].ToString());
                    customers[i].Email = myTable.Rows[i]["Email"].ToString();
                    customers[i].Credit = Common.ToDouble(myTable.Rows[i]["Credit"].ToString());
                    customers[i].Discount = Common.ToDouble(myTable.Rows[i]["Discount"].ToString());
                    customers[i].Region = myTable.Rows[i]["Region"].ToString();
                    customers[i].Group = myTable.Rows[i]["Group"].ToString();
                    customers[i].Warehouse_No = myTable.Rows[i]["Warehouse_No"].ToString();
                    customers[i].Calulate = Common.ToInt(myTable.Rows[i]["Calulate"].ToString());
                    customers[i].SaleMan = myTable.Rows[i]["SaleMan"].ToString();
                    customers[i].Fdiscount = Common.ToDouble(myTable.Rows[i]["Fdiscount"].ToString());
                    customers[i].FormulaId = myTable.Rows[i]["FormulaId"].ToString();
                    customers[i].OverCrdt = Common.ToBool(myTable.Rows[i]["OverCrdt"].ToString());
                    customers[i].ExchangeRate = Common.ToDouble(myTable.Rows[i]["ExchangeRate"].ToString());
                    customers[i].ExchangeCyc = Common.ToDouble(myTable.Rows[i]["ExchangeCyc"].ToString());
                    customers[i].ExchangeFirst = Common.ToDouble(myTable.Rows[i]["ExchangeFirst"].ToString());
                    customers[i].Level = Common.ToInt(myTable.Rows[i]["Level"].ToString());
                    customers[i].City = myTable.Rows[i]["City"].ToString();
                    customers[i].FictitiousPerson = myTable.Rows[i]["FictitiousPerson"].ToString();
                    customers[i].Sort = myTable.Rows[i]["Sort"].ToString();
                    customers[i].SortCycDays = Common.ToInt(myTable.Rows[i]["SortCycDays"].ToString());
                    customers[i].Province = myTable.Rows[i]["Province"].ToString();
                    customers[i].Remark = myTable.Rows[i]["Remark"].ToString();
                    customers[i].PuDiscount = Common.ToDouble(myTable.Rows[i]["PuDiscount"].ToString());
                    customers[i].MaiDiscount = Common.ToDouble(myTable.Rows[i]["MaiDiscount"].ToString());
                    customers[i].DealInPattern = myTable.Rows[i]["DealInPattern"].ToString();
                    if (myTable.Rows[i]["PractiseDate"] != DBNull.Value)
                    {
                        DateTime practiseDate = customers[i].PractiseDate;
                        DateTime.TryParse(myTable.Rows[i]["PractiseDate"].ToString(), out practiseDate);
                        customers[i].PractiseDate = practiseDate;
                    }
                    if (myTable.Rows[i]["ShutOutDate"] != DBNull.Value)
                    {
                        DateTime shutOutDate = customers[i].ShutOutDate;
                        DateTime.TryParse(myTable.Rows[i]["ShutOutDate"].ToString(), out shutOutDate);
                        customers[i].ShutOutDate = shutOutDate;
                    }
                    customers[i].Deposit = Common.ToDouble(myTable.Rows[i]["Deposit"].ToString());
                    customers[i].ShutOut = Common.ToBool(myTable.Rows[i]["ShutOut"].ToString());
                    customers[i].QiExchangeRate = Common.ToDouble(myTable.Rows[i]["QiExchangeRate"].ToString());
                    customers[i].QiExchangeCyc = Common.ToInt(myTable.Rows[i]["QiExchangeCyc"].ToString());
                    customers[i].BuExchangeRate = Common.ToDouble(myTable.Rows[i]["BuExchangeRate"].ToString());
                    customers[i].BuExchangeCyc = Common.ToInt(myTable.Rows[i]["BuExchangeCyc"].ToString());
                    customers[i].PuExchangeRate = Common.ToDouble(myTable.Rows[i]["PuExchangeRate"].ToString());
                    customers[i].PuExchangeCyc = Common.ToInt(myTable.Rows[i]["PuExchangeCyc"].ToString());
                    customers[i].DpPriceType = myTable.Rows[i]["DpPriceType"].ToString();
                    customers[i].BalancePriceGetFromGoods = Common.ToBool(myTable.Rows[i]["BalancePriceGetFromGoods"].ToString());
                    customers[i].AllowMinusStock = Common.ToBool(myTable.Rows[i]["AllowMinusStock"].ToString());
                    customers[i].MarketPlaceDiscount = Common.ToDouble(myTable.Rows[i]["MarketPlaceDiscount"].ToString());
                    customers[i].BalancePriceType = myTable.Rows[i]["BalancePriceType"].ToString();
                    customers[i].Country = myTable.Rows[i]["Country"].ToString();

                    // The three extra flags are read only when NotIntegral is among the returned
                    // columns, and NotDiscount and NotSendMobileMsg are read under the same check.
                    if (myTable.Columns.Contains("NotIntegral"))//过渡期
                    {
                        customers[i].NotIntegral = Common.ToBool(myTable.Rows[i]["NotIntegral"]);
                        customers[i].NotDiscount = Common.ToBool(myTable.Rows[i]["NotDiscount"]);
                        customers[i].NotSendMobileMsg = Common.ToBool(myTable.Rows[i]["NotSendMobileMsg"]);
                    }
                }
            }

            return customers;
        }

        /// <summary>
        /// Uses the CustomerGroup column on Customer, not the CustomerGroup table. Returns every
        /// customer whose column value equals the given customer's, that customer included, with
        /// NULL and '' treated as the same group. Customers whose ShutOut is 1 or NULL are left
        /// out, and an unknown id gives an empty table.
        /// </summary>
        public static DataTable GetCustoemrByCustomerGroup(string customer_ID)
        {
            StringBuilder sbCommand = new StringBuilder();
            sbCommand.AppendLine("SELECT   a.* ");
            sbCommand.AppendLine("FROM     Customer a");
            sbCommand.AppendLine("WHERE a.ShutOut<>1 AND EXISTS (SELECT 1 FROM Customer WHERE ISNULL(CustomerGroup, '') = ISNULL(a.CustomerGroup, '') AND Customer_ID = @Customer_ID)");
            DataAccess dao = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[]{
               dao.AddParameter("@Customer_ID", DataAccess.DataType.AnsiString)
            };
            parameters[0].Value = customer_ID;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandType = System.Data.CommandType.Text;
            cs.Parameters = parameters;
            cs.CommandText = sbCommand.ToString();
            return dao.ExecuteQueryDataTable(cs);
        }

        /// <summary>
        /// Returns the customer's CustomerAccounts rows plus its Abbrev and Customer_Na, renamed
        /// CustomerAbv and CustomerName. The INNER JOIN drops account rows whose Customer_ID has no
        /// Customer row.
        /// </summary>
        public static DataSet SelectCustomerAccountsByID(string customer_ID)
        {
            StringBuilder sbCommand = new StringBuilder();
            sbCommand.AppendLine("SELECT   a.*, ct.Abbrev AS CustomerAbv, ct.Customer_Na AS CustomerName ");
            sbCommand.AppendLine("FROM     CustomerAccounts a");
            sbCommand.AppendLine("         INNER JOIN Customer ct ON ct.Customer_ID = a.Customer_ID");
            sbCommand.AppendLine("WHERE    a.Customer_ID = @Customer_ID");
            DataAccess dao = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[]{
               dao.AddParameter("@Customer_ID", DataAccess.DataType.AnsiString)
            };
            parameters[0].Value = customer_ID;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandType = System.Data.CommandType.Text;
            cs.Parameters = parameters;
            cs.CommandText = sbCommand.ToString();
            return dao.ExecuteQueryDataSet(cs);
        }

        /// <summary>
        /// MAX returns one row even when no receivables match, and that row holds NULL in that
        /// case. The scalar goes to Common.ToDateTime unchanged.
        /// </summary>
        public static DateTime GetMaxHReceivableDate(string customer_ID)
        {
            StringBuilder sbCommand = new StringBuilder();
            sbCommand.AppendLine("SELECT MAX(SaveDate) FROM Hreceivable");
            sbCommand.AppendLine("WHERE Customer_ID = @Customer_ID");
            DataAccess dao = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[]{
               dao.AddParameter("@Customer_ID", DataAccess.DataType.AnsiString)
            };
            parameters[0].Value = customer_ID;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandType = System.Data.CommandType.Text;
            cs.Parameters = parameters;
            cs.CommandText = sbCommand.ToString();

            return Common.ToDateTime(dao.ExecuteScalar(cs));
        }
    
        /// <summary>
        /// 根据共享人查询可见的客户数据
        /// </summary>
        /// <param name="userNo"></param>
        /// <returns></returns>
        public static DataSet GetCustomerDataSetByUserNo(string userNo)
        {
            // Chooses RightCustEdit when that table exists and RightCust otherwise. It works in
            // two steps on one manually opened connection. First the visible Customer_IDs are
            // written into a global temp table. Then three SELECTs join to it, returned as
            // Customer, CustomerMachine and CustomerBrandMarketPlaceDiscount.
            string rightCustTable = GenericBusiness.ExistsTable("RightCustEdit") ? "RightCustEdit" : "RightCust";
            DataAccess dao = new DataAccess();
            try
            {
                dao.ManualConnection = true;
                // A fresh connection is assigned and opened by hand so that both commands run in
                // the session that owns the temp table. Close in the finally block ends that
                // session.
                dao.Connection = dao.NewConnection();
                dao.Connection.Open();

                string tmpTableName = "##" + Guid.NewGuid().ToString("N");
                StringBuilder sbCommand = new StringBuilder();
                sbCommand.Length = 0;
                sbCommand.AppendFormat("SELECT a.Customer_ID INTO [{0}] FROM Customer a \n", tmpTableName);
                // The join matches on the id or on a '全部' row, and a '全部' row pairs with every
                // customer, so a customer can be written more than once. Example: rows C1 and '全部'
                // for the user put C1 into the temp table twice.
                sbCommand.AppendFormat("INNER JOIN [{0}] b ON a.Customer_ID=b.Customer_ID OR b.Customer_ID='全部' \n", rightCustTable);
                sbCommand.AppendLine("WHERE b.UserNo=@UserNo");
                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = sbCommand.ToString();
                cs.CommandType = System.Data.CommandType.Text;
                cs.Parameters = new System.Data.IDataParameter[]{
                     dao.AddParameter("@UserNo", DataAccess.DataType.AnsiString)                };
                cs.Parameters[0].Value = userNo;
                // SELECT INTO creates the temp table here. Its name is built from a fresh GUID, so
                // it does not exist beforehand.
                dao.ExecuteNonQuery(cs);

                sbCommand.Length = 0;
                // DISTINCT collapses the repeats the temp table can hold, so each customer appears
                // once. In the child queries it also merges child rows that are identical in every
                // column.
                sbCommand.AppendLine("SELECT DISTINCT a.*,ac.Abbrev AccountCustomerAbbrev FROM Customer a");
                sbCommand.AppendFormat("INNER JOIN [{0}] b ON a.Customer_ID=b.Customer_ID \n", tmpTableName);
                sbCommand.AppendLine("LEFT JOIN Customer ac ON a.AccountCustomer_ID=ac.Customer_ID");
                sbCommand.AppendLine("SELECT DISTINCT a.* FROM CustomerMachine a");
                sbCommand.AppendFormat("INNER JOIN [{0}] b ON a.Customer_ID=b.Customer_ID \n", tmpTableName);
                sbCommand.AppendLine("SELECT DISTINCT a.* FROM CustomerBrandMarketPlaceDiscount a");
                sbCommand.AppendFormat("INNER JOIN [{0}] b ON a.Customer_ID=b.Customer_ID \n", tmpTableName);
              
                // The three SELECTs in one text come back as Tables[0] to Tables[2], in statement
                // order.
                DataSet ds = dao.ExecuteQueryDataSet(sbCommand.ToString());
                ds.Tables[0].TableName = "Customer";
                ds.Tables[1].TableName = "CustomerMachine";
                ds.Tables[2].TableName = "CustomerBrandMarketPlaceDiscount";
                return ds;
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                dao.Close();
                dao.ManualConnection = false;
            }

        }
        /// <summary>
        /// 判断客户是否为专柜客户
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public static bool IsEmporium(string customerId)
        {
            // ISNULL(IsEmporium,0)=1 counts a NULL flag as not set. The count goes through
            // Common.ToInt, and one or more means true.
            DataAccess dao = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "SELECT COUNT(0) FROM Customer WHERE ISNULL(IsEmporium,0)=1 And Customer_ID=@Customer_ID";
            cs.CommandType = System.Data.CommandType.Text;
            cs.Parameters = new IDataParameter[] {
                dao.AddParameter("@Customer_Id", DataAccess.DataType.AnsiString)
            };
            cs.Parameters[0].Value = customerId;
            return Common.ToInt(dao.ExecuteScalar(cs))>=1;
        }
    }
}
