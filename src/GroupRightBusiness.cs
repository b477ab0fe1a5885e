/*
 * Saves and reads the rights of a user group. Saving builds an ordered list of commands and hands
 * the whole list to DataAccess.ExecuteTran in one call. The list first clears the group's rows
 * from GroupRight and GroupRightAdd. Unless the object is marked deleted, it then writes the group
 * and each of its right rows back through stored procedures. The two read methods each run one
 * stored procedure and map the returned DataTable rows into arrays, with each call creating its
 * own DataAccess and GlobalResource flags controlling logging.
 */
using System;
using System.Data;
using System.Collections;
using LorsaTix.Base;
using Dorvitec.DB;
using Dorvitec.Io;

namespace LorsaTix
{
	internal class GroupRightBusiness
	{
		public GroupRightBusiness()
		{
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted SQL literal; for example O'Neil
		/// becomes O''Neil. Null passes through as null.
		/// </summary>
		private static string EscapeSql(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Returns the group ID on every path. An object in any state other than Added, Modified or
		/// Deleted causes no database work at all.
		/// </summary>
		public string SaveGroupRight(GroupRight groupRight)
		{
			// Maps the state to 1 for added, 2 for modified and 3 for deleted. Only the value 3
			// changes the flow below, because it stops the group from being written again.
			int billState = 0;
			switch( groupRight.ObjectState)
			{
				case ObjectState.Added:
					billState = 1;
					break;
				case ObjectState.Modified:
					billState = 2;
					break;
				case ObjectState.Deleted:
					billState = 3;
					break;
				default:
					return groupRight.GroupID;
			}				

			DataAccess myData = new DataAccess();
		
			ArrayList commands = new ArrayList();
			DataAccess.CommandStruct singleCommand;
			singleCommand = new DataAccess.CommandStruct();
			// The two deletes come first in the list, so a save replaces the group's whole set of
			// rights instead of merging into it. For a Deleted object they are the only commands.
			singleCommand.CommandText = "DELETE FROM GroupRight WHERE GroupID = '"+EscapeSql(groupRight.GroupID)+"'";
			singleCommand.CommandType = CommandType.Text;
			commands.Add(singleCommand);

			singleCommand = new DataAccess.CommandStruct();
			singleCommand.CommandText = "DELETE FROM GroupRightAdd WHERE GroupID = '"+EscapeSql(groupRight.GroupID)+"'";
			singleCommand.CommandType = CommandType.Text;
			commands.Add(singleCommand);

			// Added and Modified objects take the same path: after the deletes, the group header
			// row is written again.
			if( billState != 3)
			{
				IDataParameter[] single = new IDataParameter[3];
				single[0] = myData.AddParameter("@billState",DataAccess.DataType.Int);
				single[0].Value = 1;
				single[1] = myData.AddParameter("@GroupID",DataAccess.DataType.Char);
				single[1].Value = groupRight.GroupID;
				single[2]= myData.AddParameter("@GroupName", DataAccess.DataType.Char);
				single[2].Value = groupRight.GroupName;

				singleCommand = new DataAccess.CommandStruct();
				singleCommand.CommandText = "pn_SaveGroupRight";
				singleCommand.Parameters = single;
				singleCommand.CommandType = CommandType.StoredProcedure;
				commands.Add(singleCommand);
			}
			if( billState != 3)
			{
				// Adds one pn_SaveGroupRightAdd call for each child entry, and each call takes its
				// GroupID from the child rather than the parent. An empty array adds no commands,
				// while a null GroupRightAdd would throw on Length.
				for(int i=0;i < groupRight.GroupRightAdd.Length; i++)
				{
					IDataParameter[] single = new IDataParameter[9];
					single[0] = myData.AddParameter("@billState",DataAccess.DataType.Int);
					single[0].Value = 1;
					single[1] = myData.AddParameter("@GroupID",DataAccess.DataType.Char);
					single[1].Value = groupRight.GroupRightAdd[i].GroupID;
					single[2] = myData.AddParameter("@ModuleID",DataAccess.DataType.Char);
					single[2].Value = groupRight.GroupRightAdd[i].ModuleID;
					single[3] = myData.AddParameter("@AddNew",DataAccess.DataType.Int);
					// Each boolean right is sent as the integer 1 for true or 0 for false.
					single[3].Value = groupRight.GroupRightAdd[i].AddNew == true ? 1 : 0;
					single[4] = myData.AddParameter("@Modify",DataAccess.DataType.Int);
					single[4].Value = groupRight.GroupRightAdd[i].Modify == true ? 1 : 0;
					single[5] = myData.AddParameter("@DeleteRec",DataAccess.DataType.Int);
					single[5].Value = groupRight.GroupRightAdd[i].DeleteRec == true ? 1 : 0;
					single[6] = myData.AddParameter("@ReadRec",DataAccess.DataType.Int);
					single[6].Value = groupRight.GroupRightAdd[i].ReadRec == true ? 1 : 0;
					single[7] = myData.AddParameter("@Post",DataAccess.DataType.Int);
					single[7].Value = groupRight.GroupRightAdd[i].Post == true ? 1 : 0;
					single[8] = myData.AddParameter("@AddIn",DataAccess.DataType.Int);
					single[8].Value = groupRight.GroupRightAdd[i].AddIn == true ? 1 : 0;
					
					singleCommand = new DataAccess.CommandStruct();
					singleCommand.CommandText = "pn_SaveGroupRightAdd";
					singleCommand.Parameters = single;
					singleCommand.CommandType = CommandType.StoredProcedure;
					commands.Add(singleCommand);
				}
			}
			if(GlobalResource.IoLogDB)
			{
                string spName = "";
                // Joins the command texts with commas, and Substring(1) then drops the leading
                // comma. The list always holds at least the two deletes, so it is never empty
                // here. For a deleted group the text is just the two DELETE statements.
                foreach (DataAccess.CommandStruct singCmd in commands)
                    spName += "," + singCmd.CommandText;
                spName = spName.Substring(1);
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行了多个存储过程" + spName + "。");
			}
			// The full ordered list, deletes first and then the writes, is submitted in a single
			// call.
			myData.ExecuteTran(commands);
			if(GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile,ToString(),"成功执行SaveGroupRight(groupRight:object)。");
			return groupRight.GroupID;
		}

		public GroupRight[] GetGroupRightList()
		{
			 // Passing an empty string means no filter is applied, so every group is returned.
			 return GetGroupRightList("");
        }
        public GroupRight[] GetGroupRightList(string groupID)
        {
            GroupRight[] groupRightList = new GroupRight[0];

            DataAccess myData = new DataAccess();
            IDataParameter[] paramArray = new IDataParameter[1];
            paramArray[0] = myData.AddParameter("@filter", DataAccess.DataType.Char);
            // The procedure receives a SQL fragment rather than a bare ID. For example, "G01"
            // gives " And GroupID='G01'", while null or empty sends an empty string.
            paramArray[0].Value = (groupID != null && groupID.Length > 0) ? " And GroupID='" + EscapeSql(groupID) + "'" : "";

            DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
            commandStruct.CommandText = "pn_GetGroupRightList";
            commandStruct.CommandType = CommandType.StoredProcedure;
            commandStruct.Parameters = paramArray;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetGroupRightList(@GroupID:" + groupID + ")。");

            DataTable dt = myData.ExecuteQueryDataTable(commandStruct);
            // When there are no rows, the zero-length array created at the start is returned,
            // never null.
            if (dt.Rows.Count >= 1)
            {
                groupRightList = new GroupRight[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    groupRightList[i] = new GroupRight();
                    // GroupID is read with the field's own ToString, while GroupName goes through
                    // Common.ToString.
                    groupRightList[i].GroupID = dt.Rows[i]["GroupID"].ToString();
                    groupRightList[i].GroupName = Common.ToString(dt.Rows[i]["GroupName"]);
                }
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetGroupRightList(groupID:" + groupID + ")。");
            return groupRightList;
        }

		public GroupRightAdd[] GetGroupRightAddList(string groupID)
		{
            GroupRightAdd[] groupRightAdd = new GroupRightAdd[0];

			DataAccess myData = new DataAccess();
			IDataParameter[] paramArray = new IDataParameter[1];
			paramArray[0]       = myData.AddParameter("@GroupID",DataAccess.DataType.Char);
			// The ID is passed here as a plain parameter value, not built into a SQL fragment, so
			// no quote escaping is applied.
			paramArray[0].Value = groupID;

			DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
			commandStruct.CommandText = "pn_GetGroupRightAddList";
			commandStruct.CommandType = CommandType.StoredProcedure;
			commandStruct.Parameters  = paramArray;
			if(GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile,ToString(),"执行存储过程pn_GetGroupRightAdd(@GroupID:"+groupID+")。");
			DataTable dt = myData.ExecuteQueryDataTable(commandStruct);
			// As with the group list, an empty result gives a zero-length array, not null.
			if(dt.Rows.Count >= 1)
			{
				groupRightAdd = new GroupRightAdd[dt.Rows.Count];
				for( int i=0; i < dt.Rows.Count; i++)
				{
					groupRightAdd[i]            = new GroupRightAdd();
					groupRightAdd[i].GroupID    = dt.Rows[i]["GroupID"].ToString();
					groupRightAdd[i].ModuleID   = dt.Rows[i]["ModuleID"].ToString();
					// Each flag is read as a string and converted by Common.ToBool, while ID,
					// ParentID and Depth go through Common.ToInt in the same way.
					groupRightAdd[i].AddNew     = Common.ToBool(dt.Rows[i]["AddNew"].ToString());
					groupRightAdd[i].Modify     = Common.ToBool(dt.Rows[i]["Modify"].ToString());
					groupRightAdd[i].DeleteRec  = Common.ToBool(dt.Rows[i]["DeleteRec"].ToString());
					groupRightAdd[i].ReadRec    = Common.ToBool(dt.Rows[i]["ReadRec"].ToString());
					groupRightAdd[i].Post       = Common.ToBool(dt.Rows[i]["Post"].ToString());
					groupRightAdd[i].AddIn		= Common.ToBool(dt.Rows[i]["AddIn"].ToString());
					groupRightAdd[i].ID			= Common.ToInt(dt.Rows[i]["ID"].ToString());
                    groupRightAdd[i].ParentID = Common.ToInt(dt.Rows[i]["ParentID"].ToString());
                    groupRightAdd[i].Depth = Common.ToInt(dt.Rows[i]["Depth"].ToString());
                    groupRightAdd[i].ModuleName = dt.Rows[i]["ModuleName"].ToString();
                }
			}
			if(GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile,ToString(),"成功执行GetGroupRightAdd(groupID:"+groupID+")。");
			return groupRightAdd;
		}
	}
}
