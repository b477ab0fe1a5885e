/*
 * Covers the Torvoza.Core helpers: conversion, reading the Pt connection string from configuration
 * text, unpacking a gzipped DataSet, and the switch that decides whether business calls write the
 * IO log. Tests that change IoLogFile or IoLogDB save the old values and restore them in finally.
 * The shared "IoLog settings" collection keeps these tests from running in parallel with
 * CommonDalTests, which changes the same settings.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using Dorvitec.Io;
using LorsaTix;
using Torvoza.Core;
using Xunit;

namespace LorsaTix.Tests
{
    [Collection("IoLog settings")]
    public class CoreServiceTests
    {
        [Fact]
        public void ConvertServiceGivesEmptyValuesForNullDbNullAndBlank()
        {
            Assert.Equal(0L, ConvertService.ConvertToInt64(" "));
            Assert.Equal(0L, ConvertService.ConvertToInt64(DBNull.Value));
            // 9000000000 is above Int32.MaxValue, so this shows the text is parsed as a 64-bit
            // value.
            Assert.Equal(9000000000L, ConvertService.ConvertToInt64("9000000000"));
            Assert.Equal("", ConvertService.ConvertToString(DBNull.Value));
            // Non-numeric text is not turned into 0 here: ConvertToInt throws FormatException.
            Assert.Throws<FormatException>(() => ConvertService.ConvertToInt("x"));
        }

        [Fact]
        public void PtConnectionStringIsReadFromTheConfigurationText()
        {
            string text = "<configuration><connectionStrings><add name=\"LorsaTix\" connectionString=\"a\" />"
                + "<add name=\"Pt\" connectionString=\"Data Source=pt\" /></connectionStrings></configuration>";
            Assert.Equal("Data Source=pt", CommonService.GetPtConnectionString(text));
            // A configuration with no Pt entry is an error, not an empty result.
            Assert.Throws<System.Configuration.ConfigurationErrorsException>(() => CommonService.GetPtConnectionString("<configuration />"));
        }

        [Fact]
        public void DecompressBigDataReadsAGZippedDataSet()
        {
            DataSet sent = new DataSet("Stock");
            DataTable table = sent.Tables.Add("Stock");
            table.Columns.Add("Goods_No", typeof(string));
            table.Columns.Add("S1", typeof(int));
            table.Rows.Add("G001", 3);
            MemoryStream buffer = new MemoryStream();
            // The zip stream is disposed before ToArray so that its final block is written. The
            // schema is written as well, so S1 comes back as an int, which the comparison with 3
            // below needs.
            using (GZipStream zip = new GZipStream(buffer, CompressionMode.Compress))
                sent.WriteXml(zip, XmlWriteMode.WriteSchema);

            DataSet received = ZipService.DecompressBigData(buffer.ToArray());

            Assert.Equal("G001", received.Tables[0].Rows[0]["Goods_No"]);
            Assert.Equal(3, received.Tables[0].Rows[0]["S1"]);
        }

        [Fact]
        public void IoLogWritesOnlyWhenItsSwitchIsOn()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".log");
            string oldFile = GlobalResource.IoLogFile;
            bool oldDb = GlobalResource.IoLogDB;
            try
            {
                GlobalResource.IoLogFile = file;
                GlobalResource.IoLogDB = false;
                // SaveColor is expected to fail with SqlException at the server step. What matters
                // is whether the log file was written before that point.
                Assert.Throws<SqlException>(() => new ColorBusiness().SaveColor(new LorsaTix.Base.Color[0]));
                Assert.False(File.Exists(file));

                GlobalResource.IoLogDB = true;
                Assert.Throws<SqlException>(() => new ColorBusiness().SaveColor(new LorsaTix.Base.Color[0]));
                Assert.Contains("[LorsaTix.ColorBusiness] 执行了多个存储过程DELETE FROM DictColor。", File.ReadAllText(file));
            }
            finally
            {
                GlobalResource.IoLogFile = oldFile;
                GlobalResource.IoLogDB = oldDb;
                File.Delete(file);
            }
        }
    }
}
