/*
 * Reads warehouse rows from the database into Warehouse objects or DataTables, filters them by
 * user permission or by field criteria, and saves a warehouse through a stored procedure. Most
 * reads go through DataAccess with a CommandStruct holding the command text, command type and
 * parameters, then copy named columns row by row into Warehouse objects. User-scoped reads either
 * call pn_GetWarehouseByUser or build a parameterized EXISTS query against a permission table.
 * ParseFilter turns a WarehouseFilter into an " AND ..." clause string that
 * GetWarehouseListByFilter hands to pn_GetWarehouseList. Optional log lines are written before a
 * database call when GlobalResource.IoLogDB is set and after success when
 * GlobalResource.IoLogBusinessMethod is set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dorvitec.DB;
using Dorvitec.TCommons;
using System.Data;
using LorsaTix.Base;
using LorsaTix.Filter;
using Dorvitec.Io;

namespace LorsaTix
{
    /// <summary>
    /// Holds no fields, so each method opens its own DataAccess and the instance carries no state
    /// between calls; the logging calls pass ToString(), which with no override gives the type's
    /// full name.
    /// </summary>
    public class WarehouseBusiness
    {
        /// <summary>
        /// Maps every row returned by pn_GetWarehouseByUser for the user into a Warehouse array, in
        /// the order the procedure returns them; WareGroup is not read here and keeps the Warehouse
        /// default.
        /// </summary>
        public Warehouse[] GetWarehouseListByUser(string userId)
        {
            // Starts as an empty array so a user with no matching rows gets a zero-length result,
            // never null.
            Warehouse[] warehouses = new Warehouse[] { };
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@userId", DataAccess.DataType.String);
            parameters[0].Value = userId;
            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();

            cmdStruct.CommandText = "pn_GetWarehouseByUser";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = parameters;

            // The table must contain every column named below; a missing column makes the indexer
            // throw instead of leaving that field empty.
            DataTable dt = da.ExecuteQueryDataTable(cmdStruct);
            if (dt.Rows.Count >= 1)
            {
                warehouses = new Warehouse[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    warehouses[i] = new Warehouse();
                    warehouses[i].WarehouseId = dt.Rows[i]["warehouse_no"].ToString();
                    warehouses[i].WarehouseName = dt.Rows[i]["warehouse_na"].ToString();
                    warehouses[i].Address = dt.Rows[i]["Address"].ToString();
                    warehouses[i].Tele = dt.Rows[i]["Tele"].ToString();
                    warehouses[i].Zipcode = dt.Rows[i]["Zipcode"].ToString();
                    warehouses[i].Keyman = dt.Rows[i]["Keyman"].ToString();
                    // Boolean columns go through ToBool so a database NULL becomes false, while
                    // string columns holding NULL become an empty string through
                    // DBNull.ToString().
                    warehouses[i].Tag = ToBool(dt.Rows[i]["Tag"]);
                    warehouses[i].E_mail = dt.Rows[i]["E_mail"].ToString();
                    warehouses[i].Region = dt.Rows[i]["Region"].ToString();
                    warehouses[i].Fax = dt.Rows[i]["Fax"].ToString();
                    warehouses[i].AllowMinusStock = ToBool(dt.Rows[i]["AllowMinusStock"]);
                    warehouses[i].ShutOut = ToBool(dt.Rows[i]["ShutOut"]);
                }
            }

            return warehouses;
        }
        /// <summary>
        /// Same mapping as the one-argument overload, but the rows come from an inline query that
        /// checks the permission table directly and can narrow to a single warehouse number.
        /// </summary>
        public Warehouse[] GetWarehouseListByUser(string userId, string warehouse_No, bool isEditRight)
        {
            Warehouse[] warehouses = new Warehouse[] { };

            // The table name is picked only from these two constants, so the bracketed name
            // formatted into the SQL never comes from caller input.
            string tableName = "RightCust";
            // Edit rights use RightCustEdit only when that table exists; if it does not, the query
            // falls back to RightCust even for edit rights.
            if (isEditRight && GenericBusiness.ExistsTable("RightCustEdit"))
            {
                tableName = "RightCustEdit";
            }

            DataAccess da = new DataAccess();
            List<IDataParameter> parameters = new List<IDataParameter>();
            IDataParameter userParameter = da.AddParameter("@UserNo", DataAccess.DataType.String);
            userParameter.Value = userId;
            parameters.Add(userParameter);

            StringBuilder strSql = new StringBuilder();
            strSql.Length = 0;
            strSql.AppendLine("SELECT * FROM Warehouse a");
            // A permission row matches when it names this warehouse or holds the literal '全部', so
            // a user with a '全部' row sees every warehouse; AppendFormat adds no line break, which
            // is why the next fragment begins with spaces.
            strSql.AppendFormat("WHERE EXISTS (SELECT 1 FROM [{0}] WHERE (Warehouse_No = a.Warehouse_No OR Warehouse_No = '全部') AND UserNo = @UserNo)", tableName);
            // A null or empty warehouse_No adds no condition, giving every permitted warehouse;
            // otherwise the result has at most the rows for that number.
            if (!string.IsNullOrEmpty(warehouse_No))
            {
                strSql.Append("   AND a.Warehouse_No = @Warehouse_No \n");
                IDataParameter warehouseParameter = da.AddParameter("@Warehouse_No", DataAccess.DataType.String);
                warehouseParameter.Value = warehouse_No;
                parameters.Add(warehouseParameter);
            }

            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();
            cmdStruct.CommandText = strSql.ToString();
            cmdStruct.CommandType = CommandType.Text;
            cmdStruct.Parameters = parameters.ToArray();

            DataTable dt = da.ExecuteQueryDataTable(cmdStruct);
            if (dt.Rows.Count >= 1)
            {
                warehouses = new Warehouse[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    warehouses[i] = new Warehouse();
                    warehouses[i].WarehouseId = dt.Rows[i]["warehouse_no"].ToString();
                    warehouses[i].WarehouseName = dt.Rows[i]["warehouse_na"].ToString();
                    warehouses[i].Address = dt.Rows[i]["Address"].ToString();
                    warehouses[i].Tele = dt.Rows[i]["Tele"].ToString();
                    warehouses[i].Zipcode = dt.Rows[i]["Zipcode"].ToString();
                    warehouses[i].Keyman = dt.Rows[i]["Keyman"].ToString();
                    warehouses[i].Tag = ToBool(dt.Rows[i]["Tag"]);
                    warehouses[i].E_mail = dt.Rows[i]["E_mail"].ToString();
                    warehouses[i].Region = dt.Rows[i]["Region"].ToString();
                    warehouses[i].Fax = dt.Rows[i]["Fax"].ToString();
                    warehouses[i].AllowMinusStock = ToBool(dt.Rows[i]["AllowMinusStock"]);
                    warehouses[i].ShutOut = ToBool(dt.Rows[i]["ShutOut"]);
                }
            }

            return warehouses;
        } 

        /// <summary>
        /// 获取指定权限的仓库列表
        /// </summary>
        /// <param name="userId">用户编号</param>
        /// <returns>仓库列表</returns>
        public DataTable GetWarehouseListTableByUser(string userId)
        {
            // Returns the procedure's DataTable as is, so callers see its own column names rather
            // than Warehouse properties.
            DataTable dt = null;
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@userId", DataAccess.DataType.String);
            parameters[0].Value = userId;
            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();

            cmdStruct.CommandText = "pn_GetWarehouseByUser";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = parameters;

            // The log text concatenates userId, so a null id shows as nothing after the colon.
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetWarehouseByUser(@userId:" + userId + ")。");

            // The success log line uses the name GetWarehouseListByUser although this is the
            // DataTable variant.
            dt = da.ExecuteQueryDataTable(cmdStruct);
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetWarehouseListByUser(userId:" + userId + ")。");

            return dt;
        }

        /// <summary>
        /// 获取指定权限的仓库列表
        /// </summary>
        /// <param name="userId">用户编号</param>
        /// <returns>仓库列表</returns>
        public DataTable GetWarehouseListTableByUser(string userId, string warehouse_No, bool isEditRight)
        {
            // Same table choice as the array overload: RightCustEdit only when edit rights are
            // asked for and the table exists.
            string tableName = "RightCust";
            if (isEditRight && GenericBusiness.ExistsTable("RightCustEdit"))
            {
                tableName = "RightCustEdit";
            }

            DataAccess da = new DataAccess();
            List<IDataParameter> parameters = new List<IDataParameter>();
            IDataParameter userParameter = da.AddParameter("@UserNo", DataAccess.DataType.String);
            userParameter.Value = userId;
            parameters.Add(userParameter);

            StringBuilder strSql = new StringBuilder();
            strSql.Length = 0;
            strSql.AppendLine("SELECT * FROM Warehouse a");
            // Same permission test as the array overload, including the '全部' row that grants every
            // warehouse.
            strSql.AppendFormat("WHERE EXISTS (SELECT 1 FROM [{0}] WHERE (Warehouse_No = a.Warehouse_No OR Warehouse_No = '全部') AND UserNo = @UserNo)", tableName);
            if (!string.IsNullOrEmpty(warehouse_No))
            {
                strSql.Append("   AND a.Warehouse_No = @Warehouse_No \n");
                IDataParameter warehouseParameter = da.AddParameter("@Warehouse_No", DataAccess.DataType.String);
                warehouseParameter.Value = warehouse_No;
                parameters.Add(warehouseParameter);
            }

            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();
            cmdStruct.CommandText = strSql.ToString();
            cmdStruct.CommandType = CommandType.Text;
            cmdStruct.Parameters = parameters.ToArray();

            // Returns raw rows of Warehouse (SELECT *) with no mapping and no logging.
            return da.ExecuteQueryDataTable(cmdStruct);
        }

        /// <summary>
        /// Passes both the user and the warehouse number to pn_GetWarehouseByUser and maps only the
        /// first returned row.
        /// </summary>
        public Warehouse GetWarehouseByUser(string userId, string warehouse_No)
        {
            // Stays null when no row comes back, which differs from GetWarehouse, which returns an
            // empty Warehouse in that case.
            Warehouse warehouse = null;
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = da.AddParameter("@userId", DataAccess.DataType.String);
            parameters[0].Value = userId;
            parameters[1] = da.AddParameter("@Warehouse_No", DataAccess.DataType.String);
            parameters[1].Value = warehouse_No;
            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();

            cmdStruct.CommandText = "pn_GetWarehouseByUser";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = parameters;

            DataTable dt = da.ExecuteQueryDataTable(cmdStruct);
            // Any rows after the first are ignored; unlike the list overloads this mapping also
            // reads WareGroup.
            if (dt.Rows.Count >= 1)
            {
                warehouse = new Warehouse();
                warehouse.WarehouseId = dt.Rows[0]["warehouse_no"].ToString();
                warehouse.WarehouseName = dt.Rows[0]["warehouse_na"].ToString();
                warehouse.Address = dt.Rows[0]["Address"].ToString();
                warehouse.Tele = dt.Rows[0]["Tele"].ToString();
                warehouse.Zipcode = dt.Rows[0]["Zipcode"].ToString();
                warehouse.Keyman = dt.Rows[0]["Keyman"].ToString();
                warehouse.Tag = ToBool(dt.Rows[0]["Tag"]);
                warehouse.E_mail = dt.Rows[0]["E_mail"].ToString();
                warehouse.Region = dt.Rows[0]["Region"].ToString();
                warehouse.Fax = dt.Rows[0]["Fax"].ToString();
                warehouse.AllowMinusStock = ToBool(dt.Rows[0]["AllowMinusStock"]);
                warehouse.ShutOut = ToBool(dt.Rows[0]["ShutOut"]);
                warehouse.WareGroup= dt.Rows[0]["WareGroup"].ToString();
            }

            return warehouse;
        } 
        #region Class Private Method

        /// <summary>
        /// Converts a DataRow cell to bool with DBNull mapped to false; for example a NULL Tag
        /// gives false and a bit value of 1 gives true.
        /// </summary>
        private bool ToBool(object obj)
        {
            // DataRow cells hold DBNull.Value rather than null, so the Equals call is made on a
            // real object for any cell read from a DataTable.
            if (obj.Equals(DBNull.Value))
            {
                return false;
            }
            else
            {
                // Convert.ToBoolean accepts bool and numeric values (nonzero is true) and throws
                // FormatException for strings other than "True" or "False".
                return Convert.ToBoolean(obj);
            }
        }

        #endregion //Class Private Method
        #region Private Method

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal; for example
        /// O'Neil becomes O''Neil, and null passes through as null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds a WHERE fragment where each clause starts with " AND", so an all-empty filter
        /// yields "" and a filled one yields a string the caller can append after an existing
        /// condition.
        /// </summary>
        private String ParseFilter(WarehouseFilter filter)
        {
            // The default operator is a contains match; for example WarehouseName "East" gives "
            // AND Warehouse_Na like '%East%'".
            string like = " like '%";
            string like2 = "%'";
            switch (filter.CompareType)
            {
                // Equels switches to exact match, so the same name gives " AND
                // Warehouse_Na='East'"; any other CompareType keeps the contains match.
                case FilterType.CompareType.Equels:
                    like = "='";
                    like2 = "'";
                    break;
                case FilterType.CompareType.Like:
                    like = " like '%";
                    like2 = "%'";
                    break;
            }

            String filterStr = "";
            //用户编号
            if (!string.IsNullOrEmpty(filter.UserNo))
            {
                // UserNo checks RightWare, not RightCust: a warehouse passes when the user has a
                // row for it or a row for '全部'; this clause always uses EXISTS and ignores the
                // compare type.
                filterStr += " AND (EXISTS (SELECT * FROM RightWare WHERE Warehouse_No=Warehouse.Warehouse_No AND UserNo='" + EscapeSqlValue(filter.UserNo) + "') OR EXISTS (SELECT * FROM RightWare WHERE Warehouse_No='全部' AND UserNo='" + EscapeSqlValue(filter.UserNo) + "'))";
            }

            if (filter.WarehouseId != null)
            {
                // Null and empty strings both skip the field, so an empty value can never be used
                // to look for blank columns.
                if (!filter.WarehouseId.Equals(""))
                    filterStr += " AND Warehouse_No" + like + EscapeSqlValue(filter.WarehouseId) + like2;
            }
            if (filter.WarehouseName != null)
            {
                if (!filter.WarehouseName.Equals(""))
                    filterStr += " AND Warehouse_Na" + like + EscapeSqlValue(filter.WarehouseName) + like2;
            }
            if (filter.Zipcode != null)
            {
                if (!filter.Zipcode.Equals(""))
                    filterStr += " AND Zipcode" + like + EscapeSqlValue(filter.Zipcode) + like2;
            }
            if (filter.Tele != null)
            {
                if (!filter.Tele.Equals(""))
                    filterStr += " AND Tele" + like + EscapeSqlValue(filter.Tele) + like2;
            }
            if (filter.Region != null)
            {
                if (!filter.Region.Equals(""))
                    filterStr += " AND Region" + like + EscapeSqlValue(filter.Region) + like2;
            }
            if (filter.Keyman != null)
            {
                if (!filter.Keyman.Equals(""))
                    filterStr += " AND Keyman" + like + EscapeSqlValue(filter.Keyman) + like2;
            }
            if (filter.Fax != null)
            {
                if (!filter.Fax.Equals(""))
                    filterStr += " AND Fax" + like + EscapeSqlValue(filter.Fax) + like2;
            }
            if (filter.E_mail != null)
            {
                if (!filter.E_mail.Equals(""))
                    filterStr += " AND E_mail" + like + EscapeSqlValue(filter.E_mail) + like2;
            }
            if (filter.Address != null)
            {
                if (!filter.Address.Equals(""))
                    filterStr += " AND Address" + like + EscapeSqlValue(filter.Address) + like2;
            }
            // Three-state flags: All adds nothing, TrueValue compares to 1 and any other state
            // compares to 0; IsNull(...,0) makes NULL count as false, matching ToBool on the read
            // side.
            if (filter.Tag != BoolState.All)
            {
                filterStr += " AND IsNull(Tag,0)= " + (filter.Tag == BoolState.TrueValue ? "1" : "0");
            }
            if (filter.AllowMinusStock != BoolState.All)
            {
                filterStr += " AND IsNull(AllowMinusStock,0)= " + (filter.AllowMinusStock == BoolState.TrueValue ? "1" : "0");
            }
            if (filter.ShutOut != BoolState.All)
            {
                filterStr += " AND IsNull(ShutOut,0)= " + (filter.ShutOut == BoolState.TrueValue ? "1" : "0");
            }
            if (filter.WareGroup != null)
            {
                if (!filter.WareGroup.Equals(""))
                    filterStr += " AND WareGroup" + like + EscapeSqlValue(filter.WareGroup) + like2;
            }
            // FilterString is appended as is with no escaping or added " AND", so it must carry
            // its own leading operator and spacing.
            if (!string.IsNullOrEmpty(filter.FilterString))
            {
                filterStr += filter.FilterString;
            }
            // The clauses keep the order of the checks above; for example UserNo "u1" plus Equels
            // on Zipcode "100" gives the RightWare clause followed by " AND Zipcode='100'".
            return filterStr;
        }

        #endregion //Private Method
        #region 条件查询
        /// <summary>
        /// 按照条件取得参照列表
        /// </summary>
        public Warehouse[] GetWarehouseListByFilter(WarehouseFilter filter)
        {
            // Empty array when the procedure returns no rows, so callers can loop without a null
            // check.
            Warehouse[] warehouses = new Warehouse[] { };
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@filter", DataAccess.DataType.String);
            // The whole condition string from ParseFilter travels as the single @filter parameter;
            // how pn_GetWarehouseList applies it is up to the procedure.
            parameters[0].Value = ParseFilter(filter);
            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();

            cmdStruct.CommandText = "pn_GetWarehouseList";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = parameters;

            // This log line shows only the procedure name, not the filter text.
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetWarehouseList()。");

            DataTable dt = da.ExecuteQueryDataTable(cmdStruct);
            if (dt.Rows.Count >= 1)
            {
                warehouses = new Warehouse[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    warehouses[i] = new Warehouse();
                    warehouses[i].WarehouseId = dt.Rows[i]["warehouse_no"].ToString();
                    warehouses[i].WarehouseName = dt.Rows[i]["warehouse_na"].ToString();
                    warehouses[i].Address = dt.Rows[i]["Address"].ToString();
                    warehouses[i].Tele = dt.Rows[i]["Tele"].ToString();
                    warehouses[i].Zipcode = dt.Rows[i]["Zipcode"].ToString();
                    warehouses[i].Keyman = dt.Rows[i]["Keyman"].ToString();
                    warehouses[i].Tag = ToBool(dt.Rows[i]["Tag"]);
                    warehouses[i].E_mail = dt.Rows[i]["E_mail"].ToString();
                    warehouses[i].Region = dt.Rows[i]["Region"].ToString();
                    warehouses[i].Fax = dt.Rows[i]["Fax"].ToString();
                    warehouses[i].AllowMinusStock = ToBool(dt.Rows[i]["AllowMinusStock"]);
                    warehouses[i].ShutOut = ToBool(dt.Rows[i]["ShutOut"]);
                    warehouses[i].WareGroup = dt.Rows[i]["WareGroup"].ToString();
                }
            }

            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetWarehouseListByFilter()。");
            return warehouses;
        }
        #endregion

        /// <summary>
        /// 保存仓库信息
        /// </summary>
        /// <param name="warehouse">仓库信息</param>
        /// <returns>仓库编号</returns>
        public String SaveWarehouse(Warehouse warehouse)
        {
            // Maps ObjectState to the integer the procedure takes as @billState: Added is 1,
            // Modified is 2, Deleted is 3.
            int objState = 0;
            switch (warehouse.ObjectState)
            {
                case ObjectState.Added:
                    {
                        objState = 1;
                        break;
                    }
                case ObjectState.Modified:
                    {
                        objState = 2;
                        break;
                    }
                case ObjectState.Deleted:
                    {
                        objState = 3;
                        break;
                    }
                // Unchanged and any other state return the current id without opening a
                // connection, so nothing is written.
                case ObjectState.Unchanged:
                default:
                    {
                        return warehouse.WarehouseId;
                    }
            }

            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();

            // Fourteen parameters, one per saved column plus the state code; changing the count
            // means resizing this array and keeping indexes 0 to 13 in step.
            IDataParameter[] parameters = new IDataParameter[14];
            parameters[0] = da.AddParameter("@billState", DataAccess.DataType.Int32);
            parameters[0].Value = objState;
            parameters[1] = da.AddParameter("@warehouse_No", DataAccess.DataType.String);
            parameters[1].Value = warehouse.WarehouseId;
            parameters[2] = da.AddParameter("@warehouse_Na", DataAccess.DataType.String);
            parameters[2].Value = warehouse.WarehouseName;
            parameters[3] = da.AddParameter("@address", DataAccess.DataType.String);
            parameters[3].Value = warehouse.Address;
            parameters[4] = da.AddParameter("@tele", DataAccess.DataType.String);
            parameters[4].Value = warehouse.Tele;
            parameters[5] = da.AddParameter("@zipcode", DataAccess.DataType.String);
            parameters[5].Value = warehouse.Zipcode;
            parameters[6] = da.AddParameter("@keyman", DataAccess.DataType.String);
            parameters[6].Value = warehouse.Keyman;
            parameters[7] = da.AddParameter("@tag", DataAccess.DataType.Int32);
            // Boolean flags go to the procedure as Int32 0 or 1.
            parameters[7].Value = (warehouse.Tag ? 1 : 0);
            parameters[8] = da.AddParameter("@e_mail", DataAccess.DataType.String);
            parameters[8].Value = warehouse.E_mail;
            parameters[9] = da.AddParameter("@region", DataAccess.DataType.String);
            parameters[9].Value = warehouse.Region;
            parameters[10] = da.AddParameter("@fax", DataAccess.DataType.String);
            parameters[10].Value = warehouse.Fax;
            parameters[11] = da.AddParameter("@allowMinusStock", DataAccess.DataType.Int32);
            parameters[11].Value = (warehouse.AllowMinusStock ? 1 : 0);
            parameters[12] = da.AddParameter("@shutOut", DataAccess.DataType.Int32);
            parameters[12].Value = (warehouse.ShutOut ? 1 : 0);
            parameters[13] = da.AddParameter("@WareGroup", DataAccess.DataType.String);
            parameters[13].Value = warehouse.WareGroup;

            cmdStruct.CommandText = "pn_Savewarehouse";
            cmdStruct.Parameters = parameters;
            cmdStruct.CommandType = CommandType.StoredProcedure;
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行了pn_Savewarehouse。");
            // The call's result is not checked, so a procedure that affects no rows still reaches
            // the success log and return.
            da.ExecuteNonQuery(cmdStruct);
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行Savewarehouse(warehouse:object)。");
            // Returns the id the caller supplied; any key produced inside pn_Savewarehouse is not
            // read back.
            return warehouse.WarehouseId;
        }

        /// <summary>
        /// Reads one warehouse by number through pn_GetWarehouse and maps the first row, including
        /// WareGroup.
        /// </summary>
        public Warehouse GetWarehouse(string warehouseId)
        {
            // Created up front, so a missing warehouse comes back as a Warehouse with default
            // fields, not null; callers must check the id to tell the cases apart.
            Warehouse warehouse = new Warehouse();

            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@warehouseId", DataAccess.DataType.String);
            parameters[0].Value = warehouseId;
            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetWarehouse";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = parameters;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetWarehouse(@warehouseId:" + warehouseId + ")。");
            DataTable dt = da.ExecuteQueryDataTable(cmdStruct);
            // Only row 0 is used if the procedure returns more than one.
            if (dt.Rows.Count >= 1)
            {
                warehouse.WarehouseId = dt.Rows[0]["warehouse_no"].ToString();
                warehouse.WarehouseName = dt.Rows[0]["warehouse_na"].ToString();
                warehouse.Address = dt.Rows[0]["Address"].ToString();
                warehouse.Tele = dt.Rows[0]["Tele"].ToString();
                warehouse.Zipcode = dt.Rows[0]["Zipcode"].ToString();
                warehouse.Keyman = dt.Rows[0]["Keyman"].ToString();
                warehouse.Tag = ToBool(dt.Rows[0]["Tag"]);
                warehouse.E_mail = dt.Rows[0]["E_mail"].ToString();
                warehouse.Region = dt.Rows[0]["Region"].ToString();
                warehouse.Fax = dt.Rows[0]["Fax"].ToString();
                warehouse.AllowMinusStock = ToBool(dt.Rows[0]["AllowMinusStock"]);
                warehouse.ShutOut = ToBool(dt.Rows[0]["ShutOut"]);
                warehouse.WareGroup= dt.Rows[0]["WareGroup"].ToString();
            }

            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetWarehouse(warehouseId:" + warehouseId + ")。");
            return warehouse;
        }

        /// <summary>
        /// 获取指定仓库的最大盘点日期
        /// </summary>
        /// <param name="warehouse_no"></param>
        /// <returns></returns>
        public DateTime GetWarehouseHStockMaxDate(string warehouse_no)
        {
            // DateTime.MinValue is the answer both when no row comes back and when StockDate is
            // NULL, so callers treat MinValue as no stock date recorded.
            DateTime result = DateTime.MinValue;

            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@Warehouse_No", DataAccess.DataType.String);
            parameters[0].Value = warehouse_no;
            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetWarehouseHStockMaxDate";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = parameters;

            DataTable dt = da.ExecuteQueryDataTable(cmdStruct);
            // The null check on dt is extra protection; the other reads in this class use the
            // table without it.
            if (dt != null && dt.Rows.Count > 0)
            {
                // A NULL StockDate skips the conversion, which would otherwise throw on DBNull.
                if (dt.Rows[0]["StockDate"] != DBNull.Value)
                {
                    result = Convert.ToDateTime(dt.Rows[0]["StockDate"]);
                }
            }

            return result;
        }


        /// <summary>
        /// Reads a warehouse's number and address through an Enterprise Library Database built by
        /// Torvoza.Core.DatabaseService instead of DataAccess, so it skips the CommandStruct path
        /// and the logging.
        /// </summary>
        public DataTable SelectWarehouseAddress(string Warehouse_No)
        {
            // Both columns come back under their own names, and an unknown number gives an empty
            // table instead of an exception.
            string strSql = @"SELECT A.Warehouse_No,A.[Address] 
                            FROM Warehouse A
                            WHERE A.Warehouse_No = @Warehouse_No";

            Microsoft.Practices.EnterpriseLibrary.Data.Database db = Torvoza.Core.DatabaseService.NewDatabase();
            System.Data.Common.DbCommand cmd = db.GetSqlStringCommand(strSql.ToString());
            // The value is sent as DbType.AnsiString, a non-Unicode string parameter.
            db.AddInParameter(cmd, "Warehouse_No", DbType.AnsiString, Warehouse_No);
            // Takes the first result table of the DataSet, which this single SELECT always
            // produces.
            return db.ExecuteDataSet(cmd).Tables[0];
        }
    }
}
