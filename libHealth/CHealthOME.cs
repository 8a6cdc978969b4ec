namespace libHealth
{
    using System;
    using Microsoft.Win32;

    /// <summary>The PC Health settings that decide whether its logs are posted.</summary>
    public class CHealthOME
    {
        const string S_TPHM_KEY = @"HKEY_LOCAL_MACHINE\Software\Solvimex\TPHM";
        const string S_HEALTH_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Solvimex\TSU\Health";
        const string S_PCHEALTH_SETTINGS_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Solvimex\TSU\Plugins\pchealthinfo\Settings";

        private static string GetValue(string sKey, string sName)
        {
            object oValue = Registry.GetValue(sKey, sName, null);
            return oValue == null ? null : oValue.ToString();
        }

        /// <summary>PC Health is on: TPHM Active is 2.</summary>
        public bool isEnabledTPCHM()
        {
            return GetValue(S_TPHM_KEY, "Active") == "2";
        }

        /// <summary>PC Health is installed: its TPHM key is there.</summary>
        public bool isInstalledTPHM()
        {
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\Solvimex\TPHM"))
            {
                return rk != null;
            }
        }

        /// <summary>The PC Health plug-in's stored choice is Enable: HealthDataTransfer is 2.</summary>
        public bool hasUserAcceptedDataCollectionAgreementTSU()
        {
            return GetValue(S_PCHEALTH_SETTINGS_KEY, "HealthDataTransfer") == "2";
        }

        /// <summary>sHealthUpdateURL as the service saved it from the updates feed; null when none.</summary>
        public bool GetHealthUpdateURL(ref string sURL)
        {
            sURL = GetValue(S_HEALTH_KEY, "sHealthUpdateURL");
            return sURL != null;
        }
    }
}
