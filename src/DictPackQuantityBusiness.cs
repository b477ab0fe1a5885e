/*
 * Looks up how many units a pack name stands for in DictPackQuantity, returning 0 when the pack is
 * unknown.
 */
using System;
using System.Text;
using Dorvitec.DB;
using System.Data;

namespace LorsaTix
{
    public class DictPackQuantityBusiness
    {
        public int GetPackQuantity(string pack)
        {
            StringBuilder sql = new StringBuilder();

            // The value comes back through the output parameter @Qty rather than a result set. If
            // no row matches, the assignment never runs, @Qty stays NULL and the method returns 0.
            sql.AppendLine("SELECT @Qty = Quantity FROM DictPackQuantity WHERE Pack=@Pack");

            DataAccess obj = new DataAccess();
            IDataParameter[] parameter = new IDataParameter[2];
            parameter[0] = obj.AddParameter("@Pack", DataAccess.DataType.geString);
            parameter[0].Value = pack;
            parameter[1] = obj.AddParameter("@Qty", DataAccess.DataType.geInt, 4);
            parameter[1].Direction = ParameterDirection.Output;

            DataAccess.CommandStruct cmdSql;
            cmdSql.CommandText = sql.ToString();
            cmdSql.CommandType = CommandType.Text;
            cmdSql.Parameters = parameter;
            obj.ExecuteNonQuery(cmdSql);

            if (parameter[1].Value == DBNull.Value || parameter[1].Value == null)
                return 0;

            return (int)parameter[1].Value;
        }
    }
}
