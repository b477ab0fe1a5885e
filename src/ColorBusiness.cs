/*
 * Reads and rewrites the color dictionary in the DictColor table. SaveColor queues a DELETE of the
 * whole table, then one pn_SaveColor call for each color, and hands the list to ExecuteTran, so
 * the table is rebuilt from the array passed in. Both reads call pn_GetColorList with a single
 * @filter string. GetColorList builds an exact ColorID match, and GetColorListByFilter gets its
 * text from ParseFilter, which turns a ColorFilter into AND clauses. Each method creates its own
 * DataAccess and writes to the IO log only when the matching GlobalResource switch is on.
 */
using System;
using System.Collections;
using System.Data;
using Dorvitec.DB;
using LorsaTix.Base;
using LorsaTix.Filter;
using Io = Dorvitec.Io;

namespace LorsaTix{
	public class ColorBusiness
	{	
		
		/// <summary>
		/// 保存系统颜色字典
		/// </summary>
		/// <param name="colors"></param>
		/// <returns></returns>
		public bool SaveColor(LorsaTix.Base.Color[] colors)
		{
			DataAccess da = new DataAccess();
			// The DELETE is added to this list first, so every pn_SaveColor call after it writes
			// into an emptied table.
			ArrayList al = new ArrayList();
			
			//删除已有的系统颜色字典记录
			DataAccess.CommandStruct cmdCs = new DataAccess.CommandStruct();
			cmdCs.CommandText="DELETE FROM DictColor";
			cmdCs.CommandType=CommandType.Text;
			al.Add(cmdCs);
				
			for(int i=0;i<colors.Length;i++){
				// Each color gets a new parameter array because each CommandStruct keeps a
				// reference to its array; reusing one array would give every queued call the last
				// color's values.
				IDataParameter[] pars = new IDataParameter[3];
				pars[0] = da.AddParameter("@saveState",DataAccess.DataType.Int);
				switch(colors[i].ObjectState){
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
					// The table was just cleared, so unchanged rows are inserted again with the
					// added ones; any other state is skipped.
					default:
						pars[0].Value = 0;
						continue; //执行完毕退出当次循环，继续执行后面的循环
				}
				
				pars[1] = da.AddParameter("@colorID",DataAccess.DataType.String);
				pars[1].Value = colors[i].ColorID;
				
				pars[2] = da.AddParameter("@color",DataAccess.DataType.String);
				pars[2].Value = colors[i].ColorName;				
				
				DataAccess.CommandStruct cs;
				cs.CommandText="pn_SaveColor";
				cs.CommandType = CommandType.StoredProcedure;
				cs.Parameters = pars;
				
				al.Add(cs);
			}

            if (Io.GlobalResource.IoLogDB)
            {
                string sLog = "";
                // Substring(1) cuts the leading comma, and the DELETE keeps the list non-empty;
                // two colors log "DELETE FROM DictColor,pn_SaveColor,pn_SaveColor".
                foreach (DataAccess.CommandStruct cs in al) sLog += "," + cs.CommandText;
                sLog = sLog.Substring(1);
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "执行了多个存储过程" + sLog + "。");
            }
			da.ExecuteTran(al);

            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "成功执行SaveColor(colors[]:object[])。");
			// The method has no false path, so callers cannot learn of a failure from the return
			// value.
			return true;
		}
		
		
		/// <summary>
		/// 获取颜色资料列表
		/// </summary>
		/// <returns></returns>
		public LorsaTix.Base.Color[] GetColorList(){
			// An empty ColorID gives an empty filter, so every color row is returned.
			return GetColorList("");
		}
		
		/// <summary>
		/// 获取颜色资料列表
		/// </summary>
		/// <returns></returns>
		public LorsaTix.Base.Color[] GetColorList(string colorID){
			LorsaTix.Base.Color[] colors = new LorsaTix.Base.Color[0];
			DataAccess da = new DataAccess();
			IDataParameter[] pars = new IDataParameter[1];
			pars[0] = da.AddParameter("@filter",DataAccess.DataType.String);
			// Null or empty gives no filter; otherwise quotes are doubled, so O'K becomes " And
			// ColorID='O''K'".
			pars[0].Value = colorID==null||colorID.Length<=0?"":" And ColorID='"+colorID.Replace("'","''")+"'";
						
			DataAccess.CommandStruct cs;
			cs.CommandText="pn_GetColorList";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = pars;

            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetColorList(colorID:" + colorID + ")。");
			DataTable dt = da.ExecuteQueryDataTable(cs);
				
			// With no rows the zero-length array made at the start is returned, never null.
			if(dt.Rows.Count>=1){								
				colors = new LorsaTix.Base.Color[dt.Rows.Count];
				for(int i=0;i<dt.Rows.Count;i++){
					colors[i] = new LorsaTix.Base.Color();
					// DBNull.ToString() is the empty string, so a NULL ColorID reads as "";
					// ColorName is set only when Color is not DBNull.
					colors[i].ColorID = dt.Rows[i]["ColorID"].ToString();
					if(dt.Rows[i]["Color"]!=DBNull.Value) colors[i].ColorName = Common.ToString(dt.Rows[i]["Color"]);
				}			
			}

            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "成功执行GetColorList(colorID:" + colorID + ")。");
			return colors;
		}
		
		
		private string ParseFilter(ColorFilter filter){
			string sCharLeft=" like '%";
			string sCharRight="%'";
			// Like is the default, so only Equels gives an exact match: ColorID "RE" gives " AND
			// ColorID like '%RE%'" with Like and " AND ColorID='RE'" with Equels. Null or empty
			// fields add nothing, and an empty filter matches all rows.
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
					sFilter=sFilter+" AND ColorID"+sCharLeft+filter.ColorID.Replace("'","''")+sCharRight;
			}
			if(filter.Color!=null){
			    if(!filter.Color.Equals(""))
					sFilter=sFilter+" AND Color"+sCharLeft+filter.Color.Replace("'","''")+sCharRight;
			}
			return sFilter;
		}
		
		/// <summary>
		/// 按条件获取颜色资料列表
		/// </summary>
		/// <returns></returns>
		public LorsaTix.Base.Color[] GetColorListByFilter(ColorFilter filter){
			LorsaTix.Base.Color[] colors = new LorsaTix.Base.Color[0];
			DataAccess da = new DataAccess();
			IDataParameter[] pars = new IDataParameter[1];
			pars[0] = da.AddParameter("@filter",DataAccess.DataType.String);
			// filter must not be null, because ParseFilter reads its CompareType directly.
			pars[0].Value = ParseFilter(filter);
						
			DataAccess.CommandStruct cs;
			cs.CommandText="pn_GetColorList";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = pars;

            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetColorList()。");
			DataTable dt = da.ExecuteQueryDataTable(cs);

			if(dt.Rows.Count>=1){								
				colors = new LorsaTix.Base.Color[dt.Rows.Count];
				for(int i=0;i<dt.Rows.Count;i++){
					colors[i] = new LorsaTix.Base.Color();
					colors[i].ColorID = dt.Rows[i]["ColorID"].ToString();
					colors[i].ColorName = Common.ToString(dt.Rows[i]["Color"]);
				}			
			}

            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "成功执行GetColorListByFilter()。");
			return colors;
		}		
	}
}
