using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class RegCleanTests : TestEnv
    {
        const string S_RUN = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Runs RegClean's entry point in this process with no arguments, so it works on the test's
        /// registry.
        /// </summary>
        static void RunMain()
        {
            Assembly.Load("RegClean").EntryPoint.Invoke(null, new object[] { new string[0] });
        }

        [Fact]
        public void RemovesTsuTreeAndOnlyTheStationRunValue()
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SOLVIMEX\TSU\Updates"))
                k.SetValue("nPortBind", "1233");
            // A second Run value that must survive the cleanup.
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(S_RUN))
            {
                k.SetValue("SolvimexServiceStation", "station.exe");
                k.SetValue("Other", "other.exe");
            }

            RunMain();

            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SOLVIMEX\TSU"));
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(S_RUN))
            {
                Assert.Null(k.GetValue("SolvimexServiceStation"));
                Assert.Equal("other.exe", k.GetValue("Other"));
            }

            RunMain(); // nothing left to delete: ends quietly
        }
    }
}
