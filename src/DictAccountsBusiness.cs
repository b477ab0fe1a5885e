/*
 * Reads bank account entries from the DictAccounts table and copies their ID, Bank, Accounts and
 * AccountsName columns into DictAccounts objects. It can read either all rows or the row matching
 * one ID. The list uses fixed query text, and the single lookup binds the ID as a parameter.
 */
using System.Data;
using LorsaTix.Base;
using LorsaTix.Filter;

namespace LorsaTix
{
    /// <summary>
    /// 银行账户
    /// </summary>
    public class DictAccountsBusiness
    {
        /// <summary>
        /// Returns an empty array, not null, when the table holds no rows, and every column is read
        /// as text.
        /// </summary>
        public DictAccounts[] GetDictAccountsList()
        {
            DictAccounts[] dictaccountss = new DictAccounts[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            DataTable table = da.ExecuteQueryDataTable("SELECT ID,Bank,Accounts,AccountsName FROM DictAccounts");

            if (table.Rows.Count >= 1)
            {
                dictaccountss = new DictAccounts[table.Rows.Count];

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    dictaccountss[i] = new DictAccounts();
                    dictaccountss[i].ID = table.Rows[i]["ID"].ToString();
                    dictaccountss[i].Bank = table.Rows[i]["Bank"].ToString();
                    dictaccountss[i].Accounts = table.Rows[i]["Accounts"].ToString();
                    dictaccountss[i].AccountsName = table.Rows[i]["AccountsName"].ToString();
                }
            }

            return dictaccountss;
        }


        /// <summary>
        /// Returns null when no row has this ID; if several rows match, only the first one is used.
        /// </summary>
        public DictAccounts GetDictAccountsContainsDetail(string id)
        {
            DictAccounts dictaccounts = null;

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            IDataParameter[] parameter = new IDataParameter[1];
            parameter[0] = da.AddParameter("@id", Dorvitec.DB.DataAccess.DataType.NVarChar);
            parameter[0].Value = id;
            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct.CommandText = "SELECT ID,Bank,Accounts,AccountsName FROM DictAccounts WHERE ID=@id";
            cmdStruct.CommandType = CommandType.Text;
            cmdStruct.Parameters = parameter;
            DataSet tables = da.ExecuteQueryDataSet(cmdStruct);

            DataTable table = tables.Tables[0];

            if (table.Rows.Count >= 1)
            {
                dictaccounts = new DictAccounts();
                dictaccounts.ID = table.Rows[0]["ID"].ToString();
                dictaccounts.Bank = table.Rows[0]["Bank"].ToString();
                dictaccounts.Accounts = table.Rows[0]["Accounts"].ToString();
                dictaccounts.AccountsName = table.Rows[0]["AccountsName"].ToString();
            }
            else return null;

            return dictaccounts;
        }
    }
}
