using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net;
using System.Reflection;

namespace BridgeChecker
{
    /// <summary>
    /// Helpers shared by the programs: the machine's adapters and OS through WMI, the product
    /// version, folder removal, the network proxy and the "1"/"0" setting values.
    /// </summary>
    public static class BCUtils
    {
        /// <summary>
        /// A Win32_NetworkAdapter instance: its connection status and its Enable method.
        /// </summary>
        public class NetworkAdapter
        {
            private readonly ManagementObject adapter;

            public NetworkAdapter(ManagementObject adapter)
            {
                this.adapter = adapter;
            }

            /// <summary>
            /// WMI NetConnectionStatus: 0 disconnected, 2 connected, 7 media disconnected, ...
            /// </summary>
            public int NetConnectionStatus
            {
                get { return Convert.ToInt32(adapter["NetConnectionStatus"]); }
            }

            public void Enable()
            {
                adapter.InvokeMethod("Enable", null);
            }
        }

        /// <summary>
        /// The adapter with this device id, or when none has it, the adapter with this name; null
        /// when the machine has neither.
        /// </summary>
        public static NetworkAdapter GetNetworkAdapterInstance(string adapterName, string deviceID)
        {
            foreach (string condition in new[] { "DeviceID='" + EscapeWql(deviceID) + "'", "Name='" + EscapeWql(adapterName) + "'" })
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter WHERE " + condition))
                {
                    foreach (ManagementObject adapter in searcher.Get())
                    {
                        return new NetworkAdapter(adapter);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The adapter's NetConnectionStatus as text ("0".."12"), or "" when it is not found.
        /// </summary>
        public static string getAdapterNetConnectionStatus(string adapterName, string deviceID)
        {
            try
            {
                NetworkAdapter adapter = GetNetworkAdapterInstance(adapterName, deviceID);
                return adapter == null ? "" : adapter.NetConnectionStatus.ToString();
            }
            catch (Exception e)
            {
                Logger.LogError("Unable to read connection status of (" + adapterName + "): " + e.Message);
                return "";
            }
        }

        private static string EscapeWql(string value)
        {
            return (value ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// The OS caption and version, e.g. "Microsoft Windows 10 Pro 10.0.19045"; it changes when
        /// Windows is updated.
        /// </summary>
        public static string getSystemVersionAndBuild()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption, Version FROM Win32_OperatingSystem"))
            {
                foreach (ManagementObject os in searcher.Get())
                {
                    return (os["Caption"] + " " + os["Version"]).Trim();
                }
            }
            return Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// The product's version and build, e.g. "Version 1.2" and "Build 3".
        /// </summary>
        public static List<string> getVersionAndBuild()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            string strVersion = version.Major + "." + version.Minor;
            if (version.Revision > 0)
            {
                strVersion += "." + version.Revision;
            }
            return new List<string> { "Version " + strVersion, "Build " + version.Build };
        }

        /// <summary>
        /// Deletes a folder with everything in it, read-only files included.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            foreach (string file in Directory.GetFiles(path))
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
            foreach (string directory in Directory.GetDirectories(path))
            {
                DeleteDirectory(directory);
            }
            Directory.Delete(path, false);
        }

        /// <summary>
        /// The proxy of a NETWORK_PROXY setting such as "http://proxy:8080", or null when none is set.
        /// </summary>
        public static WebProxy GetWebProxyUsingString(string networkProxy)
        {
            if (string.IsNullOrEmpty(networkProxy) || networkProxy.Trim().Length == 0)
            {
                return null;
            }
            return new WebProxy(networkProxy.Trim());
        }

        public static bool ConvertStringToBoolean(string value)
        {
            return "1".Equals(value);
        }

        public static string ConvertTrueFalseToBinary(bool value)
        {
            return value ? "1" : "0";
        }

        /// <summary>
        /// A rule value as stored, "1" or "0"; a value bound from a check box may be "True"/"False".
        /// Any other value, such as the USB action "disable" or "whitelist", is stored unchanged.
        /// </summary>
        public static string ConvertTrueFalseToBinary(string value)
        {
            if ("1".Equals(value) || "true".Equals(value, StringComparison.OrdinalIgnoreCase))
            {
                return "1";
            }
            if ("0".Equals(value) || "false".Equals(value, StringComparison.OrdinalIgnoreCase))
            {
                return "0";
            }
            return value;
        }
    }
}
