// Stand-in for Torvoza.Central, the client of the central server that hands tasks to the shops' machines.
// That server can't be had here: a task gets an id, and running it does nothing.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Central
{
    public static class Task
    {
        public enum TaskType
        {
            General,
            Data,
            DisPatch,
            Harmony,
            上传中央
        }

        private static int lastId;

        public static int AddTask(Database db, DbConnection connection, DbTransaction transaction, string taskName, string billId, TaskType type)
        {
            return Interlocked.Increment(ref lastId);
        }

        public static int AddTask(DataAccess dataAccess, IDbTransaction transaction, string taskName, string billId, TaskType type)
        {
            return Interlocked.Increment(ref lastId);
        }
    }

    public static class CentralAPI
    {
        public static void ExecuteTask(int taskId)
        {
        }

        public static void ExecuteTask(List<int> taskIds)
        {
        }
    }
}
