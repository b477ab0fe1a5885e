/*
 * Reads and writes dictionary entries grouped by a DictType through stored procedures, and lists
 * the brands a user may see through an inline query. Each method makes its own DataAccess, fills
 * an IDataParameter array, wraps it in a CommandStruct with command text and type, and runs it.
 * The only shared state is the GlobalResource logging switches and log file, read on every call,
 * so the methods need no call order.
 */
namespace LorsaTix
{
    using Dorvitec.DB;
    using Dorvitec.Io;
    using System;
    using System.Data;
    using System.Runtime.CompilerServices;

    public class DictBusiness
    {
        public string SaveDict(DictType dictType, string dictValue)
        {
            DataAccess access = new DataAccess();
            DataAccess.CommandStruct struct2 = new DataAccess.CommandStruct();
            IDataParameter[] list = new IDataParameter[] { access.AddParameter("@dictType", DataAccess.DataType.Varchar), access.AddParameter("@dictValue", DataAccess.DataType.Nvarchar) };
            // The "d" format sends the enum's underlying number, not its name, so a member with
            // value 3 goes to the procedure as the string "3".
            list[0].Value = ((Enum)dictType).ToString("d");
            list[1].Value = dictValue;
            struct2.CommandText = "pn_SaveDict";
            struct2.Parameters = list;
            struct2.CommandType = CommandType.StoredProcedure;
            // Each log line is written only when its GlobalResource switch is on; the second one
            // is reached only if ExecuteNonQuery returns without throwing.
            if (GlobalResource.IoLogDB)
            {
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行了pn_SaveDict。");
            }
            access.ExecuteNonQuery(struct2);
            if (GlobalResource.IoLogBusinessMethod)
            {
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行SaveDict()。");
            }

            // The caller gets back the value it passed in, not anything read from the database.
            return dictValue;
        }

        public DataTable GetDictList(DictType dictType)
        {
            DataAccess access = new DataAccess();
            IDataParameter[] list = new IDataParameter[] { access.AddParameter("@dictType", DataAccess.DataType.Varchar), access.AddParameter("@DictValue", DataAccess.DataType.Nvarchar) };
            list[0].Value = ((Enum)dictType).ToString("d");
            // An empty string is sent for the value parameter; IsDictExists calls the same
            // procedure with a real value instead.
            list[1].Value = "";

            DataAccess.CommandStruct struct2            = new DataAccess.CommandStruct();
            struct2.CommandText = "pn_GetDictList";
            struct2.CommandType = CommandType.StoredProcedure;
            struct2.Parameters  = list;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetDictList(@dictType:" + dictType.ToString() + ")。");
            DataTable table     = access.ExecuteQueryDataTable(struct2);
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetDictList(dictType:" + dictType.ToString() + ")。");

            return table;
        }

        /// <summary>
        /// The answer is true when pn_GetDictList returns at least one row for this type and value,
        /// and false for an empty result.
        /// </summary>
        public bool IsDictExists(DictType dictType, string dictValue)
        {
            DataAccess access = new DataAccess();
            DataAccess.CommandStruct struct2 = new DataAccess.CommandStruct();
            IDataParameter[] list = new IDataParameter[] { access.AddParameter("@dictType", DataAccess.DataType.Varchar), access.AddParameter("@dictValue", DataAccess.DataType.Nvarchar) };
            list[0].Value = ((Enum)dictType).ToString("d");
            list[1].Value = dictValue;
            struct2.CommandText = "pn_GetDictList";
            struct2.Parameters = list;
            struct2.CommandType = CommandType.StoredProcedure;
            if (GlobalResource.IoLogDB)
            {
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行了pn_GetDictList。");
            }
            DataTable table = access.ExecuteQueryDataTable(struct2);
            if (GlobalResource.IoLogBusinessMethod)
            {
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行IsDictExists()。");
            }

            // Any row counts, so duplicate entries still give true.
            return (table.Rows.Count > 0);
        }

        public DataTable GetDictBrandList(string userNo)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Length = 0;
            sb.AppendLine("SELECT * ");
            sb.AppendLine("FROM DictBrand a");
            // A DictBrand row is kept when the user has a RightBrand row naming that brand, or a
            // row whose Brand is the fixed literal in this query, which matches every brand.
            sb.AppendLine("WHERE EXISTS (SELECT 1 FROM RightBrand WHERE (Brand = a.Brand OR Brand = '全部') AND UserNo = @UserNo)");

            DataAccess access = new DataAccess();

            // The user number is bound as a parameter rather than joined into the SQL text.
            IDataParameter[] list           = new IDataParameter[] { access.AddParameter("@UserNo", DataAccess.DataType.Nvarchar) };
            list[0].Value                   = userNo;

            DataAccess.CommandStruct comm   = new DataAccess.CommandStruct();
            comm.CommandText                = sb.ToString();
            comm.Parameters                 = list;
            comm.CommandType                = CommandType.Text;

            return access.ExecuteQueryDataTable(comm);
        }
    }
}
