using System;
using System.Data;
using LorsaTix;

namespace LorsaTix.Example
{
    /// <summary>
    /// A caller's part: lists the companies that a user may see (CompanyBusiness.GetCompanyListByUser) and prints them.
    /// Usage: mono Example.exe [userId]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string userId = args.Length > 0 ? args[0] : "admin";
            try
            {
                DataSet companies = new CompanyBusiness().GetCompanyListByUser(userId);
                foreach (DataTable table in companies.Tables)
                {
                    foreach (DataRow row in table.Rows)
                        Console.WriteLine(string.Join("\t", row.ItemArray));
                }
                return 0;
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                Console.Error.WriteLine("The database could not be reached: " + ex.Message);
                return 1;
            }
        }
    }
}
