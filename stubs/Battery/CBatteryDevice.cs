// Stand-in for the battery devices and the Windows battery class driver (the device list and the
// IOCTL_BATTERY_QUERY_TAG / IOCTL_BATTERY_QUERY_INFORMATION calls), not on this machine. The
// batteries are the lines of the stand-in device file named by the environment variable
// TSU_BATTERY_DATA, one battery a line, each "LEVEL=VALUE;LEVEL=VALUE" with LEVEL a name of
// BATTERY_QUERY_INFORMATION_LEVEL, e.g. "BatterySerialNumber=12345;BatteryDeviceName=PA1". No file,
// no batteries.
namespace TMachInfo
{
    using System;
    using System.IO;
    using System.Text;

    public enum BATTERY_QUERY_INFORMATION_LEVEL
    {
        BatteryInformation = 0, BatteryGranularityInformation, BatteryTemperature, BatteryEstimatedTime,
        BatteryDeviceName, BatteryManufactureDate, BatteryManufactureName, BatteryUniqueID, BatterySerialNumber
    }

    public static class CBatteryDevice
    {
        private static string[] ReadBatteries()
        {
            string sPath = Environment.GetEnvironmentVariable("TSU_BATTERY_DATA");
            if (string.IsNullOrEmpty(sPath) || !File.Exists(sPath))
            {
                return new string[0];
            }
            return Array.FindAll(File.ReadAllLines(sPath), s => s.Trim().Length > 0);
        }

        /// <summary>The device paths of the battery class, in device order.</summary>
        public static string[] GetDevicePaths()
        {
            string[] sBatteries = ReadBatteries();
            string[] sPaths = new string[sBatteries.Length];
            for (int i = 0; i < sPaths.Length; i++)
            {
                sPaths[i] = @"\\?\ACPI#PNP0C0A#" + (i + 1);
            }
            return sPaths;
        }

        /// <summary>The tag of the battery at the path; 0 when there is none.</summary>
        public static uint QueryTag(string sDevicePath)
        {
            return (uint)(Array.IndexOf(GetDevicePaths(), sDevicePath) + 1);
        }

        /// <summary>The information at that level, a string as UTF-16 with its terminating null; null when the battery lacks it.</summary>
        public static byte[] QueryInformation(string sDevicePath, uint nTag, BATTERY_QUERY_INFORMATION_LEVEL level)
        {
            string[] sBatteries = ReadBatteries();
            if (nTag == 0 || nTag > sBatteries.Length || QueryTag(sDevicePath) != nTag)
            {
                return null;
            }
            foreach (string sField in sBatteries[nTag - 1].Split(';'))
            {
                string[] sToks = sField.Split(new char[] { '=' }, 2);
                if (sToks.Length == 2 && sToks[0].Trim() == level.ToString())
                {
                    return Encoding.Unicode.GetBytes(sToks[1].Trim() + "\0");
                }
            }
            return null;
        }
    }
}
