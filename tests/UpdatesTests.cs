using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using TMachInfo;
using Xunit;
using RC = libTMachInfo.CMachInfo.ReturnCode;
using static Tests.ServiceFixture;

namespace Tests
{
    /// <summary>Get.UpdatesXML through CProcCmd, against the updates server stand-in.</summary>
    public class UpdatesTests : TestEnv
    {
        /// <summary>
        /// A port other than 41299, which the tests use as one where nothing listens.
        /// </summary>
        const int N_SERVER_PORT = 41240;
        const string S_UPDATES = @"SOFTWARE\Solvimex\TSU\Updates";
        const string S_ALERT_ITEM = @"SOFTWARE\Solvimex\TSU\Plugins\alerts\Data Items\7001";
        static readonly string s_sServerDir = Path.Combine(s_sDir, "server");
        /// <summary>
        /// The health section makes a fetch store sHealthUpdateURL under the Health key.
        /// </summary>
        static readonly string s_sFeed = "<rss xmlns:tsu=\"http://www.dorrivia.com/\"><channel><item><guid>7001</guid><title>A</title></item></channel>"
            + "<tsu:healthDataCollection><tsu:sHealthUpdateURL>http://127.0.0.1:" + N_SERVER_PORT + "/health</tsu:sHealthUpdateURL>"
            + "<tsu:fEnabledHealthUpdate>true</tsu:fEnabledHealthUpdate></tsu:healthDataCollection></rss>";

        static UpdatesTests()
        {
            string sFeedFile = Path.Combine(s_sDir, "feed.xml");
            File.WriteAllText(sFeedFile, s_sFeed);
            Assembly server = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdatesServer.exe"));
            string[] sArgs = { N_SERVER_PORT.ToString(), sFeedFile, s_sServerDir }; // no static read from the thread while this type initializes
            new Thread(() => server.EntryPoint.Invoke(null, new object[] { sArgs })) { IsBackground = true }.Start();
            // Waits up to 60 s for the server to write its public key, then a further 300 ms
            // before the first request.
            for (int i = 0; i < 600 && !File.Exists(Path.Combine(s_sServerDir, "pubkey.xml")); i++)
                Thread.Sleep(100);
            Thread.Sleep(300);
        }

        static void PointAt(string sURL, string sPubKeyXML)
        {
            SetHklm(@"Software\Microsoft\Windows\CurrentVersion\Setup\State", "ImageState", "IMAGE_STATE_COMPLETE");
            SetHklm(Fixed(S_UPDATES), "sUpdatesURL", sURL);
            // Null installs the server's own key. Any other key makes signature validation fail.
            // The key sits under TRO, the region seen in the query.
            SetHklm(Fixed(S_UPDATES + @"\TRO\PubKeys"), "key1", sPubKeyXML ?? File.ReadAllText(Path.Combine(s_sServerDir, "pubkey.xml")));
        }

        static string Fetch(out RC rc, bool fNetwork = true)
        {
            // bool.ToString gives "True" or "False". "0" also reads from the cache.
            return ProcCmd(out rc, "Get.UpdatesXML", fNetwork.ToString())[0];
        }

        static string LastQuery()
        {
            return File.ReadAllText(Path.Combine(s_sServerDir, "last-query.txt"));
        }

        [Fact]
        public void FetchSendsStatesAndUsageThenSavesThemAndPostsHealthLogs()
        {
            PointAt("http://127.0.0.1:" + N_SERVER_PORT + "/updates", null);
            SetHklm(S_ALERT_ITEM, "Presented", "1");
            SetHklm(@"SOFTWARE\Solvimex\TSU\TSS", "TosAppPoll", 12);
            SetHklm(@"Software\Solvimex\TPHM", "Active", 2);
            SetHklm(@"SOFTWARE\Solvimex\TSU\Plugins\pchealthinfo\Settings", "HealthDataTransfer", 2);
            string sLogs = Path.Combine(s_sAllUsers, "Solvimex", "TPHM", "Logs");
            Directory.CreateDirectory(sLogs);
            File.WriteAllText(Path.Combine(sLogs, "day1.log"), "temp=40");
            // The culture set here reaches the query as culture=de-DE.
            ProcCmd(out RC rcSet, "Set.CultureInfo", "de-DE");

            RC rc;
            Assert.Equal(s_sFeed, Fetch(out rc));
            Assert.Equal(RC.Success, rc);
            string sQuery = LastQuery();
            Assert.StartsWith("/updates?pn=PSK1JE-0HU00LEN&sn=ZA123456&region=TRO&culture=de-DE&items=", sQuery);
            // Presented=1 is reported as 7001:a:1; once Viewed is set, it becomes 7001:a:2.
            Assert.Contains("7001:a:1;", sQuery);
            Assert.Contains("&nTosAppPoll=12&nBBRun=", sQuery);

            Assert.Equal("Presented", GetHklm(@"SOFTWARE\Solvimex\TSU\Reported\Data Items\7001", "LastStatus"));
            // The poll counter is sent and then reset to 0.
            Assert.Equal("0", GetHklm(@"SOFTWARE\Solvimex\TSU\TSS", "TosAppPoll"));
            Assert.Equal("http://127.0.0.1:" + N_SERVER_PORT + "/health", GetHklm(@"SOFTWARE\Solvimex\TSU\Health", "sHealthUpdateURL"));
            string sPosted = Path.Combine(s_sServerDir, "health", "ZA123456-day1.log");
            // Logs are posted asynchronously, as <serial>-<log name>, so this waits up to 5 s.
            for (int i = 0; i < 50 && !File.Exists(sPosted); i++)
                Thread.Sleep(100);
            Assert.Equal("temp=40", File.ReadAllText(sPosted));

            // Reported once: the next request carries no items until the state changes.
            Fetch(out rc);
            Assert.Contains("&items=&", LastQuery());
            SetHklm(S_ALERT_ITEM, "Viewed", "1");
            Fetch(out rc);
            Assert.Contains("&items=7001:a:2;&", LastQuery());
        }

        [Fact]
        public void NoLogsArePostedWithoutTheUsersAgreement()
        {
            PointAt("http://127.0.0.1:" + N_SERVER_PORT + "/updates", null);
            SetHklm(@"SOFTWARE\Solvimex\TSU\Plugins\pchealthinfo\Settings", "HealthDataTransfer", 1);
            string sLogs = Path.Combine(s_sAllUsers, "Solvimex", "TPHM", "Logs");
            Directory.CreateDirectory(sLogs);
            File.WriteAllText(Path.Combine(sLogs, "refused.log"), "x");
            RC rc;
            Fetch(out rc);
            // Posting is asynchronous, so absence can only be checked after a wait.
            Thread.Sleep(1500);
            Assert.False(File.Exists(Path.Combine(s_sServerDir, "health", "ZA123456-refused.log")));
            // Removed so later fetches that have the agreement do not post it.
            File.Delete(Path.Combine(sLogs, "refused.log"));
        }

        [Fact]
        public void OtherKeyGivesErrValidationAndLeavesTheCache()
        {
            PointAt("http://127.0.0.1:" + N_SERVER_PORT + "/updates", null);
            RC rc;
            Fetch(out rc);
            // The cache is overwritten after a valid fetch. A rejected feed must not replace it.
            File.WriteAllText(CUpdatesXML.GetCachePath(), "cached copy");
            PointAt("http://127.0.0.1:" + N_SERVER_PORT + "/updates", new RSACryptoServiceProvider(1024).ToXmlString(false));
            Assert.Equal("", Fetch(out rc));
            Assert.Equal(RC.errValidation, rc);
            // An offline fetch answers the cached copy.
            Assert.Equal("cached copy", Fetch(out rc, false));
            Assert.Equal(RC.Success, rc);
            Assert.Equal("cached copy", ProcCmd(out rc, "Get.UpdatesXML", "0")[0]);
        }

        [Fact]
        public void ServerDownGivesErrNetworkAndNoCacheGivesFileNotFound()
        {
            // Nothing listens on 41299.
            PointAt("http://127.0.0.1:41299/updates", null);
            RC rc;
            Fetch(out rc);
            Assert.Equal(RC.errNetwork, rc);
            ProcCmd(out rc, "Get.UpdatesXML", "1");
            Assert.Equal(RC.errNetwork, rc);
            // With no cache, an offline fetch gives fileNotFound.
            File.Delete(CUpdatesXML.GetCachePath());
            Fetch(out rc, false);
            Assert.Equal(RC.fileNotFound, rc);
        }

        [Fact]
        public void ProxySettingTakesEffectInTheNextRequest()
        {
            PointAt("http://updates.test/updates", null);
            RC rc;
            ProcCmd(out rc, "Set.ProxyURI", "http://127.0.0.1:" + N_SERVER_PORT + "/");
            try
            {
                Assert.Equal(s_sFeed, Fetch(out rc));
                Assert.StartsWith("http://updates.test/updates?pn=", LastQuery());
            }
            finally
            {
                // Cleared even on failure, so later fetches go direct.
                ProcCmd(out rc, "Set.ProxyURI", "");
            }
        }
    }
}
