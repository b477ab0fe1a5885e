/*
 * Reads and writes user permission data in the [Right] table, its child tables RightAdd,
 * RightCust, RightWare and RightBrand, and password history. Every method builds its own
 * DataAccess, fills an IDataParameter array and a CommandStruct with a stored procedure name or
 * inline SQL, and runs it. Results are either copied row by row into User or RightAdd objects, or
 * returned as DataSets whose tables are renamed by position. Three RightAdd list methods drop rows
 * whose SoftExplain text, after GenericBusiness.Encrypt, lacks a product code. SaveRight queues
 * all its deletes and inserts and runs them together through ExecuteTran, while VerifyUser,
 * ModifyPwd and VerifyPasswordHistory pass passwords through GenericBusiness.EncryptEx first.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;
using LorsaTix.Base;
using Dorvitec.DB;
using Io = Dorvitec.Io;

namespace LorsaTix
{
	/// <summary>
	/// 权限.
	/// </summary>
	public class UserBusiness
	{
        /// <summary>
        /// Looks up one user through pn_GetUser and maps only the first returned row into a User
        /// carrying id, name and description. It returns null when the procedure yields no rows.
        /// GetUserList(string) calls the same procedure and maps many more columns, so the two
        /// readers differ only in how much of the row they keep.
        /// </summary>
        public User GetUser(string userId)
        {
            DataAccess dao = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = dao.AddParameter("@userId", DataAccess.DataType.String);
            parameters[0].Value = userId;
            DataAccess.CommandStruct cmdstru;
            // pn_GetUser is called with the single @userId String parameter.
            cmdstru.CommandText = "pn_GetUser";
            cmdstru.CommandType = CommandType.StoredProcedure;
            cmdstru.Parameters = parameters;
            // The DB log line is written before the query runs, so it appears even when the call
            // then throws; the success line near the end is written only after the method has
            // finished its work.
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetUser(@userId:" + userId + ")。");
            DataTable dtUser = dao.ExecuteQueryDataTable(cmdstru);

            User objUser = null;
            // Only row 0 is read; any further rows the procedure returns are ignored.
            if (dtUser.Rows.Count > 0)
            {
                objUser = new User();
                // DataRow values go through ToString, so a DBNull column yields an empty string
                // rather than null.
                objUser.UserId = dtUser.Rows[0]["userNo"].ToString();
                objUser.UserName = dtUser.Rows[0]["userName"].ToString();
                objUser.Description = dtUser.Rows[0]["description"].ToString();
            }

            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "成功执行GetUser(userId:" + userId + ")。");
            return objUser;
        }

        /// <summary>
        /// Same procedure as GetUser, but every returned row becomes a full User with permission
        /// flags, rebate and mobile fields. It returns null, not an empty array, when there are no
        /// rows, so callers must test for null before using Length.
        /// </summary>
        public User[] GetUserList(string userId)
        {
            User[] objUsers = null;

            DataAccess dao = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = dao.AddParameter("@userId", DataAccess.DataType.String);
            parameters[0].Value = userId;
            DataAccess.CommandStruct cmdstru;
            cmdstru.CommandText = "pn_GetUser";
            cmdstru.CommandType = CommandType.StoredProcedure;
            cmdstru.Parameters = parameters;
            if (Io.GlobalResource.IoLogDB)
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetUser(@userId:" + userId + ")。");
            DataTable dtUser = dao.ExecuteQueryDataTable(cmdstru);

            if (dtUser.Rows.Count > 0)
            {
                // The array is sized to the row count once, so row i of the table always lands at
                // index i of the result.
                objUsers = new User[dtUser.Rows.Count];
                for (int i = 0; i < dtUser.Rows.Count; i++)
                {
                    objUsers[i] = new User();
                    objUsers[i].UserId = dtUser.Rows[i]["userNo"].ToString();
                    objUsers[i].UserName = dtUser.Rows[i]["userName"].ToString();
                    // Description goes through Common.ToString here, while userName and userNo use
                    // plain ToString.
                    objUsers[i].Description = Common.ToString(dtUser.Rows[i]["description"]);

                    // Password is copied as the table holds it; no decryption is applied on the
                    // way out.
                    objUsers[i].Password = dtUser.Rows[i]["Password"].ToString();
                    objUsers[i].WarehouseID = dtUser.Rows[i]["WarehouseID"].ToString();
                    objUsers[i].CustomerID = dtUser.Rows[i]["CustomerID"].ToString();
                    objUsers[i].ZoneID = dtUser.Rows[i]["ZoneID"].ToString();
                    objUsers[i].SuperPower = Common.ToBool(dtUser.Rows[i]["SuperPower"].ToString());
                    objUsers[i].TranSet = Common.ToBool(dtUser.Rows[i]["TranSet"].ToString());
                    objUsers[i].Discount = Common.ToBool(dtUser.Rows[i]["Discount"].ToString());
                    objUsers[i].UnPosted = Common.ToBool(dtUser.Rows[i]["UnPosted"].ToString());
                    objUsers[i].OverCredit = Common.ToBool(dtUser.Rows[i]["OverCredit"].ToString());
                    objUsers[i].ModiOrdersPrice = Common.ToBool(dtUser.Rows[i]["ModiOrdersPrice"].ToString());
                    objUsers[i].Rebate = Common.ToDouble(dtUser.Rows[i]["Rebate"].ToString());

                    //手机号信息
                    objUsers[i].MobileTel = dtUser.Rows[i]["MobileTel"].ToString();
                    // The mobile fields are read with plain ToString, so a DBNull value becomes an
                    // empty string.
                    objUsers[i].MobileTelType = dtUser.Rows[i]["MobileTelType"].ToString();
                }
            }

            // The success line is logged only after every row has been mapped.
            if (Io.GlobalResource.IoLogBusinessMethod)
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "成功执行GetUserList(userId:" + userId + ")。");
            return objUsers;
        }

        /// <summary>
        /// Passes both an id and a name to pn_GetUserEx; the row mapping below is identical to
        /// GetUserList(string), so a column added to one mapping has to be added to the other by
        /// hand. It also returns null when no rows come back.
        /// </summary>
        public User[] GetUserList(string userId, string userNa)
        {
            User[] objUsers = null;

            DataAccess dao = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = dao.AddParameter("@userId", DataAccess.DataType.String);
            parameters[0].Value = userId;
            parameters[1] = dao.AddParameter("@userNa", DataAccess.DataType.String);
            parameters[1].Value = userNa;
            DataAccess.CommandStruct cmdstru;
            // pn_GetUserEx receives @userId and @userNa, both as String parameters.
            cmdstru.CommandText = "pn_GetUserEx";
            cmdstru.CommandType = CommandType.StoredProcedure;
            cmdstru.Parameters = parameters;
            if (Io.GlobalResource.IoLogDB)
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetUserEx(@userId:" + userId + ",@userNa:" + userNa + ")。");
            DataTable dtUser = dao.ExecuteQueryDataTable(cmdstru);

            if (dtUser.Rows.Count > 0)
            {
                objUsers = new User[dtUser.Rows.Count];
                for (int i = 0; i < dtUser.Rows.Count; i++)
                {
                    objUsers[i] = new User();
                    objUsers[i].UserId = dtUser.Rows[i]["userNo"].ToString();
                    objUsers[i].UserName = dtUser.Rows[i]["userName"].ToString();
                    objUsers[i].Description = Common.ToString(dtUser.Rows[i]["description"]);

                    objUsers[i].Password = dtUser.Rows[i]["Password"].ToString();
                    objUsers[i].WarehouseID = dtUser.Rows[i]["WarehouseID"].ToString();
                    objUsers[i].CustomerID = dtUser.Rows[i]["CustomerID"].ToString();
                    objUsers[i].ZoneID = dtUser.Rows[i]["ZoneID"].ToString();
                    objUsers[i].SuperPower = Common.ToBool(dtUser.Rows[i]["SuperPower"].ToString());
                    objUsers[i].TranSet = Common.ToBool(dtUser.Rows[i]["TranSet"].ToString());
                    objUsers[i].Discount = Common.ToBool(dtUser.Rows[i]["Discount"].ToString());
                    objUsers[i].UnPosted = Common.ToBool(dtUser.Rows[i]["UnPosted"].ToString());
                    objUsers[i].OverCredit = Common.ToBool(dtUser.Rows[i]["OverCredit"].ToString());
                    objUsers[i].ModiOrdersPrice = Common.ToBool(dtUser.Rows[i]["ModiOrdersPrice"].ToString());
                    objUsers[i].Rebate = Common.ToDouble(dtUser.Rows[i]["Rebate"].ToString());

                    //手机号信息
                    objUsers[i].MobileTel = dtUser.Rows[i]["MobileTel"].ToString();
                    objUsers[i].MobileTelType = dtUser.Rows[i]["MobileTelType"].ToString();
                }
            }

            if (Io.GlobalResource.IoLogBusinessMethod)
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "成功执行GetUserList(userId:" + userId + ",@userNa:" + userNa + ")。");
            return objUsers;
        }

        /// <summary>
        /// Checks a login by sending the user id and the encrypted password to pn_VerifyUser and
        /// treating a scalar of 1 or more as success. The comparison itself happens in the
        /// procedure; nothing is compared in memory, and nothing is logged.
        /// </summary>
        public Boolean VerifyUser(String userId, String password)
        {
            DataAccess dao = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = dao.AddParameter("@userId", DataAccess.DataType.String);
            parameters[0].Value = userId;
            parameters[1] = dao.AddParameter("@password", DataAccess.DataType.String);
            // The password is encrypted with EncryptEx under the same key string used in ModifyPwd
            // and VerifyPasswordHistory, so the value sent here is in the same form as the values
            // those methods send.
            parameters[1].Value = GenericBusiness.EncryptEx(password, "ENCRYPTION_KEY_PLACEHOLDER");
            DataAccess.CommandStruct cmdstru;
            cmdstru.CommandText = "pn_VerifyUser";
            cmdstru.CommandType = CommandType.StoredProcedure;
            cmdstru.Parameters = parameters;

            // The scalar is unboxed directly to int, so the procedure must return an int; a null
            // result or another numeric type would make this cast throw.
            int s = (int)dao.ExecuteScalar(cmdstru);
            if (s < 1) return false;
            return true;
        }

        /// <summary>
        /// Changes a password with one text batch whose UPDATE only touches the [Right] row where
        /// both UserNo and the current encrypted password match. The method returns true whenever
        /// the batch runs without an exception; the affected-row count from ExecuteNonQuery is not
        /// read, so the return value does not say whether a row changed.
        /// </summary>
        public Boolean ModifyPwd(User objUser)
        {
            DataAccess dao = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[3];
            parameters[0] = dao.AddParameter("@UserID", DataAccess.DataType.String);
            parameters[0].Value = objUser.UserId;
            parameters[1] = dao.AddParameter("@OldPassword", DataAccess.DataType.String);
            // The old password comes from objUser.Password and the new one from objUser.UserName;
            // both are encrypted with EncryptEx before being bound.
            parameters[1].Value = GenericBusiness.EncryptEx(objUser.Password, "ENCRYPTION_KEY_PLACEHOLDER");
            parameters[2] = dao.AddParameter("@NewPassword", DataAccess.DataType.String);
            parameters[2].Value = GenericBusiness.EncryptEx(objUser.UserName, "ENCRYPTION_KEY_PLACEHOLDER");
            DataAccess.CommandStruct cmdstru;
            // [Right] is bracketed because RIGHT is a reserved word in T-SQL; the trailing
            // semicolon lets the history statements be appended to the same batch.
            cmdstru.CommandText = "Update [Right] Set [Password]=@NewPassword  Where UserNo=@UserID And [Password]=@OldPassword;";

            GenericBusiness bll = new GenericBusiness();
            // The history statements are appended only when a PasswordHistory user table exists,
            // so databases without it still get the plain update.
            if (bll.IsExistObject("PasswordHistory", "IsUserTable"))
            {
                // Keeps history short: if the user already has two or more rows, every row except
                // those carrying the user's latest BuildDate is deleted, then the new value is
                // inserted. Example: rows dated D1<D2<D3 leave only D3, and the insert brings the
                // count to two. With a single row nothing is deleted and the insert again makes
                // two. Rows that share the maximum BuildDate all survive the delete.
                cmdstru.CommandText += @" IF Exists(SELECT UserNo FROM PasswordHistory 
                    Where UserNo=@UserID GROUP BY UserNo HAVING COUNT(*)>=2)
                    DELETE FROM PasswordHistory
                    WHERE BuildDate NOT IN (SELECT MAX(BuildDate) FROM PasswordHistory
                    Where UserNo=@UserID) AND UserNo=@UserID;
                    INSERT INTO PasswordHistory(UserNo,Password,BuildDate)
                    VALUES(@UserID,@NewPassword,GETDATE())";
            }
            // CommandType.Text is set after the optional append; the whole string runs as one
            // batch, and all statements in it share the same three parameters.
            cmdstru.CommandType = CommandType.Text;
            cmdstru.Parameters = parameters;
            dao.ExecuteNonQuery(cmdstru);

            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "成功执行ModifyPwd(objUser:Object)。");
            return true;
        }

        //取功能权限列表
        public RightAdd[] GetRightAddListEx(string userId, Version version)
        {
            // Maps the requested Version to the code searched for in each row's SoftExplain text:
            // POS searches for "POS" and Warehouse for "D05". Any other value returns null before
            // the database is queried at all.
            string versionModule = "";
            switch (version)
            {
                case Version.POS:
                    versionModule = "POS";
                    break;
                case Version.Warehouse:
                    versionModule = "D05";
                    break;
                default:
                    return null;
            }
            //取功能权限列表
            RightAdd[] objRightAdds = null;
            // Runs the same procedure and parameter as GetRightAddList; this overload differs in
            // which code the filter looks for, in logging no success line, and in how an empty
            // table is reported.
            DataAccess dao = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = dao.AddParameter("@userId", DataAccess.DataType.String);
            parameters[0].Value = userId;
            DataAccess.CommandStruct cmdstru;
            cmdstru.CommandText = "pn_GetRightAddList";
            cmdstru.CommandType = CommandType.StoredProcedure;
            cmdstru.Parameters = parameters;
            if (Io.GlobalResource.IoLogDB)
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetRightAddList(@userId:" + userId + ")。");
            DataTable dtRightAdd = dao.ExecuteQueryDataTable(cmdstru);

            // No rows gives null, while rows that all fail the filter give an empty array, so
            // callers see two different empty results.
            if (dtRightAdd.Rows.Count < 1)
                return objRightAdds;

            // arrayLength counts the rows skipped so far; kept rows are written to i -
            // arrayLength, which packs them at the front of the array with no gaps.
            int arrayLength = 0;
            objRightAdds = new RightAdd[dtRightAdd.Rows.Count];
            for (int i = 0; i < dtRightAdd.Rows.Count; i++)
            {
                //过滤其他产品权限
                string softExplain = Common.ToString(dtRightAdd.Rows[i]["SoftExplain"]);
                // The column value is passed through GenericBusiness.Encrypt with the fixed key
                // string, and that transformed text is what gets searched; the raw column value is
                // never searched.
                softExplain = GenericBusiness.Encrypt(softExplain, "ENCRYPTION_KEY_PLACEHOLDER");
                // Only the text after the first '***' marker is searched, and only when the marker
                // sits past position 0. With the marker at position 0, or with no marker, the
                // whole string is searched. Example: "ab***POS" becomes "POS".
                if (softExplain.IndexOf("***") > 0)
                {
                    softExplain = softExplain.Substring(softExplain.IndexOf("***") + 3);
                }
                if (softExplain.IndexOf(versionModule) == -1)
                {
                    // Each skipped row shrinks the array by one. Resize keeps the leading
                    // elements, and every element written so far lies below the new length.
                    // Example: for three rows where the middle one lacks the code, row 0 goes to
                    // index 0, row 1 shrinks the array to length 2 and sets arrayLength to 1, and
                    // row 2 goes to index 1.
                    Array.Resize<RightAdd>(ref objRightAdds, objRightAdds.Length - 1); ;
                    arrayLength++;
                    continue;
                }

                // With k skips before row i the array length is N - k, and i - k is always below
                // that, so this write stays in range for every row.
                objRightAdds[i - arrayLength] = new RightAdd();
                objRightAdds[i - arrayLength].UserNo = dtRightAdd.Rows[i]["UserNo"].ToString();
                objRightAdds[i - arrayLength].ModuleID = dtRightAdd.Rows[i]["ModuleID"].ToString();
                objRightAdds[i - arrayLength].AddNew = Common.ToBool(dtRightAdd.Rows[i]["AddNew"].ToString());
                objRightAdds[i - arrayLength].Modify = Common.ToBool(dtRightAdd.Rows[i]["Modify"].ToString());
                objRightAdds[i - arrayLength].DeleteRec = Common.ToBool(dtRightAdd.Rows[i]["DeleteRec"].ToString());
                objRightAdds[i - arrayLength].ReadRec = Common.ToBool(dtRightAdd.Rows[i]["ReadRec"].ToString());
                objRightAdds[i - arrayLength].Post = Common.ToBool(dtRightAdd.Rows[i]["Post"].ToString());
                objRightAdds[i - arrayLength].AddIn = Common.ToBool(dtRightAdd.Rows[i]["AddIn"].ToString());

                // ID, ParentID and Depth are parsed from their string form by Common.ToInt.
                objRightAdds[i - arrayLength].ID = Common.ToInt(dtRightAdd.Rows[i]["ID"].ToString());
                objRightAdds[i - arrayLength].ParentID = Common.ToInt(dtRightAdd.Rows[i]["ParentID"].ToString());
                objRightAdds[i - arrayLength].Depth = Common.ToInt(dtRightAdd.Rows[i]["Depth"].ToString());
                objRightAdds[i - arrayLength].ModuleName = dtRightAdd.Rows[i]["ModuleName"].ToString();
            }
            return objRightAdds;
        }
        /// <summary>
        /// 获取功能权限列表.
        /// </summary>
        /// <param name="userId">平台ID.</param>
        /// <returns>功能对象列表.</returns>
        public RightAdd[] GetRightAddList(string userId)
		{
			// Stays null when the procedure returns no rows; otherwise the array is built and
			// compacted exactly as in GetRightAddListEx(string, Version), with the searched code
			// fixed to "POS".
			RightAdd[] objRightAdds=null;

			DataAccess dao=new DataAccess();
			IDataParameter[] parameters=new IDataParameter[1];
            parameters[0] = dao.AddParameter("@userId", DataAccess.DataType.String);
			parameters[0].Value=userId;
			DataAccess.CommandStruct cmdstru;
			cmdstru.CommandText="pn_GetRightAddList";
			cmdstru.CommandType=CommandType.StoredProcedure;
			cmdstru.Parameters=parameters;
			if(Io.GlobalResource.IoLogDB)
				Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile,this.ToString(),"执行存储过程pn_GetRightAddList(@userId:"+userId+")。");
			DataTable dtRightAdd=dao.ExecuteQueryDataTable(cmdstru);

			if(dtRightAdd.Rows.Count>0)
			{
                // arrayLength again counts skipped rows, so index i - arrayLength stays packed and
                // in range.
                int arrayLength = 0;
                objRightAdds=new RightAdd[dtRightAdd.Rows.Count];
			    for(int i=0; i<dtRightAdd.Rows.Count; i++)
			    {
                    //过滤其他产品权限
                    string softExplain = Common.ToString(dtRightAdd.Rows[i]["SoftExplain"]);
                    // This uses the same Encrypt transform and '***' stripping as the Version
                    // overload; any change to how SoftExplain is read has to be repeated in all
                    // three filtering methods.
                    softExplain = GenericBusiness.Encrypt(softExplain, "ENCRYPTION_KEY_PLACEHOLDER");
                    if (softExplain.IndexOf("***") > 0)
                    {
                        softExplain = softExplain.Substring(softExplain.IndexOf("***") + 3);
                    }
                    if (softExplain.IndexOf("POS") == -1)
                    {
                        // Shrinks the array for a row whose text does not mention POS; the worked
                        // example in the Version overload applies unchanged.
                        Array.Resize<RightAdd>(ref objRightAdds, objRightAdds.Length - 1); ;
                        arrayLength++;
                        continue;
                    }

                    objRightAdds[i - arrayLength] = new RightAdd();
                    objRightAdds[i - arrayLength].UserNo=dtRightAdd.Rows[i]["UserNo"].ToString();
                    objRightAdds[i - arrayLength].ModuleID=dtRightAdd.Rows[i]["ModuleID"].ToString();
                    objRightAdds[i - arrayLength].AddNew=Common.ToBool(dtRightAdd.Rows[i]["AddNew"].ToString());
                    objRightAdds[i - arrayLength].Modify=Common.ToBool(dtRightAdd.Rows[i]["Modify"].ToString());
                    objRightAdds[i - arrayLength].DeleteRec=Common.ToBool(dtRightAdd.Rows[i]["DeleteRec"].ToString());
                    objRightAdds[i - arrayLength].ReadRec=Common.ToBool(dtRightAdd.Rows[i]["ReadRec"].ToString());
                    objRightAdds[i - arrayLength].Post=Common.ToBool(dtRightAdd.Rows[i]["Post"].ToString());
                    objRightAdds[i - arrayLength].AddIn=Common.ToBool(dtRightAdd.Rows[i]["AddIn"].ToString());

                    objRightAdds[i - arrayLength].ID = Common.ToInt(dtRightAdd.Rows[i]["ID"].ToString());
                    objRightAdds[i - arrayLength].ParentID = Common.ToInt(dtRightAdd.Rows[i]["ParentID"].ToString());
                    objRightAdds[i - arrayLength].Depth = Common.ToInt(dtRightAdd.Rows[i]["Depth"].ToString());
                    objRightAdds[i - arrayLength].ModuleName = dtRightAdd.Rows[i]["ModuleName"].ToString();
                }
            }

			// The success line is logged only when the query and loop complete.
			if(Io.GlobalResource.IoLogBusinessMethod)
				Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile,this.ToString(),"成功执行GetRightAddList(userId:"+userId+")。");
			return objRightAdds;
        }
        /// <summary>
        /// 获取功能权限列表.
        /// </summary>
        /// <param name="userId">平台ID.</param>
        /// <returns>功能对象列表.</returns>
        public string[] GetRightAddListEx(string userId)
        {
            // Returns only module ids as strings, read from pn_GetRightAddListEx rather than
            // pn_GetRightAddList, filtered on POS by the same SoftExplain rules. It writes no log
            // lines.
            string[] objRightAdds = null;

            DataAccess dao = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = dao.AddParameter("@userId", DataAccess.DataType.String);
            parameters[0].Value = userId;
            DataAccess.CommandStruct cmdstru;
            cmdstru.CommandText = "pn_GetRightAddListEx";
            cmdstru.CommandType = CommandType.StoredProcedure;
            cmdstru.Parameters = parameters;
            DataTable dtRightAdd = dao.ExecuteQueryDataTable(cmdstru);

            // No rows gives null; rows that all fail the POS test give an empty array.
            if (dtRightAdd.Rows.Count < 1)
                return objRightAdds;

            // The array is sized to the row count and shrunk once per skipped row, so its final
            // length equals the number of rows whose text mentions POS.
            objRightAdds = new string[dtRightAdd.Rows.Count];
            int arrayLength = 0;
            for (int i = 0; i < dtRightAdd.Rows.Count; i++)
            {
                //过滤其他产品权限
                string softExplain = Common.ToString(dtRightAdd.Rows[i]["SoftExplain"]);
                softExplain = GenericBusiness.Encrypt(softExplain, "ENCRYPTION_KEY_PLACEHOLDER");

                if (softExplain.IndexOf("***") > 0)
                {
                    softExplain = softExplain.Substring(softExplain.IndexOf("***") + 3);
                }

                if (softExplain.IndexOf("POS") == -1)
                {
                    Array.Resize<string>(ref objRightAdds, objRightAdds.Length - 1); ;
                    arrayLength++;
                    continue;
                }

                // Only ModuleID is kept; all permission flags in the row are dropped.
                objRightAdds[i - arrayLength] = dtRightAdd.Rows[i]["ModuleID"].ToString();
            }
            return objRightAdds;
        }

        /// <summary>
        /// 获取对象权限对象.
        /// </summary>
        /// <param name="userId">平台ID.</param>
        /// <param name="moduleID">模块ID.</param>
        /// <returns>权限对象.</returns>
        public RightAdd GetRightAdd(string userId, string moduleID)
		{
			// Calls pn_GetRightAddList with an extra @moduleID parameter and maps only the first
			// row. No SoftExplain filter is applied here, so the row is returned whatever product
			// text it carries. It returns null when no row comes back.
			RightAdd objRightAdd=null;

			DataAccess dao=new DataAccess();
			IDataParameter[] parameters=new IDataParameter[2];
            parameters[0] = dao.AddParameter("@userId", DataAccess.DataType.String);
			parameters[0].Value=userId;
            parameters[1] = dao.AddParameter("@moduleID", DataAccess.DataType.String);
			parameters[1].Value=moduleID;
			DataAccess.CommandStruct cmdstru;
			cmdstru.CommandText="pn_GetRightAddList";
			cmdstru.CommandType=CommandType.StoredProcedure;
			cmdstru.Parameters=parameters;
			if(Io.GlobalResource.IoLogDB)
				Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile,this.ToString(),"执行存储过程pn_GetRightAddList(@userId:"+userId+",@moduleID:"+moduleID+")。");
			DataTable dtRightAdd=dao.ExecuteQueryDataTable(cmdstru);

			if(dtRightAdd.Rows.Count>0)
			{
				// Only row 0 is read; further rows from the procedure are ignored.
				objRightAdd=new RightAdd();
				objRightAdd.UserNo=dtRightAdd.Rows[0]["UserNo"].ToString();
				objRightAdd.ModuleID=dtRightAdd.Rows[0]["ModuleID"].ToString();
				objRightAdd.AddNew=Common.ToBool(dtRightAdd.Rows[0]["AddNew"].ToString());
				objRightAdd.Modify=Common.ToBool(dtRightAdd.Rows[0]["Modify"].ToString());
				objRightAdd.DeleteRec=Common.ToBool(dtRightAdd.Rows[0]["DeleteRec"].ToString());
				objRightAdd.ReadRec=Common.ToBool(dtRightAdd.Rows[0]["ReadRec"].ToString());
				objRightAdd.Post=Common.ToBool(dtRightAdd.Rows[0]["Post"].ToString());
				objRightAdd.AddIn=Common.ToBool(dtRightAdd.Rows[0]["AddIn"].ToString());

                objRightAdd.ID = Common.ToInt(dtRightAdd.Rows[0]["ID"].ToString());
                objRightAdd.ParentID = Common.ToInt(dtRightAdd.Rows[0]["ParentID"].ToString());
                objRightAdd.Depth = Common.ToInt(dtRightAdd.Rows[0]["Depth"].ToString());
                objRightAdd.ModuleName = dtRightAdd.Rows[0]["ModuleName"].ToString();
            }

			// Logged only after the mapping finishes, with both ids in the message.
			if(Io.GlobalResource.IoLogBusinessMethod)
				Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile,this.ToString(),"成功执行GetRightAdd(userId:"+userId+",@moduleID:"+moduleID+")。");
			return objRightAdd;
        }
        /// <summary>
        /// 获取对象权限对象.
        /// </summary>
        /// <param name="userId">平台ID.</param>
        /// <param name="moduleID">模块ID.</param>
        /// <returns>权限对象.</returns>
        public string GetRightAddEx(string userId, string moduleID)
        {
            // Uses the same procedure and parameters as GetRightAdd, but returns the RightString
            // column of the first row as text. It writes no log lines.
            DataAccess dao = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = dao.AddParameter("@userId", DataAccess.DataType.String);
            parameters[0].Value = userId;
            parameters[1] = dao.AddParameter("@moduleID", DataAccess.DataType.String);
            parameters[1].Value = moduleID;
            DataAccess.CommandStruct cmdstru;
            cmdstru.CommandText = "pn_GetRightAddList";
            cmdstru.CommandType = CommandType.StoredProcedure;
            cmdstru.Parameters = parameters;
            DataTable dtRightAdd = dao.ExecuteQueryDataTable(cmdstru);

            // A null table and an empty table both lead to the null return below.
            if (dtRightAdd != null && dtRightAdd.Rows.Count > 0)
                return dtRightAdd.Rows[0]["RightString"].ToString();

            return null;
        }

        /// <summary>
        /// 保存权限.
        /// </summary>
        /// <param name="user">对象.</param>
        /// <returns>新ID.</returns>
        public string SaveRight(User user, string[] brands, string[] warehouses, string[] customers)
		{
			// billState only records the ObjectState; any state other than Added, Modified or
			// Deleted returns the user id at once with no database work. Later code only tests
			// billState != 3, and the value itself is never bound.
			int billState;
			switch(user.ObjectState)
			{
				case ObjectState.Added: billState=1; break;
				case ObjectState.Modified: billState=2; break;
				case ObjectState.Deleted: billState=3; break;
				default: return user.UserId;
			}

			// Every command is collected in objCommandStruct and run by ExecuteTran at the end, so
			// no statement reaches the database until the whole list is built.
			DataAccess dao=new DataAccess();
			ArrayList objCommandStruct=new ArrayList();
			// CommandStruct is a struct, so each ArrayList.Add stores a boxed copy; reusing
			// cmdstru for the next statement does not alter entries already in the list.
			DataAccess.CommandStruct cmdstru = new DataAccess.CommandStruct();

			// Every save starts by deleting the user's rows from [Right] and the four child
			// tables, whatever the state. An Added or Modified user is then written back from
			// scratch, and a Deleted user is simply left removed.
			cmdstru.CommandText = "DELETE FROM [Right] WHERE UserNo = @UserNo";
            cmdstru.CommandType = CommandType.Text;
            cmdstru.Parameters = CreateStringParameters(dao, "@UserNo", user.UserId);
            objCommandStruct.Add(cmdstru);

			//清除对象权限记录.
			cmdstru.CommandText="DELETE FROM RightAdd WHERE UserNo = @UserNo";
			cmdstru.CommandType=CommandType.Text;
			cmdstru.Parameters = CreateStringParameters(dao, "@UserNo", user.UserId);
			objCommandStruct.Add(cmdstru);
			cmdstru.CommandText="DELETE FROM RightBrand WHERE UserNo = @UserNo";
			cmdstru.CommandType=CommandType.Text;
			cmdstru.Parameters = CreateStringParameters(dao, "@UserNo", user.UserId);
			objCommandStruct.Add(cmdstru);
			cmdstru.CommandText="DELETE FROM RightWare WHERE UserNo = @UserNo";
			cmdstru.CommandType=CommandType.Text;
			cmdstru.Parameters = CreateStringParameters(dao, "@UserNo", user.UserId);
			objCommandStruct.Add(cmdstru);
			cmdstru.CommandText="DELETE FROM RightCust WHERE UserNo = @UserNo";
			cmdstru.CommandType=CommandType.Text;
			cmdstru.Parameters = CreateStringParameters(dao, "@UserNo", user.UserId);
			objCommandStruct.Add(cmdstru);

			// @billState is bound as 1 for both Added and Modified users; because the DELETE on
			// [Right] earlier in the list removes the existing row first, the procedure receives
			// the same value in both cases.
			if(billState!=3)
			{
				IDataParameter[] parameters=new IDataParameter[17];
                parameters[0] = dao.AddParameter("@billState", DataAccess.DataType.Int);
				parameters[0].Value=(int)1;
                parameters[1] = dao.AddParameter("@UserNo", DataAccess.DataType.String);
				parameters[1].Value=user.UserId;
                parameters[2] = dao.AddParameter("@UserName", DataAccess.DataType.String);
				parameters[2].Value=user.UserName;
                parameters[3] = dao.AddParameter("@Description", DataAccess.DataType.String);
				parameters[3].Value=user.Description;
                parameters[4] = dao.AddParameter("@Password", DataAccess.DataType.String);
				// Password is bound exactly as it is held on the User object; no EncryptEx call is
				// made here.
				parameters[4].Value=user.Password;
                parameters[5] = dao.AddParameter("@WarehouseID", DataAccess.DataType.String);
				parameters[5].Value=user.WarehouseID;
                parameters[6] = dao.AddParameter("@CustomerID", DataAccess.DataType.String);
				parameters[6].Value=user.CustomerID;
                parameters[7] = dao.AddParameter("@ZoneID", DataAccess.DataType.String);
				parameters[7].Value=user.ZoneID;
                parameters[8] = dao.AddParameter("@SuperPower", DataAccess.DataType.Int);
				// Each boolean flag is sent as the int 1 or 0.
				parameters[8].Value=user.SuperPower?1:0;
                parameters[9] = dao.AddParameter("@TranSet", DataAccess.DataType.Int);
				parameters[9].Value=user.TranSet?1:0;
                parameters[10] = dao.AddParameter("@Discount", DataAccess.DataType.Int);
				parameters[10].Value=user.Discount?1:0;
                parameters[11] = dao.AddParameter("@UnPosted", DataAccess.DataType.Int);
				parameters[11].Value=user.UnPosted?1:0;
                parameters[12] = dao.AddParameter("@OverCredit", DataAccess.DataType.Int);
				parameters[12].Value=user.OverCredit?1:0;
                parameters[13] = dao.AddParameter("@ModiOrdersPrice", DataAccess.DataType.Int);
				parameters[13].Value=user.ModiOrdersPrice?1:0;
                parameters[14] = dao.AddParameter("@Rebate", DataAccess.DataType.Decimal);
				parameters[14].Value=user.Rebate;
                
                //手机号信息
                parameters[15] = dao.AddParameter("@MobileTel", DataAccess.DataType.String);
                parameters[15].Value = user.MobileTel;
                parameters[16] = dao.AddParameter("@MobileTelType", DataAccess.DataType.String);
                parameters[16].Value = user.MobileTelType;

                cmdstru.CommandText = "pn_SaveRight";
				cmdstru.Parameters=parameters;
				cmdstru.CommandType=CommandType.StoredProcedure;
				objCommandStruct.Add(cmdstru);
			}

			if(billState!=3)
			{
				// user.RightAdd must be non-null for Added or Modified users, and each entry
				// becomes one pn_SaveRightAdd call. UserNo comes from the entry itself rather than
				// from user.UserId, so an entry carrying another id is saved under that id and is
				// not covered by the deletes above, which filter on user.UserId.
				for(int i=0; i<user.RightAdd.Length; i++)
				{
					IDataParameter[] parameters=new IDataParameter[9];
                    parameters[0] = dao.AddParameter("@billState", DataAccess.DataType.Int);
					parameters[0].Value=(int)1;
                    parameters[1] = dao.AddParameter("@UserNo", DataAccess.DataType.String);
					parameters[1].Value=user.RightAdd[i].UserNo;
                    parameters[2] = dao.AddParameter("@ModuleID", DataAccess.DataType.String);
					parameters[2].Value=user.RightAdd[i].ModuleID;
                    parameters[3] = dao.AddParameter("@AddNew", DataAccess.DataType.Int);
					parameters[3].Value=user.RightAdd[i].AddNew?1:0;
                    parameters[4] = dao.AddParameter("@Modify", DataAccess.DataType.Int);
					parameters[4].Value=user.RightAdd[i].Modify?1:0;
                    parameters[5] = dao.AddParameter("@DeleteRec", DataAccess.DataType.Int);
					parameters[5].Value=user.RightAdd[i].DeleteRec?1:0;
                    parameters[6] = dao.AddParameter("@ReadRec", DataAccess.DataType.Int);
					parameters[6].Value=user.RightAdd[i].ReadRec?1:0;
                    parameters[7] = dao.AddParameter("@Post", DataAccess.DataType.Int);
					parameters[7].Value=user.RightAdd[i].Post?1:0;
                    parameters[8] = dao.AddParameter("@AddIn", DataAccess.DataType.Int);
					parameters[8].Value=user.RightAdd[i].AddIn?1:0;

					// Text, parameters and type are all reset for each entry before the copy is
					// queued.
					cmdstru.CommandText="pn_SaveRightAdd";
					cmdstru.Parameters=parameters;

                    cmdstru.CommandType = CommandType.StoredProcedure;
					objCommandStruct.Add(cmdstru);
				}
			}

			if(billState!=3)
			{
				// brands, warehouses and customers must be non-null when the user is not being
				// deleted; an empty array simply queues no rows. Each brand becomes one INSERT
				// paired with the user id.
				for(int i=0; i<brands.Length; i++)
				{
                    cmdstru.CommandText = "INSERT INTO RightBrand(UserNo, Brand) VALUES(@UserNo,@Brand)";
				    cmdstru.CommandType = CommandType.Text;
                    // Null elements are stored as empty strings, because CreateStringParameters
                    // replaces null values.
                    cmdstru.Parameters = CreateStringParameters(dao, "@UserNo", user.UserId, "@Brand", brands[i]);
					objCommandStruct.Add(cmdstru);
				}
			}

			if(billState!=3)
			{
				// Each warehouse number becomes one RightWare INSERT for the user.
				for(int i=0; i<warehouses.Length; i++)
				{
					cmdstru.CommandText = "INSERT INTO RightWare(UserNo,Warehouse_No) VALUES(@UserNo,@Warehouse_No)";
					cmdstru.CommandType = CommandType.Text;
					cmdstru.Parameters = CreateStringParameters(dao, "@UserNo", user.UserId, "@Warehouse_No", warehouses[i]);
					objCommandStruct.Add(cmdstru);
				}
			}

			if(billState!=3)
			{
				// Each customer id becomes one RightCust INSERT for the user.
				for(int i=0; i<customers.Length; i++)
				{
					cmdstru.CommandText = "INSERT INTO RightCust(UserNo,Customer_ID) VALUES(@UserNo,@Customer_ID)";
					cmdstru.CommandType = CommandType.Text;
					cmdstru.Parameters = CreateStringParameters(dao, "@UserNo", user.UserId, "@Customer_ID", customers[i]);
					objCommandStruct.Add(cmdstru);
				}
			}
            
            // Builds a comma-joined list of every queued command text for the log. Substring(1)
            // drops the leading comma; the list is never empty at this point because the five
            // DELETEs are always queued.
            if (Io.GlobalResource.IoLogDB)
            {
                string cmdstrs = "";
                foreach (DataAccess.CommandStruct cmd in objCommandStruct)
                    cmdstrs += "," + cmd.CommandText;
                cmdstrs = cmdstrs.Substring(1);
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "执行了多个存储过程" + cmdstrs + "。");
            }
            // The whole list runs through ExecuteTran; the success log and the returned id follow
            // only if it returns without throwing.
            dao.ExecuteTran(objCommandStruct);

            if (Io.GlobalResource.IoLogBusinessMethod)Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "成功执行SaveRight(user:object)。");
			// Returns the id the caller supplied; no new id is generated here.
			return user.UserId;
        }

        /// <summary>
        /// 按名称、值成对创建字符串参数.
        /// </summary>
        private static IDataParameter[] CreateStringParameters(DataAccess dao, params string[] nameValuePairs)
        {
            // Reads the arguments as name, value, name, value, and integer division means an odd
            // trailing name is ignored. Example: ("@UserNo", "A1", "@Brand", null) gives two
            // String parameters, the second with value "" because null values are replaced by
            // string.Empty.
            IDataParameter[] parameters = new IDataParameter[nameValuePairs.Length / 2];
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = dao.AddParameter(nameValuePairs[2 * i], DataAccess.DataType.String);
                parameters[i].Value = nameValuePairs[2 * i + 1] ?? string.Empty;
            }
            return parameters;
        }

        /// <summary>
        /// 复制平台.
        /// </summary>
        /// <param name="userId1">平台ID.</param>
        /// <param name="userId2">平台</param>
        public void CopyUser(string userId1,string userId2)
        {
            // Binds @userId1 and @userId2 in the order given and leaves the copy itself to
            // pn_CopyUser.
            DataAccess dao = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = dao.AddParameter("@userId1", DataAccess.DataType.String);
            parameters[0].Value = userId1;
            parameters[1] = dao.AddParameter("@userId2", DataAccess.DataType.String);
            parameters[1].Value = userId2;
            DataAccess.CommandStruct cmdstru;
            cmdstru.CommandText = "pn_CopyUser";
            cmdstru.CommandType = CommandType.StoredProcedure;
            cmdstru.Parameters = parameters;
            if (Io.GlobalResource.IoLogDB)
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_CopyUser(...)。");
            // The scalar is unboxed to int, so the procedure must return an int; the value is not
            // passed back to the caller.
            int iRet = (int)dao.ExecuteScalar(cmdstru);
            
            if(Io.GlobalResource.IoLogBusinessMethod)
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "成功执行CopyUser(...)。");
        }
        /// <summary>
        /// 获取功能权限列表.
        /// </summary>
        /// <param name="userId">平台ID.</param>
        /// <returns>功能对象列表.</returns>
        public RightAdd[] GetRightAddListEx3(string userId)
        {
            // Maps every row of pn_GetRightAddList with no SoftExplain filter and no logging,
            // returning null when there are no rows. arrayLength stays 0 throughout, so i -
            // arrayLength is just i.
            RightAdd[] objRightAdds = null;

            DataAccess dao = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = dao.AddParameter("@userId", DataAccess.DataType.String);
            parameters[0].Value = userId;
            DataAccess.CommandStruct cmdstru;
            cmdstru.CommandText = "pn_GetRightAddList";
            cmdstru.CommandType = CommandType.StoredProcedure;
            cmdstru.Parameters = parameters;
            DataTable dtRightAdd = dao.ExecuteQueryDataTable(cmdstru);

            if (dtRightAdd.Rows.Count < 1)
                return objRightAdds;

            int arrayLength = 0;
            objRightAdds = new RightAdd[dtRightAdd.Rows.Count];
            for (int i = 0; i < dtRightAdd.Rows.Count; i++)
            {
                objRightAdds[i - arrayLength] = new RightAdd();
                objRightAdds[i - arrayLength].UserNo = dtRightAdd.Rows[i]["UserNo"].ToString();
                objRightAdds[i - arrayLength].ModuleID = dtRightAdd.Rows[i]["ModuleID"].ToString();
                objRightAdds[i - arrayLength].AddNew = Common.ToBool(dtRightAdd.Rows[i]["AddNew"].ToString());
                objRightAdds[i - arrayLength].Modify = Common.ToBool(dtRightAdd.Rows[i]["Modify"].ToString());
                objRightAdds[i - arrayLength].DeleteRec = Common.ToBool(dtRightAdd.Rows[i]["DeleteRec"].ToString());
                objRightAdds[i - arrayLength].ReadRec = Common.ToBool(dtRightAdd.Rows[i]["ReadRec"].ToString());
                objRightAdds[i - arrayLength].Post = Common.ToBool(dtRightAdd.Rows[i]["Post"].ToString());
                objRightAdds[i - arrayLength].AddIn = Common.ToBool(dtRightAdd.Rows[i]["AddIn"].ToString());

                objRightAdds[i - arrayLength].ID = Common.ToInt(dtRightAdd.Rows[i]["ID"].ToString());
                objRightAdds[i - arrayLength].ParentID = Common.ToInt(dtRightAdd.Rows[i]["ParentID"].ToString());
                objRightAdds[i - arrayLength].Depth = Common.ToInt(dtRightAdd.Rows[i]["Depth"].ToString());
                objRightAdds[i - arrayLength].ModuleName = dtRightAdd.Rows[i]["ModuleName"].ToString();
            }
            return objRightAdds;
        }
        /// <summary>
        /// 根据 TimeStamp列取权限表
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public DataSet GetRightDataSetByTimestamp(Int64 timestamp)
        {
            // Filtering by UpdateTimeStamp happens only when that column exists on [Right];
            // without it, all five queries return every row and the timestamp argument is ignored.
            GenericBusiness tableinfo = new GenericBusiness();
            bool isUserTable = tableinfo.IsExistColumn("Right", "UpdateTimeStamp");

            // Five SELECT statements go out as one batch and come back as five result tables in
            // this order: Right, RightAdd, RightCust, RightWare, RightBrand. The renaming at the
            // end depends on that order.
            StringBuilder strSql=new StringBuilder();
            strSql.AppendLine("SELECT * FROM [Right]");
            if (isUserTable)
            {
                // The Int64 is formatted straight into the SQL text as a number. Example: a
                // timestamp of 100 keeps only users whose UpdateTimeStamp is 101 or more.
                strSql.AppendFormat("WHERE UpdateTimeStamp>{0} \n", timestamp);
                strSql.AppendLine("ORDER BY UpdateTimeStamp");
            }
            // Child rows are filtered by their parent's UpdateTimeStamp, so a changed [Right] row
            // brings back all of its child rows; the INNER JOIN also drops child rows that have no
            // [Right] row.
            strSql.AppendLine("SELECT ra.* FROM RightAdd ra INNER JOIN [Right] r ON ra.UserNo=r.UserNo");
            if (isUserTable)
            {
                strSql.AppendFormat("WHERE r.UpdateTimeStamp>{0} \n", timestamp);
                strSql.AppendLine("ORDER BY r.UpdateTimeStamp");
            }
            strSql.AppendLine("SELECT rc.* FROM RightCust rc INNER JOIN [Right] r ON rc.UserNo=r.UserNo");
            if (isUserTable)
            {
                strSql.AppendFormat("WHERE r.UpdateTimeStamp>{0} \n", timestamp);
                strSql.AppendLine("ORDER BY r.UpdateTimeStamp");
            }
            strSql.AppendLine("SELECT rw.* FROM RightWare rw INNER JOIN [Right] r ON rw.UserNo=r.UserNo");
            if (isUserTable)
            {
                strSql.AppendFormat("WHERE r.UpdateTimeStamp>{0} \n", timestamp);
                strSql.AppendLine("ORDER BY r.UpdateTimeStamp");
            }
            strSql.AppendLine("SELECT rb.* FROM RightBrand rb INNER JOIN [Right] r ON rb.UserNo=r.UserNo");
            if (isUserTable)
            {
                strSql.AppendFormat("WHERE r.UpdateTimeStamp>{0} \n", timestamp);
                strSql.AppendLine("ORDER BY r.UpdateTimeStamp");
            }
            DataAccess dao = new DataAccess();
            DataAccess.CommandStruct cmdstru = new DataAccess.CommandStruct();
            cmdstru.CommandText = strSql.ToString();
            cmdstru.CommandType = CommandType.Text;
            DataSet ds=dao.ExecuteQueryDataSet(cmdstru);

            // A null DataSet is passed through; otherwise all five tables are assumed to be
            // present.
            if (ds == null) return null;

            ds.Tables[0].TableName = "Right";
            ds.Tables[1].TableName = "RightAdd";
            ds.Tables[2].TableName = "RightCust";
            ds.Tables[3].TableName = "RightWare";
            ds.Tables[4].TableName = "RightBrand";

            return ds;
        }
        /// <summary>
        /// 取指定往来户的权限
        /// </summary>
        /// <param name="CustomerId"></param>
        /// <returns></returns>
        public DataSet GetRightDataSetByCustomerID(string CustomerId)
        {
            // A sixth RightCustEdit query is added only when that user table exists; the same flag
            // later decides whether Tables[5] is renamed, so the two must stay in step.
            GenericBusiness comm = new GenericBusiness();
            bool isExistTable = comm.IsExistObject("RightCustEdit", "IsUserTable");

            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT DISTINCT r.* FROM [Right] r");
            // A user qualifies when one of their RightCust rows names the customer or holds the
            // value '全部', which matches any customer here.
            strSql.AppendLine("INNER JOIN RightCust rc ON r.UserNo=rc.UserNo AND (rc.Customer_ID=@CustomerId OR rc.Customer_Id='全部')");
            strSql.AppendLine("SELECT DISTINCT ra.* FROM RightAdd ra");
            // In the child queries a '全部' row joins every Customer row, so the results list
            // concrete customer ids rather than '全部'. DISTINCT removes the duplicates these joins
            // create.
            strSql.AppendLine("INNER JOIN RightCust rc ON ra.UserNo=rc.UserNo INNER JOIN Customer ct ON (rc.Customer_ID=@CustomerId AND rc.Customer_Id=ct.Customer_ID) OR rc.Customer_Id='全部'");
            strSql.AppendLine("SELECT DISTINCT rc.UserNo,ct.Customer_Id FROM RightCust rc INNER JOIN Customer ct ON (rc.Customer_ID=@CustomerId AND rc.Customer_Id=ct.Customer_ID) OR rc.Customer_Id='全部'");
            strSql.AppendLine("SELECT DISTINCT rw.userNo,wt.Warehouse_No FROM RightWare rw");
            // A RightWare row holding '全部' matches every Warehouse row whatever the customer
            // condition says, because the OR sits outside the customer test; brands in the next
            // query follow the same pattern.
            strSql.AppendLine("INNER JOIN RightCust rc ON rw.UserNo=rc.UserNo INNER JOIN Warehouse wt ON (rc.Customer_ID=@CustomerId AND rw.Warehouse_No=wt.Warehouse_No) OR rw.Warehouse_No='全部'");
            strSql.AppendLine("SELECT DISTINCT rb.UserNo,db.Brand FROM RightBrand rb");
            strSql.AppendLine("INNER JOIN RightCust rc ON rb.UserNo=rc.UserNo INNER JOIN DictBrand db ON (rc.Customer_ID=@CustomerId AND rb.Brand=db.Brand) OR rb.Brand='全部'");
            if (isExistTable) //另外支持自定义编辑权限
            {
                // RightCustEdit rows are filtered by customer in the WHERE clause, and '全部' rows
                // again expand to every customer.
                strSql.AppendLine("SELECT DISTINCT rc.UserNo,ct.Customer_Id FROM RightCustEdit rc INNER JOIN Customer ct ON rc.Customer_Id=ct.Customer_ID OR rc.Customer_Id='全部'");
                strSql.AppendLine("WHERE rc.Customer_Id=@CustomerId OR rc.Customer_Id='全部'");
            }

            DataAccess dao = new DataAccess();
            DataAccess.CommandStruct cmdstru;
            cmdstru.CommandText = strSql.ToString();
            cmdstru.CommandType = CommandType.Text;
            DataSet ds;
            // The single @CustomerId parameter is shared by every statement in the batch.
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = dao.AddParameter("@CustomerId", DataAccess.DataType.String);
            parameters[0].Value = CustomerId;
            cmdstru.Parameters = parameters;
            ds = dao.ExecuteQueryDataSet(cmdstru);

            if (ds == null) return null;

            ds.Tables[0].TableName = "Right";
            ds.Tables[1].TableName = "RightAdd";
            ds.Tables[2].TableName = "RightCust";
            ds.Tables[3].TableName = "RightWare";
            ds.Tables[4].TableName = "RightBrand";
            // Tables[5] exists only when the RightCustEdit query was appended.
            if(isExistTable) ds.Tables[5].TableName = "RightCustEdit";

            return ds;
        }
        /// <summary>
        /// 根据权限编号获取权限数据
        /// </summary>
        /// <param name="UserNo">权限编号</param>
        /// <returns></returns>
        public DataSet GetRightDataSetByUserNo(string UserNo)
        {
            // Returns the same six-table shape as GetRightDataSetByCustomerID, but restricted to
            // one user id through @UserNo.
            GenericBusiness comm = new GenericBusiness();
            bool isExistTable = comm.IsExistObject("RightCustEdit", "IsUserTable");

            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT DISTINCT * FROM [Right]");
            sql.AppendLine("WHERE UserNo=@UserNo");
            sql.AppendLine("SELECT DISTINCT * FROM RightAdd");
            sql.AppendLine("WHERE UserNo=@UserNo");
            //如果没有操作权限则不导出.
            sql.AppendLine("AND (AddNew=1 OR [Modify]=1 OR DeleteRec=1 OR ReadRec=1 OR Post=1 OR AddIn=1)");
            sql.AppendLine("SELECT DISTINCT rc.UserNo,ct.Customer_Id FROM RightCust rc");
            // '全部' in RightCust or RightWare expands to every Customer or Warehouse row, and the
            // '全部' value itself is not returned for those tables.
            sql.AppendLine("INNER JOIN Customer ct ON rc.Customer_Id=ct.Customer_ID OR rc.Customer_Id='全部'");
            sql.AppendLine("WHERE rc.UserNo=@UserNo");
            sql.AppendLine("SELECT DISTINCT rw.userNo,wt.Warehouse_No FROM RightWare rw");
            sql.AppendLine("INNER JOIN Warehouse wt ON rw.Warehouse_No=wt.Warehouse_No OR rw.Warehouse_No='全部'");
            sql.AppendLine("WHERE rw.UserNo=@UserNo");
            //--查找普通品牌权限
            sql.AppendLine("SELECT DISTINCT rb.UserNo,db.Brand FROM RightBrand rb");
            sql.AppendLine("INNER JOIN DictBrand db ON rb.Brand=db.Brand OR rb.Brand='全部'");
            sql.AppendLine("WHERE rb.UserNo=@UserNo");
            //--如果brand=全部则单独查找
            sql.AppendLine("UNION ALL");
            // For brands, UNION ALL also returns the literal '全部' row, so a user holding it gets
            // every DictBrand brand plus one row whose Brand is '全部'. Example: with DictBrand
            // holding B1 and B2, a user holding only '全部' yields (user, B1), (user, B2) and (user,
            // '全部').
            sql.AppendLine("SELECT DISTINCT rb.UserNo,rb.Brand FROM RightBrand rb");
            sql.AppendLine("WHERE rb.Brand='全部' AND rb.UserNo=@UserNo");
            if (isExistTable) {
                sql.AppendLine("SELECT DISTINCT rc.UserNo,ct.Customer_Id FROM RightCustEdit rc INNER JOIN Customer ct ON rc.Customer_Id=ct.Customer_ID OR rc.Customer_Id='全部'");
                sql.AppendLine("WHERE rc.UserNo=@UserNo");
            }

            DataAccess dao = new DataAccess();
            DataAccess.CommandStruct cmdstru;
            cmdstru.CommandText = sql.ToString();
            cmdstru.CommandType = CommandType.Text;
            DataSet ds;
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = dao.AddParameter("@UserNo", DataAccess.DataType.String);
            parameters[0].Value = UserNo;
            cmdstru.Parameters = parameters;
            ds = dao.ExecuteQueryDataSet(cmdstru);

            // A null DataSet is passed through; otherwise at least five tables are assumed.
            if (ds == null) return null;

            ds.Tables[0].TableName = "Right";
            ds.Tables[1].TableName = "RightAdd";
            ds.Tables[2].TableName = "RightCust";
            ds.Tables[3].TableName = "RightWare";
            ds.Tables[4].TableName = "RightBrand";
            if (isExistTable) ds.Tables[5].TableName = "RightCustEdit";

            return ds;
        }
        /// <summary>
        /// 替换权限数据的表名
        /// </summary>
        /// <param name="dsUser">数据集</param>
        /// <returns></returns>
        public DataSet GetRightDataSet(DataSet dsUser)
        {
            // Copies the user ids in the first table of dsUser to the server, then returns the
            // matching [Right] rows and their child rows, with UserNo and key columns trimmed and
            // upper-cased. dsUser.Tables[0] must have a UserNo column, because the first join
            // reads b.UserNo.
            GenericBusiness comm = new GenericBusiness();
            bool isExistTable = comm.IsExistObject("RightCustEdit", "IsUserTable");

            DataAccess dao = new DataAccess();
            try
            {
                // One connection is opened by hand and held until finally, so the temporary tables
                // created below are still reachable by the later statements in this method.
                dao.ManualConnection = true;
                dao.Connection = dao.NewConnection();
                dao.Connection.Open();

                // DataTableToSqlTmpTable loads dsUser.Tables[0] to the server and returns the
                // table name used in the join below.
                string tempTableName = dao.DataTableToSqlTmpTable(String.Empty, dsUser.Tables[0]);
                // Names starting with ## are global temporary tables in SQL Server; the Guid in N
                // format, 32 hex digits with no hyphens, gives each call its own name.
                string resultTableName="##"+Guid.NewGuid().ToString("N");

                StringBuilder tableSql = new StringBuilder();
                // SELECT INTO creates the result table with the columns of [Right] and fills it
                // with the rows whose UserNo appears in the uploaded table.
                tableSql.AppendFormat("SELECT r.* INTO [{0}] FROM [Right] r \n", resultTableName);
                tableSql.AppendFormat("INNER JOIN [{0}] b ON r.UserNo=b.UserNo \n", tempTableName);
                //改列长防止前列中有空格的情况
                tableSql.AppendFormat("ALTER TABLE [{0}] ALTER COLUMN UserNo VARCHAR(50) \n", resultTableName);
                //将转存的表的数据trim()
                tableSql.AppendLine();
                tableSql.AppendFormat("UPDATE [{0}]", resultTableName);
                tableSql.AppendLine();
                // The copy's UserNo is trimmed on both sides and upper-cased, so ' ab ' becomes
                // 'AB'; the child queries then join their raw UserNo against these normalised
                // values.
                tableSql.AppendLine("SET UserNo=UPPER(RTRIM(LTRIM(UserNo)))");
                // This batch has to finish before the SELECTs below, because they read
                // resultTableName.
                dao.ExecuteNonQuery(tableSql.ToString());

                StringBuilder strSql = new StringBuilder();
                strSql.AppendFormat("SELECT * FROM [{0}]", resultTableName);
                strSql.AppendLine();
                // Each child query returns its UserNo and key column trimmed and upper-cased;
                // RightAdd returns only those two plus the six flag columns rather than every
                // column.
                strSql.AppendLine("SELECT UPPER(RTRIM(LTRIM(ra.UserNo))) UserNo,UPPER(RTRIM(LTRIM(ra.ModuleID))) ModuleID");
                strSql.AppendLine(",ra.AddNew,ra.[Modify],ra.DeleteRec,ra.ReadRec,ra.Post,ra.AddIn");
                strSql.AppendLine("FROM RightAdd ra");
                strSql.AppendFormat("INNER JOIN [{0}] r ON ra.UserNo=r.UserNo", resultTableName);
                strSql.AppendLine();
                strSql.AppendLine("SELECT UPPER(RTRIM(LTRIM(rc.UserNo))) UserNo,UPPER(RTRIM(LTRIM(rc.Customer_ID))) Customer_ID");
                strSql.AppendLine("FROM RightCust rc");
                strSql.AppendFormat("INNER JOIN [{0}] r ON rc.UserNo=r.UserNo", resultTableName);
                strSql.AppendLine();
                strSql.AppendLine("SELECT UPPER(RTRIM(LTRIM(rw.UserNo))) UserNo,UPPER(RTRIM(LTRIM(rw.Warehouse_No))) Warehouse_No");
                strSql.AppendLine("FROM RightWare rw");
                strSql.AppendFormat("INNER JOIN [{0}] r ON rw.UserNo=r.UserNo", resultTableName);
                strSql.AppendLine();
                strSql.AppendLine("SELECT UPPER(RTRIM(LTRIM(rb.UserNo))) UserNo,UPPER(RTRIM(LTRIM(rb.Brand))) Brand");
                strSql.AppendLine("FROM RightBrand rb");
                strSql.AppendFormat("INNER JOIN [{0}] r ON rb.UserNo=r.UserNo", resultTableName);
                strSql.AppendLine();
                if (isExistTable)//支持自定义编辑权限表
                {
                    strSql.AppendLine("SELECT UPPER(RTRIM(LTRIM(rc.UserNo))) UserNo,UPPER(RTRIM(LTRIM(rc.Customer_ID))) Customer_ID");
                    strSql.AppendLine("FROM RightCustEdit rc");
                    strSql.AppendFormat("INNER JOIN [{0}] r ON rc.UserNo=r.UserNo", resultTableName);
                    strSql.AppendLine();
                }

                // Results are renamed by position, so the order of the SELECTs above decides which
                // table gets which name.
                DataSet ds = dao.ExecuteQueryDataSet(strSql.ToString());
                ds.Tables[0].TableName = "Right";
                ds.Tables[1].TableName = "RightAdd";
                ds.Tables[2].TableName = "RightCust";
                ds.Tables[3].TableName = "RightWare";
                ds.Tables[4].TableName = "RightBrand";
                if (isExistTable) ds.Tables[5].TableName = "RightCustEdit";
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // finally closes the held connection and clears ManualConnection whether the
                // queries succeed or throw.
                dao.Close();
                dao.ManualConnection = false;
            }
        }
        /// <summary>
        /// 查询密码历史是否存在
        /// </summary>
        /// <param name="userNo">权限编号</param>
        /// <param name="password">查询的密码</param>
        /// <returns>存在即返回TRUE</returns>
        public bool VerifyPasswordHistory(string userNo, string password)
        {
            // Counts PasswordHistory rows for the user whose stored value equals the EncryptEx
            // form of the given password, and returns true when there is at least one. A match
            // depends on the history values having been written with the same EncryptEx key, as
            // ModifyPwd does.
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT COUNT(*) FROM [PasswordHistory] WHERE UserNo=@userNo AND [Password]=@Password;");
            DataAccess dao = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = dao.AddParameter("@userNo", DataAccess.DataType.String);
            parameters[0].Value = userNo;
            parameters[1] = dao.AddParameter("@Password", DataAccess.DataType.String);
            parameters[1].Value = GenericBusiness.EncryptEx(password, "ENCRYPTION_KEY_PLACEHOLDER");
            DataAccess.CommandStruct cmdstru;
            cmdstru.CommandText = sql.ToString();
            cmdstru.CommandType = CommandType.Text;
            cmdstru.Parameters = parameters;

            // COUNT(*) yields an int in SQL Server, which matches the unboxing cast.
            int s = (int)dao.ExecuteScalar(cmdstru);
            if (s < 1) return false;
            return true;
        }
        /// <summary>
        /// 按指定的编号批量查询并返回不存在于表的数据
        /// </summary>
        /// <param name="dsUser">数据集</param>
        /// <returns>返回不存在于权限表的数据</returns>
        public DataSet GetNotExistsUserNo(DataSet dsUser)
        {
            // Uses a global temporary table named with a Guid in its default format; the hyphens
            // are allowed because the name is always bracketed.
            string tableNa = "##" + System.Guid.NewGuid().ToString();
            StringBuilder strSql = new StringBuilder();
            // SELECT TOP 0 ... INTO creates an empty table with the same UserNo column type as
            // [Right].
            strSql.AppendLine(string.Format("SELECT TOP 0 UserNo INTO [{0}] FROM [Right]", tableNa));
            foreach (DataRow dr in dsUser.Tables[0].Rows)
                strSql.AppendLine(string.Format("INSERT INTO [{0}] VALUES('{1}')", tableNa, Convert.ToString(dr[0]).Replace("'", "''")));
            // Returns the uploaded ids that have no [Right] row, repeating an id as often as the
            // input repeats it; an empty input table gives an empty result.
            strSql.AppendLine(string.Format("SELECT a.UserNo FROM [{0}] a", tableNa));
            strSql.AppendLine("WHERE NOT EXISTS(SELECT UserNo FROM [Right] r WHERE r.UserNo=a.UserNo)");
            DataAccess dao = new DataAccess();
            // The create, the inserts and the final SELECT all go into one ExecuteQueryDataSet
            // call, so they run as one batch.
            return dao.ExecuteQueryDataSet(strSql.ToString());
        }
        /// <summary>
        /// 判断指定用户是否存在指定的往来户权限
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public bool IsExistsRightCust(String userId, String customerId)
        {
            // Leaves the check to pn_IsExistsRightCust and treats a scalar of 1 or more as true;
            // the scalar must be an int for the cast at the end.
            DataAccess dao = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = dao.AddParameter("@userId", DataAccess.DataType.String);
            parameters[0].Value = userId;
            parameters[1] = dao.AddParameter("@customerId", DataAccess.DataType.String);
            parameters[1].Value = customerId;
            DataAccess.CommandStruct cmdstru;
            cmdstru.CommandText = "pn_IsExistsRightCust";
            cmdstru.CommandType = CommandType.StoredProcedure;
            cmdstru.Parameters = parameters;

            int s = (int)dao.ExecuteScalar(cmdstru);
            if (s < 1) return false;
            return true;
        }
        /// <summary>
        /// 判断指定用户是否是超权
        /// </summary>
        /// <param name="userNo"></param>
        /// <returns></returns>
        public bool HasSuperPowerRight(string userNo)
        {
            // Reads the SuperPower column for one user; the scalar is not cast to int but handed
            // to Common.ToBool as an object, including whatever ExecuteScalar returns when no row
            // matches.
            string sql = @"SELECT SuperPower FROM [Right] WHERE UserNo=@UserNo";

            DataAccess dao = new DataAccess();
            DataAccess.CommandStruct cmdstru;
            cmdstru.CommandText = sql;
            cmdstru.CommandType = CommandType.Text;
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = dao.AddParameter("@UserNo", DataAccess.DataType.String);
            parameters[0].Value = userNo;
            cmdstru.Parameters = parameters;
            object superPower = dao.ExecuteScalar(cmdstru);

            return Common.ToBool(superPower);
        }

        /// <summary>
        /// Product selector for GetRightAddListEx(string, Version). Because it is nested in the
        /// class, the name Version inside UserBusiness means this enum rather than System.Version;
        /// outside code refers to it as UserBusiness.Version.
        /// </summary>
        public enum Version
        {
            POS = 0,
            Warehouse = 1,
        }
    }
}
