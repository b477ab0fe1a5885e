using System.Data;
using System.IO;
using System.IO.Compression;

namespace Torvoza.Core
{
    public static class ZipService
    {
        /// <summary>
        /// 解压大数据: the bytes are a GZip stream of a DataSet written as XML with its schema.
        /// </summary>
        public static DataSet DecompressBigData(byte[] data)
        {
            DataSet dataSet = new DataSet();
            using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            {
                dataSet.ReadXml(zip, XmlReadMode.ReadSchema);
            }
            return dataSet;
        }
    }
}
