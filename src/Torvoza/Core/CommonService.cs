using System.Xml;

namespace Torvoza.Core
{
    public static class CommonService
    {
        /// <summary>
        /// The connection string of the Pt database: the entry named "Pt" under connectionStrings in the
        /// configuration file's text.
        /// </summary>
        public static string GetPtConnectionString(string configFileText)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(configFileText);
            XmlElement entry = document.SelectSingleNode("/configuration/connectionStrings/add[@name='Pt']") as XmlElement;
            if (entry == null)
                throw new System.Configuration.ConfigurationErrorsException("The configuration file has no connection string named \"Pt\".");
            return entry.GetAttribute("connectionString");
        }
    }
}
