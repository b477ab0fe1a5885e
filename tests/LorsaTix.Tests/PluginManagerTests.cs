/*
 * Tests PluginManager's lookup by interface name. With PluginPath set to the test assembly's
 * folder, GetPluginFunction finds ExchangeListPlugin, the class here that implements
 * IGetShopSalesListForExchange, and returns null for an interface that no class implements.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using LorsaTix;
using Xunit;

namespace LorsaTix.Tests
{
    /// <summary>A plug-in for the exchange list, found by PluginManager in this test assembly.</summary>
    public class ExchangeListPlugin : IGetShopSalesListForExchange
    {
        public DataSet GetShopSalesListForExchange(string customer_ID, string checkID, DateTime date, bool isExchange, bool useVipSystem, string manualID, string marketCheckID, Dictionary<string, object> args)
        {
            // Naming the DataSet after checkID lets the test confirm the call reached this class:
            // "C1" goes in and "C1" comes back as DataSetName.
            return new DataSet(checkID);
        }
    }

    public class PluginManagerTests
    {
        [Fact]
        public void FindsTheClassThatImplementsTheInterfaceOrNull()
        {
            PluginManager.PluginManager pm = new PluginManager.PluginManager();
            pm.PluginPath = Path.GetDirectoryName(typeof(PluginManagerTests).Assembly.Location);

            object plugin = pm.GetPluginFunction(typeof(IGetShopSalesListForExchange).Name);

            Assert.IsType<ExchangeListPlugin>(plugin);
            Assert.Equal("C1", ((IGetShopSalesListForExchange)plugin).GetShopSalesListForExchange("S1", "C1", DateTime.Today, true, false, "", "", null).DataSetName);
            Assert.Null(pm.GetPluginFunction("INoSuchPluginInterface"));
        }
    }
}
