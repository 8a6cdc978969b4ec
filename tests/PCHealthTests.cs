using System.Windows.Forms;
using PCHealthInfo;
using PluginLib;
using Xunit;
using static Tests.ServiceFixture;

namespace Tests
{
    /// <summary>The PC Health plug-in as the host drives it, reading the registry through the running service.</summary>
    public class PCHealthTests : TestEnv
    {
        const string S_SETTINGS = @"SOFTWARE\Solvimex\TSU\Plugins\pchealthinfo\Settings";

        /// <summary>
        /// Starts the shared engine before Init, because the plug-in reads these two values through
        /// the running service. A wrong return code fails the test here.
        /// </summary>
        static PCHealthInfoPlugin InitPlugin(FakeHost host, int nActive, string sTxEnabled, uint nExpectedRC = 0)
        {
            Start();
            SetHklm(@"Software\Solvimex\TPHM", "Active", nActive);
            SetHklm(@"SOFTWARE\Solvimex\TSU\Health", "fEnabledHealthUpdate", sTxEnabled);
            PCHealthInfoPlugin pi = new PCHealthInfoPlugin();
            Assert.Equal(nExpectedRC, pi.Init(host));
            return pi;
        }

        static string Agreement(PCHealthInfoPlugin pi)
        {
            return FakeHost.Find<TextBox>(pi.m_apipPages[0], "m_tbAgreement").Text;
        }

        [Fact]
        public void ShowsTheAgreementOfTheRegionAndTheOeTexts()
        {
            // 0 means no choice is stored (Save writes "0" for Ask me later), so each Init below
            // shows the undecided agreement page.
            SetHklm(S_SETTINGS, "HealthDataTransfer", 0);
            Assert.Contains("(TAIS)", Agreement(InitPlugin(new FakeHost("TAIS", "false"), 2, "true")));
            Assert.Contains("(TRO)", Agreement(InitPlugin(new FakeHost("TRO", "false"), 2, "true")));
            Assert.Contains("(TJPN)", Agreement(InitPlugin(new FakeHost("TJPN", "false"), 2, "true")));
            // An unknown region still initializes and just shows an empty agreement.
            Assert.Equal("", Agreement(InitPlugin(new FakeHost("XYZ", "false"), 2, "true")));

            // The host's second argument selects the first-start texts: a different agreement,
            // header and enable button.
            PCHealthInfoPlugin pi = InitPlugin(new FakeHost("TAIS", "true"), 2, "true");
            Assert.Contains("(TAIS, first start)", Agreement(pi));
            Assert.Contains("came turned on", FakeHost.Find<Label>(pi.m_apipPages[0], "m_lblHeader").Text);
            Assert.StartsWith("I agree", FakeHost.Find<RadioButton>(pi.m_apipPages[0], "m_rbEnableDataTx").Text);
        }

        [Fact]
        public void ChoicesSetTheTabImageAndAreSavedAsTwoOneZero()
        {
            SetHklm(S_SETTINGS, "HealthDataTransfer", 0);
            FakeHost host = new FakeHost("TAIS", "false");
            PCHealthInfoPlugin pi = InitPlugin(host, 2, "true");
            Control page = pi.m_apipPages[0];
            Assert.True(FakeHost.Find<RadioButton>(page, "m_rbAskMeLater").Checked);
            // The tab image with Ask me later checked is the reference. Only that choice may bring
            // it back.
            int nAttention = host.m_bmTabImage.GetPixel(0, 0).ToArgb();

            foreach (var choice in new[] { new { sButton = "m_rbEnableDataTx", sStored = "2" }, new { sButton = "m_rbDisableDataTx", sStored = "1" }, new { sButton = "m_rbAskMeLater", sStored = "0" } })
            {
                FakeHost.Find<RadioButton>(page, choice.sButton).Checked = true;
                // The pixel equals the reference exactly when the choice is Ask me later.
                Assert.Equal(choice.sStored == "0", host.m_bmTabImage.GetPixel(0, 0).ToArgb() == nAttention);
                Assert.Equal(0u, pi.Save());
                Assert.Equal(choice.sStored, GetHklm(S_SETTINGS, "HealthDataTransfer"));
            }

            FakeHost.Find<RadioButton>(page, "m_rbDisableDataTx").Checked = true;
            pi.Save();
            pi.Stop();
            page = InitPlugin(new FakeHost("TAIS", "false"), 2, "false").m_apipPages[0]; // a stored choice needs no transfer feature
            Assert.True(FakeHost.Find<RadioButton>(page, "m_rbDisableDataTx").Checked);
            // Once a choice is stored, Ask me later can no longer be picked.
            Assert.False(FakeHost.Find<RadioButton>(page, "m_rbAskMeLater").Enabled);
            // Tests share one registry, so the next test must start with no stored choice.
            SetHklm(S_SETTINGS, "HealthDataTransfer", 0);
        }

        [Fact]
        public void StartWarnsWhenNoChoiceIsStoredThenReportsReady()
        {
            SetHklm(S_SETTINGS, "HealthDataTransfer", 0);
            FakeHost host = new FakeHost("TAIS", "false");
            PCHealthInfoPlugin pi = InitPlugin(host, 2, "true");
            Assert.Equal(0u, pi.Start());
            // Start's messages reach the host only through its message pump, so they are counted
            // after pumping.
            host.PumpUntilReady();
            Assert.Equal(2, host.m_listCalls.Count);
            Assert.StartsWith("Warning: You have not yet chosen", host.m_listCalls[0]);
            Assert.Equal("ready", host.m_listCalls[1]);
        }

        [Fact]
        public void InitFailsWhenOffOrTransferOffOrServiceDown()
        {
            SetHklm(S_SETTINGS, "HealthDataTransfer", 0);
            uint nFailure = (uint)UIComponentReturnCode.Failure;
            // Active 1 fails, and so does a disabled transfer feature.
            InitPlugin(new FakeHost("TAIS", "false"), 1, "true", nFailure);
            InitPlugin(new FakeHost("TAIS", "false"), 2, "false", nFailure);
            // Nothing listens on 41299, so the plug-in cannot reach the service. The key goes
            // through Fixed because the service reads its settings under that form.
            SetHklm(Fixed(@"SOFTWARE\Solvimex\TSU\Updates"), "nPortBind", "41299");
            try
            {
                InitPlugin(new FakeHost("TAIS", "false"), 2, "true", nFailure);
            }
            finally
            {
                // Restored even on failure, or every later test would lose the engine.
                SetHklm(Fixed(@"SOFTWARE\Solvimex\TSU\Updates"), "nPortBind", N_PORT.ToString());
            }
        }
    }
}
