using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Alerts;
using PrivotixXmlData;
using Xunit;
using static Tests.ServiceFixture;

namespace Tests
{
    /// <summary>The Alerts plug-in and its home page as the host joins them, fed with server data.</summary>
    public class AlertsTests : TestEnv
    {
        /// <summary>
        /// Per-alert state is saved under this key plus the alert's guid, e.g. S_ITEMS + "A2". Each
        /// test uses its own guid prefix, so state saved by another test does not count.
        /// </summary>
        const string S_ITEMS = @"SOFTWARE\Solvimex\TSU\Plugins\alerts\Data Items\";

        /// <summary>
        /// Three alerts: 1 is critical with both dates and an escaped HTML description, 2 has met
        /// dependencies, 3 has neither dates nor flags. Extra items come after them.
        /// </summary>
        static string Feed(string sPrefix, params string[] sExtraItems)
        {
            string sItems = "<item><guid>" + sPrefix + "1</guid><category>alert</category><title>Battery recall</title><tsu:critical>true</tsu:critical>"
                + "<pubDate>Tue, 19 Jan 2010 08:00:00 GMT</pubDate><tsu:updated>Mon, 01 Feb 2010 08:00:00 GMT</tsu:updated>"
                + "<description>&lt;p&gt;Replace it&lt;/p&gt;</description></item>"
                + "<item><guid>" + sPrefix + "2</guid><category>alert</category><title>BIOS update</title><tsu:dependenciesMet>true</tsu:dependenciesMet></item>"
                + "<item><guid>" + sPrefix + "3</guid><category>alert</category><title>Driver tip</title></item>";
            // The tsu prefix has to be declared here, or the tsu: elements make the feed invalid
            // XML.
            return "<rss xmlns:tsu=\"http://www.dorrivia.com/\"><channel>" + sItems + string.Concat(sExtraItems) + "</channel></rss>";
        }

        /// <summary>
        /// Init and ProcessServerData must both answer 0, so a feed the plug-in refuses fails here
        /// rather than in a later assertion.
        /// </summary>
        static AlertsPlugin Load(FakeHost host, string sFeed)
        {
            AlertsPlugin pi = new AlertsPlugin();
            Assert.Equal(0u, pi.Init(host));
            Assert.Equal(0u, pi.ProcessServerData(sFeed));
            return pi;
        }

        /// <summary>
        /// Page 0 is the home page with the list; page 1 holds the settings.
        /// </summary>
        static ListBox List(AlertsPlugin pi) { return FakeHost.Find<ListBox>(pi.m_apipPages[0], "m_lbAlerts"); }
        static string[] Items(AlertsPlugin pi)
        {
            string[] sItems = new string[List(pi).Items.Count];
            for (int i = 0; i < sItems.Length; i++) sItems[i] = List(pi).Items[i].ToString();
            return sItems;
        }
        static string Text(AlertsPlugin pi, string sName) { return FakeHost.Find<Control>(pi.m_apipPages[0], sName).Text; }
        /// <summary>
        /// Reaches private instance handlers by name, so renaming one breaks the test only at run
        /// time, as a null method.
        /// </summary>
        static object Call(object o, string sMethod, params object[] args)
        {
            return o.GetType().GetMethod(sMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        [Fact]
        public void ThreeAlertsAreListedAndAnnounced()
        {
            FakeHost host = new FakeHost("TAIS", "false");
            AlertsPlugin pi = Load(host, Feed("A"));
            Assert.Equal(new[] { "Battery recall", "BIOS update", "Driver tip" }, Items(pi));
            Assert.Equal(3u, pi.GetActiveItemCount());
            Assert.Equal(new[] { "Information: You have 3 new alerts!\nPlease go to the Home page to view the alerts." }, host.m_listCalls.ToArray());
            Assert.Equal(204, host.m_bmTabImage.GetPixel(8, 8).R); // the attention image
            pi.Save();
            // All three alerts are saved as presented once announced, which is what silences the
            // second load below.
            Assert.Equal("1", GetHklm(S_ITEMS + "A2", "Presented"));

            host.m_listCalls.Clear();
            pi.ProcessServerData(Feed("A")); // already presented: no message, the plain image
            Assert.Empty(host.m_listCalls);
            Assert.NotEqual(204, host.m_bmTabImage.GetPixel(8, 8).R);
        }

        [Fact]
        public void SelectingShowsTheDetailsAndMarksViewed()
        {
            AlertsPlugin pi = Load(new FakeHost("TAIS", "false"), Feed("S"));
            List(pi).SelectedIndex = 0;
            Assert.Equal("Battery recall", Text(pi, "m_lblAlertTitle"));
            Assert.Equal("CRITICAL ALERT", Text(pi, "m_lblCategory"));
            Assert.Equal("First posted: " + new DateTime(2010, 1, 19).ToShortDateString(), Text(pi, "m_lblFirstPosted"));
            Assert.Equal("Last updated: " + new DateTime(2010, 2, 1).ToShortDateString(), Text(pi, "m_lblLastUpdated"));
            Alert alt = (Alert)List(pi).SelectedItem;
            Assert.Equal("<p>Replace it</p>", alt.HtmlDesc);

            List(pi).SelectedIndex = 2;
            Assert.Equal("", Text(pi, "m_lblCategory"));
            Assert.Equal("", Text(pi, "m_lblFirstPosted"));

            alt.Viewed = true; // as drawing the selected row does
            pi.Save();
            Assert.Equal("1", GetHklm(S_ITEMS + "S1", "Viewed"));
        }

        [Fact]
        public void DeleteSelectsTheNeighbourAndKeepsTheAlertDeleted()
        {
            AlertsPlugin pi = Load(new FakeHost("TAIS", "false"), Feed("D"));
            Button btnDelete = FakeHost.Find<Button>(pi.m_apipPages[0], "m_btnDelete");
            List(pi).SelectedIndex = 1;
            btnDelete.PerformClick();
            Assert.Equal(2, List(pi).Items.Count);
            Assert.Equal("Driver tip", List(pi).SelectedItem.ToString());
            btnDelete.PerformClick();
            btnDelete.PerformClick();
            Assert.Equal(new[] { "There are no alerts." }, Items(pi));
            Assert.False(List(pi).Enabled);
            Assert.Equal(0u, pi.GetActiveItemCount());

            pi.ProcessServerData(Feed("D"));
            Assert.Equal(0u, pi.GetActiveItemCount());
            pi.Save();
            Assert.Equal("1", GetHklm(S_ITEMS + "D2", "Deleted"));
            Assert.Equal("1", GetHklm(S_ITEMS + "D2", "Presented"));

            Alert alt = new List<Alert>(pi.AlertsList).Find(a => a.Id == "D2");
            // With false the alert comes back into the list and is selected.
            pi.DeleteAlert(this, alt, false);
            Assert.Equal("BIOS update", List(pi).SelectedItem.ToString());
        }

        [Fact]
        public void SettingsPageSetsTheLevelThatLabelAndMessageFollow()
        {
            FakeHost host = new FakeHost("TAIS", "false");
            AlertsPlugin pi = Load(host, Feed("L"));
            Assert.Equal("All alerts", Text(pi, "m_lblNotificationLevelValue"));
            // Null sender and event arguments: the handler must not use them.
            Call(pi.m_apipPages[0], "Settings_LinkClicked", null, null);
            Assert.Equal("alerts.settings", host.m_sSwitchedTo);

            FakeHost.Find<RadioButton>(pi.m_apipPages[1], "m_rbCritical").Checked = true;
            Assert.Equal("Critical alerts only", Text(pi, "m_lblNotificationLevelValue"));
            pi.Save();

            host = new FakeHost("TAIS", "false");
            // A new prefix makes all three alerts new again; at CriticalOnly only the critical
            // one, M1, is announced, so the message says one alert.
            pi = Load(host, Feed("M"));
            Assert.Equal(AlertsPlugin.NotificationLevel.CriticalOnly, pi.Level);
            Assert.True(FakeHost.Find<RadioButton>(pi.m_apipPages[1], "m_rbCritical").Checked);
            Assert.Equal(new[] { "Information: You have one new alert!\nPlease go to the Home page to view the alert." }, host.m_listCalls.ToArray());
            // Put the saved level back to All, as later loads read it from the saved settings and
            // the other tests expect all three announced.
            pi.Level = AlertsPlugin.NotificationLevel.All;
            pi.Save();
        }

        [Fact]
        public void NoAlertsShowsThePlaceholderDisabled()
        {
            FakeHost host = new FakeHost("TAIS", "false");
            AlertsPlugin pi = Load(host, "<rss><channel><item><guid>U1</guid><category>update</category><title>Not an alert</title></item></channel></rss>");
            Assert.Equal(new[] { "There are no alerts." }, Items(pi));
            Assert.False(List(pi).Enabled);
            Assert.False(FakeHost.Find<Button>(pi.m_apipPages[0], "m_btnDelete").Enabled);
            Assert.Equal(0u, pi.GetActiveItemCount());
            Assert.Empty(host.m_listCalls);
        }

        [Fact]
        public void FeedItemsWithUnmetDependenciesAreLeftOut()
        {
            AlertsPlugin pi = Load(new FakeHost("TAIS", "false"), Feed("F",
                "<item><guid>F4</guid><category>alert</category><title>Needs newer BIOS</title><tsu:dependenciesMet>false</tsu:dependenciesMet></item>"));
            // F4, with dependencies not met, stays in AlertsList but is not counted active: 4
            // listed, 3 active.
            Assert.Equal(4, pi.AlertsList.Count);
            Assert.Equal(3u, pi.GetActiveItemCount());
            Assert.Null(new List<Alert>(pi.AlertsList).Find(a => a.Id == "F3").Posted);
        }

        /// <summary>
        /// The page's own content loads; any other link is cancelled, and one that is not http,
        /// https or mailto goes no further. (Mono cannot shell-execute a URL, so the handing on of
        /// web links is not run here: it would end in the page's error box.)
        /// </summary>
        [Fact]
        public void OtherLinksAreCancelledAndNotHandedOn()
        {
            AlertsPlugin pi = Load(new FakeHost("TAIS", "false"), Feed("W"));
            foreach (string sUrl in new[] { "about:blank", "file:///etc/passwd", "javascript:alert(1)", "ftp://example.test/x" })
            {
                WebBrowserNavigatingEventArgs args = new WebBrowserNavigatingEventArgs(new Uri(sUrl), "");
                Call(pi.m_apipPages[0], "Details_Navigating", null, args);
                Assert.Equal(sUrl != "about:blank", args.Cancel);
            }
        }
    }
}
