using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using libTMachInfo;
using Microsoft.Win32;
using TMachInfo;

namespace Tests
{
    /// <summary>
    /// One TMachInfo engine for the whole run, started as TMachInfoService starts it
    /// (CThreadProc on a test port), answering datagrams like the host's scripts send.
    /// </summary>
    public class ServiceFixture : TestEnv
    {
        public const int N_PORT = 21233;
        /// <summary>
        /// Set under the type lock, so the engine starts once per run. Its port can be bound only
        /// once.
        /// </summary>
        static bool s_fStarted;
        /// <summary>TosAppPoll and BBRun right after the engine's first poll.</summary>
        public static string s_sPollAtStart, s_sBBRunAtStart;

        public static void SetHklm(string sKey, string sName, object oValue)
        {
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(sKey))
                rk.SetValue(sName, oValue);
        }

        public static string GetHklm(string sKey, string sName)
        {
            // Null when the key or the value is missing. Other values come back as strings, so a
            // DWORD 42 reads "42".
            object o = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + sKey, sName, null);
            return o == null ? null : o.ToString();
        }

        /// <summary>The same rule the service keeps for its own settings (CRegFix).</summary>
        public static string Fixed(string sKey)
        {
            // FixSubKey rewrites the key in place, and the rewritten form is returned.
            CRegFix.FixSubKey(ref sKey);
            return sKey;
        }

        public static void Start()
        {
            lock (typeof(ServiceFixture))
            {
                if (s_fStarted) return;
                s_fStarted = true;
                // The Run value, the accepted agreement and the port must exist before the engine
                // starts, since it reads them at start-up.
                SetHklm(Fixed(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"), "SolvimexServiceStation", "station.exe");
                SetHklm(@"SOFTWARE\Solvimex\TSU\TSS", "AccessAgreementAccepted", 1);
                SetHklm(Fixed(@"SOFTWARE\Solvimex\TSU\Updates"), "nPortBind", N_PORT.ToString());
                // A copy of sleep named TosBulletinBoard makes the process-name lookup find a
                // running bulletin board for 120 s. The loop waits up to 5 s for it to appear.
                string sBoard = Path.Combine(s_sAllUsers, "TosBulletinBoard");
                File.Copy("/bin/sleep", sBoard);
                Process.Start(sBoard, "120");
                for (int i = 0; i < 50 && Process.GetProcessesByName("TosBulletinBoard").Length == 0; i++)
                    Thread.Sleep(100);

                using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Solvimex\TSU\TSS"))
                {
                    // Clearing both counters means the values read after start come from the
                    // engine's first poll only.
                    rk.DeleteValue("TosAppPoll", false);
                    rk.DeleteValue("BBRun", false);
                }

                new Thread(() => CThreadProc.RunInstance(N_PORT)) { IsBackground = true }.Start();
                // Waits up to 5 s (50 × 100 ms) for the first poll to write TosAppPoll.
                for (int i = 0; i < 50 && GetHklm(@"SOFTWARE\Solvimex\TSU\TSS", "TosAppPoll") == null; i++)
                    Thread.Sleep(100);
                s_sPollAtStart = GetHklm(@"SOFTWARE\Solvimex\TSU\TSS", "TosAppPoll");
                s_sBBRunAtStart = GetHklm(@"SOFTWARE\Solvimex\TSU\TSS", "BBRun");
            }
        }

        public static CMachInfo.ReturnCode Send(out string[] sValues, int nPort, string sCmd, params string[] sParams)
        {
            CSerializeXML clsXML = new CSerializeXML();
            string sCmdXML = null;
            clsXML.SerializeCmdXML(ref sCmdXML, sCmd, sParams);
            // Port 0 gives an ephemeral port, and the engine answers to it. Without an answer,
            // Receive throws SocketException after 10 s instead of hanging; callers retry on that.
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                udp.Client.ReceiveTimeout = 10000;
                // The request goes out as ASCII; the reply is decoded as UTF-8.
                byte[] rgTx = Encoding.ASCII.GetBytes(sCmdXML);
                udp.Send(rgTx, rgTx.Length, new IPEndPoint(IPAddress.Loopback, nPort));
                IPEndPoint ep = null;
                CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;
                sValues = null;
                clsXML.DeSerializeRespXML(ref rc, ref sValues, Encoding.UTF8.GetString(udp.Receive(ref ep)));
                return rc;
            }
        }

        /// <summary>Hands a command to CProcCmd as the engine does.</summary>
        public static string[] ProcCmd(out CMachInfo.ReturnCode rc, string sCmd, params string[] sParams)
        {
            CSerializeXML clsXML = new CSerializeXML();
            string sCmdXML = null;
            clsXML.SerializeCmdXML(ref sCmdXML, sCmd, sParams);
            rc = CMachInfo.ReturnCode.Success;
            string[] sValues = null;
            // Runs CProcCmd in the test process, with no UDP, so it sees the test's registry and
            // environment variables.
            clsXML.DeSerializeRespXML(ref rc, ref sValues, new CProcCmd().ProcCmd(sCmdXML));
            return sValues;
        }

        /// <summary>Sends a command to the engine and gives its first value.</summary>
        public static string Send(out CMachInfo.ReturnCode rc, string sCmd, params string[] sParams)
        {
            Start();
            string[] sValues;
            rc = Send(out sValues, N_PORT, sCmd, sParams);
            // Null when the reply holds no values.
            return sValues.Length > 0 ? sValues[0] : null;
        }
    }
}
