using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using libTMachInfo;
using Xunit;
using RC = libTMachInfo.CMachInfo.ReturnCode;
using static Tests.ServiceFixture;

namespace Tests
{
    public class ServiceTests : TestEnv
    {
        [Fact]
        public void InitAnswers()
        {
            RC rc;
            Assert.Equal("0", Send(out rc, "Init"));
            Assert.Equal(RC.Success, rc);
        }

        [Fact]
        public void RegistryCommandsWriteReadEnumerateAndDelete()
        {
            RC rc;
            const string sKey = @"HKLM\SOFTWARE\Solvimex\TSU\Test\";
            Send(out rc, "Reg.Write", sKey, "sName", "text");
            Assert.Equal(RC.Success, rc);
            Send(out rc, "Reg.WriteDword", sKey, "nCount", "42");
            // A value written by WriteDword reads back as its decimal string.
            Assert.Equal("42", Send(out rc, "Reg.Read", sKey, "nCount"));
            Assert.Equal("text", Send(out rc, "Reg.Read", sKey, "sName"));

            string[] sNames;
            Assert.Equal(RC.Success, Send(out sNames, N_PORT, "Reg.EnumRegNames", sKey));
            // Enumeration order is not fixed, so the names are compared after an ordinal sort.
            Array.Sort(sNames, StringComparer.Ordinal);
            Assert.Equal(new[] { "nCount", "sName" }, sNames);
            string[] sKeys;
            Assert.Equal(RC.Success, Send(out sKeys, N_PORT, "Reg.EnumRegSubKeys", @"HKLM\SOFTWARE\Solvimex\TSU"));
            // Compared in lower case, since the returned subkey name need not keep the case it was
            // written with.
            Assert.Contains("test", Array.ConvertAll(sKeys, s => s.ToLowerInvariant()));

            Send(out rc, "Reg.Delete", sKey, "sName");
            Assert.Equal(RC.Success, rc);
            // A deleted value reads as an empty string with fileNotFound.
            Assert.Equal("", Send(out rc, "Reg.Read", sKey, "sName"));
            Assert.Equal(RC.fileNotFound, rc);
        }

        [Fact]
        public void RegistryKeyFormsAndFailureCodes()
        {
            RC rc;
            SetHklm(@"SOFTWARE\Solvimex\TSU\Forms", "v", "1");
            // Full hive name, HKLM with a trailing backslash, and all lower case must all reach
            // the same key.
            foreach (string sKey in new[] { @"HKEY_LOCAL_MACHINE\SOFTWARE\Solvimex\TSU\Forms", @"HKLM\SOFTWARE\Solvimex\TSU\Forms\", @"hklm\software\solvimex\tsu\forms" })
            {
                Assert.Equal("1", Send(out rc, "Reg.Read", sKey, "v"));
                Assert.Equal(RC.Success, rc);
            }
            Send(out rc, "Reg.Read", @"HKLM\SOFTWARE\Solvimex\TSU\NoSuchKey", "v");
            Assert.Equal(RC.fileNotFound, rc);
            Send(out rc, "Reg.EnumRegNames", @"HKLM\SOFTWARE\Solvimex\TSU\NoSuchKey");
            Assert.Equal(RC.fileNotFound, rc);
            Send(out rc, "Reg.Delete", @"HKLM\SOFTWARE\Solvimex\TSU\Forms", "missing");
            Assert.Equal(RC.fileNotFound, rc);
            // A key under HKCU is refused with accessDenied.
            Send(out rc, "Reg.Write", @"HKCU\Software\X", "v", "1");
            Assert.Equal(RC.accessDenied, rc);
            // Only failure is required here; the exact code for a non-numeric DWORD is left open.
            Send(out rc, "Reg.WriteDword", @"HKLM\SOFTWARE\Solvimex\TSU\Forms", "n", "not a number");
            Assert.NotEqual(RC.Success, rc);
        }

        [Fact]
        public void FileCommandsAndTheAllUsersRule()
        {
            RC rc;
            Start();
            string sInside = Path.Combine(s_sAllUsers, "old.log");
            File.WriteAllText(sInside, "12345");
            Assert.Equal("5", Send(out rc, "File.Size", sInside));
            File.SetLastWriteTimeUtc(sInside, new DateTime(2010, 1, 19, 8, 30, 0, DateTimeKind.Utc));
            // The UTC write time comes back as month/day/year hour:minute:second.
            Assert.Equal("01/19/2010 08:30:00", Send(out rc, "File.DateTime", sInside));
            // Only the shape of the core library's version is checked, with major 4.
            Assert.Matches(@"^4\.\d+\.\d+\.\d+$", Send(out rc, "File.Ver", typeof(object).Assembly.Location));

            Send(out rc, "File.Delete", sInside);
            Assert.Equal(RC.Success, rc);
            Assert.False(File.Exists(sInside));
            Send(out rc, "File.Delete", sInside);
            Assert.Equal(RC.fileNotFound, rc);

            // A file outside ALLUSERSPROFILE is refused and stays on disk.
            string sOutside = Path.GetTempFileName();
            Send(out rc, "File.Delete", sOutside);
            Assert.Equal(RC.accessDenied, rc);
            Assert.True(File.Exists(sOutside));
            // The sibling folder's name begins with the all-users path. Both paths below point
            // into it, one through "..", so the rule has to resolve the path and compare whole
            // folders, not string prefixes.
            string sSibling = s_sAllUsers + "2";
            Directory.CreateDirectory(sSibling);
            File.WriteAllText(Path.Combine(sSibling, "keep.log"), "x");
            foreach (string sPath in new[] { Path.Combine(s_sAllUsers, "..", Path.GetFileName(sSibling), "keep.log"), Path.Combine(sSibling, "keep.log") })
            {
                Send(out rc, "File.Delete", sPath);
                Assert.Equal(RC.accessDenied, rc);
            }
            Assert.True(File.Exists(Path.Combine(sSibling, "keep.log")));
            // Size of a missing file gives fileNotFound.
            Send(out rc, "File.Size", sOutside + ".missing");
            Assert.Equal(RC.fileNotFound, rc);
        }

        [Fact]
        public void EnableRunWritesAndRemovesTheStartupValue()
        {
            RC rc;
            string sRun = Fixed(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
            // Disabling first means the value checked next can only have come from enabling.
            Send(out rc, "Enable.Run", "False");
            Assert.Null(GetHklm(sRun, "SolvimexServiceStation"));
            string sPath = Send(out rc, "Enable.Run", "True");
            Assert.Equal(RC.Success, rc);
            Assert.Equal(sPath, GetHklm(sRun, "SolvimexServiceStation"));
            Assert.Contains("SolvimexServiceStation.exe", sPath);
        }

        [Fact]
        public void SettingsAnswerTheirValue()
        {
            RC rc;
            Assert.Equal("fr-FR", Send(out rc, "Set.CultureInfo", "fr-FR"));
            Assert.Equal("http://127.0.0.1:3128/", Send(out rc, "Set.ProxyURI", "http://127.0.0.1:3128/"));
            // An empty proxy is answered as "none".
            Assert.Equal("none", Send(out rc, "Set.ProxyURI", ""));
        }

        [Fact]
        public void UsagePollingCountsPollsAndBulletinBoardRuns()
        {
            Start();
            // Start cleared both counters, so exactly one poll and one bulletin board run were
            // counted.
            Assert.Equal("1", s_sPollAtStart);
            Assert.Equal("1", s_sBBRunAtStart);
        }

        [Fact]
        public void ClientReadsThroughTheServiceAndThrowsOnFailure()
        {
            Start();
            // Earlier tests may point the port elsewhere, and the client reads it from the
            // registry.
            SetHklm(Fixed(@"SOFTWARE\Solvimex\TSU\Updates"), "nPortBind", N_PORT.ToString());
            SetHklm(@"Software\Solvimex\TPHM", "Active", 2);
            SetHklm(@"SOFTWARE\Solvimex\TSU\Health", "fEnabledHealthUpdate", "true");
            CMachInfo cmi = new CMachInfo();
            int n = 0;
            cmi.ReadRegistry(ref n, @"HKLM\Software\Solvimex\TPHM", "Active");
            Assert.Equal(2, n);
            bool f = false;
            cmi.GetHealthTxEnabled(ref f);
            Assert.True(f);
            // The client throws on a missing value rather than returning a code.
            Assert.ThrowsAny<Exception>(() => cmi.ReadRegistry(ref n, @"HKLM\Software\Solvimex\TPHM", "Missing"));
        }

        /// <summary>
        /// The real start: mono-service runs TMachInfo.exe, with a registry of its own holding only
        /// nPortBind; SIGTERM calls OnStop, which frees the port. With no Updates key at all, the port
        /// read gives the default.
        /// </summary>
        [Fact]
        public void StartsUnderMonoServiceAndStopsOnSigterm()
        {
            // A missing key gives the supplied default.
            Assert.Equal("1233", TMachInfo.CRegFix.getValue(@"SOFTWARE\Solvimex\TSU\NoSuchKey", "nPortBind", "1233"));
            const int nPort = 21234;
            string sDir = Path.Combine(s_sDir, "svc");
            // Mono keeps each key as a folder of lower-cased names with a values.xml. The service
            // process gets its own registry through MONO_REGISTRY_PATH, holding only this
            // nPortBind.
            string sUpdates = Path.Combine(sDir, "registry", "LocalMachine", Fixed(@"software\solvimex\tsu\updates").ToLowerInvariant().Replace('\\', '/'));
            Directory.CreateDirectory(sUpdates);
            File.WriteAllText(Path.Combine(sUpdates, "values.xml"), "<values><value name=\"nPortBind\" type=\"string\">" + nPort + "</value></values>");
            string sLock = Path.Combine(sDir, "lock");
            string sExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TMachInfo.exe");
            // -l names the lock file that receives the pid, and -d is the working folder.
            // WaitForExit returns once mono-service has launched the service.
            ProcessStartInfo psi = new ProcessStartInfo("mono-service", string.Format("-l:{0} -d:{1} {2}", sLock, sDir, sExe)) { UseShellExecute = false };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(sDir, "registry");
            Process.Start(psi).WaitForExit();

            string[] sValues = null;
            // Each SocketException means no answer yet. The loop gives up after 50 tries.
            for (int i = 0; i < 50 && sValues == null; i++)
            {
                try { Send(out sValues, nPort, "Init"); } catch (SocketException) { Thread.Sleep(200); }
            }
            Assert.Equal(new[] { "0" }, sValues);

            // kill sends SIGTERM by default to the pid from the lock file.
            Process.Start("kill", File.ReadAllText(sLock).Trim()).WaitForExit();
            bool fFreed = false;
            for (int i = 0; i < 100 && !fFreed; i++)
            {
                Thread.Sleep(200);
                // Binding the port succeeds only after OnStop closed the service's socket. The
                // loop waits up to 20 s.
                try { new UdpClient(new IPEndPoint(IPAddress.Loopback, nPort)).Close(); fFreed = true; } catch (SocketException) { }
            }
            Assert.True(fFreed);
            // The client now targets the stopped service; with a 500 ms timeout the read must
            // throw.
            SetHklm(Fixed(@"SOFTWARE\Solvimex\TSU\Updates"), "nPortBind", nPort.ToString());
            try
            {
                Assert.ThrowsAny<Exception>(() => { int n = 0; new CMachInfo { m_nTimeoutMS = 500 }.ReadRegistry(ref n, @"HKLM\Software\Solvimex\TPHM", "Active"); });
            }
            finally
            {
                // Restored even on failure, so later tests reach the shared engine.
                SetHklm(Fixed(@"SOFTWARE\Solvimex\TSU\Updates"), "nPortBind", N_PORT.ToString());
            }
        }
    }
}
