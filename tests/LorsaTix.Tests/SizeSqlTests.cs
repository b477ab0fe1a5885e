/*
 * Fixes the exact SQL text that SizeField and SizeHelper produce for the size columns S1 to Sn.
 * This covers select lists with ISNULL and aliases, column definitions, insert lists, sums and
 * multiplied columns, and what a size count of 0 gives.
 */
using System;
using LorsaTix;
using Xunit;

namespace LorsaTix.Tests
{
    public class SizeSqlTests
    {
        [Fact]
        public void SizeFieldListsEachSizeColumn()
        {
            // Each size i gives ISNULL on the prefixed Si, aliased as the alias prefix plus Si.
            // For example, 2 sizes with "a." and "b" give bS1 and bS2, joined by commas with no
            // spaces.
            Assert.Equal("ISNULL(a.S1, 0) AS 'bS1',ISNULL(a.S2, 0) AS 'bS2'", SizeField.GetSizeField(2, "a.", "b"));
            Assert.Equal("a.S1 INT NULL,a.S2 INT NULL", SizeField.GetSizeCreateField(2, "a."));
            Assert.Equal("S1,S2,S3", SizeField.GetSizeFieldForInsert(3, ""));
            Assert.Equal("(0+ISNULL(a.S1, 0)) AS [Qty]", SizeField.GetSizeAddField(1, "a.", "Qty"));
        }

        [Fact]
        public void SizeListsNeedAtLeastOneSizeButSumsDoNot()
        {
            // With no sizes, GetSizeField throws, while the sum and addition builders fall back to
            // the literal 0 and GetSizeSql returns an empty list.
            Assert.Throws<ArgumentOutOfRangeException>(() => SizeField.GetSizeField(0, "", ""));
            Assert.Equal("SUM(0) ", SizeField.GetSizeSumField(0, "a."));
            Assert.Equal("(0)", SizeField.GetSizeAddField(0, "a."));
            Assert.Equal("", SizeHelper.GetSizeSql(0, "a."));
            Assert.Equal("0", SizeHelper.GetSizePlusSql(0, "a."));
        }

        [Fact]
        public void PositiveSumHonoursHasSum()
        {
            string row = SizeField.GetSizeSumField(1, "a.", true, false);
            Assert.StartsWith("(0+(CASE WHEN ISNULL(a.S1, 0)<=0 THEN 0 ELSE a.S1 END)", row);
            Assert.StartsWith("SUM(0", SizeField.GetSizeSumField(1, "a.", true, true));
            Assert.Equal("SUM(0+ISNULL(a.S1, 0)) ", SizeField.GetSizeSumField(1, "a.", false, true));
            Assert.Equal("(0+ISNULL(a.S1, 0))", SizeField.GetSizeSumField(1, "a.", false, false));
        }

        [Fact]
        public void SizeHelperBuildsPrefixedAndMultipliedColumns()
        {
            Assert.Equal("(-1)*a.S1 AS bS1,(-1)*a.S2 AS bS2", SizeHelper.GetSizeSql(2, "a.", "b", -1));
            Assert.Equal("(1)*SUM(a.S1) AS S1", SizeHelper.GetSumSizeSql(1, "a.", "", 1));
            Assert.Equal("0+ISNULL(a.S1,0)+ISNULL(a.S2,0)", SizeHelper.GetSizePlusSql(2, "a."));
        }
    }
}
