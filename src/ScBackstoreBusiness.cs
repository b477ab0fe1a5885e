/*
 * Stores and reads mall return bills, each made of a header, goods lines and per-color size
 * quantities. Save turns the three tables of the incoming DataSet into commands that fill three
 * freshly named global temporary tables. It then calls pn_ScBackstore_Save with those names and
 * hands all of these commands together to DA.ExecuteTran. Find turns a table of ID/DATA pairs into
 * a WHERE fragment through GetCondition and EscapeValue. The other methods each wrap one stored
 * procedure, name its result tables and, for printing, link them with DataRelations. Post alone
 * runs its procedure in a transaction it opens and commits itself.
 */
using System;
using System.Data;
using Dorvitec.DB;
using System.Text;
using System.Collections;

namespace LorsaTix
{
    public class ScBackstoreBusiness
    {
        /// <summary>
        /// 保存商场退货单
        /// </summary>
        /// <param name="isModify">是否修改，false:新增，true:修改</param>
        /// <param name="billId">单据编号，传入时若为空，则系统自动生成</param>
        public static string Save(DataSet ds, bool isModify, string billId)
        {
            // Tables are taken by position, so the caller must pass header, goods and detail in
            // that order. They are renamed in place on the caller's DataSet.
            DataTable masterTable = ds.Tables[0];
            masterTable.TableName = "ScBackstore";
            DataTable goodsTable = ds.Tables[1];
            goodsTable.TableName = "ScBackstoreGoods";
            DataTable detailTable = ds.Tables[2];
            detailTable.TableName = "ScBackstoreDetail";
            DataAccess DA = new DataAccess();
            ArrayList arrTran = new ArrayList();

            StringBuilder strSql = new StringBuilder();
            // A new GUID per call gives each save its own names for global (##) temporary tables,
            // so two saves never share staging tables. The names reach the procedure only as
            // strings.
            string masterTableName = "##" + Guid.NewGuid().ToString(); //主表临时表名称
            string goodsTableName = "##" + Guid.NewGuid().ToString(); //附表临时表名称
            string detailTableName = "##" + Guid.NewGuid().ToString(); //附表临时表名称

            //创建临时表的SQL语句
            DataAccess.CommandStruct csTemp4Master = new DataAccess.CommandStruct()
            {
                CommandText = string.Format(@"SELECT TOP 0 *,CAST(NULL AS DATETIME) BuyDate,CAST(NULL AS VARCHAR(50)) ProblemCharacter
                ,CAST(NULL AS VARCHAR(50)) BackMode,CAST(NULL AS VARCHAR(50)) ContactMan
                ,CAST(NULL AS VARCHAR(50)) Telephone,CAST(NULL AS VARCHAR(50)) Mobile
                ,CAST(NULL AS VARCHAR(50)) BackAddress,CAST(NULL AS VARCHAR(50)) FutureMoney
                INTO [{0}] FROM ScBackstore", masterTableName),
                CommandType = CommandType.Text
            };
            // TOP 0 copies only the column layout of ScBackstore. The header stage also gets eight
            // extra columns so the parameters from BuyDate to FutureMoney have somewhere to land.
            arrTran.Add(csTemp4Master);
            DataAccess.CommandStruct csTemp4Goods = new DataAccess.CommandStruct()
            {
                CommandText = string.Format(@"SELECT TOP 0 * INTO [{0}] FROM ScBackstoreGoods", goodsTableName),
                CommandType = CommandType.Text
            };
            arrTran.Add(csTemp4Goods);
            DataAccess.CommandStruct csTemp4Detail = new DataAccess.CommandStruct()
            {
                CommandText = string.Format(@"SELECT TOP 0 * INTO [{0}] FROM ScBackstoreDetail", detailTableName),
                CommandType = CommandType.Text
            };
            // The three table-creation commands are queued first, so the tables exist before any
            // INSERT later in the same list runs.
            arrTran.Add(csTemp4Detail);

            //创建插入数据到临时表的SQL语句
            //===================主表数据===================
            DataRow masterRow = masterTable.Rows[0];
            // Only the first header row is saved and any further rows are ignored. An empty header
            // table throws on Rows[0].
            strSql.Length = 0;
            // Both the column list and the placeholder list come from the incoming header table.
            // So every column in it must be one of the twenty parameter names below and must also
            // exist in the staging table.
            strSql.AppendFormat("INSERT INTO [{0}] (", masterTableName);
            for (int i = 0; i < masterTable.Columns.Count; i++)
            {
                strSql.AppendFormat("[{0}],", masterTable.Columns[i]);
            }
            // Each loop leaves a trailing comma, which is removed here before the list is closed.
            // For columns A and B the text becomes INSERT INTO [##…] ([A],[B]) VALUES (@A,@B).
            strSql.Remove(strSql.Length - 1, 1);
            strSql.AppendLine(") VALUES (");
            for (int i = 0; i < masterTable.Columns.Count; i++)
            {
                strSql.AppendFormat("@{0},", masterTable.Columns[i]);
            }
            strSql.Remove(strSql.Length - 1, 1);
            strSql.AppendLine(")");
            IDataParameter[] insertMasterParameters = new IDataParameter[]
            {
                DA.AddParameter("@BackID",DataAccess.DataType.VARCHAR),
                DA.AddParameter("@Customer_ID",DataAccess.DataType.VARCHAR),
                DA.AddParameter("@Back_Date",DataAccess.DataType.DATETIME),
                DA.AddParameter("@Modi_Date",DataAccess.DataType.DATETIME),
                DA.AddParameter("@Operator",DataAccess.DataType.VARCHAR),
                DA.AddParameter("@Remark",DataAccess.DataType.VARCHAR),
                DA.AddParameter("@Posted",DataAccess.DataType.INT),
                DA.AddParameter("@PostedDate",DataAccess.DataType.DATETIME),
                DA.AddParameter("@PostUser",DataAccess.DataType.VARCHAR),
                DA.AddParameter("@Manual_ID",DataAccess.DataType.VARCHAR),
                DA.AddParameter("@Input_Date",DataAccess.DataType.DATETIME),
                DA.AddParameter("@FlagDH",DataAccess.DataType.INT),
                DA.AddParameter("@BuyDate",DataAccess.DataType.DATETIME),
                DA.AddParameter("@ProblemCharacter",DataAccess.DataType.VARCHAR),
                DA.AddParameter("@BackMode",DataAccess.DataType.VARCHAR),
                DA.AddParameter("@ContactMan",DataAccess.DataType.VARCHAR),
                DA.AddParameter("@Telephone",DataAccess.DataType.VARCHAR),
                DA.AddParameter("@Mobile",DataAccess.DataType.VARCHAR),
                DA.AddParameter("@BackAddress",DataAccess.DataType.VARCHAR),
                DA.AddParameter("@FutureMoney",DataAccess.DataType.VARCHAR)
            };
            // Values are placed by array position, so reordering either the array above or these
            // lines shifts values into the wrong parameters.
            insertMasterParameters[0].Value = masterRow["BackID"];
            insertMasterParameters[1].Value = masterRow["Customer_ID"];
            insertMasterParameters[2].Value = masterRow["Back_Date"];
            // Modification date, posting date, posting user and input date are always sent as
            // NULL, and Posted as 0, whatever the header row holds.
            insertMasterParameters[3].Value = DBNull.Value;
            insertMasterParameters[4].Value = masterRow["Operator"];
            insertMasterParameters[5].Value = masterRow["Remark"];
            insertMasterParameters[6].Value = 0;
            insertMasterParameters[7].Value = DBNull.Value;
            insertMasterParameters[8].Value = DBNull.Value;
            insertMasterParameters[9].Value = masterRow["Manual_ID"];
            insertMasterParameters[10].Value = DBNull.Value;
            insertMasterParameters[11].Value = masterRow["FlagDH"];
            insertMasterParameters[12].Value = masterRow["BuyDate"];
            insertMasterParameters[13].Value = masterRow["ProblemCharacter"];
            insertMasterParameters[14].Value = masterRow["BackMode"];
            insertMasterParameters[15].Value = masterRow["ContactMan"];
            insertMasterParameters[16].Value = masterRow["Telephone"];
            insertMasterParameters[17].Value = masterRow["Mobile"];
            insertMasterParameters[18].Value = masterRow["BackAddress"];
            insertMasterParameters[19].Value = masterRow["FutureMoney"];
            DataAccess.CommandStruct csInsertMaster = new DataAccess.CommandStruct()
            {
                CommandText = strSql.ToString(),
                Parameters = insertMasterParameters,
                CommandType = CommandType.Text
            };
            arrTran.Add(csInsertMaster);
            //===================明细数据===================
            strSql.Length = 0;
            // The goods INSERT text is built once and shared by every row's command; only the
            // parameter values differ from row to row.
            strSql.AppendFormat("INSERT INTO [{0}] (", goodsTableName);
            for (int i = 0; i < goodsTable.Columns.Count; i++)
            {
                strSql.AppendFormat("[{0}],", goodsTable.Columns[i]);
            }
            strSql.Remove(strSql.Length - 1, 1);
            strSql.AppendLine(") VALUES (");
            for (int i = 0; i < goodsTable.Columns.Count; i++)
            {
                strSql.AppendFormat("@{0},", goodsTable.Columns[i]);
            }
            strSql.Remove(strSql.Length - 1, 1);
            strSql.AppendLine(")");
            // A fresh parameter array per row keeps each queued command's values separate. With no
            // goods rows, nothing is queued and the staging table stays empty.
            foreach (DataRow dr in goodsTable.Rows)
            {
                IDataParameter[] insertParameters = new IDataParameter[]
                {
                    DA.AddParameter("@BackGoodsID",DataAccess.DataType.VARCHAR),
                    DA.AddParameter("@BackID",DataAccess.DataType.VARCHAR),
                    DA.AddParameter("@Goods_No",DataAccess.DataType.VARCHAR),
                    DA.AddParameter("@Grade",DataAccess.DataType.VARCHAR),
                    DA.AddParameter("@UnitPrice",DataAccess.DataType.NUMBER),
                    DA.AddParameter("@BalancePrice",DataAccess.DataType.NUMBER),
                    DA.AddParameter("@Quantity",DataAccess.DataType.INT),
                    DA.AddParameter("@Explain",DataAccess.DataType.VARCHAR)
                };
                insertParameters[0].Value = dr["BackGoodsID"];
                insertParameters[1].Value = dr["BackID"];
                insertParameters[2].Value = dr["Goods_No"];
                insertParameters[3].Value = dr["Grade"];
                insertParameters[4].Value = dr["UnitPrice"];
                insertParameters[5].Value = dr["BalancePrice"];
                insertParameters[6].Value = dr["Quantity"];
                insertParameters[7].Value = dr["Explain"];
                DataAccess.CommandStruct csInsert = new DataAccess.CommandStruct()
                {
                    CommandText = strSql.ToString(),
                    Parameters = insertParameters,
                    CommandType = CommandType.Text
                };
                arrTran.Add(csInsert);
            }
            //===================颜色尺码明细数据===================
            strSql.Length = 0;
            strSql.AppendFormat("INSERT INTO [{0}] (", detailTableName);
            for (int i = 0; i < detailTable.Columns.Count; i++)
            {
                // AutoID is left out of both the column list and the placeholders, so the staging
                // table supplies that column itself.
                if (detailTable.Columns[i].ColumnName == "AutoID")
                    continue;
                strSql.AppendFormat("[{0}],", detailTable.Columns[i]);
            }
            strSql.Remove(strSql.Length - 1, 1);
            strSql.AppendLine(") VALUES (");
            for (int i = 0; i < detailTable.Columns.Count; i++)
            {
                if (detailTable.Columns[i].ColumnName == "AutoID")
                    continue;
                strSql.AppendFormat("@{0},", detailTable.Columns[i]);
            }
            strSql.Remove(strSql.Length - 1, 1);
            strSql.AppendLine(")");
            foreach (DataRow dr in detailTable.Rows)
            {
                // The array has one slot for every column except AutoID: three fixed slots plus
                // one for each size column.
                IDataParameter[] insertParameters = new IDataParameter[detailTable.Columns.Count - 1];
                insertParameters[0] = DA.AddParameter("@BackGoodsID", DataAccess.DataType.VARCHAR);
                insertParameters[0].Value = dr["BackGoodsID"];
                insertParameters[1] = DA.AddParameter("@ColorID", DataAccess.DataType.VARCHAR);
                insertParameters[1].Value = dr["ColorID"];
                insertParameters[2] = DA.AddParameter("@Long", DataAccess.DataType.VARCHAR);
                insertParameters[2].Value = dr["Long"];
                //遍历关联当前记录的明细记录
                for (int i = 1; i < detailTable.Columns.Count - 3; i++)
                {
                    // Size values are read by position, starting at index 4, and bound as @S1, @S2
                    // and so on. With 10 columns, i runs from 1 to 6 and fills slots 3 to 8 from
                    // dr[4] to dr[9]. Because the SQL placeholders come from column names, those
                    // columns must be named S1, S2 … in that order.
                    int j = i + 3;
                    insertParameters[j - 1] = DA.AddParameter("@S" + i.ToString(), DataAccess.DataType.INT);
                    insertParameters[j - 1].Value = dr[j];
                }
                DataAccess.CommandStruct csInsert = new DataAccess.CommandStruct()
                {
                    CommandText = strSql.ToString(),
                    Parameters = insertParameters,
                    CommandType = CommandType.Text
                };
                arrTran.Add(csInsert);
            }
            //===================保存数据的存储过程===================
            IDataParameter outParameter = null;
            // outParameter keeps a reference to the bill-number parameter so its value can be read
            // after the batch has run.
            IDataParameter[] saveParameters = new IDataParameter[]
            {
                DA.AddParameter("@IsModify",DataAccess.DataType.INT),
                DA.AddParameter("@ScBackstore",DataAccess.DataType.VARCHAR),
                DA.AddParameter("@ScBackstoreGoods",DataAccess.DataType.VARCHAR),
                DA.AddParameter("@ScBackstoreDetail",DataAccess.DataType.VARCHAR),
                outParameter=DA.AddParameter("@BillId",DataAccess.DataType.VARCHAR,50)
            };
            saveParameters[0].Value = isModify ? 1 : 0;
            saveParameters[1].Value = masterTableName;
            saveParameters[2].Value = goodsTableName;
            saveParameters[3].Value = detailTableName;
            // The bill number goes in as given, possibly empty. Because it is InputOutput with
            // length 50, the procedure can write back the number it used.
            saveParameters[4].Value = billId;
            saveParameters[4].Direction = ParameterDirection.InputOutput;
            DataAccess.CommandStruct saveCS = new DataAccess.CommandStruct()
            {
                CommandText = "pn_ScBackstore_Save",
                Parameters = saveParameters,
                CommandType = CommandType.StoredProcedure
            };
            // The procedure call is queued last, after every staging insert.
            arrTran.Add(saveCS);

            // Every queued command is passed to ExecuteTran as one batch; if it throws, no bill
            // number is returned.
            DA.ExecuteTran(arrTran);
            // This is whatever value the procedure left in @BillId once ExecuteTran finished.
            return outParameter.Value.ToString();
        }

        /// <summary>
        /// 转义条件值中的单引号
        /// </summary>
        private static string EscapeValue(object value)
        {
            // Doubling single quotes keeps the value inside the quoted literal it is placed in.
            // Null gives an empty string, and DBNull also becomes empty through ToString.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 获取过滤条件
        /// </summary>
        /// <param name="dtFindCondition">查找条件，其表结构如下：
        /// ID VARCHAR(20),DATA VARCHAR(MAX)
        /// 当中ID列对应的值与Find方法的过滤字段参数相对应</param>
        private static string GetCondition(DataTable dtFindCondition)
        {
            // A null table adds no condition at all.
            if (dtFindCondition == null)
                return "";
            StringBuilder strWhere = new StringBuilder();
            // Every clause starts with AND, so the result must follow an existing condition. The
            // aliases a, b, r, pr, rc and reg must exist in the query that receives it. For
            // example, rows (BillId, A1) and (Posted, 1) give " AND a.BackID LIKE '%A1%' AND
            // a.Posted='1'".
            foreach (DataRow dr in dtFindCondition.Rows)
            {
                string data = EscapeValue(dr["DATA"]);
                // IDs are compared in lower case, so BillId and billid match alike. Unknown IDs
                // add nothing, and a repeated ID adds its clause again, combined with AND.
                switch (dr["ID"].ToString().ToLower())
                {
                    case "rightuserno": //用户编号
                        strWhere.AppendFormat(" AND rc.UserNo = '{0}'", data);
                        break;
                    case "billid": //单据编号
                        // Number and name fields use LIKE with % on both sides, so any part of the
                        // stored text matches.
                        strWhere.AppendFormat(" AND a.BackID LIKE '%{0}%'", data);
                        break;
                    case "manualid": //手工单号
                        strWhere.AppendFormat(" AND a.Manual_ID LIKE '%{0}%'", data);
                        break;
                    case "customerid"://客户编码
                        strWhere.AppendFormat(" AND a.Customer_ID = '{0}'", data);
                        break;
                    case "operator"://操作员编号
                        strWhere.AppendFormat(" AND a.Operator LIKE '%{0}%'", data);
                        break;
                    case "operatorname"://操作员名称
                        strWhere.AppendFormat(" AND r.UserName LIKE '%{0}%'", data);
                        break;
                    case "postuser"://审核人编号
                        strWhere.AppendFormat(" AND a.PostUser LIKE '%{0}%'", data);
                        break;
                    case "postusername"://审核人名称
                        strWhere.AppendFormat(" AND pr.UserName LIKE '%{0}%'", data);
                        break;
                    case "posted"://审核标识
                        strWhere.AppendFormat(" AND a.Posted='{0}'", data);
                        break;
                    case "buydatebegin": //开始购货时间
                        // Dates are compared as quoted text and both ends of each range are
                        // inclusive. The text must be in a form SQL Server can convert to a date.
                        strWhere.AppendFormat(" AND reg.BuyDate>='{0}'", data);
                        break;
                    case "buydateend": //结束购货时间
                        strWhere.AppendFormat(" AND reg.BuyDate<='{0}'", data);
                        break;
                    case "backdatebegin": //开始退货时间
                        strWhere.AppendFormat(" AND a.Back_Date>='{0}'", data);
                        break;
                    case "backdateend": //结束退货时间
                        strWhere.AppendFormat(" AND a.Back_Date<='{0}'", data);
                        break;
                    case "posteddatebegin": //开始审核时间
                        strWhere.AppendFormat(" AND a.PostedDate>='{0}'", data);
                        break;
                    case "posteddateend": //结束审核时间
                        strWhere.AppendFormat(" AND a.PostedDate<='{0}'", data);
                        break;
                    case "inputdatebegin": //开始录入时间
                        strWhere.AppendFormat(" AND a.Input_Date>='{0}'", data);
                        break;
                    case "inputdateend": //结束录入时间
                        strWhere.AppendFormat(" AND a.Input_Date<='{0}'", data);
                        break;
                    case "goods_no": //货号
                        strWhere.AppendFormat(" AND b.goods_no LIKE '%{0}%'", data);
                        break;
                }
            }
            return strWhere.ToString();
        }
        /// <summary>
        /// 查询商场退货单
        /// </summary>
        /// <param name="dsFindCondition">查询条件，只能有一个Table，其表结构如下：
        /// ID VARCHAR(20),DATA VARCHAR(MAX)
        /// 当中ID列对应的值与GetCondition方法中的过滤字段相对应</param>
        /// <returns>返回查询结果</returns>
        public static DataTable Find(DataSet dsFindCondition)
        {
            // Only the first table of the DataSet is read.
            DataTable dtFindCondition = dsFindCondition.Tables[0];
            DataAccess DA = new DataAccess();
            IDataParameter[] paramters = new IDataParameter[] 
            {
                DA.AddParameter("@Condition",DataAccess.DataType.VARCHAR)
            };
            // All conditions travel as one string parameter; an empty string adds no filter.
            paramters[0].Value = GetCondition(dtFindCondition);
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct()
            {
                CommandText = "pn_ScBackstore_Find",
                Parameters = paramters,
                CommandType = CommandType.StoredProcedure
            };
            return DA.ExecuteQueryDataTable(cs);
        }

        /// <summary>
        /// 根据单据编号读取商场退货单的表头数据
        /// </summary>
        /// <param name="id">单据编号</param>
        /// <returns></returns>
        public static DataSet SelectByID(string id)
        {
            DataAccess DA = new DataAccess();
            IDataParameter[] paramters = new IDataParameter[] 
            {
                DA.AddParameter("@BackID",DataAccess.DataType.VARCHAR)
            };
            paramters[0].Value = id;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct()
            {
                CommandText = "pn_ScBackstore_SelectByID",
                Parameters = paramters,
                CommandType = CommandType.StoredProcedure
            };
            DataSet retDS = DA.ExecuteQueryDataSet(cs);
            // The procedure must return at least three result sets. They are named here in the
            // same header, goods, detail order that Save expects.
            retDS.Tables[0].TableName = "ScBackstore";
            retDS.Tables[1].TableName = "ScBackstoreGoods";
            retDS.Tables[2].TableName = "ScBackstoreDetail";
            return retDS;
        }

        /// <summary>
        /// 根据编号删除商场退货单信息
        /// </summary>
        /// <param name="id">单据编号</param>
        public static int DeleteByID(string id)
        {
            DataAccess DA = new DataAccess();
            IDataParameter[] paramters = new IDataParameter[] 
            {
                DA.AddParameter("@BackID",DataAccess.DataType.VARCHAR)
            };
            paramters[0].Value = id;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct()
            {
                CommandText = "pn_ScBackstore_DeleteByID",
                Parameters = paramters,
                CommandType = CommandType.StoredProcedure
            };
            // Returns the count that DA.ExecuteNonQuery reports for the procedure call.
            return DA.ExecuteNonQuery(cs);
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="id">单据编号</param>
        /// <param name="userId">操作员</param>
        /// <param name="post">审核或消审</param>
        public static int Post(string id, string userId, bool post)
        {
            DataAccess DA = new DataAccess();
            bool success = false;
            IDbTransaction tran = null;
            try
            {
                // ManualConnection and an explicitly opened connection let the command run inside
                // a transaction that this method controls.
                DA.ManualConnection = true;
                DA.Connection = DA.NewConnection();
                DA.Connection.Open();
                tran = DA.Connection.BeginTransaction();
                // success is set only after BeginTransaction has returned, so the catch block
                // calls Rollback only when a transaction exists.
                success = true;
                IDataParameter[] paramters = new IDataParameter[] 
                {
                    DA.AddParameter("@BackID",DataAccess.DataType.VARCHAR),
                    DA.AddParameter("@UserID",DataAccess.DataType.VARCHAR),
                    DA.AddParameter("@Post",DataAccess.DataType.INT)
                };
                paramters[0].Value = id;
                paramters[1].Value = userId;
                paramters[2].Value = post;
                DataAccess.CommandStruct cs = new DataAccess.CommandStruct()
                {
                    CommandText = "pn_ScBackstore_Post",
                    Parameters = paramters,
                    CommandType = CommandType.StoredProcedure
                };
                // The command is bound to the same connection and transaction, so the Commit below
                // covers the procedure's work.
                int result = DA.NewCommand(cs, DA.Connection, tran).ExecuteNonQuery();
                tran.Commit();
                return result;
            }
            catch (Exception ex)
            {
                // On failure after the transaction started, the work is rolled back and the
                // exception is passed on to the caller.
                if (success)
                    tran.Rollback();
                throw ex;
            }
            finally
            {
                // The connection is closed and ManualConnection reset on every path, whether the
                // method committed or failed.
                DA.Close();
                DA.ManualConnection = false;
            }
        }

        /// <summary>
        /// 获取要打印的商场退货数据
        /// </summary>
        public static DataSet GetPrintDataByID(string id)
        {
            DataAccess DA = new DataAccess();
            IDataParameter[] paramters = new IDataParameter[] 
            {
                DA.AddParameter("@BackID",DataAccess.DataType.VARCHAR)
            };
            paramters[0].Value = id;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct()
            {
                CommandText = "pn_ScBackstore_SelectForPrint",
                Parameters = paramters,
                CommandType = CommandType.StoredProcedure
            };
            DataSet retDS = DA.ExecuteQueryDataSet(cs);
            // Five result sets are expected and named by position: header, goods lines, detail,
            // size classes and goods.
            retDS.Tables[0].TableName = "ScBackstore";
            retDS.Tables[1].TableName = "ScBackstoreGoods";
            retDS.Tables[2].TableName = "ScBackstoreDetail";
            retDS.Tables[3].TableName = "SizeClass";
            retDS.Tables[4].TableName = "Goods";

            // Each Add uses the default that also creates constraints, so parent keys must be
            // unique and every child value needs a parent row, or Add throws. Column lookups such
            // as BackId fall back to a case-insensitive match.
            retDS.Relations.Add("ScBackstore_ScBackstoreDetail", retDS.Tables["ScBackstore"].Columns["BackId"], retDS.Tables["ScBackstoreDetail"].Columns["BackId"]);
            retDS.Relations.Add("ScBackstore_ScBackstoreGoods", retDS.Tables["ScBackstore"].Columns["BackId"], retDS.Tables["ScBackstoreGoods"].Columns["BackId"]);
            retDS.Relations.Add("ScBackstoreGoods_ScBackstoreDetail", retDS.Tables["ScBackstoreGoods"].Columns["BackGoodsId"], retDS.Tables["ScBackstoreDetail"].Columns["BackGoodsId"]);
            retDS.Relations.Add("Goods_ScBackstoreGoods", retDS.Tables["Goods"].Columns["Goods_No"], retDS.Tables["ScBackstoreGoods"].Columns["Goods_No"]);
            retDS.Relations.Add("Goods_ScBackstoreDetail", retDS.Tables["Goods"].Columns["Goods_No"], retDS.Tables["ScBackstoreDetail"].Columns["Goods_No"]);
            // Size classes link to goods and to both bill line tables through size_class, so all
            // three of those result sets must carry that column.
            retDS.Relations.Add("SizeClass_Goods", retDS.Tables["SizeClass"].Columns["SizeClass"], retDS.Tables["Goods"].Columns["size_class"]);
            retDS.Relations.Add("SizeClass_ScBackstoreGoods", retDS.Tables["SizeClass"].Columns["SizeClass"], retDS.Tables["ScBackstoreGoods"].Columns["size_class"]);
            retDS.Relations.Add("SizeClass_ScBackstoreDetail", retDS.Tables["SizeClass"].Columns["SizeClass"], retDS.Tables["ScBackstoreDetail"].Columns["size_class"]);

            // Callers can move from a header to its lines with GetChildRows, using these relation
            // names.
            return retDS;
        }
    }
}
