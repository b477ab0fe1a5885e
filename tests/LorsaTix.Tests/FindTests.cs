/*
 * Checks Find.GetValue against small ID/Data tables built by Condition, covering both a matching
 * ID in a different case and an ID that no row has.
 */
using System.Data;
using Torvoza.Fgs.DAL;
using Xunit;

namespace LorsaTix.Tests
{
    public class FindTests
    {
        private static DataTable Condition(params string[] idData)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("ID", typeof(string));
            dt.Columns.Add("Data", typeof(string));
            // Arguments come in ID, Data pairs: ("IsSearchByGoods", "1", "goods_no", "A01") gives
            // two rows. An odd count throws IndexOutOfRangeException at the last ID.
            for (int i = 0; i < idData.Length; i += 2) dt.Rows.Add(idData[i], idData[i + 1]);
            return dt;
        }

        [Fact]
        public void GetValueHandsBackTheDataOfTheRowWithThatIdInAnyCase()
        {
            string value = "";
            Assert.True(Find.GetValue(Condition("IsSearchByGoods", "1", "goods_no", "A01"), "Goods_No", ref value));
            Assert.Equal("A01", value);
        }

        [Fact]
        public void GetValueReturnsFalseAndLeavesTheValueWhenNoRowHasThatId()
        {
            string value = "kept";
            Assert.False(Find.GetValue(Condition("IsSearchByGoods", "1"), "Goods_No", ref value));
            Assert.Equal("kept", value);
        }
    }
}
