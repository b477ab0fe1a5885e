/*
 * Keeps the length dictionary DictLong as plain strings. SaveLong queues a DELETE of the whole
 * table, then one pn_SaveLong call for each string, and hands the list to ExecuteTran, so the
 * table is rebuilt from the array. Reads call pn_GetLongList with one @filter string. That string
 * is either an exact match on one value or clauses built by ParseFilter from a LongFilter. The
 * reads return the Long column of each row.
 */
using System;
using System.Collections;
using System.Data;
using Dorvitec.DB;
using LorsaTix.Base;
using LorsaTix.Filter;
using Io = Dorvitec.Io;

namespace LorsaTix
{
	public class LongBusiness
	{
		/// <summary>
		/// 保存系统长度字典
		/// </summary>
		/// <param name="longs"></param>
		/// <returns></returns>
		public bool SaveLong(string[] longs){
			DataAccess da = new DataAccess();
			ArrayList al = new ArrayList();

			//删除已有的系统长度字典记录
			DataAccess.CommandStruct cmdCs = new DataAccess.CommandStruct();
			cmdCs.CommandText="DELETE FROM DictLong";
			cmdCs.CommandType=CommandType.Text;
			al.Add(cmdCs);
				
			for(int i=0;i<longs.Length;i++){
				IDataParameter[] pars = new IDataParameter[2];
				pars[0] = da.AddParameter("@saveState",DataAccess.DataType.Int);			    
				// Every entry is sent with @saveState 1 because the table was just emptied, and
				// duplicate strings are passed on as they are.
				pars[0].Value = 1;//只有增加
				
				pars[1] = da.AddParameter("@long",DataAccess.DataType.String);
				pars[1].Value = longs[i];
				
				DataAccess.CommandStruct cs;
				cs.CommandText="pn_SaveLong";
				cs.CommandType = CommandType.StoredProcedure;
				cs.Parameters = pars;
				
				al.Add(cs);
			}

            if (Io.GlobalResource.IoLogDB)
            {
                string sLog = "";
                foreach (DataAccess.CommandStruct cs in al) sLog += "," + cs.CommandText;
                // Substring(1) drops the leading comma; the DELETE keeps the list non-empty even
                // when longs is empty.
                sLog = sLog.Substring(1);
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "执行了多个存储过程" + sLog + "。");
            }
			da.ExecuteTran(al);

            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "成功执行SaveLong(longs[]:string[])。");
			// The method returns true whenever ExecuteTran returns, so callers cannot learn of a
			// failure from the result.
			return true;
		}
		
		
		/// <summary>
		/// 获取长度资料列表
		/// </summary>
		/// <returns></returns>
		public string[] GetLongList(){
			// An empty value gives an empty filter, so every length is returned.
			return GetLongList("");
		}
		
		/// <summary>
		/// 获取长度资料列表
		/// </summary>
		/// <returns></returns>
		public string[] GetLongList(string sLong){
			string[] longs = new string[0];
			DataAccess da = new DataAccess();
			IDataParameter[] pars = new IDataParameter[1];
			pars[0] = da.AddParameter("@filter",DataAccess.DataType.String);
			// Null or empty gives no filter; otherwise quotes are doubled, so 10' becomes " And
			// [long]='10'''".
			pars[0].Value = sLong==null||sLong.Length<=0?"":" And [long]='"+sLong.Replace("'","''")+"'";
						
			DataAccess.CommandStruct cs;
			cs.CommandText="pn_GetLongList";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = pars;

            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetLongList(long:" + sLong + ")。");
			DataTable dt = da.ExecuteQueryDataTable(cs);
				
			// With no rows the zero-length array is returned, not null.
			if(dt.Rows.Count>=1){								
				longs = new string[dt.Rows.Count];
				for(int i=0;i<dt.Rows.Count;i++){				
					// DBNull.ToString() is the empty string, so a NULL length comes back as "".
					longs[i] = dt.Rows[i]["Long"].ToString();
				}			
			}

            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "成功执行GetLongList(sLong:" + sLong + ")。");
			return longs;
		}
		
		/// <summary>
		/// Like is the default, so only Equels gives an exact match: Long "5" with Like gives " AND
		/// [Long] like '%5%'". A null or empty Long gives "" and all rows match.
		/// </summary>
		private string ParseFilter(LongFilter filter){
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
			if(filter.Long!=null){
			    if(!filter.Long.Equals(""))
					sFilter=sFilter+" AND [Long]"+sCharLeft+filter.Long.Replace("'","''")+sCharRight;
			}
			return sFilter;
		}
		
		/// <summary>
		/// 按条件获取长度资料列表
		/// </summary>
		/// <returns></returns>
		public string[] GetLongListByFilter(LongFilter filter){
			string[] longs = new string[0];
			DataAccess da = new DataAccess();
			IDataParameter[] pars = new IDataParameter[1];
			pars[0] = da.AddParameter("@filter",DataAccess.DataType.String);
			// filter must not be null, because ParseFilter reads its CompareType directly.
			pars[0].Value = ParseFilter(filter);
						
			DataAccess.CommandStruct cs;
			cs.CommandText="pn_GetLongList";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = pars;

            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetLongList()。");
			DataTable dt = da.ExecuteQueryDataTable(cs);

			if(dt.Rows.Count>=1){								
				longs = new string[dt.Rows.Count];
				for(int i=0;i<dt.Rows.Count;i++){				
					longs[i] = dt.Rows[i]["Long"].ToString();
				}			
			}

            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), "成功执行GetLongListByFilter()。");
			return longs;
		}
		
		
	}
}
