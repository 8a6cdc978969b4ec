namespace TMachInfo
{
    using System;
    using System.Management;

    /// <summary>Reads the battery's serial number from WMI (root\WMI BatteryStaticData).</summary>
    public class CBatteryWMI
    {
        /// <summary>The first battery's SerialNumber; no battery gives "".</summary>
        public string GetBatterySerialNumber()
        {
            string sSerial = "";
            try
            {
                ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(@"root\WMI", "SELECT * from BatteryStaticData");
                foreach (ManagementObject mo in moSearcher.Get())
                {
                    object oSerial = mo["SerialNumber"];
                    if (oSerial != null)
                    {
                        sSerial = oSerial.ToString().Trim();
                        // Only the first battery with a non-null SerialNumber counts. Batteries
                        // without one are skipped.
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            // A failing WMI query also returns the empty string.
            return sSerial;
        }
    }
}
