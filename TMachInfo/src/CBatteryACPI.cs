namespace TMachInfo
{
    using System;
    using System.Text;

    /// <summary>Reads a battery's serial number from its ACPI battery information.</summary>
    public class CBatteryACPI
    {
        /// <summary>Battery nBattery (0 or 1) in device order; no such battery, or no serial, gives "".</summary>
        public string GetBatterySerialNumber(uint nBattery)
        {
            string sSerial = "";
            try
            {
                string[] sPaths = CBatteryDevice.GetDevicePaths();
                if (nBattery < sPaths.Length)
                {
                    uint nTag = CBatteryDevice.QueryTag(sPaths[nBattery]);
                    byte[] rgbInfo = nTag == 0 ? null : CBatteryDevice.QueryInformation(sPaths[nBattery], nTag, BATTERY_QUERY_INFORMATION_LEVEL.BatterySerialNumber);
                    if (rgbInfo != null)
                    {
                        sSerial = Encoding.Unicode.GetString(rgbInfo).TrimEnd('\0').Trim();
                    }
                }
            }
            catch (Exception)
            {
            }
            return sSerial;
        }
    }
}
