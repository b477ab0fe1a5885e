/*
 * Pins down the LorsaTix.Common converters: null, DBNull, blank or unparsable input gives the
 * type's empty value instead of throwing. ToBool accepts "1" with surrounding spaces and "True",
 * and Encrypt gives MD5 as lower-case hex.
 */
using System;
using LorsaTix;
using Xunit;

namespace LorsaTix.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ConvertersTreatNullDbNullAndBlankAsEmpty()
        {
            Assert.Equal("", Common.ToString(DBNull.Value));
            Assert.Equal(0, Common.ToInt(" "));
            Assert.Equal(0m, Common.ToDecimal(null));
            Assert.Equal(0.0, Common.ToDouble(DBNull.Value));
            Assert.Equal(DateTime.MinValue, Common.ToDateTime("not a date"));
            Assert.Equal(12, Common.ToInt("12"));
            Assert.Equal(2.5m, Common.ToDecimal("2.5"));
        }

        [Fact]
        public void ToBoolTakesOneAndTrueText()
        {
            Assert.True(Common.ToBool(" 1 "));
            Assert.True(Common.ToBool("True"));
            Assert.False(Common.ToBool("0"));
            Assert.False(Common.ToBool(DBNull.Value));
        }

        [Fact]
        public void EncryptGivesLowerCaseMd5Hex()
        {
            // Both values are the well-known MD5 digests of these inputs, so any other hash, or
            // upper-case output, fails.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Common.Encrypt("abc"));
            Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", Common.Encrypt(""));
        }
    }
}
