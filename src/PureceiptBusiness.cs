/*
 * Lists, loads, saves, posts and prints receipt bills stored in Pureceipt and its goods and detail
 * tables. ParseFilter turns a filter object into a text fragment of " AND ..." conditions, and
 * GetPureceiptList passes that fragment as one string parameter to a stored procedure.
 * SavePureceipt works in two stages: it first fills three GUID-named global temp tables outside
 * any transaction, then runs one save procedure inside a transaction and returns the bill number
 * that procedure outputs. PostedPureceipt reads the bill's type and then runs type-specific SQL,
 * an optional detail rebuild, accounting rows and the shared posting routine on one manually
 * opened connection and transaction. GetPureceiptForSizeHorizontal combines the stored procedure's
 * five tables with a customer-account table from GetCustomerAccount, which in turn relies on
 * GetPuReceiptInfo and GetChargeAmount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dorvitec.DB;
using LorsaTix.Base;
using System.Data;
using System.Data.SqlClient;
using Torvoza.Fgs.DAL;
using Io = Dorvitec.Io;

namespace LorsaTix
{
    /// <summary>
    /// 纯仓单据业务类
    /// </summary>
    public class PureceiptBusiness
    {
        /// <summary>
        /// 转义拼入SQL语句的字符串值。
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles every single quote so the value can sit inside a quoted SQL literal, for
            // example ab'c becomes ab''c. A null input returns null. The LIKE wildcards % and _
            // are left unchanged, so inside the filter clauses below they still act as wildcards.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 转换查询条件。
        /// </summary>
        /// <param name="filter">业务类查询条件。</param>
        /// <returns>数据库的查询条件。</returns>
		private string ParseFilter(Filter.PureceiptFilter filter)
		{
			// A null filter yields an empty fragment, so no extra conditions are applied.
			// Otherwise each active condition is appended as " AND ...", which means the result is
			// either empty or starts with a space and AND. It is built to follow other conditions
			// and cannot stand alone.
			if (filter == null ) return "";

			// These pieces are reused by the clauses below. like and likeEnd wrap a value as a
			// contains match (like '%x%'), and gt or lt followed by eq produce >= and <=.
			string like=" like '%";
			string likeEnd="%'";
			string eq="=";
			string gt=">";
			string lt="<";
			string mark="'";
			string andTemp1="";

            // Names of the permission tables read by the EXISTS checks below. The edit-rights pair
            // replaces the default pair when the filter asks for edit rights.
            string RightWare = "RightWare";
            string RightCust = "RightCust";

		    if (filter.IsEditRight)
		    {
                RightWare = "RightWareEdit";
                RightCust = "RightCustEdit";
		    }

			//类型
			if(filter.Type > 0)
			{
				// The type condition and all rights checks are added only for a positive Type. The
				// rights checks also need a non-empty UserNo, so a type of 0 or less leaves out
				// both.
				andTemp1=andTemp1+" AND a.type="+filter.Type.ToString() ;

                if (!string.IsNullOrEmpty(filter.UserNo))
                {
                    string userNo = EscapeSql(filter.UserNo);
                    // Types 1 and 2 require a rights row for the bill's warehouse, or a row whose
                    // Warehouse_No is the literal '全部', which admits the user to every warehouse.
                    // Type 1 also checks supplier rights the same way. Type 3 gets its own
                    // warehouse check plus a customer check, so type 3 for user U adds " AND
                    // a.type=3" followed by two EXISTS pairs.
                    if (filter.Type == 1 || filter.Type == 2)
                    {
                        andTemp1 = andTemp1 + " AND (EXISTS (SELECT * FROM " + RightWare + " WHERE Warehouse_No=a.Warehouse_No AND UserNo='" + userNo + "') OR EXISTS (SELECT * FROM " + RightWare + " WHERE Warehouse_No='全部' AND UserNo='" + userNo + "'))";
                    }
					if (filter.Type == 1)
					{
						andTemp1 = andTemp1 + " AND (EXISTS (SELECT * FROM RightSupply WHERE Supply_No=a.Supply_No AND UserNo='" + userNo + "') OR EXISTS (SELECT * FROM RightSupply WHERE Supply_No='全部' AND UserNo='" + userNo + "'))";
					}
					else if (filter.Type == 3)
					{
                        andTemp1 = andTemp1 + " AND (EXISTS (SELECT * FROM " + RightWare + " WHERE Warehouse_No=a.Warehouse_No AND UserNo='" + userNo + "') OR EXISTS (SELECT * FROM " + RightWare + " WHERE Warehouse_No='全部' AND UserNo='" + userNo + "'))";
                        andTemp1 = andTemp1 + " AND (EXISTS (SELECT * FROM " + RightCust + " WHERE Customer_id=a.Customer_id AND UserNo='" + userNo + "') OR EXISTS (SELECT * FROM " + RightCust + " WHERE Customer_id='全部' AND UserNo='" + userNo + "'))";
					}
				}
			}

			//单据号
			if(filter.PureceiptID != null) 
			{
				// Each string condition is added only when the value is neither null nor empty,
				// and each uses a contains match. For example, PureceiptID R12 adds " AND
				// A.pureceiptId like '%R12%'", which also matches R120 or XR12.
				if(!filter.PureceiptID.Equals(""))andTemp1=andTemp1+" AND A.pureceiptId"+like+EscapeSql(filter.PureceiptID)+likeEnd;
			}
			//方式
			if (filter.Mode != null)
			{
				if (!filter.Mode.Equals("")) andTemp1 = andTemp1 + " AND A.mode" + like + EscapeSql(filter.Mode) + likeEnd;
			}
			
			//客户
			if(filter.Customer_ID != null) 
			{
				if(!filter.Customer_ID.Equals(""))andTemp1=andTemp1+" AND A.customer_id"+like+EscapeSql(filter.Customer_ID)+likeEnd ;
			}
            //客户简称
            if (filter.CustomerAbbrev != null)
            {
                // The aliases used from here on (ct, r, wt, fwt, pr, st, b) are not defined in
                // this method, so the fragment only works inside a query that provides them.
                if (!filter.CustomerAbbrev.Equals("")) andTemp1 = andTemp1 + " AND ct.Abbrev" + like + EscapeSql(filter.CustomerAbbrev) + likeEnd;
            }
			//开始日期
			if(filter.BeginDate > DateTime.MinValue )andTemp1=andTemp1+" AND a.receipt_Date"+gt+eq+mark+filter.BeginDate.ToString("yyyy-MM-dd")+mark;
			//结束日期
			if(filter.EndDate > DateTime.MinValue )andTemp1=andTemp1+" AND a.receipt_Date"+lt+eq+mark+filter.EndDate.ToString("yyyy-MM-dd")+mark;
			//操作员
			if(filter.Operator != null) 
			{
				if(!filter.Operator.Equals(""))andTemp1=andTemp1+" AND a.Operator"+like+EscapeSql(filter.Operator)+likeEnd ;
			}
            //制单人
            if (filter.MakerName != null)
            {
                if (!filter.MakerName.Equals("")) andTemp1 = andTemp1 + " AND r.UserName" + like + EscapeSql(filter.MakerName) + likeEnd;
            }
			//摘要
			if(filter.Remark != null) 
			{
				if(!filter.Remark.Equals(""))andTemp1=andTemp1+" AND a.remark"+like+EscapeSql(filter.Remark)+likeEnd ;
			}
			//发货仓库名
			if(filter.WarehouseName != null) 
			{
				if(!filter.WarehouseName.Equals(""))andTemp1=andTemp1+" AND wt.Warehouse_Na"+like+EscapeSql(filter.WarehouseName)+likeEnd ;
			}
			
			//调出仓库名
			if(filter.FmWarehouseName != null) 
			{
				if(!filter.FmWarehouseName.Equals(""))andTemp1=andTemp1+" AND fwt.Warehouse_Na"+like+EscapeSql(filter.FmWarehouseName)+likeEnd ;
			}
			//过账状态
			switch(filter.PostedState) 
			{
				case PostState.Posted: 
					andTemp1=andTemp1+" AND a.posted=1";
					break;
				case PostState.Unposted: 
					andTemp1=andTemp1+" AND a.posted<>1";
					break;
				case PostState.All: 
					break;
			}
			//记账状态
			switch(filter.JiZhangState) 
			{
				case JiZhangState.JiZhang: 
					andTemp1=andTemp1+" AND a.jizhang=1";
					break;
				case JiZhangState.UnJiZhang: 
					andTemp1=andTemp1+" AND a.jizhang<>1";
					break;
				case JiZhangState.All: 
					break;
			}
			//过账日期，开始
			if(filter.BeginPostedDate > DateTime.MinValue )andTemp1=andTemp1+" AND a.postedDate"+gt+eq+mark+filter.BeginPostedDate.ToString("yyyy-MM-dd")+mark;
			//过账日期，结束
			if(filter.EndPostedDate > DateTime.MinValue )andTemp1=andTemp1+" AND a.postedDate"+lt+eq+mark+filter.EndPostedDate.ToString("yyyy-MM-dd")+mark;
			//录入日期，开始
			if(filter.BeginInputDate > DateTime.MinValue )andTemp1=andTemp1+" AND a.input_Date"+gt+eq+mark+filter.BeginInputDate.ToString("yyyy-MM-dd")+mark;
			//录入日期，结束
			if(filter.EndInputDate > DateTime.MinValue )andTemp1=andTemp1+" AND a.input_Date"+lt+eq+mark+filter.EndInputDate.ToString("yyyy-MM-dd")+mark;
            //过账人
            if (filter.PostUser != null)
            {
                if (!filter.PostUser.Equals("")) andTemp1 = andTemp1 + " AND a.PostUser" + like + EscapeSql(filter.PostUser) + likeEnd;
            }
            //过账人名称
            if (filter.PostedUserName != null)
            {
                if (!filter.PostedUserName.Equals("")) andTemp1 = andTemp1 + " AND pr.UserName" + like + EscapeSql(filter.PostedUserName) + likeEnd;
            }
			//制单号
			if(filter.Manual_ID != null) 
			{
				if(!filter.Manual_ID.Equals(""))andTemp1=andTemp1+" AND a.manual_id"+like+EscapeSql(filter.Manual_ID)+likeEnd ;
			}
            //供应商编号
            if (filter.Supply_No != null )
            {
                if (!filter.Supply_No.Equals("")) andTemp1 = andTemp1 + " AND a.Supply_No" + like + EscapeSql(filter.Supply_No) + likeEnd;
            }
            //发货仓库编号
            if (filter.Warehouse_No != null)
            {
                if (!filter.Warehouse_No.Equals("")) andTemp1 = andTemp1 + " AND a.Warehouse_No" + like + EscapeSql(filter.Warehouse_No) + likeEnd;
            }
            //订货编号
            if (filter.Purchase_ID != null )
            {
                if (!filter.Purchase_ID.Equals("")) andTemp1 = andTemp1 + " AND a.Purchase_ID" + like + EscapeSql(filter.Purchase_ID) + likeEnd;
            }
            //来货编号
            if (filter.ArrivalID != null)
            {
                if (!filter.ArrivalID.Equals("")) andTemp1 = andTemp1 + " AND a.ArrivalID" + like + EscapeSql(filter.ArrivalID) + likeEnd;
            }
            //供应商简称
            if (filter.Supply_Abv != null )
            {
                if (!filter.Supply_Abv.Equals("")) andTemp1 = andTemp1 + " AND st.Supply_Abv" + like + EscapeSql(filter.Supply_Abv) + likeEnd;
            }
            //退货方式
            if (filter.ReturnMode != null)
            {
                if (!filter.ReturnMode.Equals("")) andTemp1 = andTemp1 + " AND a.ReturnMode" + like + EscapeSql(filter.ReturnMode) + likeEnd;
            }
            //退货单来源
            if (filter.ReturnType != null)
            {
                if (!filter.ReturnType.Equals("")) andTemp1 = andTemp1 + " AND a.ReturnType" + like + EscapeSql(filter.ReturnType) + likeEnd;
            }
            //发货通知号
            if (filter.DeliveryID != null)
            {
                if (!filter.DeliveryID.Equals("")) andTemp1 = andTemp1 + " AND a.DeliveryID" + like + EscapeSql(filter.DeliveryID) + likeEnd;
            }
            //商品编号
            if (!string.IsNullOrEmpty(filter.GoodsNo))
            {
                // This is the only condition on alias b. IsNullOrEmpty skips both null and empty
                // values in one check.
                andTemp1 = andTemp1 + " AND b.Goods_No" + like + EscapeSql(filter.GoodsNo) + likeEnd;
            }
            //退货预报号
            if (!string.IsNullOrEmpty(filter.DealereturnID))
            {
                andTemp1 = andTemp1 + " AND a.DealereturnID" + like + EscapeSql(filter.DealereturnID) + likeEnd;
            }
            // Agent mode limits bills to the warehouses that Warehouse.Find returns for this user.
            // That lookup takes its arguments as a DataSet holding one table of ID/Data pairs,
            // which is built below.
            if (filter.IsAgent)
            {
                DataSet parameter = new DataSet();
                DataTable dt = new DataTable();
                dt.Columns.Add("ID", typeof(string));
                dt.Columns.Add("Data", typeof(string));
                // The rows carry the user number, a fixed agent flag and the edit-rights flag,
                // with both flags written as the strings "1" or "0".
                dt.Rows.Add("__UserNo", filter.UserNo);
                dt.Rows.Add("IsAgent", "1");
                dt.Rows.Add("IsEditRight", filter.IsEditRight ? "1" : "0");
                parameter.Tables.Add(dt);

                // Only the first table of the lookup result is read, and each of its rows must
                // have a Warehouse_No column.
                DataTable warehouseDt = Torvoza.Fgs.DAL.Warehouse.Find(parameter).Tables[0];
                string warehouse = "";
                foreach (DataRow dr in warehouseDt.Rows)
                {
                    // Each warehouse is appended as ,'no' with its quotes escaped. For W1 and W2
                    // the text becomes ,'W1','W2', and removing the first character leaves
                    // 'W1','W2' for the IN list.
                    warehouse += ",'" + EscapeSql(dr["Warehouse_No"].ToString()) + "'";
                }

                if (warehouse.Length > 0)
                {
                    warehouse = warehouse.Remove(0, 1);
                    andTemp1 = andTemp1 + " AND a.Warehouse_No IN (" + warehouse + ")";
                }
                else
                {
                    // When no warehouse is permitted, the always-false 1 = 2 is appended, so the
                    // query returns no bills rather than all of them.
                    andTemp1 = andTemp1 + " AND 1 = 2";
                }
            }
			return andTemp1;
		}

		/// <summary>
		/// 获取纯仓单列表
		/// </summary>
		/// <param name="filter">查询条件。</param>
		/// <returns>纯仓单列表，包含纯仓单信息。</returns>
		public Base.Pureceipt[] GetPureceiptList(Filter.PureceiptFilter filter)
		{
			// An empty array, never null, is returned both for an unrecognised PureceiptType and
			// for a query that finds no rows.
			Base.Pureceipt[] pureceiptList=new Base.Pureceipt[0];
			int type=-1;
			// The enum is mapped to the numeric @type: Pureceipt1 becomes 1, Pureceipt2 becomes 2
			// and Pureceipt3 becomes 3. Any other value returns before the database is touched.
			switch (filter.PureceiptType)
			{
				case Pureceipt.PureceiptType.Pureceipt1:
					type=1;
					break;
				case Pureceipt.PureceiptType.Pureceipt2:
					type=2;
					break;
				case Pureceipt.PureceiptType.Pureceipt3:
					type=3;
					break;
				default:
					return pureceiptList;
			}
			DataAccess dataAccess=new DataAccess();
			IDataParameter[] parameters=new IDataParameter[2];
			parameters[0]=dataAccess.AddParameter("@type",DataAccess.DataType.Int);			
			parameters[0].Value=type;
			parameters[1]=dataAccess.AddParameter("@filter",DataAccess.DataType.String);			
			parameters[1].Value=ParseFilter(filter);  
			DataAccess.CommandStruct cmdData=new DataAccess.CommandStruct();
			cmdData.CommandText="pn_GetPureceiptList";
			cmdData.CommandType=CommandType.StoredProcedure;
			cmdData.Parameters=parameters;
			// Logging is controlled by global flags. This entry is written only when database
			// logging is on, and the success entry at the end only when business-method logging is
			// on.
			if(Io.GlobalResource.IoLogDB)Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile,this.ToString(),"执行存储过程pn_GetPureceiptList(PureceiptFilter:"+(filter.ToString())+")。");
			DataTable dataTable=dataAccess.ExecuteQueryDataTable(cmdData);
			if(dataTable.Rows.Count >=1)
			{
                // Each row becomes one Pureceipt with only the list columns filled. ReturnMode,
                // PriceType, JiZhang and the detail arrays are not assigned here;
                // GetPureceiptContainsDetail fills them.
                pureceiptList = new Pureceipt[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    pureceiptList[i] = new Pureceipt();
                    pureceiptList[i].PureceiptID = dataTable.Rows[i]["pureceiptId"].ToString();
                    // Dates and the posted flag are converted through the Common helpers here.
                    // GetPureceiptContainsDetail instead checks for DBNull and parses the column
                    // text itself.
                    pureceiptList[i].Receipt_Date = Common.ToDateTime(dataTable.Rows[i]["Receipt_Date"]);
                    pureceiptList[i].Customer_ID = dataTable.Rows[i]["customer_id"].ToString();
                    pureceiptList[i].CustomerAbbrev = dataTable.Rows[i]["Abbrev"].ToString();
                    pureceiptList[i].Warehouse_No = dataTable.Rows[i]["Warehouse_no"].ToString();
                    pureceiptList[i].WarehouseName = dataTable.Rows[i]["Warehouse_Na"].ToString();
                    pureceiptList[i].FmWarehouse_No = dataTable.Rows[i]["FmWarehouse_No"].ToString();
                    pureceiptList[i].FmWarehouseName = dataTable.Rows[i]["FmWarehouse_Na"].ToString();
                    pureceiptList[i].DeliveryID = dataTable.Rows[i]["DeliveryID"].ToString();
                    pureceiptList[i].DealereturnID = dataTable.Rows[i]["DealereturnID"].ToString();
                    pureceiptList[i].ArrivalID = dataTable.Rows[i]["ArrivalID"].ToString();
                    pureceiptList[i].Purchase_ID = dataTable.Rows[i]["Purchase_ID"].ToString();
                    pureceiptList[i].Remark = dataTable.Rows[i]["remark"].ToString();
                    pureceiptList[i].Operator = dataTable.Rows[i]["Operator"].ToString();
                    pureceiptList[i].Posted = Common.ToBool(dataTable.Rows[i]["posted"]);
                    pureceiptList[i].PostedDate = Common.ToDateTime(dataTable.Rows[i]["postedDate"]);
                    pureceiptList[i].PostUser = dataTable.Rows[i]["PostUser"].ToString();
                    pureceiptList[i].Input_Date = Common.ToDateTime(dataTable.Rows[i]["Input_Date"]);
                    pureceiptList[i].Manual_ID = dataTable.Rows[i]["Manual_ID"].ToString();
                    pureceiptList[i].UserName = dataTable.Rows[i]["UserName"].ToString();
                    pureceiptList[i].PostedUserName = dataTable.Rows[i]["postedUserName"].ToString();
                    pureceiptList[i].Supply_No = dataTable.Rows[i]["Supply_No"].ToString();
                    pureceiptList[i].Supply_Abv = dataTable.Rows[i]["Supply_Abv"].ToString();
                }
			}
            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "成功执行GetPureceiptList(filter:" + filter + ")。");
			return pureceiptList;
		}
        /// <summary>
        /// 根据单据号查询单据信息，包过单据明细。
        /// </summary>
        /// <param name="pureceiptId">单据号。</param>
        /// <returns>单据信息及单据明细。</returns>
		public Base.Pureceipt GetPureceiptContainsDetail(string pureceiptId)
		{
			// The variable stays null unless the header row exists, so an unknown bill number
			// makes the method return null.
			Base.Pureceipt pureceipt=null;
			DataAccess dataAccess=new DataAccess();
			IDataParameter[] parameters=new IDataParameter[1];
			parameters[0]=dataAccess.AddParameter("@pureceiptId",DataAccess.DataType.String);			
			parameters[0].Value=pureceiptId;
			DataAccess.CommandStruct cmdData=new DataAccess.CommandStruct();
			cmdData.CommandText="pn_GetPureceiptContainsDetail";
			cmdData.CommandType=CommandType.StoredProcedure;
			cmdData.Parameters=parameters;
			if(Io.GlobalResource.IoLogDB)Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile,this.ToString(),"执行存储过程pn_GetPureceiptContainsDetail(@pureceiptId:"+pureceiptId+")。");
			// The procedure's result sets are read by position: [0] is the header, [1] holds the
			// goods lines as BillDetail3, and [2] holds the colour and size rows as BillDetail2.
			DataSet dataSet=dataAccess.ExecuteQueryDataSet(cmdData);
			DataTable dataTable=dataSet.Tables[0];
			if(dataTable.Rows.Count >=1)
			{
				pureceipt=new Pureceipt();
                pureceipt.PureceiptID = dataTable.Rows[0]["pureceiptId"].ToString();
                // Nullable columns are checked against DBNull before DateTime.Parse, so a NULL
                // date leaves the property with whatever value the Pureceipt object already had.
                if (dataTable.Rows[0]["Receipt_Date"] != DBNull.Value) pureceipt.Receipt_Date = DateTime.Parse(dataTable.Rows[0]["Receipt_Date"].ToString());
				pureceipt.Customer_ID=dataTable.Rows[0]["customer_id"].ToString();
                pureceipt.CustomerAbbrev = dataTable.Rows[0]["Abbrev"].ToString();
                pureceipt.Warehouse_No = dataTable.Rows[0]["Warehouse_no"].ToString();
                pureceipt.WarehouseName = dataTable.Rows[0]["Warehouse_Na"].ToString();
                pureceipt.FmWarehouse_No = dataTable.Rows[0]["FmWarehouse_No"].ToString();
                pureceipt.FmWarehouseName = dataTable.Rows[0]["FmWarehouse_Na"].ToString();
                pureceipt.DeliveryID = dataTable.Rows[0]["DeliveryID"].ToString();
                pureceipt.DealereturnID = dataTable.Rows[0]["DealereturnID"].ToString();
                pureceipt.ArrivalID = dataTable.Rows[0]["ArrivalID"].ToString();
                pureceipt.Purchase_ID = dataTable.Rows[0]["Purchase_ID"].ToString();
                pureceipt.Remark = dataTable.Rows[0]["remark"].ToString();
                pureceipt.Operator = dataTable.Rows[0]["Operator"].ToString();
                // Posted and Waster become false when the column is NULL. Otherwise bool.Parse
                // reads the column's text, which for a bit column is "True" or "False".
                pureceipt.Posted = (dataTable.Rows[0]["posted"] != DBNull.Value) && bool.Parse(dataTable.Rows[0]["posted"].ToString());
                if (dataTable.Rows[0]["postedDate"] != DBNull.Value) pureceipt.PostedDate = DateTime.Parse(dataTable.Rows[0]["postedDate"].ToString());
                pureceipt.PostUser = dataTable.Rows[0]["PostUser"].ToString();
                if (dataTable.Rows[0]["Input_Date"] != DBNull.Value) pureceipt.Input_Date = DateTime.Parse(dataTable.Rows[0]["Input_Date"].ToString());
                pureceipt.Manual_ID = dataTable.Rows[0]["Manual_ID"].ToString();
                pureceipt.UserName = dataTable.Rows[0]["UserName"].ToString();
                pureceipt.PostedUserName = dataTable.Rows[0]["postedUserName"].ToString();
                pureceipt.Supply_No = dataTable.Rows[0]["Supply_No"].ToString();
                pureceipt.Supply_Abv = dataTable.Rows[0]["Supply_Abv"].ToString();
                pureceipt.ReturnMode = dataTable.Rows[0]["ReturnMode"].ToString();
                pureceipt.ReturnType = dataTable.Rows[0]["ReturnType"].ToString();
                pureceipt.ReceiptMode = dataTable.Rows[0]["ReceiptMode"].ToString();
                pureceipt.PriceType = dataTable.Rows[0]["PriceType"].ToString();
                pureceipt.AddressID = dataTable.Rows[0]["AddressID"].ToString();
                pureceipt.Waster = (dataTable.Rows[0]["Waster"] != DBNull.Value) && bool.Parse(dataTable.Rows[0]["Waster"].ToString());
                // Only two outcomes are possible here: a value that Common.ToBool treats as true
                // gives JiZhang, and anything else gives UnJiZhang.
                if (Common.ToBool(dataTable.Rows[0]["JiZhang"])) { pureceipt.JiZhang = JiZhangState.JiZhang; }
                else { pureceipt.JiZhang = JiZhangState.UnJiZhang; }
			}
			else {return pureceipt;}

			// BillDetail3 is assigned only when the second result set has rows, so with none it
			// keeps its earlier value. BillDetail2 below is always given an array, possibly of
			// length 0.
			DataTable dataTable1=dataSet.Tables[1];
            if (dataTable1.Rows.Count >= 1)
            {
                pureceipt.BillDetail3 = new BillDetail3[dataTable1.Rows.Count];
                for (int i = 0; i < dataTable1.Rows.Count; i++)
                {
                    pureceipt.BillDetail3[i] = new BillDetail3();
                    // Each line takes the requested bill number as its BillId rather than a column
                    // from the result.
                    pureceipt.BillDetail3[i].BillId = pureceiptId;
                    pureceipt.BillDetail3[i].DetailId = dataTable1.Rows[i]["detailId"].ToString();
                    pureceipt.BillDetail3[i].GoodsId = dataTable1.Rows[i]["goodsId"].ToString();
                    pureceipt.BillDetail3[i].GoodsName = dataTable1.Rows[i]["goodsName"].ToString();
                    if (dataTable1.Rows[i]["unitPrice"] != DBNull.Value) pureceipt.BillDetail3[i].UnitPrice = decimal.Parse(dataTable1.Rows[i]["unitPrice"].ToString());
                    if (dataTable1.Rows[i]["retailPrice"] != DBNull.Value) pureceipt.BillDetail3[i].RetailPrice = decimal.Parse(dataTable1.Rows[i]["retailPrice"].ToString());
                    if (dataTable1.Rows[i]["discount"] != DBNull.Value) pureceipt.BillDetail3[i].Discount = decimal.Parse(dataTable1.Rows[i]["discount"].ToString());
                    if (dataTable1.Rows[i]["balancePrice"] != DBNull.Value) pureceipt.BillDetail3[i].BalancePrice = decimal.Parse(dataTable1.Rows[i]["balancePrice"].ToString());
                    if (dataTable1.Rows[i]["number"] != DBNull.Value) pureceipt.BillDetail3[i].Number = int.Parse(dataTable1.Rows[i]["number"].ToString());
                    if (dataTable1.Rows[i]["Remark"] != DBNull.Value) pureceipt.BillDetail3[i].Remark = dataTable1.Rows[i]["Remark"].ToString();
                    pureceipt.BillDetail3[i].LowerBalancePrice = Common.ToDecimal(dataTable1.Rows[i]["LowerBalancePrice"]);
                }
            }

			DataTable dataTable2=dataSet.Tables[2];
			// GetMaxSizeCount sets the width of the size matrix. The third result set must contain
			// columns S1 through S{max}, or the DataRow indexer throws at the first missing one.
			int maxSizeCount = new GenericBusiness().GetMaxSizeCount();

			pureceipt.BillDetail2=new LorsaTix.Base.BillDetail2[dataTable2.Rows.Count];
			for(int i=0;i<dataTable2.Rows.Count;i++)
			{
                pureceipt.BillDetail2[i]=new LorsaTix.Base.BillDetail2();
                if (dataTable2.Rows[i]["autoId"] != DBNull.Value) pureceipt.BillDetail2[i].AutoId = int.Parse(dataTable2.Rows[i]["autoId"].ToString());
				pureceipt.BillDetail2[i].BillId=pureceiptId;
				pureceipt.BillDetail2[i].DetailId=dataTable2.Rows[i]["detailId"].ToString();
				pureceipt.BillDetail2[i].GoodsId=dataTable2.Rows[i]["goodsId"].ToString();
				pureceipt.BillDetail2[i].GoodsName=dataTable2.Rows[i]["goodsName"].ToString();
				pureceipt.BillDetail2[i].ColorId=dataTable2.Rows[i]["colorId"].ToString();
				pureceipt.BillDetail2[i].ColorName=dataTable2.Rows[i]["colorName"].ToString();
				pureceipt.BillDetail2[i].GoodsLong=dataTable2.Rows[i]["goodsLong"].ToString();
				// Column Sj is stored in SizeNumber[j-1]. With a maximum of 3 and a row of S1=2,
				// S2=NULL, S3=5, the array becomes [2,0,5], because NULL leaves the default 0.
				pureceipt.BillDetail2[i].SizeNumber=new int[maxSizeCount];
				for(int j=1;j<=maxSizeCount;j++)
				{
                    if (dataTable2.Rows[i]["S" + j.ToString()] != DBNull.Value) pureceipt.BillDetail2[i].SizeNumber[j - 1] = int.Parse(dataTable2.Rows[i]["S" + j.ToString()].ToString());
				}								
			}
			if(Io.GlobalResource.IoLogBusinessMethod)Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile,this.ToString(),"成功执行GetPureceiptContainsDetail(pureceiptId:"+pureceiptId+")。");
			return pureceipt;
		}

        /// <summary>
        /// 纯仓单据过账操作。
        /// </summary>
        /// <param name="billId">过账的单据号。</param>
        /// <param name="postedUser">过账用户。</param>
        /// <param name="posted">true过账；false取消过账</param>
        public void PostedPureceipt(string billId, string postedUser, bool posted)
        {
            // strSql collects type-specific SQL that is run once inside the transaction later on.
            // It stays empty for type 2 and unknown types, and that emptiness is what skips the
            // step.
            StringBuilder strSql = new StringBuilder();
            if (posted)
            {
                // The size column list is built up front because the detail rebuild for returns
                // inserts exactly those columns.
                int maxSizeCount = new GenericBusiness().GetMaxSizeCount();
                string size = SizeHelper.GetSizeSql(maxSizeCount, "");

                DataAccess dataAccess2 = new DataAccess();
                IDataParameter[] parameters2 = new IDataParameter[1];
                parameters2[0] = dataAccess2.AddParameter("@billId", DataAccess.DataType.String);
                parameters2[0].Value = billId;
                DataAccess.CommandStruct cmdData2 = new DataAccess.CommandStruct();
                // The header is read outside the transaction. A missing bill, or one that is
                // already posted, makes the method return silently, so a second post call does
                // nothing.
                cmdData2.CommandText = "SELECT Posted,Customer_ID,Type,DealereturnID FROM Pureceipt WHERE PureceiptID=@billID";
                cmdData2.CommandType = CommandType.Text;
                cmdData2.Parameters = parameters2;
                DataTable dataTable2 = dataAccess2.ExecuteQueryDataTable(cmdData2);
                if (dataTable2.Rows.Count <= 0) return;
                bool postedTrue = Common.ToBool(dataTable2.Rows[0]["Posted"]);
                if (postedTrue) return;
                string customerId = Common.ToString(dataTable2.Rows[0]["Customer_ID"]);
                int type = Common.ToInt(dataTable2.Rows[0]["Type"]);
                bool isGenerateRenotiec = false;
                // DealereturnID is trimmed, so a value made only of spaces counts as empty for the
                // return-notice decision below.
                string dealereturnID = Common.ToString(dataTable2.Rows[0]["DealereturnID"]).Trim();
                strSql.Length = 0;
                // remark is the text handed to PostBillBusiness.Post. Each known type sets its own
                // text, and unknown types keep the general one.
                string remark = "仓库收货";
                switch (type)
                {
                    case 1:
                        // For type 1, the batch first sets Flag = 1 on every Arrival row that this
                        // bill references through ArrivalID.
                        remark = "厂家来货";
                        #region 修改来货订货状态
                        //修改来货订货状态
                        strSql.AppendLine(@"UPDATE  a
                SET     Flag = 1
                FROM    Arrival a
                WHERE   EXISTS ( SELECT 1
                                 FROM   Pureceipt
                                 WHERE  ArrivalID = a.ArrivalID
                                        AND PureceiptID = @billId ) ");
                        strSql.AppendLine();
                        // @countGoods counts the goods whose ordered quantity on the linked
                        // purchase still exceeds this bill's quantity. Order lines add positive
                        // sums and this bill's lines add negative ones, and only goods with a
                        // positive total are counted. For example, ordered 10 and received 7
                        // leaves 3, which is counted; ordered 10 and received 10 leaves 0, which
                        // is not.
                        strSql.AppendLine("DECLARE @countGoods INT");
                        strSql.AppendLine("SET @countGoods = 0");
                        strSql.AppendLine("SELECT  @countGoods = COUNT(1)");
                        strSql.AppendLine("FROM    (");
                        strSql.AppendLine("          SELECT    b.Goods_no, SUM(b.Quantity) AS Quantity");
                        strSql.AppendLine("          FROM      Purchase a");
                        strSql.AppendLine("                    INNER JOIN PurchaseGoods b ON a.Purchase_ID = b.Purchase_ID");
                        strSql.AppendLine("          WHERE     EXISTS ( SELECT 1");
                        strSql.AppendLine("                             FROM   Pureceipt");
                        strSql.AppendLine("                             WHERE  Purchase_ID = a.Purchase_ID");
                        strSql.AppendLine("                                    AND PureceiptID = @billId )");
                        strSql.AppendLine("          GROUP BY  b.Goods_no");
                        strSql.AppendLine("          UNION ALL");
                        strSql.AppendLine("          SELECT    pg.Goods_No, SUM(-pg.Quantity) AS Quantity");
                        strSql.AppendLine("          FROM      Pureceipt p");
                        strSql.AppendLine("                    INNER JOIN PureceiptGoods pg ON p.PureceiptID = pg.PureceiptID");
                        strSql.AppendLine("          WHERE     p.PureceiptID = @billId");
                        strSql.AppendLine("          GROUP BY  pg.Goods_No");
                        strSql.AppendLine("        ) e");
                        strSql.AppendLine("GROUP BY Goods_No");
                        strSql.AppendLine("HAVING  ISNULL(SUM(Quantity), 0) > 0");
                        strSql.AppendLine();
                        // When no goods remain outstanding, the IF block sets Flag = 1 on the
                        // referenced arrival.
                        strSql.AppendLine(@"IF @countGoods = 0 
    BEGIN
        UPDATE  a
        SET     Flag = 1
        FROM    Arrival a
        WHERE   EXISTS ( SELECT 1
                         FROM   Pureceipt
                         WHERE  ArrivalID = a.ArrivalID
                                AND PureceiptID = @billId )  
    END ");
                        #endregion
                        break;
                    case 2:
                        remark = "仓库调入";
                        break;
                    case 3:
                        //生成客户预约退货通知单
                        if (!string.IsNullOrEmpty(dealereturnID))
                        {
                            // A return that carries a forecast number triggers the detail rebuild
                            // unless CustomerBusiness.IsSelfCustomer returns true for the
                            // customer. Without a forecast number the flag stays false.
                            isGenerateRenotiec = !new CustomerBusiness().IsSelfCustomer(customerId);
                        }
                        remark = "仓库收退货";
                        #region 修改退货预报的状态
                        //修改退货预报的状态
                        strSql.AppendLine("DECLARE @DealID VARCHAR(10)");
                        strSql.AppendLine("SELECT @DealID = DealereturnID");
                        strSql.AppendLine("FROM Pureceipt ");
                        strSql.AppendLine("WHERE PureceiptID = @billID");
                        strSql.AppendLine();
                        strSql.AppendLine("IF ISNULL(@DealID, '') <> ''");
                        strSql.AppendLine("BEGIN");
                        strSql.AppendLine("     UPDATE Dealereturn");
                        strSql.AppendLine("     SET Flag = 1");
                        strSql.AppendLine("     WHERE DealereturnID = @DealID");
                        strSql.AppendLine("     UPDATE Renotice");
                        strSql.AppendLine("     SET Flag = 1");
                        strSql.AppendLine("     WHERE RenoticeID = @DealID");
                        strSql.AppendLine("     UPDATE a");
                        strSql.AppendLine("     SET a.Flag = 1");
                        strSql.AppendLine("     FROM Renotice a");
                        strSql.AppendLine("     WHERE EXISTS (SELECT 1 FROM Dealereturn WHERE RenoticeID = a.RenoticeID AND DealereturnID = @DealID)");
                        strSql.AppendLine("END");
                        #endregion
                        break;
                    default:
                        remark = "仓库收货";
                        break;
                }
                // Every step below runs on one connection opened here with ManualConnection on.
                // Each command is created with NewCommand on that connection and transaction, so
                // the steps commit or roll back as one unit.
                IDbTransaction transaction = null;

                DataAccess da = new DataAccess();
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Open();
                try
                {
                    transaction = da.Connection.BeginTransaction();


                    #region 重新更新明细表

                    //退货入库重新更新明细表
                    if (isGenerateRenotiec)
                    {
                        // The bill's goods and detail rows are replaced by copies of its
                        // PuReceiptSSGoods and PuReceiptSSDetail rows. Detail rows are deleted
                        // first because they are found through a join on the goods rows, which the
                        // next statement removes. The new goods rows reuse PureceiptSSGoodsID as
                        // their ID, which is why the detail insert can write B.PuReceiptSSGoodsID
                        // directly into PuReceiptGoodsID. {1} is the size column list, used on
                        // both sides of that insert.
                        string sql = string.Format(@"DELETE PuReceiptDetail
                                    FROM PuReceiptGoods A INNER JOIN PuReceiptDetail B ON A.PuReceiptGoodsID = B.PuReceiptGoodsID
                                    WHERE A.PuReceiptID = '{0}'
                                    DELETE FROM PuReceiptGoods WHERE PuReceiptID = '{0}'
                                    INSERT INTO PuReceiptGoods (PureceiptGoodsID, PureceiptID, Goods_No, Grade, Quantity
                                        , UnitPrice, BalancePrice, Explain, Discount, NotTaxPrice, TaxRate
                                        , MaterialPrice, CostPrice, CompanyCostPrice, CurrencyPrice, LowerBalancePrice)
                                    SELECT PureceiptSSGoodsID, PureceiptID, Goods_No, Grade, Quantity
                                        , UnitPrice, BalancePrice, Explain, Discount, NotTaxPrice, TaxRate
                                        , MaterialPrice, CostPrice, CompanyCostPrice, CurrencyPrice, LowerBalancePrice
                                    FROM PuReceiptSSGoods
                                    WHERE PuReceiptID = '{0}'
                                    
                                    INSERT INTO PuReceiptDetail (PuReceiptGoodsID, ColorID, Long,{1})
                                    SELECT B.PuReceiptSSGoodsID, B.ColorID, B.Long,{1}
                                    FROM PuReceiptSSGoods A INNER JOIN PuReceiptSSDetail B ON A.PuReceiptSSGoodsID = B.PuReceiptSSGoodsID
                                    WHERE A.PuReceiptID = '{0}'", EscapeSql(billId), size);
                        da.NewCommand(sql, da.Connection, transaction).ExecuteNonQuery();
                    }
                    #endregion

                    #region 更新来货的待收状态
                    // This runs the type 1 or type 3 batch built earlier, with @billId bound. For
                    // type 2 and unknown types strSql is empty, so nothing runs.
                    if (strSql.Length > 0)
                    {
                        DataAccess.CommandStruct cmdData3 = new DataAccess.CommandStruct();
                        List<IDataParameter> parameters = new List<IDataParameter>();
                        IDataParameter parameter4 = da.AddParameter("@billId", DataAccess.DataType.String);
                        parameter4.Value = billId;
                        parameters.Add(parameter4);
                        cmdData3.CommandText = strSql.ToString();
                        cmdData3.Parameters = parameters.ToArray();
                        cmdData3.CommandType = CommandType.Text;
                        da.NewCommand(cmdData3, da.Connection, transaction).ExecuteNonQuery();
                    }
                    #endregion

                    #region 生成客户预约退货通知单
                    if (type == 3)
                    {
                        // Every type 3 bill gets AccountingList rows, whether or not the detail
                        // rebuild ran. Resetting strSql leaves only this batch in the buffer. The
                        // three GUID-named ## tables give each call its own work tables.
                        strSql.Length = 0;
                        string tableName = "##" + Guid.NewGuid().ToString("N");
                        string goodsTableName = "##" + Guid.NewGuid().ToString("N");
                        string priceTableName = "##" + Guid.NewGuid().ToString("N");
                        //往退货预约通知写商品数据
                        strSql.AppendLine("SELECT IDENTITY(INT,1,1) ID,'Pureceipt' ModuleID,@PureceiptID BillID");
                        strSql.AppendLine("     ,c.RegistrationID ARegistrationID");
                        strSql.AppendLine("     ,CASE WHEN c.AccountingType IS NULL THEN 2 ELSE c.AccountingType END AccountingType");
                        strSql.AppendLine("     ,CASE WHEN c.RegistrationID IS NULL THEN a.Customer_ID ELSE c.RegistrationID END RegistrationID");
                        strSql.AppendLine("     ,CASE WHEN c.PriceType IS NULL THEN a.PriceType ELSE c.PriceType END PriceType");
                        strSql.AppendLine("     ,b.Goods_No,b.BalancePrice UnitPrice,b.Quantity,b.BalancePrice*b.Quantity Amount");
                        strSql.AppendFormat("INTO [{0}]\n", tableName);
                        strSql.AppendLine("FROM Pureceipt a");
                        strSql.AppendLine("     INNER JOIN PureceiptGoods b ON a.PureceiptID=b.PureceiptID");
                        strSql.AppendLine("     LEFT JOIN Accounting c ON c.ModuleID=@AccountModuleID AND a.DealereturnID=c.BillID");
                        strSql.AppendLine("WHERE a.PureceiptID=@PureceiptID");
                        strSql.AppendLine("DECLARE @HasData BIT");
                        strSql.AppendLine("SET @HasData=0");
                        strSql.AppendLine("DECLARE @ID INT");
                        strSql.AppendLine("DECLARE @RegistrationID VARCHAR(50)");
                        strSql.AppendLine("DECLARE @PriceType VARCHAR(50)");
                        strSql.AppendLine("DECLARE @ARegistrationID VARCHAR(50)");
                        strSql.AppendFormat("DECLARE pcursor CURSOR FOR SELECT ID,ARegistrationID,RegistrationID,PriceType FROM [{0}]\n", tableName);
                        // The goods table lists each distinct goods number once and is the input
                        // for every price lookup. The cursor is opened only after this table
                        // exists.
                        strSql.AppendFormat("SELECT DISTINCT Goods_No INTO [{0}] FROM [{1}]\n", goodsTableName, tableName);
                        strSql.AppendLine("OPEN pcursor");
                        strSql.AppendLine("FETCH NEXT FROM pcursor INTO @ID,@ARegistrationID,@RegistrationID,@PriceType");
                        strSql.AppendLine("WHILE @@FETCH_STATUS = 0");
                        strSql.AppendLine("BEGIN");
                        // ARegistrationID keeps the raw Accounting value and is NULL when no
                        // Accounting row matched. The loop then stops at that row, so it and all
                        // later rows keep their BalancePrice-based prices.
                        strSql.AppendLine("     IF @ARegistrationID IS NULL");
                        strSql.AppendLine("     BEGIN");
                        strSql.AppendLine("         SET @HasData=0");
                        strSql.AppendLine("         BREAK");
                        strSql.AppendLine("     END");
                        // For each row, p_GetPriceByBatch runs for the row's RegistrationID over
                        // all distinct goods and writes into the price table. The row with the
                        // current ID then takes BuPrice, PuPrice, QiPrice or MaiPrice, depending
                        // on which of the four listed PriceType values it has. A PriceType
                        // matching none of them keeps BalancePrice. For example, Quantity 3 with a
                        // chosen price of 45 gives Amount 135.
                        strSql.AppendFormat("     EXEC p_GetPriceByBatch @Customer_ID=@RegistrationID,@GoodsTable='{0}',@DataTable='{1}'\n", goodsTableName,priceTableName);
                        strSql.AppendLine("     IF @PriceType='补货'");
                        strSql.AppendLine("         UPDATE a SET a.UnitPrice=b.BuPrice,a.Amount=b.BuPrice*a.Quantity");
                        strSql.AppendFormat("       FROM [{0}] a INNER JOIN [{1}] b ON a.Goods_No=b.Goods_No\n", tableName, priceTableName);
                        strSql.AppendLine("         WHERE a.ID=@ID");
                        strSql.AppendLine("     IF @PriceType='铺货'");
                        strSql.AppendLine("     UPDATE a SET a.UnitPrice=b.PuPrice,a.Amount=b.PuPrice*a.Quantity");
                        strSql.AppendFormat("   FROM [{0}] a INNER JOIN [{1}] b ON a.Goods_No=b.Goods_No\n", tableName, priceTableName);
                        strSql.AppendLine("     WHERE a.ID=@ID");
                        strSql.AppendLine("     IF @PriceType='期货'");
                        strSql.AppendLine("     UPDATE a SET a.UnitPrice=b.QiPrice,a.Amount=b.QiPrice*a.Quantity");
                        strSql.AppendFormat("   FROM [{0}] a INNER JOIN [{1}] b ON a.Goods_No=b.Goods_No\n", tableName, priceTableName);
                        strSql.AppendLine("     WHERE a.ID=@ID");
                        strSql.AppendLine("     IF @PriceType='买断'");
                        strSql.AppendLine("     UPDATE a SET a.UnitPrice=b.MaiPrice,a.Amount=b.MaiPrice*a.Quantity");
                        strSql.AppendFormat("   FROM [{0}] a INNER JOIN [{1}] b ON a.Goods_No=b.Goods_No\n", tableName, priceTableName);
                        strSql.AppendLine("     WHERE a.ID=@ID");
                        strSql.AppendLine("FETCH NEXT FROM pcursor INTO @ID,@ARegistrationID,@RegistrationID,@PriceType");
                        strSql.AppendLine("END");
                        strSql.AppendLine("CLOSE pcursor");
                        strSql.AppendLine("DEALLOCATE pcursor");
                        // All rows are inserted into AccountingList, whether repriced or not. A
                        // NULL AccountingType becomes 0, and a NULL RegistrationID or PriceType
                        // becomes an empty string.
                        strSql.AppendLine("INSERT INTO AccountingList(ModuleID,BillID,AccountingType,RegistrationID,PriceType,Goods_No,Price,Quantity,Amount)");
                        strSql.AppendLine("SELECT ModuleID,BillID,ISNULL(AccountingType,0),ISNULL(RegistrationID,''),ISNULL(PriceType,''),Goods_No,UnitPrice,Quantity,Amount");
                        strSql.AppendFormat("FROM [{0}]\n", tableName);

                        // @AccountModuleID restricts the Accounting lookup to module Renotice.
                        // @PureceiptID supplies both the work table's BillID and the WHERE filter.
                        IDataParameter[] parameters5 = new IDataParameter[3];
                        parameters5[0] = da.AddParameter("@PureceiptID", DataAccess.DataType.String);
                        parameters5[0].Value = billId;
                        parameters5[1] = da.AddParameter("@Customer_ID", DataAccess.DataType.String);
                        parameters5[1].Value = customerId;
                        parameters5[2] = da.AddParameter("@AccountModuleID", DataAccess.DataType.String);
                        parameters5[2].Value = "Renotice";
                        DataAccess.CommandStruct cmdData5 = new DataAccess.CommandStruct();
                        cmdData5.CommandText = strSql.ToString();
                        cmdData5.CommandType = CommandType.Text;
                        cmdData5.Parameters = parameters5;

                        da.NewCommand(cmdData5, da.Connection, transaction).ExecuteNonQuery();
                    }
                    #endregion

                    // The shared posting routine runs last, inside the same transaction, with
                    // today's date and the remark chosen by type. If it throws, every step above
                    // is rolled back with it.
                    PostBillBusiness.Post(da, transaction, billId, "Warehouse_No", "Pureceipt", "PureceiptGoods", "PureceiptDetail", "PureceiptID", "PureceiptGoodsID", postedUser, DateTime.Today, 1, 1, true, true,"智能分公司", remark);


                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure rolls back the transaction and rethrows. The finally block
                    // closes the connection and turns ManualConnection off again, whether or not
                    // the commit happened.
                    transaction.Rollback();
                    throw ex;
                }
                finally
                {
                    da.Close();
                    da.ManualConnection = false;
                }
            }
            else
            {
                // Unposting calls pn_PostedPureceipt directly, with no transaction or type
                // handling here. Because posted is false in this branch, @posted is always -1.
                DataAccess dataAccess4 = new DataAccess();
                IDataParameter[] parameters4 = new IDataParameter[3];
                parameters4[0] = dataAccess4.AddParameter("@billId", DataAccess.DataType.String);
                parameters4[0].Value = billId;
                parameters4[1] = dataAccess4.AddParameter("@postedUser", DataAccess.DataType.String);
                parameters4[1].Value = postedUser;
                parameters4[2] = dataAccess4.AddParameter("@posted", DataAccess.DataType.Int);
                parameters4[2].Value = posted ? 1 : -1;
                DataAccess.CommandStruct cmdData4 = new DataAccess.CommandStruct();
                cmdData4.CommandText = "pn_PostedPureceipt";
                cmdData4.CommandType = CommandType.StoredProcedure;
                cmdData4.Parameters = parameters4;
                dataAccess4.ExecuteNonQuery(cmdData4);
            }
        }

        /// <summary>
        /// 保存纯仓单据明细。
        /// </summary>
        /// <param name="pureceipt">纯仓单据明细。</param>
        /// <returns>返回保存后的单据号。</returns>
		public string SavePureceipt(Base.Pureceipt pureceipt)
		{
			// billState encodes the bill's ObjectState for the procedures: Added is 1, Modified is
			// 2 and Deleted is 3. Any other state returns the current PureceiptID without touching
			// the database.
			int billState=0;
			switch (pureceipt.ObjectState)
			{
				case ObjectState.Added:
					billState=1;
					break;
				case ObjectState.Modified:
					billState=2;
					break;
				case ObjectState.Deleted:
					billState=3;
					break;
				default:
					return pureceipt.PureceiptID;
			}
			DataAccess dataAccess=new DataAccess();
			bool hasTransaction=false;
			IDbTransaction transaction=null;
			try
			{
				// ManualConnection is switched on before the staging procedures run. The finally
				// block calls Close and resets it, whatever the outcome.
				dataAccess.ManualConnection=true;
				// tmpTable receives the goods lines, tmpTable2 the size rows and tmpGeneric the
				// header. The three create procedures run first so that the inserts below have
				// tables to write to.
				string tmpTable="##"+Guid.NewGuid().ToString("N");
				string tmpTable2="##"+Guid.NewGuid().ToString("N");
				string tmpGeneric="##"+Guid.NewGuid().ToString("N");
				IDataParameter parameter;
				IDataParameter[] parameters=new IDataParameter[1];
				parameters[0]=dataAccess.AddParameter("@tmpTable",DataAccess.DataType.String);
				parameters[0].Value=tmpTable;
				DataAccess.CommandStruct cmdData=new DataAccess.CommandStruct();
				cmdData.CommandText="pn_CreateDetailTable2";
				cmdData.Parameters=parameters;
				cmdData.CommandType=CommandType.StoredProcedure;
				dataAccess.ExecuteNonQuery(cmdData);

				IDataParameter[] parameters3=new IDataParameter[1];
				parameters3[0]=dataAccess.AddParameter("@tmpTable",DataAccess.DataType.String);
				parameters3[0].Value=tmpTable2;
				DataAccess.CommandStruct cmdData3=new DataAccess.CommandStruct();
				cmdData3.CommandText="pn_CreateDetailTable3";
				cmdData3.Parameters=parameters3;
				cmdData3.CommandType=CommandType.StoredProcedure;
				dataAccess.ExecuteNonQuery(cmdData3);

				IDataParameter[] parameters2=new IDataParameter[1];
				parameters2[0]=dataAccess.AddParameter("@tmpGeneric",DataAccess.DataType.String);
				parameters2[0].Value=tmpGeneric;
				DataAccess.CommandStruct cmdData2=new DataAccess.CommandStruct();
				cmdData2.CommandText="pn_CreatePureceiptTable";
				cmdData2.Parameters=parameters2;
				cmdData2.CommandType=CommandType.StoredProcedure;
				dataAccess.ExecuteNonQuery(cmdData2);


				IDataParameter[] parameters4=new IDataParameter[24];
				parameters4[0]=dataAccess.AddParameter("@tmpGeneric",DataAccess.DataType.String);
				parameters4[0].Value=tmpGeneric;

				parameters4[1]=dataAccess.AddParameter("@billState",DataAccess.DataType.Int);
				parameters4[1].Value=billState;

				parameters4[2]=dataAccess.AddParameter("@PureceiptID",DataAccess.DataType.String);
				parameters4[2].Value=pureceipt.PureceiptID;

				parameters4[3]=dataAccess.AddParameter("@Warehouse_No",DataAccess.DataType.String);
				parameters4[3].Value=pureceipt.Warehouse_No;

				parameters4[4]=dataAccess.AddParameter("@Receipt_Date",DataAccess.DataType.Date);
				// A Receipt_Date equal to DateTime.MinValue counts as unset, so the parameter is
				// left without a value. Input_Date follows the same rule further down.
				if(pureceipt.Receipt_Date > DateTime.MinValue)parameters4[4].Value=pureceipt.Receipt_Date;

				parameters4[5]=dataAccess.AddParameter("@remark",DataAccess.DataType.String);
				parameters4[5].Value=pureceipt.Remark;

				parameters4[6]=dataAccess.AddParameter("@operator",DataAccess.DataType.String);
				parameters4[6].Value=pureceipt.Operator;

				parameters4[7]=dataAccess.AddParameter("@ArrivalId",DataAccess.DataType.String);
				parameters4[7].Value=pureceipt.ArrivalID;

				parameters4[8]=dataAccess.AddParameter("@type",DataAccess.DataType.String);
				// Type is sent as its ToString text, both here and later to pn_SavePureceipt.
				parameters4[8].Value=pureceipt.Type.ToString();

				parameters4[9]=dataAccess.AddParameter("@Customer_Id",DataAccess.DataType.String);
				parameters4[9].Value=pureceipt.Customer_ID;
				
				parameters4[10]=dataAccess.AddParameter("@FmWarehouse_No",DataAccess.DataType.String);
				parameters4[10].Value=pureceipt.FmWarehouse_No;

				parameters4[11]=dataAccess.AddParameter("@DeliveryId",DataAccess.DataType.String);
				parameters4[11].Value=pureceipt.DeliveryID;

				parameters4[12]=dataAccess.AddParameter("@ReturnType",DataAccess.DataType.String);
				parameters4[12].Value=pureceipt.ReturnType;

				parameters4[13]=dataAccess.AddParameter("@Supply_No",DataAccess.DataType.String);
				parameters4[13].Value=pureceipt.Supply_No;

				parameters4[14]=dataAccess.AddParameter("@Purchase_Id",DataAccess.DataType.String);
				parameters4[14].Value=pureceipt.Purchase_ID;

				parameters4[15]=dataAccess.AddParameter("@Manual_Id",DataAccess.DataType.String);
				parameters4[15].Value=pureceipt.Manual_ID;

				parameters4[16]=dataAccess.AddParameter("@Mode",DataAccess.DataType.String);
				parameters4[16].Value=pureceipt.Mode;

				parameters4[17]=dataAccess.AddParameter("@ReturnMode",DataAccess.DataType.String);
				parameters4[17].Value=pureceipt.ReturnMode;

				parameters4[18]=dataAccess.AddParameter("@input_Date",DataAccess.DataType.Date);
				if(pureceipt.Input_Date > DateTime.MinValue)parameters4[18].Value=pureceipt.Input_Date;

				parameters4[19]=dataAccess.AddParameter("@AddressID",DataAccess.DataType.String);
				parameters4[19].Value=pureceipt.AddressID;

				parameters4[20] = dataAccess.AddParameter("@Waster", DataAccess.DataType.String);
				parameters4[20].Value = pureceipt.Waster;

                parameters4[21] = dataAccess.AddParameter("@PriceType", DataAccess.DataType.String);
				parameters4[21].Value = pureceipt.PriceType;

                parameters4[22] = dataAccess.AddParameter("@ReceiptMode", DataAccess.DataType.String);
                parameters4[22].Value = pureceipt.ReceiptMode;


                parameters4[23] = dataAccess.AddParameter("@DealereturnID", DataAccess.DataType.String);
                parameters4[23].Value = pureceipt.DealereturnID;

				DataAccess.CommandStruct cmdData4=new DataAccess.CommandStruct();
				cmdData4.CommandText="pn_InsertPureceiptTable";
				cmdData4.Parameters=parameters4;
				cmdData4.CommandType=CommandType.StoredProcedure;
				dataAccess.ExecuteNonQuery(cmdData4);

				// A deleted bill stages only its header. Goods lines and size rows are staged only
				// for added or modified bills.
				if(billState!=3)
				{
                    foreach (BillDetail3 detail3 in pureceipt.BillDetail3)
                    {
                        // Null entries are skipped. Lines whose ObjectState is not Added, Modified
                        // or Deleted are skipped too: the default branch sets 0 and continues
                        // before any further parameter is built, so unchanged lines never reach
                        // the temp table.
                        if (detail3 == null)
                        {
                            continue;
                        }
                        IDataParameter[] parameters5 = new IDataParameter[13];
                        parameters5[0] = dataAccess.AddParameter("@tmpTable", DataAccess.DataType.String);
                        parameters5[0].Value = tmpTable;

                        parameters5[1] = dataAccess.AddParameter("@saveState", DataAccess.DataType.Int);

                        switch (detail3.ObjectState)
                        {
                            case ObjectState.Added:
                                parameters5[1].Value = 1;
                                break;
                            case ObjectState.Modified:
                                parameters5[1].Value = 2;
                                break;
                            case ObjectState.Deleted:
                                parameters5[1].Value = 3;
                                break;
                            default:
                                parameters5[1].Value = 0;
                                continue;
                        }
                        parameters5[2] = dataAccess.AddParameter("@autoId", DataAccess.DataType.Int);
                        parameters5[2].Value = detail3.AutoId;

                        parameters5[3] = dataAccess.AddParameter("@billId", DataAccess.DataType.String);
                        parameters5[3].Value = pureceipt.PureceiptID;

                        parameters5[4] = dataAccess.AddParameter("@detailId", DataAccess.DataType.String);
                        parameters5[4].Value = detail3.DetailId;

                        parameters5[5] = dataAccess.AddParameter("@goodsId", DataAccess.DataType.String);
                        parameters5[5].Value = detail3.GoodsId;

                        parameters5[6] = dataAccess.AddParameter("@quantity", DataAccess.DataType.Int);
                        parameters5[6].Value = detail3.Number;

                        parameters5[7] = dataAccess.AddParameter("@retailPrice", DataAccess.DataType.Decimal);
                        parameters5[7].Value = detail3.RetailPrice;

                        parameters5[8] = dataAccess.AddParameter("@balancePrice", DataAccess.DataType.Decimal);
                        parameters5[8].Value = detail3.BalancePrice;

                        parameters5[9] = dataAccess.AddParameter("@factPrice", DataAccess.DataType.Decimal);
                        parameters5[9].Value = detail3.FactPrice;

                        parameters5[10] = dataAccess.AddParameter("@discount", DataAccess.DataType.Decimal);
                        parameters5[10].Value = detail3.Discount;

                        parameters5[11] = dataAccess.AddParameter("@remark", DataAccess.DataType.String);
                        parameters5[11].Value = detail3.Remark;

                        parameters5[12] = dataAccess.AddParameter("@LowerBalancePrice", DataAccess.DataType.Decimal);
                        parameters5[12].Value = detail3.LowerBalancePrice;

                        DataAccess.CommandStruct cmdData5 = new DataAccess.CommandStruct();
                        cmdData5.CommandText = "pn_GenericInsertGoodsTable";
                        cmdData5.CommandType = CommandType.StoredProcedure;
                        cmdData5.Parameters = parameters5;
                        dataAccess.ExecuteNonQuery(cmdData5);
                    }
				}

				if(billState!=3)
				{
                    foreach (BillDetail2 detail2 in pureceipt.BillDetail2)
                    {
                        // Size rows follow the same rules as goods lines: null entries and lines
                        // in any other state are skipped.
                        if (detail2 == null)
                        {
                            continue;
                        }
                        IDataParameter[] parameters6 = new IDataParameter[7];
                        parameters6[0] = dataAccess.AddParameter("@tmpTable", DataAccess.DataType.String);
                        parameters6[0].Value = tmpTable2;

                        parameters6[1] = dataAccess.AddParameter("@saveState", DataAccess.DataType.Int);
                        switch (detail2.ObjectState)
                        {
                            case ObjectState.Added:
                                parameters6[1].Value = 1;
                                break;
                            case ObjectState.Modified:
                                parameters6[1].Value = 2;
                                break;
                            case ObjectState.Deleted:
                                parameters6[1].Value = 3;
                                break;
                            default:
                                parameters6[1].Value = 0;
                                continue;
                        }
                        parameters6[2] = dataAccess.AddParameter("@autoId", DataAccess.DataType.Int);
                        parameters6[2].Value = detail2.AutoId;

                        parameters6[3] = dataAccess.AddParameter("@detailId", DataAccess.DataType.String);
                        parameters6[3].Value = detail2.DetailId;

                        parameters6[4] = dataAccess.AddParameter("@colorId", DataAccess.DataType.String);
                        parameters6[4].Value = detail2.ColorId;

                        parameters6[5] = dataAccess.AddParameter("@goodsLong", DataAccess.DataType.String);
                        parameters6[5].Value = detail2.GoodsLong;
                        // Sizes are sent as one comma-separated string. [2,0,5] first becomes
                        // ",2,0,5" and then "2,0,5" once the leading comma is dropped; an empty
                        // array stays an empty string.
                        string numbers = "";
                        for (int j = 0; j < detail2.SizeNumber.Length; j++)
                        {
                            numbers += "," + detail2.SizeNumber[j].ToString();
                        }
                        if (!numbers.Equals("")) numbers = numbers.Substring(1);
                        parameters6[6] = dataAccess.AddParameter("@numbers", DataAccess.DataType.String);
                        parameters6[6].Value = numbers;
                        DataAccess.CommandStruct cmdData6 = new DataAccess.CommandStruct();
                        cmdData6.CommandText = "pn_GenericInsertDetailTable";
                        cmdData6.CommandType = CommandType.StoredProcedure;
                        cmdData6.Parameters = parameters6;
                        dataAccess.ExecuteNonQuery(cmdData6);

                    }
				}
                //开始事务
                transaction = dataAccess.Connection.BeginTransaction();

				hasTransaction=true;
				parameter=null;

                IDataParameter[] parameters7 = new IDataParameter[6];
				parameters7[0]=dataAccess.AddParameter("@billState",DataAccess.DataType.Int);
				parameters7[0].Value=billState;

				parameters7[1]=dataAccess.AddParameter("@type",DataAccess.DataType.String);
				parameters7[1].Value=pureceipt.Type.ToString();
								
				parameters7[2]=dataAccess.AddParameter("@tmpGeneric",DataAccess.DataType.String);
				parameters7[2].Value=tmpGeneric;

				// The parameter names do not line up with the field names: @tmpTable2 receives
				// tmpTable (goods lines) and @tmpTable3 receives tmpTable2 (size rows). Each table
				// goes under the number of the pn_CreateDetailTable procedure that created it.
				parameters7[3]=dataAccess.AddParameter("@tmpTable2",DataAccess.DataType.String);
				parameters7[3].Value=tmpTable;

				parameters7[4]=dataAccess.AddParameter("@tmpTable3",DataAccess.DataType.String);
				parameters7[4].Value=tmpTable2;

				// @maxBillId is a string output parameter of length 20 that carries back the bill
				// number written by pn_SavePureceipt.
				parameters7[5]=dataAccess.AddParameter("@maxBillId",DataAccess.DataType.String,20);
				parameters7[5].Direction=ParameterDirection.Output;				
				parameter=parameters7[5];
				
				DataAccess.CommandStruct cmdData7 = new DataAccess.CommandStruct();
				cmdData7.CommandText="pn_SavePureceipt";
				cmdData7.Parameters=parameters7;
				cmdData7.CommandType=CommandType.StoredProcedure;
                dataAccess.NewCommand(cmdData7, dataAccess.Connection, transaction).ExecuteNonQuery();

				transaction.Commit();
				// A deleted bill returns the number the method was called with. Other states
				// return the value that pn_SavePureceipt wrote to @maxBillId.
				if(billState==3)return pureceipt.PureceiptID;
				return parameter.Value.ToString();
			}
			catch(Exception ex)
			{
				// The rollback runs only once the transaction has begun. A failure during staging
				// is rethrown without one.
				if(hasTransaction)transaction.Rollback();
				throw ex;
			}
			finally
			{
				dataAccess.Close();
				dataAccess.ManualConnection=false;
			}
		}

        /// <summary>
        /// 获得纯仓单详细信息
        /// </summary>
        /// <param name="billId">纯仓单号</param>
        /// <returns>纯仓单详细信息</returns>
        public DataSet GetPureceiptForSizeHorizontal(string billId,OrderType orderType)
        {
            DataAccess da = new DataAccess();
            //定义参数
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = da.AddParameter("@billId", DataAccess.DataType.String);
            parameters[0].Value = billId;

            parameters[1] = da.AddParameter("@orderType", DataAccess.DataType.String);
            // OrderType.NONE is sent as DBNull, and any other value is sent as its enum name.
            if (orderType != OrderType.NONE)
                parameters[1].Value = orderType.ToString();
            else
                parameters[1].Value = DBNull.Value;
            //定义存贮过程
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetPureceiptForSizeHorizontal";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = parameters;

            // The customer-account table is built first. The procedure's five result sets are then
            // renamed by position, so they must arrive in the order Pureceipt, PureceiptGoods,
            // PureceiptDetail, SizeClass, Goods.
            DataTable custAccount = GetCustomerAccount(billId);
            DataSet ds = da.ExecuteQueryDataSet(cmd);
            ds.Tables[0].TableName = "Pureceipt";
            ds.Tables[1].TableName = "PureceiptGoods";
            ds.Tables[2].TableName = "PureceiptDetail";
            ds.Tables[3].TableName = "SizeClass";
            ds.Tables[4].TableName = "Goods";
            // A copy of the account table is added as the sixth table and then renamed
            // CustAccount.
            ds.Tables.Add(custAccount.Copy());

            ds.Tables[5].TableName = "CustAccount";
            // Relations.Add with two columns creates constraints by default. Each parent column
            // gets a unique constraint, and every child value must match a parent row, so
            // duplicate parent keys or orphaned child rows make these calls throw.
            ds.Relations.Add("Pureceipt_PureceiptDetail",
                ds.Tables["Pureceipt"].Columns["PureceiptId"], ds.Tables["PureceiptDetail"].Columns["PureceiptId"]);
            ds.Relations.Add("Pureceipt_PureceiptGoods",
                ds.Tables["Pureceipt"].Columns["PureceiptId"], ds.Tables["PureceiptGoods"].Columns["PureceiptId"]);
            // The lookups for PuReceiptGoods and PuReceiptDetail find the tables named
            // PureceiptGoods and PureceiptDetail, because DataSet name lookup falls back to a
            // case-insensitive match. Goods are linked to details through PuReceiptSSGoodsID when
            // the goods table has that column, and through PuReceiptGoodsID otherwise.
            if (ds.Tables["PuReceiptGoods"].Columns.Contains("PuReceiptSSGoodsID"))
                ds.Relations.Add("PuReceiptGoods_PuReceiptDetail",
                ds.Tables["PuReceiptGoods"].Columns["PuReceiptSSGoodsID"], ds.Tables["PuReceiptDetail"].Columns["PuReceiptSSGoodsID"]);
            else
                ds.Relations.Add("PuReceiptGoods_PuReceiptDetail",
                ds.Tables["PuReceiptGoods"].Columns["PuReceiptGoodsID"], ds.Tables["PuReceiptDetail"].Columns["PuReceiptGoodsID"]);
            ds.Relations.Add("Goods_PureceiptGoods",
                ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["PureceiptGoods"].Columns["Goods_No"]);
            ds.Relations.Add("Goods_PureceiptDetail",
                ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["PureceiptDetail"].Columns["Goods_No"]);
            // Both versions of the table built by GetCustomerAccount name the key column
            // PuReceiptID. The same case-insensitive column lookup lets it stand for PureceiptId
            // here.
            ds.Relations.Add("Pureceipt_CustAccount",
                 ds.Tables["Pureceipt"].Columns["PureceiptId"], ds.Tables["CustAccount"].Columns["PureceiptId"]);
            ds.Relations.Add("SizeClass_Goods",
                ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["Goods"].Columns["size_class"]);
            ds.Relations.Add("SizeClass_PureceiptGoods",
                ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["PureceiptGoods"].Columns["size_class"]);
            ds.Relations.Add("SizeClass_PureceiptDetail",
                ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["PureceiptDetail"].Columns["size_class"]);
            return ds;
        }

        /// <summary>
        /// 获得纯仓单详细信息
        /// </summary>
        /// <param name="billId">纯仓单号</param>
        /// <returns>纯仓单详细信息</returns>
        public DataSet GetPureceiptForSizeHorizontal2(string billId, string userId, OrderType orderType)
        {
            // This has the same shape as GetPureceiptForSizeHorizontal, except that it passes a
            // user id, adds no CustAccount table and always links goods to details through
            // PureceiptGoodsId.
            DataAccess da = new DataAccess();
            //定义参数
            IDataParameter[] parameters = new IDataParameter[3];
            parameters[0] = da.AddParameter("@billId", DataAccess.DataType.String);
            parameters[0].Value = billId;

            parameters[1] = da.AddParameter("@userId", DataAccess.DataType.String);
            parameters[1].Value = userId;

            parameters[2] = da.AddParameter("@orderType", DataAccess.DataType.String);
            if (orderType != OrderType.NONE)
                parameters[2].Value = orderType.ToString();
            else
                parameters[2].Value = DBNull.Value;
            //定义存贮过程
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetPureceiptForSizeHorizontal2";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = parameters;

            DataSet ds = da.ExecuteQueryDataSet(cmd);
            ds.Tables[0].TableName = "Pureceipt";
            ds.Tables[1].TableName = "PureceiptGoods";
            ds.Tables[2].TableName = "PureceiptDetail";
            ds.Tables[3].TableName = "SizeClass";
            ds.Tables[4].TableName = "Goods";

            ds.Relations.Add("Pureceipt_PureceiptDetail",
                ds.Tables["Pureceipt"].Columns["PureceiptId"], ds.Tables["PureceiptDetail"].Columns["PureceiptId"]);
            ds.Relations.Add("Pureceipt_PureceiptGoods",
                ds.Tables["Pureceipt"].Columns["PureceiptId"], ds.Tables["PureceiptGoods"].Columns["PureceiptId"]);
            ds.Relations.Add("PureceiptGoods_PureceiptDetail",
                ds.Tables["PureceiptGoods"].Columns["PureceiptGoodsId"], ds.Tables["PureceiptDetail"].Columns["PureceiptGoodsId"]);
            ds.Relations.Add("Goods_PureceiptGoods",
                ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["PureceiptGoods"].Columns["Goods_No"]);
            ds.Relations.Add("Goods_PureceiptDetail",
                ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["PureceiptDetail"].Columns["Goods_No"]);
            ds.Relations.Add("SizeClass_Goods",
                ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["Goods"].Columns["size_class"]);
            ds.Relations.Add("SizeClass_PureceiptGoods",
                ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["PureceiptGoods"].Columns["size_class"]);
            ds.Relations.Add("SizeClass_PureceiptDetail",
                ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["PureceiptDetail"].Columns["size_class"]);
            return ds;
        }

        /// <summary>
        /// Builds the single-row CustAccount table used for printing: a real account summary for
        /// type 3 bills when the option is on, otherwise a zeroed placeholder.
        /// </summary>
        private DataTable GetCustomerAccount(string billId)
        {
            DataTable custAccount;
            // The real table is built only when option CalcAmountWhenWareShouReturnPrint reads "1"
            // after trimming and the bill's Type is "3". Rows[0] is read without a check, so the
            // bill must exist.
            DataTable puReceiptDt = GetPuReceiptInfo(billId);
            string options = new GenericBusiness().GetOptions("CalcAmountWhenWareShouReturnPrint").Trim();
            if (options == "1" && puReceiptDt.Rows[0]["Type"].ToString() == "3")
            {
                string customerID = puReceiptDt.Rows[0]["Customer_ID"].ToString();
                DateTime dateEnd = Convert.ToDateTime(puReceiptDt.Rows[0]["Receipt_Date"]);  //单据日
                
                // The period runs from the date returned by GetMaxCustomerHReceivableDate to the
                // bill's receipt date. A MinValue result is replaced by the fixed early date in
                // code, so that the lookup covers the whole history.
                DateTime dateStart = CustomerAccountBusiness.GetMaxCustomerHReceivableDate(customerID);  //客户上次汇款日
                if (dateStart == DateTime.MinValue)
                {
                    dateStart = new DateTime(1900, 1, 1);
                }

                CustomerAccountBusiness custAccountBLL = new CustomerAccountBusiness();
                // Only the first table of the account result is used, and four columns are added
                // to it for the report.
                DataTable custAccountDt = custAccountBLL.GetCustomerAccount(customerID, dateStart.ToShortDateString(), dateEnd.ToShortDateString(), true).Tables[0];
                decimal chargeAmount = GetChargeAmount(customerID, dateStart, dateEnd);
                custAccountDt.Columns.Add("IsPrintCustAccount",typeof(bool));
                custAccountDt.Columns.Add("PuReceiptID",typeof(string));
                custAccountDt.Columns.Add("ChargeAmount", typeof(decimal));
                custAccountDt.Columns.Add("SaveDate", typeof(DateTime));
                // An empty account result gets one zeroed row for the customer, so Rows[0] below
                // always exists.
                if (custAccountDt.Rows.Count == 0)
                {
                    DataRow newRow = custAccountDt.NewRow();
                    newRow["Customer_ID"] = customerID;
                    newRow["UpAmount"] = 0;
                    newRow["CurrentAmount"] = 0;
                    newRow["Payment"] = 0;
                    newRow["SumAmount"] = 0;
                    newRow["YsAmount"] = 0;
                    custAccountDt.Rows.Add(newRow);
                }
                // Only the first row is filled in: the print flag, the bill number that links it
                // to Pureceipt, the charge total, and the period start as SaveDate.
                custAccountDt.Rows[0]["IsPrintCustAccount"] = true;
                custAccountDt.Rows[0]["PuReceiptID"] = billId;
                custAccountDt.Rows[0]["ChargeAmount"] = chargeAmount;
                custAccountDt.Rows[0]["SaveDate"] = dateStart;
                custAccount = custAccountDt;
            }
            else
            {
                DataAccess da = new DataAccess();
                IDataParameter[] parameters = new IDataParameter[1];
                parameters[0] = da.AddParameter("@PuReceiptID", DataAccess.DataType.String);
                parameters[0].Value = billId;
                DataAccess.CommandStruct cmdData = new DataAccess.CommandStruct();
                // The placeholder row is produced by the database: the bill number, zero amounts,
                // the server's current time as SaveDate and IsPrintCustAccount false. This gives
                // the Pureceipt_CustAccount relation a matching child row.
                cmdData.CommandText = "SELECT  @PuReceiptID AS PuReceiptID, '' AS Customer_ID, 0 AS UpAmount, 0 AS CurrentAmount, 0 AS Payment, 0 AS DjAmount, 0 AS SumAmount, 0 AS YsAmount, 0 AS ChargeAmount,GetDate() AS SaveDate, CAST(0 AS BIT) AS IsPrintCustAccount";
                cmdData.CommandType = CommandType.Text;
                cmdData.Parameters = parameters;
                custAccount = da.ExecuteQueryDataTable(cmdData);
            }
            return custAccount;
        }

        /// <summary>
        /// Reads every column of the PuReceipt row that GetCustomerAccount uses for Type,
        /// Customer_ID and Receipt_Date. An unknown number gives an empty table.
        /// </summary>
        private DataTable GetPuReceiptInfo(string puReceiptID)
        {
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@PuReceiptID", DataAccess.DataType.String);
            parameters[0].Value = puReceiptID;

            DataAccess.CommandStruct cmdData = new DataAccess.CommandStruct();
            cmdData.CommandText = "SELECT * FROM PuReceipt WHERE PuReceiptID = @PuReceiptID";
            cmdData.CommandType = CommandType.Text;
            cmdData.Parameters = parameters;

            return da.ExecuteQueryDataTable(cmdData);
        }

        /// <summary>
        /// Returns the total Amount of one customer's rows of the queried type within the period,
        /// or 0 when there are none.
        /// </summary>
        private decimal GetChargeAmount(string customer_ID,DateTime dateBegin, DateTime dateEnd)
        {
            decimal chargeAmount = 0m;
            StringBuilder strSql = new StringBuilder();
            // The start of the period is exclusive and the end inclusive: a row dated on the start
            // day is left out, while one dated on the end day is counted.
            strSql.AppendLine("SELECT SUM(Amount) AS ChargeAmount");
            strSql.AppendLine("FROM vCustomerAccount");
            strSql.AppendLine("WHERE Type = '费用'");
            strSql.AppendLine("AND Customer_ID = @Customer_ID");
            strSql.AppendLine("AND BillDate > @DateBegin AND BillDate <= @DateEnd");

            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parameters2 = new IDataParameter[3];
            parameters2[0] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.String);
            parameters2[0].Value = customer_ID;

            parameters2[1] = dataAccess.AddParameter("@DateBegin", DataAccess.DataType.Date);
            parameters2[1].Value = dateBegin;

            parameters2[2] = dataAccess.AddParameter("@DateEnd", DataAccess.DataType.Date);
            parameters2[2].Value = dateEnd;

            DataAccess.CommandStruct cmdData2 = new DataAccess.CommandStruct();
            cmdData2.CommandText = strSql.ToString();
            cmdData2.CommandType = CommandType.Text;
            cmdData2.Parameters = parameters2;

            object result = dataAccess.ExecuteScalar(cmdData2);
            // SUM over no rows yields NULL, which arrives as DBNull, so the method returns 0 in
            // that case.
            if (result != null && result != DBNull.Value)
            {
                chargeAmount = decimal.Parse(result.ToString());
            }
            return chargeAmount;
        }
    }
}
