/*
 * Checks that Log.Instance.SaveLog appends the bracketed title followed by the content to the file
 * named in GlobalResource.IoLogFile. The global path is pointed at a temp file and restored in
 * finally.
 */
using System.IO;
using Dorvitec.Io;
using Torvoza.Common.Dal;
using Xunit;

namespace LorsaTix.Tests
{
    [Collection("IoLog settings")]
    public class CommonDalTests
    {
        [Fact]
        public void SaveLogAppendsTitleAndContentToTheIoLogFile()
        {
            string file = Path.GetTempFileName();
            string saved = GlobalResource.IoLogFile;
            try
            {
                GlobalResource.IoLogFile = file;
                Log.Instance.SaveLog("查找代用券", "Vip:V01");
                Assert.EndsWith("[查找代用券] Vip:V01", File.ReadAllText(file).TrimEnd());
            }
            finally
            {
                GlobalResource.IoLogFile = saved;
                File.Delete(file);
            }
        }
    }
}
