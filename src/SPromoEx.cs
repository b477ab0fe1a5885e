using System;
using System.Data;
using Dorvitec.DB;

namespace LorsaTix.SPromoEx
{
    public static class SPromoEx
    {
        /// <summary>
        /// 检查促销是否适用于客户: true when the shop is listed among the promotion's customers
        /// (SPromoExCust, one row per SPromoID and Customer_ID).
        /// </summary>
        public static bool CheckCustomer(DataAccess da, string sPromoId, string customerId)
        {
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "SELECT COUNT(0) FROM SPromoExCust WHERE SPromoID=@SPromoID AND Customer_ID=@Customer_ID";
            cs.CommandType = CommandType.Text;
            cs.Parameters = new IDataParameter[2];
            cs.Parameters[0] = da.AddParameter("@SPromoID", DataAccess.DataType.Var);
            cs.Parameters[0].Value = sPromoId;
            cs.Parameters[1] = da.AddParameter("@Customer_ID", DataAccess.DataType.Var);
            cs.Parameters[1].Value = customerId;
            return Common.ToInt(da.ExecuteScalar(cs)) > 0;
        }

        /// <summary>
        /// 取促销属性: the Value of the promotion's property row in SPromoExProp (Name, Value); null when
        /// there is none.
        /// </summary>
        public static object GetPropValue(string sPromoId, string propName)
        {
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "SELECT [Value] FROM SPromoExProp WHERE SPromoID=@SPromoID AND [Name]=@Name";
            cs.CommandType = CommandType.Text;
            cs.Parameters = new IDataParameter[2];
            cs.Parameters[0] = da.AddParameter("@SPromoID", DataAccess.DataType.Var);
            cs.Parameters[0].Value = sPromoId;
            cs.Parameters[1] = da.AddParameter("@Name", DataAccess.DataType.Var);
            cs.Parameters[1].Value = propName;
            return da.ExecuteScalar(cs);
        }
    }
}
