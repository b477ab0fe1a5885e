/*
 * Lists suppliers from the SUPPLY table and the delivery addresses of one supplier. Suppliers can
 * be selected either by a SupplyFilter turned into SQL conditions or through a per-user stored
 * procedure. ParseFilter produces AND clauses that GetSupplyList appends after WHERE 1=1, so an
 * empty filter returns every row. Both list methods copy the same columns into Supply objects,
 * with ShutOut converted through Common.ToBool. Each method makes its own DataAccess and shares no
 * state.
 */
using System;
using System.Text;
using System.Data;
using LorsaTix.Base;
using LorsaTix.Filter;

namespace LorsaTix
{
    public class SupplyBusiness
    {
        /// <summary>
        /// Doubles each single quote before a value is placed between quotes in the filter; for
        /// example O'Neil becomes O''Neil, and null stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns a string of conditions, each starting with " AND ", or "" when nothing is set.
        /// Equels gives ='value'; Like and any other CompareType give like '%value%'. For example,
        /// City Shenzhen under Like adds " AND City like '%Shenzhen%'".
        /// </summary>
        private string ParseFilter(SupplyFilter filter)
        {
            string tempBegin = " like '%";
            string tempEnd = "%'";
            switch (filter.CompareType)
            {
                case FilterType.CompareType.Equels:
                    tempBegin = "='";
                    tempEnd = "'";
                    break;
                case FilterType.CompareType.Like:
                    tempBegin = " like '%";
                    tempEnd = "%'";
                    break;
            }

            string result = "";

            // With a UserNo, a supplier passes if the user has a RightSupply row for it, or a row
            // whose Supply_No is the literal 全部, which matches every supplier. This clause relies
            // on the outer query aliasing the table as a.
            if (!string.IsNullOrEmpty(filter.UserNo))
            {
                result = result + " AND (EXISTS (SELECT * FROM RightSupply WHERE Supply_No=a.Supply_No AND UserNo='" + EscapeSqlValue(filter.UserNo) + "') OR EXISTS (SELECT * FROM RightSupply WHERE Supply_No='全部' AND UserNo='" + EscapeSqlValue(filter.UserNo) + "'))";
            }
            
            // Every text field below is skipped when null or empty, so only filled-in fields
            // narrow the result.
            if (filter.Accounts != null)
            {
                if (!filter.Accounts.Equals("")) result = result + " AND Accounts" + tempBegin + EscapeSqlValue(filter.Accounts) + tempEnd;
            }

            if (filter.AccountsName != null)
            {
                if (!filter.AccountsName.Equals("")) result = result + " AND AccountsName" + tempBegin + EscapeSqlValue(filter.AccountsName) + tempEnd;
            }

            if (filter.Address != null)
            {
                if (!filter.Address.Equals("")) result = result + " AND Address" + tempBegin + EscapeSqlValue(filter.Address) + tempEnd;
            }

            if (filter.Bank != null)
            {
                if (!filter.Bank.Equals("")) result = result + " AND Bank" + tempBegin + EscapeSqlValue(filter.Bank) + tempEnd;
            }

            if (filter.City != null)
            {
                if (!filter.City.Equals("")) result = result + " AND City" + tempBegin + EscapeSqlValue(filter.City) + tempEnd;
            }

            if (filter.E_mail != null)
            {
                if (!filter.E_mail.Equals("")) result = result + " AND E_mail" + tempBegin + EscapeSqlValue(filter.E_mail) + tempEnd;
            }

            if (filter.Fax != null)
            {
                if (!filter.Fax.Equals("")) result = result + " AND Fax" + tempBegin + EscapeSqlValue(filter.Fax) + tempEnd;
            }

            if (filter.Group != null)
            {
                // Group is bracketed because GROUP is a SQL keyword; Remark is bracketed the same
                // way below.
                if (!filter.Group.Equals("")) result = result + " AND [Group]" + tempBegin + EscapeSqlValue(filter.Group) + tempEnd;
            }

            if (filter.Keyman != null)
            {
                if (!filter.Keyman.Equals("")) result = result + " AND Keyman" + tempBegin + EscapeSqlValue(filter.Keyman) + tempEnd;
            }

            if (filter.Province != null)
            {
                if (!filter.Province.Equals("")) result = result + " AND Province" + tempBegin + EscapeSqlValue(filter.Province) + tempEnd;
            }

            if (filter.Recipients != null)
            {
                if (!filter.Recipients.Equals("")) result = result + " AND Recipients" + tempBegin + EscapeSqlValue(filter.Recipients) + tempEnd;
            }

            if (filter.Region != null)
            {
                if (!filter.Region.Equals("")) result = result + " AND Region" + tempBegin + EscapeSqlValue(filter.Region) + tempEnd;
            }

            if (filter.Remark != null)
            {
                if (!filter.Remark.Equals("")) result = result + " AND [Remark]" + tempBegin + EscapeSqlValue(filter.Remark) + tempEnd;
            }

            if (filter.Sort != null)
            {
                if (!filter.Sort.Equals("")) result = result + " AND Sort" + tempBegin + EscapeSqlValue(filter.Sort) + tempEnd;
            }

            if (filter.Status != null)
            {
                if (!filter.Status.Equals("")) result = result + " AND Status" + tempBegin + EscapeSqlValue(filter.Status) + tempEnd;
            }

            if (filter.Supply_Abv != null)
            {
                if (!filter.Supply_Abv.Equals("")) result = result + " AND Supply_Abv" + tempBegin + EscapeSqlValue(filter.Supply_Abv) + tempEnd;
            }

            if (filter.Supply_Na != null)
            {
                if (!filter.Supply_Na.Equals("")) result = result + " AND Supply_Na" + tempBegin + EscapeSqlValue(filter.Supply_Na) + tempEnd;
            }

            if (filter.Supply_No != null)
            {
                if (!filter.Supply_No.Equals("")) result = result + " AND Supply_No" + tempBegin + EscapeSqlValue(filter.Supply_No) + tempEnd;
            }

            if (filter.Tele1 != null)
            {
                if (!filter.Tele1.Equals("")) result = result + " AND Tele1" + tempBegin + EscapeSqlValue(filter.Tele1) + tempEnd;
            }

            if (filter.Tele2 != null)
            {
                if (!filter.Tele2.Equals("")) result = result + " AND Tele2" + tempBegin + EscapeSqlValue(filter.Tele2) + tempEnd;
            }

            if (filter.WebAddress != null)
            {
                if (!filter.WebAddress.Equals("")) result = result + " AND WebAddress" + tempBegin + EscapeSqlValue(filter.WebAddress) + tempEnd;
            }

            if (filter.Zipcode != null)
            {
                if (!filter.Zipcode.Equals("")) result = result + " AND Zipcode" + tempBegin + EscapeSqlValue(filter.Zipcode) + tempEnd;
            }

            // All adds no condition. TrueValue requires 1 and any other value requires 0, while
            // IsNull counts a missing ShutOut as 0. For example, FalseValue adds " AND
            // IsNull(ShutOut,0)= 0".
            if (filter.ShutOut!=BoolState.All)
            {
                result += " AND IsNull(ShutOut,0)= " + (filter.ShutOut == BoolState.TrueValue ? "1" : "0");
            }
            
            return result;
        }


        /// <summary>
        /// Appends the filter to a query that aliases SUPPLY as a, which the permission clause
        /// needs. It returns an empty array, not null, when nothing matches.
        /// </summary>
        public Supply[] GetSupplyList(SupplyFilter filter)
        {
            Supply[] supplys = new Supply[0];
 
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            DataTable table = da.ExecuteQueryDataTable("SELECT * FROM SUPPLY a WHERE 1=1 "+ this.ParseFilter(filter));

            if (table.Rows.Count >=1)
            {
                supplys=new Supply[table.Rows.Count];

                for(int i=0;i<table.Rows.Count;i++)
                {
                    supplys[i]=new Supply();
                    supplys[i].Supply_No=table.Rows[i]["Supply_No"].ToString();
                    supplys[i].Supply_Abv=table.Rows[i]["Supply_Abv"].ToString();
                    supplys[i].Supply_Na=table.Rows[i]["Supply_Na"].ToString();
                    supplys[i].Accounts=table.Rows[i]["Accounts"].ToString();
                    supplys[i].AccountsName=table.Rows[i]["AccountsName"].ToString();
                    supplys[i].Address=table.Rows[i]["Address"].ToString();
                    supplys[i].Bank=table.Rows[i]["Bank"].ToString();
                    supplys[i].City=table.Rows[i]["City"].ToString();
                    supplys[i].E_mail=table.Rows[i]["E_mail"].ToString();
                    supplys[i].Fax=table.Rows[i]["Fax"].ToString();
                    supplys[i].Group=table.Rows[i]["Group"].ToString();
                    supplys[i].Keyman=table.Rows[i]["Keyman"].ToString();
                    supplys[i].Province=table.Rows[i]["Province"].ToString();
                    supplys[i].Recipients=table.Rows[i]["Recipients"].ToString();
                    supplys[i].Region=table.Rows[i]["Region"].ToString();
                    supplys[i].Remark=table.Rows[i]["Remark"].ToString();
                    // ShutOut is passed to Common.ToBool as text, so DBNull arrives as an empty
                    // string.
                    supplys[i].ShutOut=Common.ToBool(table.Rows[i]["ShutOut"].ToString());
                    supplys[i].Sort=table.Rows[i]["Sort"].ToString();
                    supplys[i].Status=table.Rows[i]["Status"].ToString();
                    supplys[i].Tele1=table.Rows[i]["Tele1"].ToString();
                    supplys[i].Tele2=table.Rows[i]["Tele2"].ToString();
                    supplys[i].WebAddress=table.Rows[i]["WebAddress"].ToString();
                    supplys[i].Zipcode=table.Rows[i]["Zipcode"].ToString();
                }
            }

            return supplys;
        }
        public DataSet GetSupplyAddressList(string supply_no)
        {
            StringBuilder sql_var=new StringBuilder();
            sql_var.AppendLine("SELECT AddressID,Address FROM SupplyAddress WHERE Supply_No=@supply_no");
            
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            IDataParameter[] parameter = new IDataParameter[1];
            parameter[0] = da.AddParameter("@supply_no", Dorvitec.DB.DataAccess.DataType.NVarChar);
            parameter[0].Value = supply_no;
            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct.CommandText = sql_var.ToString();
            cmdStruct.CommandType = CommandType.Text;
            cmdStruct.Parameters = parameter;
            return da.ExecuteQueryDataSet(cmdStruct);
        }

        /// <summary>
        /// Leaves the choice of visible suppliers to pn_GetSupplyByUser. Its row mapping matches
        /// GetSupplyList column for column, so a column change must be made in both methods.
        /// </summary>
        public Supply[] GetSupplyListByUser(string userId)
        {
            Supply[] supplys = new Supply[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            IDataParameter[] parameter = new IDataParameter[1];
            parameter[0] = da.AddParameter("@userId", Dorvitec.DB.DataAccess.DataType.NVarChar);
            parameter[0].Value = userId;

            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetSupplyByUser";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = parameter;
            DataTable table = da.ExecuteQueryDataTable(cmdStruct);

            if (table.Rows.Count >= 1)
            {
                supplys = new Supply[table.Rows.Count];

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    supplys[i] = new Supply();
                    supplys[i].Supply_No = table.Rows[i]["Supply_No"].ToString();
                    supplys[i].Supply_Abv = table.Rows[i]["Supply_Abv"].ToString();
                    supplys[i].Supply_Na = table.Rows[i]["Supply_Na"].ToString();
                    supplys[i].Accounts = table.Rows[i]["Accounts"].ToString();
                    supplys[i].AccountsName = table.Rows[i]["AccountsName"].ToString();
                    supplys[i].Address = table.Rows[i]["Address"].ToString();
                    supplys[i].Bank = table.Rows[i]["Bank"].ToString();
                    supplys[i].City = table.Rows[i]["City"].ToString();
                    supplys[i].E_mail = table.Rows[i]["E_mail"].ToString();
                    supplys[i].Fax = table.Rows[i]["Fax"].ToString();
                    supplys[i].Group = table.Rows[i]["Group"].ToString();
                    supplys[i].Keyman = table.Rows[i]["Keyman"].ToString();
                    supplys[i].Province = table.Rows[i]["Province"].ToString();
                    supplys[i].Recipients = table.Rows[i]["Recipients"].ToString();
                    supplys[i].Region = table.Rows[i]["Region"].ToString();
                    supplys[i].Remark = table.Rows[i]["Remark"].ToString();
                    supplys[i].ShutOut = Common.ToBool(table.Rows[i]["ShutOut"].ToString());
                    supplys[i].Sort = table.Rows[i]["Sort"].ToString();
                    supplys[i].Status = table.Rows[i]["Status"].ToString();
                    supplys[i].Tele1 = table.Rows[i]["Tele1"].ToString();
                    supplys[i].Tele2 = table.Rows[i]["Tele2"].ToString();
                    supplys[i].WebAddress = table.Rows[i]["WebAddress"].ToString();
                    supplys[i].Zipcode = table.Rows[i]["Zipcode"].ToString();
                }
            }

            // An empty array comes back when the procedure returns no rows.
            return supplys;
        }


    }
}
