/*
 * Saves, searches, loads, deletes, posts and prints dressing documents, each made of one master
 * row and its detail rows, by calling stored procedures through DataAccess. Save writes the master
 * row and each detail row into two new global temporary tables. It then calls pn_Dressing_Save
 * with the two table names, passing every command to ExecuteTran as one ordered list, and returns
 * the ID the procedure writes back. Find turns ID/DATA rows into a SQL condition string through
 * GetCondition, which quotes values with EscapeSql. Post opens its own connection and transaction,
 * while every method creates a fresh DataAccess, so no state is shared between calls.
 */
using System;
using System.Data;
using Dorvitec.DB;
using System.Collections;
using System.Collections.Generic;
using LorsaTix;
using System.Text;


namespace LorsaTix
{
    /// <summary>
    /// Holds only static methods, so callers use it without an instance and nothing carries over
    /// from one call to the next.
    /// </summary>
    public class DressingBusiness
    {
        /// <summary>
        /// The dataset must hold the master table at index 0, with at least one row, and the detail
        /// table at index 1. Only the first master row is saved. isModify is sent as 1 or 0.
        /// dressingID goes in as an in-out parameter, and the method returns whatever the procedure
        /// leaves in it, converted with ToString.
        /// </summary>
        public static string Save(DataSet ds, bool isModify, string dressingID)
        {
            DataTable dtMasterTable = ds.Tables[0];
            dtMasterTable.TableName = "Dressing";
            DataTable dtDetailTable = ds.Tables[1];
            dtDetailTable.TableName = "DressingRecord";

            DataAccess dal = new DataAccess();
            ArrayList alParams = new ArrayList();

            //构造SQL语句,用于创建临时表
            StringBuilder sbSQL = new StringBuilder();
            // Each name is "##" plus a new GUID, so parallel saves never share a staging table,
            // and the ## prefix makes them global temporary tables that the later procedure call
            // can see. The GUID contains hyphens, which is why every use wraps the name in
            // brackets.
            String Dressing = "##" + Guid.NewGuid().ToString();
            String DressingRecord = "##" + Guid.NewGuid().ToString();
            IDataParameter s;
            {
                //构造主表临时表创建字符串
                DataAccess.CommandStruct csCreateTmpMasterTable = new DataAccess.CommandStruct();
                // SELECT TOP 0 * INTO copies the column layout of the real Dressing table without
                // copying any rows, so the staging table accepts the same columns.
                csCreateTmpMasterTable.CommandText = string.Format("SELECT TOP 0 * INTO [{0}] FROM Dressing", Dressing);
                csCreateTmpMasterTable.CommandType = CommandType.Text;
                alParams.Add(csCreateTmpMasterTable);
                //构造明细表临时表创建字符串
                DataAccess.CommandStruct csCreateTmpDetailTable = new DataAccess.CommandStruct();
                csCreateTmpDetailTable.CommandText = string.Format("SELECT TOP 0 * INTO [{0}] FROM DressingRecord", DressingRecord);
                csCreateTmpDetailTable.CommandType = CommandType.Text;
                alParams.Add(csCreateTmpDetailTable);


                //构造向主表临时表插入记录的语句
                DataRow drMaster = dtMasterTable.Rows[0];
                sbSQL.Length = 0;
                // Column names and placeholders both come from the DataTable's own columns,
                // checked by GetColumnName, and the trailing comma is cut off after each loop. For
                // example, columns DressingID and VIP produce "INSERT INTO [##...]
                // ([DressingID],[VIP]) VALUES (@DressingID,@VIP)". Every column therefore needs a
                // matching parameter in the fixed list below.
                sbSQL.AppendFormat("INSERT INTO [{0}] (", Dressing);
                for (int i = 0; i < dtMasterTable.Columns.Count; i++)
                {
                    sbSQL.AppendFormat("[{0}],", GetColumnName(dtMasterTable.Columns[i]));
                }
                sbSQL.Remove(sbSQL.Length - 1, 1);
                sbSQL.AppendLine(") VALUES (");
                for (int i = 0; i < dtMasterTable.Columns.Count; i++)
                {
                    sbSQL.AppendFormat("@{0},", GetColumnName(dtMasterTable.Columns[i]));
                }
                sbSQL.Remove(sbSQL.Length - 1, 1);
                sbSQL.AppendLine(")");
                // The thirteen parameters are filled by position below, so their order here must
                // match the indexes 0 to 12 used in the assignments.
                IDataParameter[] dpMasterTable = new IDataParameter[] 
						{
                               dal.AddParameter("@DressingID",DataAccess.DataType.String),
                               dal.AddParameter("@Customer_ID",DataAccess.DataType.String),
                               dal.AddParameter("@Manual_ID",DataAccess.DataType.String),
                               dal.AddParameter("@Input_Date",DataAccess.DataType.DateTime),
                               dal.AddParameter("@Dressing_Date",DataAccess.DataType.DateTime),
                               dal.AddParameter("@Dressing_Time",DataAccess.DataType.DateTime),
                               dal.AddParameter("@BuisnessManID",DataAccess.DataType.String),
                               dal.AddParameter("@VIP",DataAccess.DataType.String),
                               dal.AddParameter("@ReMark",DataAccess.DataType.String),
                               dal.AddParameter("@Posted",DataAccess.DataType.Int),
                               dal.AddParameter("@PostUser",DataAccess.DataType.String),
                               dal.AddParameter("@PostedDate",DataAccess.DataType.DateTime),
                               dal.AddParameter("@Operator",DataAccess.DataType.String)
		                };
                dpMasterTable[0].Value = drMaster["DressingID"];
                dpMasterTable[1].Value = drMaster["Customer_ID"];
                dpMasterTable[2].Value = drMaster["Manual_ID"];
                // Input_Date and PostedDate are sent as DBNull and Posted as 0 whatever the row
                // holds. Every other value is copied from the master row by column name.
                dpMasterTable[3].Value = DBNull.Value;
                dpMasterTable[4].Value = drMaster["Dressing_Date"];
                dpMasterTable[5].Value = drMaster["Dressing_Time"];
                dpMasterTable[6].Value = drMaster["BuisnessManID"];
                dpMasterTable[7].Value = drMaster["VIP"];
                dpMasterTable[8].Value = drMaster["ReMark"];
                dpMasterTable[9].Value = 0;
                dpMasterTable[10].Value = drMaster["PostUser"];
                dpMasterTable[11].Value = DBNull.Value;
                dpMasterTable[12].Value = drMaster["Operator"];
                DataAccess.CommandStruct csInsertTmpMasterTable = new DataAccess.CommandStruct();
                csInsertTmpMasterTable.CommandText = sbSQL.ToString();
                csInsertTmpMasterTable.Parameters = dpMasterTable;
                csInsertTmpMasterTable.CommandType = CommandType.Text;
                alParams.Add(csInsertTmpMasterTable);


                //构造明细临时表插入记录SQL
                sbSQL.Length = 0;
                // The detail INSERT text is built once, outside the row loop, and reused by every
                // detail command.
                sbSQL.AppendFormat("INSERT INTO [{0}] (", DressingRecord);
                for (int i = 0; i < dtDetailTable.Columns.Count; i++)
                {
                    sbSQL.AppendFormat("[{0}],", GetColumnName(dtDetailTable.Columns[i]));
                }
                sbSQL.Remove(sbSQL.Length - 1, 1);
                sbSQL.AppendLine(") VALUES (");
                for (int i = 0; i < dtDetailTable.Columns.Count; i++)
                {
                    sbSQL.AppendFormat("@{0},", GetColumnName(dtDetailTable.Columns[i]));
                }
                sbSQL.Remove(sbSQL.Length - 1, 1);
                sbSQL.AppendLine(")");
                // Adds one command per detail row, each with its own new parameter array. If the
                // detail table has no rows, no insert is queued and the staging table stays empty.
                foreach (DataRow drDetail in dtDetailTable.Rows)
                {
                    // As with the master insert, the eleven values are assigned by index, so this
                    // order must line up with indexes 0 to 10 below.
                    IDataParameter[] dpDetailTable = new IDataParameter[] 
						{
							    dal.AddParameter("@DressingRdID",DataAccess.DataType.String),
                                dal.AddParameter("@DressingID",DataAccess.DataType.String),
                                dal.AddParameter("@Goods_No",DataAccess.DataType.String),
                                dal.AddParameter("@ColorID",DataAccess.DataType.String),
                                dal.AddParameter("@Long",DataAccess.DataType.String),
                                dal.AddParameter("@Size",DataAccess.DataType.String),
                                dal.AddParameter("@UnitPrice",DataAccess.DataType.Decimal),
                                dal.AddParameter("@Quantity",DataAccess.DataType.Int),
                                dal.AddParameter("@Grade",DataAccess.DataType.String),
                                dal.AddParameter("@IsBuy",DataAccess.DataType.Int),
                                dal.AddParameter("@CheckID",DataAccess.DataType.String)
						};
                    dpDetailTable[0].Value = drDetail["DressingRdID"];
                    dpDetailTable[1].Value = drDetail["DressingID"];
                    dpDetailTable[2].Value = drDetail["Goods_No"];
                    dpDetailTable[3].Value = drDetail["ColorID"];
                    dpDetailTable[4].Value = drDetail["Long"];
                    dpDetailTable[5].Value = drDetail["Size"];
                    dpDetailTable[6].Value = drDetail["UnitPrice"];
                    dpDetailTable[7].Value = drDetail["Quantity"];
                    dpDetailTable[8].Value = drDetail["Grade"];
                    dpDetailTable[9].Value = drDetail["IsBuy"];
                    dpDetailTable[10].Value = drDetail["CheckID"];
                    DataAccess.CommandStruct csInsertTmpDetailTable = new DataAccess.CommandStruct();
                    csInsertTmpDetailTable.CommandText = sbSQL.ToString();
                    csInsertTmpDetailTable.Parameters = dpDetailTable;
                    csInsertTmpDetailTable.CommandType = CommandType.Text;
                    alParams.Add(csInsertTmpDetailTable);
                }
            }

            //执行保存

            s = null;
            // The final command passes the two staging table names to pn_Dressing_Save rather than
            // the data itself.
            IDataParameter[] sp = new IDataParameter[] 
						{
							dal.AddParameter ("@IsModify",DataAccess.DataType.Int),
							dal.AddParameter("@Dressing",DataAccess.DataType.String),
							dal.AddParameter("@DressingRecord",DataAccess.DataType.String),
                            dal.AddParameter("@DressingID",DataAccess.DataType.String,50)
						};
            // A bool cannot go into an Int parameter directly, so it is mapped by hand: true
            // becomes 1 and false becomes 0.
            sp[0].Value = isModify ? 1 : 0;
            sp[1].Value = Dressing;
            sp[2].Value = DressingRecord;
            sp[3].Value = dressingID;
            // InputOutput lets the procedure replace the passed ID, for example with a newly
            // created one. Size 50 in the declaration above gives the returned string room. s
            // keeps a reference to this parameter so its value can be read after execution.
            sp[3].Direction = ParameterDirection.InputOutput;
            s = sp[3];
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_Dressing_Save";
            cs.Parameters = sp;
            cs.CommandType = CommandType.StoredProcedure;
            alParams.Add(cs);
            // The commands run in list order: create both tables, insert the master row, insert
            // the detail rows, then call the procedure. The inserts need the tables to exist, and
            // the procedure reads the filled tables.
            dal.ExecuteTran(alParams);
            return s.Value.ToString();
        }

        /// <summary>
        /// Returns the name unchanged if it is non-empty and every character is a letter, a digit,
        /// '_', '@', '#' or '$'. Otherwise it throws ArgumentException. For example, "Unit Price"
        /// is rejected because of the space. The result is used both as a bracketed identifier and
        /// as an @ parameter name.
        /// </summary>
        private static string GetColumnName(DataColumn column)
        {
            string name = column.ColumnName;
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Invalid column name.");
            foreach (char c in name)
            {
                if (!char.IsLetterOrDigit(c) && c != '_' && c != '@' && c != '#' && c != '$')
                    throw new ArgumentException("Invalid column name: " + name);
            }
            return name;
        }

        /// <summary>
        /// Converts the value to text and doubles each single quote, so O'Neil becomes O''Neil and
        /// stays inside a quoted SQL literal. Convert.ToString turns null and DBNull into an empty
        /// string.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Builds the text of a WHERE filter from rows holding an ID and a DATA value. A null table
        /// gives an empty string. Each known ID appends one " AND ..." fragment, so the result can
        /// be appended to an existing condition. Unknown IDs add nothing, and a repeated ID adds
        /// its condition again. For example, rows (vip, Gold) and (customer_id, C01) give " AND
        /// a.Vip LIKE '%Gold%' AND a.Customer_ID = 'C01'".
        /// </summary>
        private static string GetCondition(DataTable dtFindCondition)
        {
            if (dtFindCondition == null)
                return "";
            StringBuilder sbCondition = new StringBuilder();
            foreach (DataRow drFindCondition in dtFindCondition.Rows)
            {
                // Lower-casing the ID makes the match case-insensitive, so "VIP" and "vip" hit the
                // same case. A DBNull ID becomes an empty string and matches nothing.
                string sID = drFindCondition["ID"].ToString().ToLower();
                string sData = EscapeSql(drFindCondition["DATA"]);
                switch (sID)
                {
                    case "dressingid":
                        // Text fields are matched as substrings with LIKE '%...%', while the
                        // business man ID, customer ID and posted flag further down use an exact
                        // '=' match.
                        sbCondition.AppendFormat(" AND a.DressingID LIKE '%{0}%'", sData);
                        break;
                    case "manual_id":
                        sbCondition.AppendFormat(" AND a.Manual_ID LIKE '%{0}%'", sData);
                        break;
                    case "buisnessmanid":
                        sbCondition.AppendFormat(" AND a.BuisnessManID = '{0}'", sData);
                        break;
                    case "vip":
                        sbCondition.AppendFormat(" AND a.Vip LIKE '%{0}%'", sData);
                        break;
                    case "customer_id":
                        sbCondition.AppendFormat(" AND a.Customer_ID = '{0}'", sData);
                        break;
                    case "operator":
                        sbCondition.AppendFormat(" AND a.Operator LIKE '%{0}%'", sData);
                        break;
                    case "posted":
                        sbCondition.AppendFormat(" AND a.Posted='{0}'", sData);
                        break;
                    case "goods_no":
                        // The b, ct, r and pr prefixes here and below must match table aliases in
                        // the query that consumes this string.
                        sbCondition.AppendFormat(" AND b.goods_no LIKE '%{0}%'", sData);
                        break;
                    case "dressingdatebegin":
                        // Begin and end bounds use >= and <=, so both ends of a range are
                        // included. The value is sent as quoted text, so the database must be able
                        // to read its date format.
                        sbCondition.AppendFormat(" AND a.Dressing_Date>='{0}'", sData);
                        break;
                    case "dressingdateend":
                        sbCondition.AppendFormat(" AND a.Dressing_Date<='{0}'", sData);
                        break;
                    case "posteddatebegin":
                        sbCondition.AppendFormat(" AND a.PostedDate>='{0}'", sData);
                        break;
                    case "posteddateend":
                        sbCondition.AppendFormat(" AND a.PostedDate<='{0}'", sData);
                        break;
                    case "inputdatebegin":
                        sbCondition.AppendFormat(" AND a.Input_Date>='{0}'", sData);
                        break;
                    case "inputdateend":
                        sbCondition.AppendFormat(" AND a.Input_Date<='{0}'", sData);
                        break;
                    case "customerabbrev":
                        sbCondition.AppendFormat(" AND ct.Abbrev LIKE '%{0}%'", sData);
                        break;
                    case "operatorname":
                        sbCondition.AppendFormat(" AND r.UserName LIKE '%{0}%'", sData);
                        break;
                    case "postusername":
                        sbCondition.AppendFormat(" AND pr.UserName LIKE '%{0}%'", sData);
                        break;
                }
            }
            return sbCondition.ToString();
        }

        /// <summary>
        /// Reads the search rows from the first table of the dataset only, so the dataset must
        /// contain at least one table. The whole filter reaches pn_Dressing_Find as one string
        /// parameter.
        /// </summary>
        public static DataTable Find(DataSet dsFindCondition)
        {
            DataTable dtFindCondition = dsFindCondition.Tables[0];
            DataAccess dal = new DataAccess();
            IDataParameter[] dpParam = new IDataParameter[]
			 {
                dal.AddParameter("@Condition",DataAccess.DataType.String) 	
			 };
            dpParam[0].Value = GetCondition(dtFindCondition);
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_Dressing_Find";
            cs.Parameters = dpParam;
            cs.CommandType = CommandType.StoredProcedure;
            return dal.ExecuteQueryDataTable(cs);
        }

        /// <summary>
        /// Expects the procedure to return two result sets and names them Dressing and
        /// DressingRecord, the same names Save gives its input tables. The result can be edited and
        /// passed back to Save.
        /// </summary>
        public static DataSet SelectByID(string id)
        {
            DataAccess dal = new DataAccess();
            IDataParameter[] dpParam = new IDataParameter[]
			 {
                dal.AddParameter("@DressingID",DataAccess.DataType.String)
			 };
            dpParam[0].Value = id;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_Dressing_SelectByID";
            cs.Parameters = dpParam;
            cs.CommandType = CommandType.StoredProcedure;
            DataSet ds = dal.ExecuteQueryDataSet(cs);
            ds.Tables[0].TableName = "Dressing";
            ds.Tables[1].TableName = "DressingRecord";
            return ds;
        }

        /// <summary>
        /// Returns the row count that ExecuteNonQuery reports for the procedure call.
        /// </summary>
        public static int DeleteByID(string id)
        {
            DataAccess dal = new DataAccess();
            IDataParameter[] dpParam = new IDataParameter[]
			 {
                dal.AddParameter("@DressingID",DataAccess.DataType.String)
			 };
            dpParam[0].Value = id;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_Dressing_DeleteByID";
            cs.Parameters = dpParam;
            cs.CommandType = CommandType.StoredProcedure;
            return dal.ExecuteNonQuery(cs);
        }

        /// <summary>
        /// Runs pn_Dressing_Post on a connection this method opens itself and inside a transaction
        /// it begins itself. The post flag chooses the operation, and the method returns the count
        /// from ExecuteNonQuery after a successful commit.
        /// </summary>
        public static int Post(string id, string userId, bool post)
        {
            DataAccess dal = new DataAccess();
            //事务起始标志
            bool isTranOpen = false;
            IDbTransaction dbTran = null;
            try
            {
                //手工打开数据库连接
                dal.ManualConnection = true;
                //数据库连接
                dal.Connection = dal.NewConnection();
                //打开数据库连接
                dal.Connection.Open();
                //开始事务
                dbTran = dal.Connection.BeginTransaction();
                // Set only after BeginTransaction succeeds, so the catch block rolls back only
                // when a transaction actually exists. A failure while opening the connection goes
                // straight to the rethrow.
                isTranOpen = true;
                IDataParameter[] dpParam = new IDataParameter[]
			        {
                        dal.AddParameter("@DressingID",DataAccess.DataType.String),
                        dal.AddParameter("@UserID",DataAccess.DataType.String),
                        dal.AddParameter("@Post",DataAccess.DataType.Int)
			        };
                dpParam[0].Value = id;
                dpParam[1].Value = userId;
                // The bool goes into an Int-typed parameter as is, unlike Save, which maps its
                // flag to 1 or 0 by hand.
                dpParam[2].Value = post;
                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = "pn_Dressing_Post";
                cs.Parameters = dpParam;
                cs.CommandType = CommandType.StoredProcedure;
                // NewCommand binds the command to the open connection and the transaction, so the
                // procedure's work is covered by the commit or the rollback.
                int rs = dal.NewCommand(cs, dal.Connection, dbTran).ExecuteNonQuery();
                dbTran.Commit();
                return rs;
            }
            catch (Exception ex)
            {
                if (isTranOpen)
                    dbTran.Rollback();
                throw ex;
            }
            finally
            {
                // Runs on success and on failure alike, closing the connection and setting
                // ManualConnection back to false.
                dal.Close();
                dal.ManualConnection = false;
            }
        }

        /// <summary>
        /// Loads the same two named tables as SelectByID, but from the print procedure. It then
        /// links the tables with a relation on DressingID so each master row can find its detail
        /// rows. Adding the relation this way also creates constraints, so the call throws if a
        /// master DressingID repeats or a detail row has no matching master row.
        /// </summary>
        public static DataSet GetPrintDataByID(string id)
        {
            DataAccess dal = new DataAccess();
            IDataParameter[] dpParam = new IDataParameter[]
			 {
                dal.AddParameter("@DressingID",DataAccess.DataType.String)
			 };
            dpParam[0].Value = id;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_Dressing_SelectForPrint";
            cs.Parameters = dpParam;
            cs.CommandType = CommandType.StoredProcedure;
            DataSet ds = dal.ExecuteQueryDataSet(cs);
            ds.Tables[0].TableName = "Dressing";
            ds.Tables[1].TableName = "DressingRecord";
            ds.Relations.Add("Dressing_DressingRecord", ds.Tables["Dressing"].Columns["DressingID"],
                ds.Tables["DressingRecord"].Columns["DressingID"]);
            return ds;
        }
    }
}
