/*
 * Reads, saves, posts and prints purchase-return bills through stored procedures reached via
 * DataAccess. List queries turn a PureturnFilter into a text of AND clauses, which is passed to
 * the procedure as one parameter. The detail query maps three result sets into a header with goods
 * lines and size lines. Saving stages the header and the changed lines into freshly named global
 * temporary tables on one shared connection, then runs a single save procedure inside a
 * transaction. Posting is handed to PostBillBusiness while unposting calls its own procedure, and
 * the two print methods return DataSets whose named tables are linked by relations.
 */
using System;
using System.Data;
using Dorvitec.Io;
using Torvoza.Fgs.DAL;
using Dorvitec.DB;
using LorsaTix.Base;
using LorsaTix.Filter;

namespace LorsaTix
{
	/// <summary>
	/// Holds no fields, so each method builds its own DataAccess and every call stands alone; the
	/// only shared state is the logging switches read from GlobalResource.
	/// </summary>
	public class PureturnBusiness
	{
        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, for example
        /// a'b becomes a''b; null passes through as null. Percent and underscore are left as they
        /// are, so inside the LIKE clauses below they still act as wildcards.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private string ParseFilter(PureturnFilter filter)
        {
            if (filter == null)
                return "";

            // These pieces turn text criteria into substring matches: a PuReturnID of 123 adds AND
            // A.PuReturnID like '%123%'.
            string strLike = " like '%";
            string strEnd = "%'";
            string equal = "=";
            string great = ">";
            string less = "<";
            string qt = "'";

            // Grows clause by clause in a fixed order. All clauses are joined with AND, so every
            // criterion that is set narrows the result further.
            string strFilter = "";

            // A user number adds two rights checks, and both must pass. For the first, RightWare
            // must grant that user either the row's own warehouse or a '全部' entry. The second
            // applies the same rule to the row's supplier in RightSupply.
            if (!string.IsNullOrEmpty(filter.UserNo))
            {
                strFilter = strFilter + " AND (EXISTS (SELECT * FROM RightWare WHERE Warehouse_No=a.Warehouse_No AND UserNo='" + EscapeSql(filter.UserNo) + "') OR EXISTS (SELECT * FROM RightWare WHERE Warehouse_No='全部' AND UserNo='" + EscapeSql(filter.UserNo) + "'))";
                strFilter = strFilter + " AND (EXISTS (SELECT * FROM RightSupply WHERE Supply_No=a.Supply_No AND UserNo='" + EscapeSql(filter.UserNo) + "') OR EXISTS (SELECT * FROM RightSupply WHERE Supply_No='全部' AND UserNo='" + EscapeSql(filter.UserNo) + "'))";
            }
            // Null and empty text are both treated as not set; the same two-step test guards each
            // text criterion that follows.
            if (filter.PuReturnID != null)
                if (!filter.PuReturnID.Equals(""))
                    strFilter = strFilter + " AND A.PuReturnID" + strLike + EscapeSql(filter.PuReturnID) + strEnd;
            if (filter.Manual_ID != null)
                if (!filter.Manual_ID.Equals(""))
                    strFilter = strFilter + " AND A.Manual_ID" + strLike + EscapeSql(filter.Manual_ID) + strEnd;
            if (filter.Purchase_ID != null)
                if (!filter.Purchase_ID.Equals(""))
                    strFilter = strFilter + " AND A.Purchase_ID" + strLike + EscapeSql(filter.Purchase_ID) + strEnd;
            if (filter.PuReNoticeID != null)
                if (!filter.PuReNoticeID.Equals(""))
                    strFilter = strFilter + " AND a.PuReNoticeID" + strLike + EscapeSql(filter.PuReNoticeID) + strEnd;
            if (filter.ReceiptMode != null)
                if (!filter.ReceiptMode.Equals(""))
                    strFilter = strFilter + " AND a.ReceiptMode" + strLike + EscapeSql(filter.ReceiptMode) + strEnd;
            // The supplier short name and the warehouse name are matched on the joined aliases st
            // and wt, whereas the number fields match columns of a.
            if (filter.Supply_Abv != null)
                if (!filter.Supply_Abv.Equals(""))
                    strFilter = strFilter + " AND st.Supply_Abv" + strLike + EscapeSql(filter.Supply_Abv) + strEnd;
            if (filter.Supply_No != null)
                if (!filter.Supply_No.Equals(""))
                    strFilter = strFilter + " AND a.Supply_No" + strLike + EscapeSql(filter.Supply_No) + strEnd;
            if (filter.Warehouse_No != null)
                if (!filter.Warehouse_No.Equals(""))
                    strFilter = strFilter + " AND a.Warehouse_No" + strLike + EscapeSql(filter.Warehouse_No) + strEnd;
            if (filter.WarehouseName != null)
                if (!filter.WarehouseName.Equals(""))
                    strFilter = strFilter + " AND wt.Warehouse_Na" + strLike + EscapeSql(filter.WarehouseName) + strEnd;
            if (filter.Remark != null)
                if (!filter.Remark.Equals(""))
                    strFilter = strFilter + " AND a.Remark" + strLike + EscapeSql(filter.Remark) + strEnd;
            // DateTime.MinValue marks an unset date. The date is written as a quoted yyyy-MM-dd
            // literal, so any time of day in BeginDate is dropped, and the bound is inclusive.
            if (filter.BeginDate > DateTime.MinValue)
                strFilter = strFilter + " AND a.Receipt_Date" + great + equal + qt + filter.BeginDate.ToString("yyyy-MM-dd") + qt;
            // EndDate gives the inclusive upper bound in the same yyyy-MM-dd form; with both ends
            // set, Receipt_Date must lie between them.
            if (filter.EndDate > DateTime.MinValue)
                strFilter = strFilter + " AND a.Receipt_Date" + less + equal + qt + filter.EndDate.ToString("yyyy-MM-dd") + qt;
            if (filter.Operator != null)
                if (!filter.Operator.Equals(""))
                    strFilter = strFilter + " AND a.Operator" + strLike + EscapeSql(filter.Operator) + strEnd;
            // The maker's name is matched on r.UserName and the poster's name further down on
            // pr.UserName, two separate user lookups.
            if (filter.MakerName != null)
                if (!filter.MakerName.Equals(""))
                    strFilter = strFilter + " AND r.UserName" + strLike + EscapeSql(filter.MakerName) + strEnd;

            // Posted keeps only rows with posted=1, and Unposted only rows with some other value;
            // under SQL comparison rules a NULL posted matches neither. Any other state adds no
            // clause.
            switch (filter.PostedState)
            {
                case PostState.Posted:
                    strFilter += " AND a.posted=1";
                    break;
                case PostState.Unposted:
                    strFilter += " AND a.posted<>1";
                    break;
                default:
                    break;
            }


            // The jizhang flag follows the same pattern: JiZhang needs 1, UnJiZhang needs a
            // non-null value other than 1, and any other state leaves the flag unfiltered.
            switch (filter.JiZhangState)
            {
                case JiZhangState.JiZhang:
                    strFilter += " AND a.jizhang=1";
                    break;
                case JiZhangState.UnJiZhang:
                    strFilter += " AND a.jizhang<>1";
                    break;
                default:
                    break;
            }

            // The posted-date and input-date ranges follow the same inclusive yyyy-MM-dd rule as
            // the receipt date, and each bound is applied on its own.
            if (filter.BeginPostedDate > DateTime.MinValue)
                strFilter = strFilter + " AND a.postedDate" + great + equal + qt + filter.BeginPostedDate.ToString("yyyy-MM-dd") + qt;
            if (filter.EndPostedDate > DateTime.MinValue)
                strFilter = strFilter + " AND a.postedDate" + less + equal + qt + filter.EndPostedDate.ToString("yyyy-MM-dd") + qt;
            if (filter.BeginInputDate > DateTime.MinValue)
                strFilter = strFilter + " AND a.input_Date" + great + equal + qt + filter.BeginInputDate.ToString("yyyy-MM-dd") + qt;
            if (filter.EndInputDate > DateTime.MinValue)
                strFilter = strFilter + " AND a.input_Date" + less + equal + qt + filter.EndInputDate.ToString("yyyy-MM-dd") + qt;
            if (filter.PostUser != null)
                if (!filter.PostUser.Equals(""))
                    strFilter = strFilter + " AND a.PostUser" + strLike + EscapeSql(filter.PostUser) + strEnd;
            if (filter.PostedUserName != null)
                if (!filter.PostedUserName.Equals(""))
                    strFilter = strFilter + " AND pr.UserName" + strLike + EscapeSql(filter.PostedUserName) + strEnd;
            // A goods number filters on alias b; this is the only clause that refers to it.
            if (!string.IsNullOrEmpty(filter.GoodsNo))
            {
                strFilter = strFilter + " AND b.Goods_No" + strLike + EscapeSql(filter.GoodsNo) + strEnd;
            }
            // Returns only the joined clauses; no WHERE keyword is added here.
            return strFilter;
        }

        /// <summary>
        /// Runs pn_GetPureturnList with the filter text and maps each returned row to a PuReturn
        /// header without lines. When no row comes back the result is an empty array, not null.
        /// </summary>
        public PuReturn[] GetPureturnList(PureturnFilter filter)
        {
            PuReturn[] PuReturns = new PuReturn[0];

            DataAccess dac = new DataAccess();

            // Only this one parameter is sent, so every criterion must already be inside the
            // filter text built by ParseFilter.
            IDataParameter[] prams = new IDataParameter[1]; 
            prams[0]=dac.AddParameter("@filter", DataAccess.DataType.ddtString);
            prams[0].Value = ParseFilter(filter);


            DataAccess.CommandStruct CommandStrut= new DataAccess.CommandStruct();
            CommandStrut.CommandText="pn_GetPureturnList";
            CommandStrut.CommandType=CommandType.StoredProcedure;
            CommandStrut.Parameters=prams;

            // Logging is optional and switched by GlobalResource.IoLogDB; a null filter is logged
            // as an empty value.
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetPureturnList(" + "PureturnFilter:" + (filter == null ? null : filter.ToString()) + ")。");

            DataTable dtPureturn = dac.ExecuteQueryDataTable(CommandStrut);

            // Each row fills a new PuReturn by column name. The result set must hold every column
            // read below, or the DataRow indexer throws ArgumentException.
            if (dtPureturn.Rows.Count >= 1)
            {
                PuReturns=new Base.PuReturn[dtPureturn.Rows.Count];
               
                for(int i=0;i<dtPureturn.Rows.Count;i++)
                {
                    PuReturns[i] = new PuReturn();
                    PuReturns[i].PuReturnID = dtPureturn.Rows[i]["PuReturnID"].ToString();
                    PuReturns[i].Manual_ID = dtPureturn.Rows[i]["Manual_ID"].ToString();
                    PuReturns[i].Operator = dtPureturn.Rows[i]["Operator"].ToString();
                    PuReturns[i].PostedUserName = dtPureturn.Rows[i]["PostedUserName"].ToString();
                    PuReturns[i].Purchase_ID = dtPureturn.Rows[i]["Purchase_ID"].ToString();
                    PuReturns[i].PuReNoticeID = dtPureturn.Rows[i]["PuReNoticeID"].ToString();
                    PuReturns[i].ReceiptMode = dtPureturn.Rows[i]["ReceiptMode"].ToString();
                    // Date columns are read only when they are not DBNull; a null date leaves the
                    // property at whatever PuReturn sets by default. A non-null value is turned
                    // into text and parsed back with DateTime.Parse under the current culture.
                    if (!(dtPureturn.Rows[i]["Receipt_Date"] == DBNull.Value))
                        PuReturns[i].Receipt_Date = DateTime.Parse(dtPureturn.Rows[i]["Receipt_Date"].ToString());
                    PuReturns[i].Remark = dtPureturn.Rows[i]["Remark"].ToString();
                    PuReturns[i].Supply_Abv = dtPureturn.Rows[i]["Supply_Abv"].ToString();
                    PuReturns[i].Supply_No = dtPureturn.Rows[i]["Supply_No"].ToString();
                    PuReturns[i].Warehouse_na = dtPureturn.Rows[i]["Warehouse_na"].ToString();
                    PuReturns[i].Warehouse_No = dtPureturn.Rows[i]["Warehouse_No"].ToString();
                    PuReturns[i].Remark = dtPureturn.Rows[i]["remark"].ToString();                    
                    PuReturns[i].UserName = dtPureturn.Rows[i]["UserName"].ToString();
                    // DBNull counts as not posted. Otherwise the value's text goes through
                    // Convert.ToBoolean, which accepts True or False in any letter case, as a
                    // Boolean column prints. Other text, such as 1, throws FormatException.
                    PuReturns[i].Posted = dtPureturn.Rows[i]["posted"] != DBNull.Value && Convert.ToBoolean(dtPureturn.Rows[i]["posted"].ToString());
                    if (!(dtPureturn.Rows[i]["postedDate"] == DBNull.Value))
                        PuReturns[i].PostedDate =DateTime.Parse(dtPureturn.Rows[i]["postedDate"].ToString());
                    PuReturns[i].PostUser = dtPureturn.Rows[i]["PostUser"].ToString();
                    if (!(dtPureturn.Rows[i]["Input_Date"] == DBNull.Value))
                        PuReturns[i].Input_Date =DateTime.Parse(dtPureturn.Rows[i]["Input_Date"].ToString());
                }
            }


            // A separate switch logs successful completion, and only after every row is mapped.
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(),"成功执行GetPureturnList(filter:"+ (filter==null? null :filter.ToString())+")。");
          
            return PuReturns ;
            
        }		
	
		/// <summary>
		/// Loads one bill by id through pn_GetPureturnContainsDetail, which must return three
		/// result sets in order: header, goods lines, then size lines. Returns null when the header
		/// set is empty; otherwise returns the header with its line arrays filled.
		/// </summary>
		public Base.PuReturn GetPureturnContainsDetail(string pureturnId)
		{

            PuReturn pureturn = null;
			DataAccess dac = new DataAccess();

			IDataParameter[] prams=new IDataParameter[1];
			prams[0]=dac.AddParameter("@pureturnId",DataAccess.DataType.ddtString);
			prams[0].Value=pureturnId;
			
			DataAccess.CommandStruct CommandStrut= new DataAccess.CommandStruct();
			CommandStrut.CommandText="pn_GetPureturnContainsDetail";
			CommandStrut.CommandType=CommandType.StoredProcedure;
			CommandStrut.Parameters=prams;

            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetPureturnContainsDetail(@pureturnId:" + pureturnId + ")。");

            // The tables are taken by position, so a result with fewer sets than read below makes
            // the positional lookup throw.
            DataSet ds = dac.ExecuteQueryDataSet(CommandStrut);

            DataTable dtPureturn = ds.Tables[0];
            // Only the first header row is used; the field mapping mirrors GetPureturnList.
            if (dtPureturn.Rows.Count >= 1)
            {
                pureturn = new PuReturn();
                pureturn.PuReturnID = dtPureturn.Rows[0]["PuReturnID"].ToString();
                pureturn.Manual_ID = dtPureturn.Rows[0]["Manual_ID"].ToString();
                pureturn.Operator = dtPureturn.Rows[0]["Operator"].ToString();
                pureturn.PostedUserName = dtPureturn.Rows[0]["PostedUserName"].ToString();
                pureturn.Purchase_ID = dtPureturn.Rows[0]["Purchase_ID"].ToString();
                pureturn.PuReNoticeID = dtPureturn.Rows[0]["PuReNoticeID"].ToString();
                pureturn.ReceiptMode = dtPureturn.Rows[0]["ReceiptMode"].ToString();
                if (!(dtPureturn.Rows[0]["Receipt_Date"] == DBNull.Value))
                    pureturn.Receipt_Date = DateTime.Parse(dtPureturn.Rows[0]["Receipt_Date"].ToString());
                pureturn.Remark = dtPureturn.Rows[0]["Remark"].ToString();
                pureturn.Supply_Abv = dtPureturn.Rows[0]["Supply_Abv"].ToString();
                pureturn.Supply_No = dtPureturn.Rows[0]["Supply_No"].ToString();
                pureturn.Warehouse_na = dtPureturn.Rows[0]["Warehouse_na"].ToString();
                pureturn.Warehouse_No = dtPureturn.Rows[0]["Warehouse_No"].ToString();
                pureturn.Remark = dtPureturn.Rows[0]["remark"].ToString();
                pureturn.UserName = dtPureturn.Rows[0]["UserName"].ToString();
                pureturn.Posted = dtPureturn.Rows[0]["posted"] != DBNull.Value && Convert.ToBoolean(dtPureturn.Rows[0]["posted"].ToString());
                if (!(dtPureturn.Rows[0]["postedDate"] == DBNull.Value))
                    pureturn.PostedDate = DateTime.Parse(dtPureturn.Rows[0]["postedDate"].ToString());
                pureturn.PostUser = dtPureturn.Rows[0]["PostUser"].ToString();
                if (!(dtPureturn.Rows[0]["Input_Date"] == DBNull.Value))
                    pureturn.Input_Date = DateTime.Parse(dtPureturn.Rows[0]["Input_Date"].ToString());
            }
            else
                return pureturn;
		   
            
			/*****************************************************************************/
			DataTable SendGoodsGoodsTable=ds.Tables[1];

			// Goods lines come from the second table. When it is empty, BillDetail3 is not
			// assigned here and keeps PuReturn's default, unlike BillDetail2 below, which always
			// gets an array.
			if(SendGoodsGoodsTable.Rows.Count>=1)
			{
                pureturn.BillDetail3 = new BillDetail3[SendGoodsGoodsTable.Rows.Count];
				for (int i=0;i<SendGoodsGoodsTable.Rows.Count ;i++ )
				{
                    pureturn.BillDetail3[i] = new BillDetail3();
                    // BillId is copied from the argument rather than read from the row, so every
                    // line carries the id that was requested.
                    pureturn.BillDetail3[i].BillId = pureturnId;
                    pureturn.BillDetail3[i].DetailId = SendGoodsGoodsTable.Rows[i]["detailId"].ToString();
                    pureturn.BillDetail3[i].GoodsId = SendGoodsGoodsTable.Rows[i]["goodsId"].ToString();
                    pureturn.BillDetail3[i].GoodsName = SendGoodsGoodsTable.Rows[i]["goodsName"].ToString();

                    // Price and quantity fields stay at their defaults when the column is DBNull.
                    // Non-null values are parsed from their text, so they must read as plain
                    // numbers in the current culture.
                    if (!(SendGoodsGoodsTable.Rows[i]["unitPrice"] == DBNull.Value))
                        pureturn.BillDetail3[i].UnitPrice = Decimal.Parse(SendGoodsGoodsTable.Rows[i]["unitPrice"].ToString());
                    if (!(SendGoodsGoodsTable.Rows[i]["retailPrice"] == DBNull.Value))
                        pureturn.BillDetail3[i].RetailPrice = Decimal.Parse(SendGoodsGoodsTable.Rows[i]["retailPrice"].ToString());
                    if (!(SendGoodsGoodsTable.Rows[i]["balancePrice"] == DBNull.Value))
                        pureturn.BillDetail3[i].BalancePrice = Decimal.Parse(SendGoodsGoodsTable.Rows[i]["balancePrice"].ToString());
                    if (!(SendGoodsGoodsTable.Rows[i]["number"] == DBNull.Value))
                        pureturn.BillDetail3[i].Number = int.Parse(SendGoodsGoodsTable.Rows[i]["number"].ToString());
				}
			}


			/*****************************************************************************/
			DataTable SendGoodsDetailTable=ds.Tables[2];
			// Size lines come from the third table. The number of size columns is fetched on each
			// call from GenericBusiness, and each line gets a SizeNumber array of exactly that
			// length.
			int sizeCount=new GenericBusiness().GetMaxSizeCount();
            // Always assigned, so an empty third table yields an empty array rather than null.
            pureturn.BillDetail2 = new BillDetail2[SendGoodsDetailTable.Rows.Count];
			for (int i=0;i<SendGoodsDetailTable.Rows.Count ;i++ )
			{
                pureturn.BillDetail2[i] = new BillDetail2();
                if (!(SendGoodsDetailTable.Rows[i]["autoId"] == DBNull.Value))
                    pureturn.BillDetail2[i].AutoId = int.Parse(SendGoodsDetailTable.Rows[i]["autoId"].ToString());
                pureturn.BillDetail2[i].BillId = pureturnId ;
                pureturn.BillDetail2[i].DetailId = SendGoodsDetailTable.Rows[i]["detailId"].ToString();
                pureturn.BillDetail2[i].GoodsId = SendGoodsDetailTable.Rows[i]["goodsId"].ToString();
                pureturn.BillDetail2[i].GoodsName = SendGoodsDetailTable.Rows[i]["goodsName"].ToString();
                pureturn.BillDetail2[i].ColorId = SendGoodsDetailTable.Rows[i]["colorId"].ToString();
                pureturn.BillDetail2[i].ColorName = SendGoodsDetailTable.Rows[i]["colorName"].ToString();
                pureturn.BillDetail2[i].GoodsLong = SendGoodsDetailTable.Rows[i]["goodsLong"].ToString();
                pureturn.BillDetail2[i].SizeNumber = new int[sizeCount];
		        // Columns are named S1 up to S plus sizeCount, while the array is zero-based: with
		        // sizeCount 3, S1, S2 and S3 fill indexes 0, 1 and 2. A DBNull size leaves 0, and
		        // a table lacking one of these columns throws ArgumentException.
		        for(int j=1;j<=sizeCount;j++)
			    {
                    if (!(SendGoodsDetailTable.Rows[i]["S" + j.ToString()] == DBNull.Value))
                        pureturn.BillDetail2[i].SizeNumber[j - 1] = int.Parse(SendGoodsDetailTable.Rows[i]["S" + j.ToString()].ToString());
			    }
			}

            // Logged only after all three tables are mapped; the early null return above skips
            // this log.
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetPureturnContainsDetail(pureturnId:" + pureturnId + ")。");

			return pureturn;
		}


        /// <summary>
        /// Posts the bill when posted is true and reverses the posting when it is false. The two
        /// directions take different routes and share no code.
        /// </summary>
        public void PostedPureturn(string billId, string postedUser, bool posted)
        {
            if (posted)//过账
            {

                // Posting goes through PostBillBusiness.Post, which receives this bill type's
                // table and key column names, today's date and the stock direction. In this branch
                // the method itself writes no log.
                PostBillBusiness.Post(
                    billId,//单据编号
                    "Warehouse_No",//仓库
                    "Pureturn", //单据主表
                    "PureturnGoods",//单据商品表
                    "PureturnDetail",//单据明细表
                    "PureturnID",//单据ID
                    "PureturnGoodsID",//单据商品表主键
                    postedUser, //过账人
                    DateTime.Today,//过账日期
                    -1,//出入库（入-1，出1）
                    1,//数据块存储过程类型
                    true,
                    true,
                    "智能分公司",
                    "采购退货");
            }
            else//消账
            {
                // Unposting calls pn_PostedPureturn directly on a fresh DataAccess.
                DataAccess dac = new DataAccess();

                IDataParameter[] prams = new IDataParameter[3];
                prams[0] = dac.AddParameter("@billId", DataAccess.DataType.ddtString);
                prams[0].Value = billId;
                prams[1] = dac.AddParameter("@postedUser", DataAccess.DataType.ddtString);
                prams[1].Value = postedUser;
                prams[2] = dac.AddParameter("@posted", DataAccess.DataType.ddtInt);
                // Inside this branch posted is false, so the procedure always receives -1 here.
                prams[2].Value = posted ? 1 : -1;


                DataAccess.CommandStruct CommandStrut = new DataAccess.CommandStruct();
                CommandStrut.CommandText = "pn_PostedPureturn";
                CommandStrut.CommandType = CommandType.StoredProcedure;
                CommandStrut.Parameters = prams;

                if (GlobalResource.IoLogDB)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_PostedPureturn(" +
                        "@billId:" + billId +
                        ",@postedUser:" + postedUser +
                        ",@posted:" + posted.ToString() + ")。");

                // Runs as a single call, outside any transaction started by this class.
                dac.ExecuteNonQuery(CommandStrut);

                if (GlobalResource.IoLogBusinessMethod)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行PostedPureturn(" +
                        "Pureturnid:" + billId +
                        ",postedUser:" + postedUser +
                        ",posted:" + posted.ToString() + ")。");

            }
        }

        /// <summary>
        /// 保存采购退货
        /// </summary>
        public string SavePureturn(Base.PuReturn PuReturn)
        {
            // billState drives both the header staging and the final save, and a value of 3 also
            // switches off staging of the lines.
            int billState = 0;

            switch (PuReturn.ObjectState)
            {
                case ObjectState.Added:
                    billState = 1;//存储过程中添加
                    break;
                case ObjectState.Modified:
                    billState = 2;//存储过程中修改
                    break;
                case ObjectState.Deleted:
                    billState = 3;//存储过程中删除
                    break;
                // Unchanged and any unlisted state end the method here and return the current id,
                // before any DataAccess is created.
                case ObjectState.Unchanged:
                default:
                    return PuReturn.PuReturnID;
            }

            // One DataAccess serves every step; the trans flag records whether the catch block can
            // call Rollback.
            DataAccess dac = new DataAccess();
            bool trans = false;
            IDbTransaction dactrans = null;

            try
            {
                // Set before any call, so the staging calls and the later transaction all work on
                // the one dac.Connection, which finally closes. Global temporary tables made on
                // that connection stay reachable by name across the calls.
                dac.ManualConnection = true;

                // Names start with ##, which makes them SQL Server global temporary tables visible
                // to every session. Each ends in a 32-digit hex GUID, so concurrent saves each get
                // tables of their own.
                string tmpPureturnTable = "##" + Guid.NewGuid().ToString("N");
                string tmpDetailTable = "##" + Guid.NewGuid().ToString("N");
                string tmpBillTable = "##" + Guid.NewGuid().ToString("N");

                IDataParameter[] prams;
                DataAccess.CommandStruct CommandStrut;

                // tmpPureturnTable is the table that later receives the goods lines,
                // tmpDetailTable receives the size lines, and tmpBillTable the header row; each
                // create procedure takes the name as a string.
                prams = new IDataParameter[] { dac.AddParameter("@tmpTable", DataAccess.DataType.ddtString) };
                prams[0].Value = tmpPureturnTable;

                CommandStrut = new DataAccess.CommandStruct();
                CommandStrut.CommandText = "pn_CreateDetailTable2";
                CommandStrut.Parameters = prams;
                CommandStrut.CommandType = CommandType.StoredProcedure;

                dac.ExecuteNonQuery(CommandStrut);

                prams = new IDataParameter[] { dac.AddParameter("@tmpTable", DataAccess.DataType.ddtString) };
                prams[0].Value = tmpDetailTable;

                CommandStrut = new DataAccess.CommandStruct();
                CommandStrut.CommandText = "pn_CreateDetailTable3";
                CommandStrut.Parameters = prams;
                CommandStrut.CommandType = CommandType.StoredProcedure;

                dac.ExecuteNonQuery(CommandStrut);


                prams = new IDataParameter[] { dac.AddParameter("@tmpGeneric", DataAccess.DataType.ddtString) };
                prams[0].Value = tmpBillTable;

                CommandStrut = new DataAccess.CommandStruct();
                CommandStrut.CommandText = "pn_CreatePureturnTable";
                CommandStrut.Parameters = prams;
                CommandStrut.CommandType = CommandType.StoredProcedure;

                dac.ExecuteNonQuery(CommandStrut);


                #region 填充pntable

                // Stages the header as a row in tmpBillTable together with billState and the
                // header fields of the bill.
                prams = new IDataParameter[14];
                prams[0] = dac.AddParameter("@tmpGeneric", DataAccess.DataType.ddtString);
                prams[0].Value = tmpBillTable;
                prams[1] = dac.AddParameter("@billState", DataAccess.DataType.ddtInt);
                prams[1].Value = billState;
                prams[2] = dac.AddParameter("@PureturnID", DataAccess.DataType.ddtString);
                prams[2].Value = PuReturn.PuReturnID;
                prams[3] = dac.AddParameter("@Warehouse_No", DataAccess.DataType.ddtString);
                prams[3].Value = PuReturn.Warehouse_No;
                prams[4] = dac.AddParameter("@Receipt_Date", DataAccess.DataType.ddtDate);
                // A date equal to DateTime.MinValue counts as unset: the parameter's Value is not
                // assigned and keeps whatever AddParameter gave it. Modi_Date and input_Date below
                // follow the same rule.
                if (PuReturn.Receipt_Date > DateTime.MinValue)
                    prams[4].Value = PuReturn.Receipt_Date;
                prams[5] = dac.AddParameter("@remark", DataAccess.DataType.ddtString);
                prams[5].Value = PuReturn.Remark;
                prams[6] = dac.AddParameter("@operator", DataAccess.DataType.ddtString);
                prams[6].Value = PuReturn.Operator;
                prams[7] = dac.AddParameter("@Purchase_ID", DataAccess.DataType.ddtString);
                prams[7].Value = PuReturn.Purchase_ID;
                prams[8] = dac.AddParameter("@PuReNoticeID", DataAccess.DataType.ddtString);
                prams[8].Value = PuReturn.PuReNoticeID;
                prams[9] = dac.AddParameter("@ReceiptMode", DataAccess.DataType.ddtString);
                prams[9].Value = PuReturn.ReceiptMode;
                prams[10] = dac.AddParameter("@Supply_No", DataAccess.DataType.ddtString);
                prams[10].Value = PuReturn.Supply_No;
                prams[11] = dac.AddParameter("@Manual_ID", DataAccess.DataType.ddtString);
                prams[11].Value = PuReturn.Manual_ID;
                prams[12] = dac.AddParameter("@Modi_Date", DataAccess.DataType.ddtDate);
                if (PuReturn.Modi_Date > DateTime.MinValue)
                    prams[12].Value = PuReturn.Modi_Date;
                prams[13] = dac.AddParameter("@input_Date", DataAccess.DataType.ddtDate);
                if (PuReturn.Input_Date > DateTime.MinValue)
                    prams[13].Value = PuReturn.Input_Date;

                CommandStrut = new DataAccess.CommandStruct();
                CommandStrut.CommandText = "pn_InsertPureturnTable";
                CommandStrut.Parameters = prams;
                CommandStrut.CommandType = CommandType.StoredProcedure;

                dac.ExecuteNonQuery(CommandStrut);

                #endregion

                #region 填充pntmptable



                // A deleted bill stages no goods lines; the header row carrying billState 3 is all
                // the save procedure receives.
                if (billState != 3)
                {
                    // A null BillDetail3 array throws here, before the transaction starts; the
                    // catch block then rethrows without a rollback.
                    foreach (BillDetail3 PuReturnGoods in PuReturn.BillDetail3)
                    {
                        // Null slots in the array are skipped.
                        if (PuReturnGoods == null)
                        {
                            continue;
                        }

                        prams = new IDataParameter[11];
                        prams[0] = dac.AddParameter("@tmpTable", DataAccess.DataType.ddtString);
                        prams[0].Value = tmpPureturnTable;
                        prams[1] = dac.AddParameter("@saveState", DataAccess.DataType.ddtInt);

                        // Only added, modified and deleted lines are staged. The continue in the
                        // default branch skips the insert call, so unchanged lines never reach the
                        // staging table.
                        switch (PuReturnGoods.ObjectState)
                        {
                            case ObjectState.Added:
                                prams[1].Value = 1;//存储过程中添加
                                break;
                            case ObjectState.Modified:
                                prams[1].Value = 2;//存储过程中修改
                                break;
                            case ObjectState.Deleted:
                                prams[1].Value = 3;//存储过程中删除
                                break;
                            case ObjectState.Unchanged:
                            default:
                                prams[1].Value = 0;//存储过程不做处理
                                continue;
                        }

                        prams[2] = dac.AddParameter("@autoId", DataAccess.DataType.ddtInt);
                        // AutoId, DetailId, quantity and the prices come from the client-side
                        // line, while the bill id is taken from the header.
                        prams[2].Value = PuReturnGoods.AutoId;
                        prams[3] = dac.AddParameter("@billId", DataAccess.DataType.ddtString);
                        prams[3].Value = PuReturn.PuReturnID;
                        prams[4] = dac.AddParameter("@detailId", DataAccess.DataType.ddtString);
                        prams[4].Value = PuReturnGoods.DetailId;
                        prams[5] = dac.AddParameter("@goodsId", DataAccess.DataType.ddtString);
                        prams[5].Value = PuReturnGoods.GoodsId;
                        prams[6] = dac.AddParameter("@quantity", DataAccess.DataType.ddtInt);
                        prams[6].Value = PuReturnGoods.Number;
                        prams[7] = dac.AddParameter("@retailPrice", DataAccess.DataType.ddtMoney);
                        prams[7].Value = PuReturnGoods.RetailPrice;
                        prams[8] = dac.AddParameter("@balancePrice", DataAccess.DataType.ddtMoney);
                        prams[8].Value = PuReturnGoods.BalancePrice;

                        prams[9] = dac.AddParameter("@factPrice", DataAccess.DataType.ddtMoney); //成本价
                        prams[9].Value = PuReturnGoods.FactPrice;

                        prams[10] = dac.AddParameter("@discount", DataAccess.DataType.ddtMoney);// 实际折扣    实际售价 = 实际折扣 * 零售价
                        prams[10].Value = PuReturnGoods.Discount;

                        CommandStrut = new DataAccess.CommandStruct();
                        CommandStrut.CommandText = "pn_GenericInsertGoodsTable";
                        CommandStrut.CommandType = CommandType.StoredProcedure;
                        CommandStrut.Parameters = prams;
                        dac.ExecuteNonQuery(CommandStrut);
                    }


                }
                #endregion

                #region 填充pndetailtable


                // Size lines follow the same rules as the goods lines: none for a deleted bill,
                // null entries skipped, unchanged entries not sent.
                if (billState != 3)
                {
                    foreach (BillDetail2 PuReturnDetail in PuReturn.BillDetail2)
                    {
                        if (PuReturnDetail == null)
                        {
                            continue;
                        }

                        prams = new IDataParameter[7];
                        prams[0] = dac.AddParameter("@tmpTable", DataAccess.DataType.ddtString);
                        prams[0].Value = tmpDetailTable;
                        prams[1] = dac.AddParameter("@saveState", DataAccess.DataType.ddtInt);

                        switch (PuReturnDetail.ObjectState)
                        {
                            case ObjectState.Added:
                                prams[1].Value = 1;//存储过程中添加
                                break;
                            case ObjectState.Modified:
                                prams[1].Value = 2;//存储过程中修改
                                break;
                            case ObjectState.Deleted:
                                prams[1].Value = 3;//存储过程中删除
                                break;
                            case ObjectState.Unchanged:
                            default:
                                prams[1].Value = 0;//存储过程不做处理
                                continue;
                        }

                        prams[2] = dac.AddParameter("@autoId", DataAccess.DataType.ddtInt);
                        prams[2].Value = PuReturnDetail.AutoId;
                        prams[3] = dac.AddParameter("@detailId", DataAccess.DataType.ddtString);
                        prams[3].Value = PuReturnDetail.DetailId;
                        prams[4] = dac.AddParameter("@colorId", DataAccess.DataType.ddtString);
                        prams[4].Value = PuReturnDetail.ColorId;

                        prams[5] = dac.AddParameter("@goodsLong", DataAccess.DataType.ddtString);
                        prams[5].Value = PuReturnDetail.GoodsLong;

                        // The size quantities travel as one comma-separated string. For sizes 2, 0
                        // and 5 the loop builds ,2,0,5, and the leading comma is then cut to give
                        // 2,0,5. An empty array leaves an empty string, and a null SizeNumber
                        // throws.
                        string numbers = "";
                        for (int i = 0; i < PuReturnDetail.SizeNumber.Length; i++)
                        {
                            numbers = numbers + "," + PuReturnDetail.SizeNumber[i];
                        }
                        if (!numbers.Equals(""))
                            numbers = numbers.Substring(1);

                        prams[6] = dac.AddParameter("@numbers", DataAccess.DataType.ddtString);
                        prams[6].Value = numbers;

                        CommandStrut = new DataAccess.CommandStruct();
                        CommandStrut.CommandText = "pn_GenericInsertDetailTable";
                        CommandStrut.CommandType = CommandType.StoredProcedure;
                        CommandStrut.Parameters = prams;
                        dac.ExecuteNonQuery(CommandStrut);

                    }

                }
                #endregion

                /*****************************************************************/
                dactrans = dac.Connection.BeginTransaction();
                // The flag is set right after the transaction begins, so a failure while staging
                // skips Rollback, while a failure in the save rolls back.
                trans = true;

                // Calls pn_SavePureturn with billState and the three staging table names; @type is
                // always sent as the text 0.
                prams = new IDataParameter[6];
                prams[0] = dac.AddParameter("@billState", DataAccess.DataType.ddtInt);
                prams[0].Value = billState;

                prams[1] = dac.AddParameter("@type", DataAccess.DataType.ddtString);
                prams[1].Value = "0";

                prams[2] = dac.AddParameter("@tmpGeneric", DataAccess.DataType.ddtString);
                prams[2].Value = tmpBillTable;
                prams[3] = dac.AddParameter("@tmpTable2", DataAccess.DataType.ddtString);
                prams[3].Value = tmpPureturnTable;
                prams[4] = dac.AddParameter("@tmpTable3", DataAccess.DataType.ddtString);
                prams[4].Value = tmpDetailTable;

                // @maxBillId is an output parameter of up to 20 characters; its value is read
                // after execution to return the saved bill's id.
                prams[5] = dac.AddParameter("@maxBillId", DataAccess.DataType.ddtString, 20);
                prams[5].Direction = ParameterDirection.Output;
                IDataParameter maxIdParam = prams[5];


                CommandStrut = new DataAccess.CommandStruct();
                CommandStrut.CommandText = "pn_SavePureturn";
                CommandStrut.Parameters = prams;
                CommandStrut.CommandType = CommandType.StoredProcedure;

                // NewCommand binds the command to the shared connection and the open transaction.
                // The save is the only step the transaction covers; the staging calls above ran
                // outside it.
                dac.NewCommand(CommandStrut, dac.Connection,dactrans).ExecuteNonQuery();

                dactrans.Commit();
                // A delete returns the id it was given. Other states return the output value's
                // text, which is an empty string if it came back as DBNull.
                if(billState==3)
                    return PuReturn.PuReturnID;

                return maxIdParam.Value.ToString();
            }
            catch (Exception ex)
            {
                // Rollback runs only when a transaction was begun; the exception is rethrown
                // either way.
                if (trans)
                    dactrans.Rollback();
                throw ex;
            }
            finally
            {
                // Runs on every path, including the returns after Commit, closing the shared
                // connection and clearing ManualConnection again.
                dac.Close();
                dac.ManualConnection = false;
            }

        }

		/// <summary>
		/// 输出横向打印报表所需要的数据集；
		/// </summary>
		/// <param name="billId">单据号</param>
		/// <returns>横向打印报表所需要的数据集</returns>
        public DataSet GetPureturnForSizeHorizontal(string billId, OrderType orderType)
        {
            // Fetches one bill's print data from pn_GetPureturnForSizeHorizontal, names its five
            // tables by position and links them with eight relations. These let code walk from a
            // bill to its goods lines, size lines, goods and size classes.
            DataAccess dac = new DataAccess();
            IDataParameter[] prams = new IDataParameter[2];
            prams[0] = dac.AddParameter("@billId", DataAccess.DataType.ddtString);
            prams[0].Value = billId;

            prams[1] = dac.AddParameter("@orderType", DataAccess.DataType.ddtString);
            // OrderType.NONE is sent as DBNull; any other value is sent as the name of its enum
            // member.
            if (orderType != OrderType.NONE)
                prams[1].Value = orderType.ToString();
            else
                prams[1].Value = DBNull.Value;
            

            DataAccess.CommandStruct CommandStruct = new DataAccess.CommandStruct();
            CommandStruct.CommandText = "pn_GetPureturnForSizeHorizontal";
            CommandStruct.CommandType = CommandType.StoredProcedure;
            CommandStruct.Parameters = prams;

            DataSet dataSet = dac.ExecuteQueryDataSet(CommandStruct);

            // Tables are named by position, so the procedure must return them in this order; the
            // relations below look them up by these names.
            dataSet.Tables[0].TableName = "Pureturn";
            dataSet.Tables[1].TableName = "PureturnGoods";
            dataSet.Tables[2].TableName = "PureturnDetail";
            dataSet.Tables[3].TableName = "SizeClass";
            dataSet.Tables[4].TableName = "Goods";

            // Relations.Add with just a name and two columns also creates constraints. The parent
            // column must hold unique values, and every non-null child value must exist in the
            // parent, or the add throws.
            dataSet.Relations.Add("Pureturn_PureturnDetail",
                dataSet.Tables["Pureturn"].Columns["PureturnId"],
                dataSet.Tables["PureturnDetail"].Columns["PureturnId"]);

            dataSet.Relations.Add("Pureturn_PureturnGoods",
                dataSet.Tables["Pureturn"].Columns["PureturnId"],
                dataSet.Tables["PureturnGoods"].Columns["PureturnId"]);

            dataSet.Relations.Add("PureturnGoods_PureturnDetail",
                dataSet.Tables["PureturnGoods"].Columns["PureturnGoodsId"],
                dataSet.Tables["PureturnDetail"].Columns["PureturnGoodsId"]);

            // Goods is also a parent, so each Goods_No in the goods lines and size lines must
            // appear in the Goods table.
            dataSet.Relations.Add("Goods_PureturnGoods",
                dataSet.Tables["Goods"].Columns["Goods_No"],
                dataSet.Tables["PureturnGoods"].Columns["Goods_No"]);

            dataSet.Relations.Add("Goods_PureturnDetail",
                dataSet.Tables["Goods"].Columns["Goods_No"],
                dataSet.Tables["PureturnDetail"].Columns["Goods_No"]);

            // Here the parent and child column names differ: SizeClass in the SizeClass table
            // matches size_class in Goods and in both line tables.
            dataSet.Relations.Add("SizeClass_Goods",
                dataSet.Tables["SizeClass"].Columns["SizeClass"],
                dataSet.Tables["Goods"].Columns["size_class"]);

            dataSet.Relations.Add("SizeClass_PureturnGoods",
                dataSet.Tables["SizeClass"].Columns["SizeClass"],
                dataSet.Tables["PureturnGoods"].Columns["size_class"]);

            dataSet.Relations.Add("SizeClass_PureturnDetail",
                dataSet.Tables["SizeClass"].Columns["SizeClass"],
                dataSet.Tables["PureturnDetail"].Columns["size_class"]);

            return dataSet;
        }

        /// <summary>
        /// 供非查询使用打印
        /// </summary>
        public DataSet GetPureturnForSizeHorizontal2(string billId, string userId,OrderType orderType)
        {
            // Works like GetPureturnForSizeHorizontal but also passes a user id to
            // pn_GetPureturnForSizeHorizontal2. The table names, order and eight relations are
            // identical, so both procedures must return the same shape.
            DataAccess dac = new DataAccess();
            IDataParameter[] prams = new IDataParameter[3];
            prams[0] = dac.AddParameter("@billId", DataAccess.DataType.ddtString);
            prams[0].Value = billId;
            prams[1] = dac.AddParameter("@userId", DataAccess.DataType.ddtString);
            prams[1].Value = userId;

            // @orderType follows the same rule as in the first print method: NONE becomes DBNull,
            // any other value its member name.
            prams[2] = dac.AddParameter("@orderType", DataAccess.DataType.ddtString);
            if (orderType != OrderType.NONE)
                prams[2].Value = orderType.ToString();
            else
                prams[2].Value = DBNull.Value;


            DataAccess.CommandStruct CommandStruct = new DataAccess.CommandStruct();
            CommandStruct.CommandText = "pn_GetPureturnForSizeHorizontal2";
            CommandStruct.CommandType = CommandType.StoredProcedure;
            CommandStruct.Parameters = prams;

            DataSet dataSet = dac.ExecuteQueryDataSet(CommandStruct);

            // Named by position, so this procedure's result sets must also come in this order.
            dataSet.Tables[0].TableName = "Pureturn";
            dataSet.Tables[1].TableName = "PureturnGoods";
            dataSet.Tables[2].TableName = "PureturnDetail";
            dataSet.Tables[3].TableName = "SizeClass";
            dataSet.Tables[4].TableName = "Goods";

            // The same constraint rules apply: parent keys must be unique, and every non-null
            // child key must exist in its parent, or Relations.Add throws.
            dataSet.Relations.Add("Pureturn_PureturnDetail",
                dataSet.Tables["Pureturn"].Columns["PureturnId"],
                dataSet.Tables["PureturnDetail"].Columns["PureturnId"]);

            dataSet.Relations.Add("Pureturn_PureturnGoods",
                dataSet.Tables["Pureturn"].Columns["PureturnId"],
                dataSet.Tables["PureturnGoods"].Columns["PureturnId"]);

            dataSet.Relations.Add("PureturnGoods_PureturnDetail",
                dataSet.Tables["PureturnGoods"].Columns["PureturnGoodsId"],
                dataSet.Tables["PureturnDetail"].Columns["PureturnGoodsId"]);

            dataSet.Relations.Add("Goods_PureturnGoods",
                dataSet.Tables["Goods"].Columns["Goods_No"],
                dataSet.Tables["PureturnGoods"].Columns["Goods_No"]);

            dataSet.Relations.Add("Goods_PureturnDetail",
                dataSet.Tables["Goods"].Columns["Goods_No"],
                dataSet.Tables["PureturnDetail"].Columns["Goods_No"]);

            dataSet.Relations.Add("SizeClass_Goods",
                dataSet.Tables["SizeClass"].Columns["SizeClass"],
                dataSet.Tables["Goods"].Columns["size_class"]);

            dataSet.Relations.Add("SizeClass_PureturnGoods",
                dataSet.Tables["SizeClass"].Columns["SizeClass"],
                dataSet.Tables["PureturnGoods"].Columns["size_class"]);

            dataSet.Relations.Add("SizeClass_PureturnDetail",
                dataSet.Tables["SizeClass"].Columns["SizeClass"],
                dataSet.Tables["PureturnDetail"].Columns["size_class"]);

            return dataSet;
        }
 	}
}
