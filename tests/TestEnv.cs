using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Points Mono's registry at a fresh folder before any test touches HKLM, ALLUSERSPROFILE at
    /// another, and the WMI stand-in at the test machine's data (the service gathers it once).
    /// </summary>
    public abstract class TestEnv
    {
        public static readonly string s_sDir = Path.Combine(Path.GetTempPath(), "tsu-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string s_sAllUsers = Path.Combine(s_sDir, "allusers");

        static TestEnv()
        {
            Directory.CreateDirectory(s_sAllUsers);
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", s_sAllUsers);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(s_sDir, "registry"));
            string sWmi = Path.Combine(s_sDir, "wmi.xml");
            File.WriteAllText(sWmi, @"<WMI>
  <Instance Class='Win32_Processor'><Property Name='Name' Type='String' Value='CPU One'><Qualifier Name='key' Value='True'/></Property></Instance>
  <Instance Class='Win32_Processor'><Property Name='Name' Type='String' Value='CPU Two'/><Property Name='Caption' Type='String'/></Instance>
  <Instance Class='Win32_ComputerSystem'>
    <Property Name='OEMStringArray' Type='String' IsArray='true'><Item>PSK1JE-0HU00LEN</Item><Item>other</Item></Property>
  </Instance>
  <Instance Class='Win32_BIOS'><Property Name='SerialNumber' Type='String' Value='ZA123456'/></Instance>
  <Instance Class='BatteryStaticData'><Property Name='SerialNumber' Type='String' Value='0042'/></Instance>
</WMI>");
            Environment.SetEnvironmentVariable("TSU_WMI_DATA", sWmi);
        }
    }
}
