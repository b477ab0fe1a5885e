using System;
using System.IO;
using System.Reflection;

namespace PluginManager
{
    /// <summary>
    /// 插件管理: finds, among the assemblies (*.dll) in PluginPath, a public class that implements the
    /// interface of a given name.
    /// </summary>
    public class PluginManager
    {
        public string PluginPath { get; set; }

        /// <summary>
        /// An instance of the first public, non-abstract class that implements the interface named
        /// interfaceName, or null when no assembly in PluginPath has one.
        /// </summary>
        public object GetPluginFunction(string interfaceName)
        {
            if (string.IsNullOrEmpty(PluginPath) || !Directory.Exists(PluginPath)) return null;
            foreach (string file in Directory.GetFiles(PluginPath, "*.dll"))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetExportedTypes();
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                foreach (Type type in types)
                {
                    if (type.IsClass && !type.IsAbstract && type.GetInterface(interfaceName) != null)
                        return Activator.CreateInstance(type);
                }
            }
            return null;
        }
    }
}
