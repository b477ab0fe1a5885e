/*
 * Records and queries daily attendance in the CheckWork table, one row per customer, class,
 * employee and server calendar day. SaveOnDuty and SaveOffDuty each insert that day's row if it is
 * missing, or else stamp the current server time into their own column. Clocking in and out can
 * therefore happen in either order, and a repeat call overwrites the earlier time. IsOnDuty and
 * IsOffDuty test whether today's row has the matching column filled. The two GetCheckWorkData
 * overloads list rows for reporting, with the times shown as hh:mi:ss text.
 */
using System;
using System.Text;
using System.Data;
using Dorvitec.DB;

namespace LorsaTix
{
    public class CheckWorkBusiness
    {
        public void SaveOnDuty(String customer_id, String posclass, String employee)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("IF NOT EXISTS (SELECT * FROM CheckWork");
            // DATEDIFF by DAY against GETDATE() is 0 only when CheckWorkDate falls on the server's
            // current calendar date, so the time part of either side is ignored.
            sql.AppendLine("WHERE Customer_ID = @Customer_ID AND Class=@Class AND Employee=@Employee AND DATEDIFF(DAY,GETDATE(),CheckWorkDate)=0");
            sql.AppendLine(")");
            sql.AppendLine("INSERT INTO CheckWork(Customer_ID,CheckWorkDate,Class,Employee,OnDuty)");
            // Style 120 renders yyyy-mm-dd hh:mi:ss and CHAR(10) keeps the first ten characters,
            // so CheckWorkDate is stored as the date alone while OnDuty keeps the full timestamp.
            sql.AppendLine("VALUES(@Customer_ID,CONVERT(CHAR(10),GETDATE(),120),@Class,@Employee,GETDATE())");
            sql.AppendLine("ELSE");
            // On an existing row only OnDuty changes; an OffDuty already recorded that day is left
            // as it is.
            sql.AppendLine("UPDATE CheckWork SET OnDuty=GETDATE()");
            sql.AppendLine("WHERE Customer_ID = @Customer_ID AND Class=@Class AND Employee=@Employee AND DATEDIFF(DAY,GETDATE(),CheckWorkDate)=0");

            DataAccess obj = new DataAccess();
            DataAccess.CommandStruct cmdSql;

            cmdSql.CommandText = sql.ToString();
            cmdSql.CommandType = CommandType.Text;
            cmdSql.Parameters = new IDataParameter[3];
            cmdSql.Parameters[0] = obj.AddParameter("@Customer_ID", DataAccess.DataType.geString);
            cmdSql.Parameters[0].Value = customer_id;
            cmdSql.Parameters[1] = obj.AddParameter("@Class", DataAccess.DataType.geString);
            cmdSql.Parameters[1].Value = posclass;
            cmdSql.Parameters[2] = obj.AddParameter("@Employee", DataAccess.DataType.geString);
            cmdSql.Parameters[2].Value = employee;

            obj.ExecuteNonQuery(cmdSql);
        }

        public void SaveOffDuty(String customer_id, String posclass, String employee)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("IF NOT EXISTS (SELECT * FROM CheckWork");
            sql.AppendLine("WHERE Customer_ID = @Customer_ID AND Class=@Class AND Employee=@Employee AND DATEDIFF(DAY,GETDATE(),CheckWorkDate)=0");
            sql.AppendLine(")");
            sql.AppendLine("INSERT INTO CheckWork(Customer_ID,CheckWorkDate,Class,Employee,OffDuty)");
            sql.AppendLine("VALUES(@Customer_ID,CONVERT(CHAR(10),GETDATE(),120),@Class,@Employee,GETDATE())");
            sql.AppendLine("ELSE");
            // Mirror of SaveOnDuty for OffDuty: an off-duty call with no earlier on-duty that day
            // creates the row without an OnDuty value.
            sql.AppendLine("UPDATE CheckWork SET OffDuty=GETDATE()");
            sql.AppendLine("WHERE Customer_ID = @Customer_ID AND Class=@Class AND Employee=@Employee AND DATEDIFF(DAY,GETDATE(),CheckWorkDate)=0");
            

            DataAccess obj = new DataAccess();
            DataAccess.CommandStruct cmdSql;

            cmdSql.CommandText = sql.ToString();
            cmdSql.CommandType = CommandType.Text;
            cmdSql.Parameters = new IDataParameter[3];
            cmdSql.Parameters[0] = obj.AddParameter("@Customer_ID", DataAccess.DataType.geString);
            cmdSql.Parameters[0].Value = customer_id;
            cmdSql.Parameters[1] = obj.AddParameter("@Class", DataAccess.DataType.geString);
            cmdSql.Parameters[1].Value = posclass;
            cmdSql.Parameters[2] = obj.AddParameter("@Employee", DataAccess.DataType.geString);
            cmdSql.Parameters[2].Value = employee;

            obj.ExecuteNonQuery(cmdSql);
        }

        public Boolean IsOnDuty(String customer_id, String posclass, String employee)
        {
            StringBuilder sql = new StringBuilder();
            // COUNT returns a SQL int, which arrives boxed as Int32, so the (int) cast below
            // unboxes directly; any row for today with OnDuty set makes the result true.
            sql.AppendLine("SELECT COUNT(0) FROM CheckWork");
            sql.AppendLine("WHERE Customer_ID = @Customer_ID AND Class=@Class AND Employee=@Employee AND DATEDIFF(DAY,GETDATE(),CheckWorkDate)=0");
            sql.AppendLine("AND OnDuty IS NOT NULL");
            
            DataAccess obj = new DataAccess();
            DataAccess.CommandStruct cmdSql;

            cmdSql.CommandText = sql.ToString();
            cmdSql.CommandType = CommandType.Text;
            cmdSql.Parameters = new IDataParameter[3];
            cmdSql.Parameters[0] = obj.AddParameter("@Customer_ID", DataAccess.DataType.geString);
            cmdSql.Parameters[0].Value = customer_id;
            cmdSql.Parameters[1] = obj.AddParameter("@Class", DataAccess.DataType.geString);
            cmdSql.Parameters[1].Value = posclass;
            cmdSql.Parameters[2] = obj.AddParameter("@Employee", DataAccess.DataType.geString);
            cmdSql.Parameters[2].Value = employee;

            object result=obj.ExecuteScalar(cmdSql);
            // COUNT always returns one row, but this check keeps a missing scalar from reaching
            // the cast.
            if (result == System.DBNull.Value || result == null)
                return false;
            return (int)result>=1;
        }

        public Boolean IsOffDuty(String customer_id, String posclass, String employee)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT COUNT(0) FROM CheckWork");
            sql.AppendLine("WHERE Customer_ID = @Customer_ID AND Class=@Class AND Employee=@Employee AND DATEDIFF(DAY,GETDATE(),CheckWorkDate)=0");
            // Same test as IsOnDuty but on OffDuty, so a day with only a clock-in counts as not
            // off duty.
            sql.AppendLine("AND OffDuty IS NOT NULL");

            DataAccess obj = new DataAccess();
            DataAccess.CommandStruct cmdSql;

            cmdSql.CommandText = sql.ToString();
            cmdSql.CommandType = CommandType.Text;
            cmdSql.Parameters = new IDataParameter[3];
            cmdSql.Parameters[0] = obj.AddParameter("@Customer_ID", DataAccess.DataType.geString);
            cmdSql.Parameters[0].Value = customer_id;
            cmdSql.Parameters[1] = obj.AddParameter("@Class", DataAccess.DataType.geString);
            cmdSql.Parameters[1].Value = posclass;
            cmdSql.Parameters[2] = obj.AddParameter("@Employee", DataAccess.DataType.geString);
            cmdSql.Parameters[2].Value = employee;

            object result = obj.ExecuteScalar(cmdSql);
            if (result == System.DBNull.Value || result == null)
                return false;
            return (int)result >= 1;
        }

        public DataTable GetCheckWorkData(string customer_id, String posclass, DateTime beginDate, DateTime endDate)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT a.Customer_ID,ct.Abbrev,a.CheckWorkDate,a.Class");
            sql.AppendLine(",a.Employee,bm.Name EmployeeName");
            // Style 108 formats only hh:mi:ss, so the two time columns come back as text without
            // the date; a missing clock-in or clock-out stays NULL.
            sql.AppendLine(",CONVERT(CHAR(10),a.OnDuty,108) OnDuty,CONVERT(CHAR(10),a.OffDuty,108) OffDuty");
           
            sql.AppendLine("FROM CheckWork a");
            // Inner joins drop attendance rows whose customer or employee has no matching Customer
            // or BuisnessMan row.
            sql.AppendLine("INNER JOIN Customer ct ON a.Customer_ID=ct.Customer_ID");
            sql.AppendLine("INNER JOIN BuisnessMan bm ON a.Employee=bm.BuisnessManID");
            // WHERE 1=1 lets each optional filter below begin with AND, whatever combination is
            // present.
            sql.AppendLine("WHERE 1=1");
            if (!String.IsNullOrEmpty(customer_id))
                sql.AppendLine("AND a.Customer_ID=@Customer_ID");
            if (!String.IsNullOrEmpty(posclass))
                sql.AppendLine("AND a.Class=@Class");
            // DateTime.MinValue marks an unset bound; either bound may be omitted for an open
            // range.
            if (DateTime.MinValue < beginDate)
                sql.AppendLine("AND DATEDIFF(DAY,@BeginDate,a.CheckWorkDate)>=0");
            if (DateTime.MinValue < endDate)
                sql.AppendLine("AND DATEDIFF(DAY,@EndDate,a.CheckWorkDate)<=0");

			

            DataAccess obj = new DataAccess();
            DataAccess.CommandStruct cmdSql;

            cmdSql.CommandText = sql.ToString();
            cmdSql.CommandType = CommandType.Text;
            // All four parameters are always sent, even when a filter's clause was not appended;
            // unused date bounds are sent as DBNull.
            cmdSql.Parameters = new IDataParameter[4];
            cmdSql.Parameters[0] = obj.AddParameter("@Customer_ID", DataAccess.DataType.geString);
            cmdSql.Parameters[0].Value = customer_id;
            cmdSql.Parameters[1] = obj.AddParameter("@Class", DataAccess.DataType.geString);
            cmdSql.Parameters[1].Value = posclass;
            cmdSql.Parameters[2] = obj.AddParameter("@BeginDate", DataAccess.DataType.geDateTime);
            cmdSql.Parameters[2].Value = DateTime.MinValue < beginDate ? (object)beginDate : DBNull.Value;
            cmdSql.Parameters[3] = obj.AddParameter("@EndDate", DataAccess.DataType.geDateTime);
            cmdSql.Parameters[3].Value = DateTime.MinValue < endDate ? (object)endDate : DBNull.Value;

            return obj.ExecuteQueryDataTable(cmdSql);
        }

        public DataTable GetCheckWorkData(String employee, DateTime date)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT a.CheckWorkDate,a.Customer_ID,a.Class");
            sql.AppendLine(",CONVERT(CHAR(10),a.OnDuty,108) OnDuty,CONVERT(CHAR(10),a.OffDuty,108) OffDuty");
            sql.AppendLine("FROM CheckWork a");
            // Returns every customer and class the employee has rows for on the calendar day of
            // date, ignoring its time part.
            sql.AppendLine("WHERE Employee=@Employee AND DATEDIFF(DAY,@Date,CheckWorkDate)=0");

            DataAccess obj = new DataAccess();
            DataAccess.CommandStruct cmdSql;

            cmdSql.CommandText = sql.ToString();
            cmdSql.CommandType = CommandType.Text;
            cmdSql.Parameters = new IDataParameter[2];
            cmdSql.Parameters[0] = obj.AddParameter("@Employee", DataAccess.DataType.geString);
            cmdSql.Parameters[0].Value = employee;
            cmdSql.Parameters[1] = obj.AddParameter("@Date", DataAccess.DataType.geDateTime);
            cmdSql.Parameters[1].Value = date;

            return obj.ExecuteQueryDataTable(cmdSql);
        }
    }
}
