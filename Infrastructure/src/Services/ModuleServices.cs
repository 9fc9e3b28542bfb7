/*
 * Knows which module assembly serves each device name and which module is shown now. A view
 * model asks IsCurLebriy with its own assembly name before it opens a window from a shared command.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Services
{
    public static class ModuleServices
    {
        private static readonly Dictionary<string, string> DeviceModules = new Dictionary<string, string>
        {
            { "Ep2000Pro", "Ep2000Pro" },
            { "Ep3000Pro", "Ep3000" },
            { "PH18/PH30-RS485", "Rs485" },
            { "PH1000", "PH1000" },
            { "Pv2000Pro", "Pv2000Pro" },
            { "PH1100", "PH1100" }
        };

        /// <summary>
        /// 当前模块的程序集名称
        /// </summary>
        public static string CurrentModule { get; set; }

        /// <summary>
        /// The module assembly of a device name; any other name, such as Welcome, is a module name
        /// already.
        /// </summary>
        public static string GetModuleName(string deviceName)
        {
            string moduleName;
            return DeviceModules.TryGetValue(deviceName, out moduleName) ? moduleName : deviceName;
        }

        /// <summary>
        /// 是否为当前模块
        /// </summary>
        public static bool IsCurLebriy(string assemblyName)
        {
            return string.Equals(CurrentModule, assemblyName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
