/*
 * Keeps the goods-to-color table DictGoodsColor. SaveGoodsColor queues a DELETE of the whole table
 * and one pn_SaveGoodsColor call for each entry, then hands the list to ExecuteTran, so the table
 * is rebuilt from the array passed in. Reads go through pn_GetGoodsColorListEx with one @filter
 * string. That string is built either from an exact goods number and color ID, or by ParseFilter
 * from a GoodsColorFilter. Rows are returned with Goods_Name as well as the goods number and color
 * fields.
 */
using System;
using System.Collections;
using System.Data;
using Dorvitec.DB;
using LorsaTix.Base;
using LorsaTix.Filter;
using Io = Dorvitec.Io;

namespace LorsaTix{
	public class GoodsColorBusiness
	{	
		
		/// <summary>
		/// 保存商品颜色
		/// </summary>
		/// <param name="goodsColors"></param>
		/// <returns></returns>
		public bool SaveGoodsColor(GoodsColorEx[] goodsColors)
		{
			DataAccess da = new DataAccess();
			ArrayList al = new ArrayList();
			
			//删除已有的商品颜色字典记录
			DataAccess.CommandStruct cmdCs = new DataAccess.CommandStruct();
			// The DELETE goes into the list ahead of every pn_SaveGoodsColor call, so the saves
			// that follow write into an emptied table.
			cmdCs.CommandText="DELETE FROM DictGoodsColor";
			cmdCs.CommandType=CommandType.Text;
			al.Add(cmdCs);
				
			for(int i=0;i<goodsColors.Length;i++){
				// A new array for each entry keeps each queued CommandStruct pointing at its own
				// values.
				IDataParameter[] pars = new IDataParameter[4];
				pars[0] = da.AddParameter("@saveState",DataAccess.DataType.Int);
				switch(goodsColors[i].ObjectState){
					case ObjectState.Added:
					case ObjectState.Unchanged:
						// @saveState is 1 for Added and Unchanged, 2 for Modified and 3 for
						// Deleted.
						pars[0].Value = 1;
						break;
					case ObjectState.Modified:
						pars[0].Value = 2;
						break;
					case ObjectState.Deleted:
						pars[0].Value = 3;
						break;
					// Unchanged rows are inserted again with the added ones, as the delete above
					// removed them; any other state is skipped.
					default:
						pars[0].Value = 0;
						continue; //执行完毕退出当次循环，继续执行后面的循环
				}
				
				pars[1] = da.AddParameter("@goods_No",DataAccess.DataType.String);
				pars[1].Value = goodsColors[i].Goods_No;
							
				pars[2] = da.AddParameter("@colorID",DataAccess.DataType.String);
				pars[2].Value = goodsColors[i].ColorID;
				
				pars[3] = da.AddParameter("@color",DataAccess.DataType.String);
				pars[3].Value = goodsColors[i].Color;						
				
				DataAccess.CommandStruct cs;
				cs.CommandText="pn_SaveGoodsColor";
				cs.CommandType = CommandType.StoredProcedure;
				cs.Parameters = pars;
				
				al.Add(cs);
			}

            if (Io.GlobalResource.IoLogDB)
            {
                string sLog = "";
                // Substring(1) drops the leading comma; the DELETE keeps the list non-empty even
                // for an empty array.
                foreach (DataAccess.CommandStruct cs in al) sLog += "," + cs.CommandText;
                sLog = sLog.Substring(1);
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "执行了多个存储过程" + sLog + "。");
            }
			da.ExecuteTran(al);

            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "成功执行SaveGoodsColor(godosColorsEx[]:object[])。");
			// The method returns true whenever ExecuteTran returns, so a failure cannot be seen in
			// the return value.
			return true;
		}
		
		
		/// <summary>
		/// 获取商品颜色列表
		/// </summary>
		/// <returns></returns>
		public GoodsColorEx[] GetGoodsColorList(){
			// Empty goods number and color ID add no condition, so all rows are returned.
			return GetGoodsColorList("","");
		}
		
		/// <summary>
		/// 获取商品颜色列表
		/// </summary>
		/// <returns></returns>
		public GoodsColorEx[] GetGoodsColorList(string goods_No,string colorID){
			GoodsColorEx[] goodsColors = new GoodsColorEx[0];
			DataAccess da = new DataAccess();
            // Each argument adds its own clause only when it is non-empty, with quotes doubled.
            // goods_No "G1" with colorID "" gives " And DictGoodsColor.Goods_No='G1'", and setting
            // both gives two clauses joined by And.
            string sFilter = goods_No == null || goods_No.Length <= 0 ? "" : " And DictGoodsColor.Goods_No='" + goods_No.Replace("'", "''") + "'";
            sFilter += colorID == null || colorID.Length <= 0 ? "" : " And DictGoodsColor.ColorID='" + colorID.Replace("'", "''") + "'";
			IDataParameter[] pars = new IDataParameter[1];
			pars[0] = da.AddParameter("@filter",DataAccess.DataType.String);
			pars[0].Value = sFilter;
						
			DataAccess.CommandStruct cs;
			cs.CommandText="pn_GetGoodsColorListEx";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = pars;

            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetGoodsColorListEx(goods_No:" + goods_No + ",colorID:" + colorID + ")。");
			DataTable dt = da.ExecuteQueryDataTable(cs);
				
			// With no rows the empty array is returned, not null. Goods_No and ColorID use
			// ToString, so DBNull reads as "".
			if(dt.Rows.Count>=1){								
				goodsColors = new GoodsColorEx[dt.Rows.Count];
				for(int i=0;i<dt.Rows.Count;i++){
					goodsColors[i] = new GoodsColorEx();
					goodsColors[i].Goods_No = dt.Rows[i]["Goods_No"].ToString();
                    goodsColors[i].Goods_Name = Common.ToString(dt.Rows[i]["Goods_Name"]);
					goodsColors[i].ColorID = dt.Rows[i]["ColorID"].ToString();
					goodsColors[i].Color = Common.ToString(dt.Rows[i]["Color"]);
				}			
			}

            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "成功执行GetGoodsColorList(goods_No:" + goods_No + ",colorID:" + colorID + ")。");
			return goodsColors;			
		}		
		
		
		/// <summary>
		/// Builds AND clauses from a GoodsColorFilter and skips null or empty fields. Like is the
		/// default, so only Equels gives an exact match. Columns are prefixed with DictGoodsColor.,
		/// or Goods. for the name, so the clauses need those table names to be visible in the query
		/// run by pn_GetGoodsColorListEx.
		/// </summary>
		private string ParseFilter(GoodsColorFilter filter){
			string sCharLeft=" like '%";
			string sCharRight="%'";
			switch(filter.CompareType){
				case FilterType.CompareType.Equels:
					sCharLeft="='";
					sCharRight="'";
					break;
				case FilterType.CompareType.Like:
					sCharLeft=" like '%";
					sCharRight="%'";
					break;
			}

			string sFilter="";
			if(filter.ColorID!=null){
			    if(!filter.ColorID.Equals(""))
					sFilter=sFilter+" AND DictGoodsColor.ColorID"+sCharLeft+filter.ColorID.Replace("'","''")+sCharRight;
			}
			if(filter.Color!=null){
			    if(!filter.Color.Equals(""))
					sFilter=sFilter+" AND DictGoodsColor.Color"+sCharLeft+filter.Color.Replace("'","''")+sCharRight;
			}
			if(filter.Goods_No!=null){
			    if(!filter.Goods_No.Equals(""))
					sFilter=sFilter+" AND DictGoodsColor.Goods_No"+sCharLeft+filter.Goods_No.Replace("'","''")+sCharRight;
			}
            // For example, Goods_Name "shirt" with Like becomes " AND Goods.Goods_Name like
            // '%shirt%'".
            if (filter.Goods_Name != null)
            {
                if (!filter.Goods_Name.Equals(""))
                    sFilter = sFilter + " AND Goods.Goods_Name" + sCharLeft + filter.Goods_Name.Replace("'", "''") + sCharRight;
            }
			return sFilter;
		}
		
		/// <summary>
		/// 按条件获取商品颜色列表
		/// </summary>
		/// <returns></returns>
		public GoodsColorEx[] GetGoodsColorListByFilter(GoodsColorFilter filter){
			GoodsColorEx[] goodsColors = new GoodsColorEx[0];
			DataAccess da = new DataAccess();
			IDataParameter[] pars = new IDataParameter[1];
			pars[0] = da.AddParameter("@filter",DataAccess.DataType.String);
			// filter must not be null, because ParseFilter reads its CompareType first.
			pars[0].Value = ParseFilter(filter);
						
			DataAccess.CommandStruct cs;
			cs.CommandText="pn_GetGoodsColorListEx";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = pars;

            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetGoodsColorListEx()。");
			DataTable dt = da.ExecuteQueryDataTable(cs);
				
			if(dt.Rows.Count>=1){								
				goodsColors = new GoodsColorEx[dt.Rows.Count];
				for(int i=0;i<dt.Rows.Count;i++){
					goodsColors[i] = new GoodsColorEx();
					goodsColors[i].Goods_No = dt.Rows[i]["Goods_No"].ToString();
					goodsColors[i].Goods_Name = Common.ToString(dt.Rows[i]["Goods_Name"]);
					goodsColors[i].ColorID = dt.Rows[i]["ColorID"].ToString();
					goodsColors[i].Color = Common.ToString(dt.Rows[i]["Color"]);
				}			
			}

            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "成功执行GetGoodsColorListByFilter()。");
			return goodsColors;
		}		
	}
}
