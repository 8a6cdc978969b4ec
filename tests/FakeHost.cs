using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PluginLib;

namespace Tests
{
    /// <summary>Does the host's part for one plug-in and records what the plug-in asks of it.</summary>
    public class FakeHost : IPluginContainer
    {
        /// <summary>
        /// Only Region and TSSOOBEActivated are set; GetProperty gives null for any other name.
        /// </summary>
        public readonly Dictionary<string, string> m_dictProperties = new Dictionary<string, string>();
        public readonly List<string> m_listCalls = new List<string>();
        public Bitmap m_bmTabImage;
        public string m_sSwitchedTo;

        public FakeHost(string sRegion, string sOOBE)
        {
            m_dictProperties["Region"] = sRegion;
            m_dictProperties["TSSOOBEActivated"] = sOOBE;
        }

        public void SwitchPlugin(Plugin piTarget, string sPageName) { m_sSwitchedTo = sPageName; }
        public void SetTabImage(Plugin piSender, Bitmap bmImage) { m_bmTabImage = bmImage; }
        public void ShowUserMessage(Plugin piSender, string sCaption, string sMessage, UserMessageFlags flags, SeverityLevel severity)
        {
            // Caption and flags are dropped, so tests match on "severity: message" only.
            m_listCalls.Add(severity + ": " + sMessage);
        }
        public void PluginReady(Plugin piSender) { m_listCalls.Add("ready"); }
        public string GetProperty(string sName) { string s; return m_dictProperties.TryGetValue(sName, out s) ? s : null; }

        /// <summary>Runs the form message loop until the plug-in reports ready.</summary>
        public void PumpUntilReady()
        {
            // Gives up after 100 rounds of 50 ms, about five seconds, without failing; callers
            // must check for "ready" themselves.
            for (int i = 0; i < 100 && !m_listCalls.Contains("ready"); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
        }

        public static T Find<T>(Control page, string sName) where T : Control
        {
            return (T)page.Controls.Find(sName, true)[0];
        }
    }
}
