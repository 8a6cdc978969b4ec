// Stand-in for the host application that loads the plug-ins, which is not to be had. It does the
// host's part and no more:
//   PluginHost.exe [NAME=VALUE ...] [/serverdata:FILE] PLUGIN.dll ...
// loads each plug-in assembly, creates its plug-ins, Inits each with this form as its
// IPluginContainer, shows each one whose Init succeeded as a tab, calls Start, hands FILE's text
// to ProcessServerData, and calls Save then Stop when it closes. GetProperty answers from the
// NAME=VALUE arguments (e.g. Region=TAIS TSSOOBEActivated=false).
namespace PluginHost
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using PluginLib;

    public class HostForm : Form, IPluginContainer
    {
        private readonly TabControl m_tabPlugins = new TabControl { Dock = DockStyle.Fill };
        private readonly ImageList m_imlTabs = new ImageList();
        private readonly Dictionary<string, string> m_dictProperties = new Dictionary<string, string>();
        private readonly List<Plugin> m_listPlugins = new List<Plugin>();
        private readonly List<Plugin> m_listCreated = new List<Plugin>();
        private string m_sServerData = null;
        private readonly List<string> m_listPluginDirs = new List<string>();

        public HostForm(string[] args)
        {
            Text = "Plug-in host";
            ClientSize = new Size(800, 600);
            m_tabPlugins.ImageList = m_imlTabs;
            // A plug-in's own dependencies are found beside it.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                foreach (string sDir in m_listPluginDirs)
                {
                    string sPath = Path.Combine(sDir, new AssemblyName(e.Name).Name + ".dll");
                    if (File.Exists(sPath)) return Assembly.LoadFrom(sPath);
                }
                return null;
            };
            Controls.Add(m_tabPlugins);
            Button btnClose = new Button { Text = "Close", Dock = DockStyle.Bottom };
            btnClose.Click += (sender, e) => Close();
            Controls.Add(btnClose);

            foreach (string sArg in args)
            {
                if (sArg.StartsWith("/serverdata:"))
                {
                    m_sServerData = File.ReadAllText(sArg.Substring("/serverdata:".Length));
                }
                else if (sArg.Contains("=") && !File.Exists(sArg))
                {
                    m_dictProperties[sArg.Substring(0, sArg.IndexOf('='))] = sArg.Substring(sArg.IndexOf('=') + 1);
                }
                else
                {
                    m_listPluginDirs.Add(Path.GetDirectoryName(Path.GetFullPath(sArg)));
                    foreach (Type type in Assembly.LoadFrom(sArg).GetTypes())
                    {
                        if (typeof(Plugin).IsAssignableFrom(type) && !type.IsAbstract)
                        {
                            m_listCreated.Add((Plugin)Activator.CreateInstance(type));
                        }
                    }
                }
            }
            m_listCreated.Sort((a, b) => a.m_nDisplayOrder.CompareTo(b.m_nDisplayOrder));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            foreach (Plugin pi in m_listCreated)
            {
                uint nRC = pi.Init(this);
                Console.WriteLine("{0}: Init returned {1}", pi.m_sName, nRC);
                if (nRC != 0)
                {
                    continue;
                }
                m_listPlugins.Add(pi);
                TabPage tab = new TabPage(pi.m_sCaption) { Tag = pi };
                m_tabPlugins.TabPages.Add(tab);
                SetTabImage(pi, pi.m_bmTabImage);
                if (pi.m_apipPages.Length > 0)
                {
                    ShowPage(tab, pi.m_apipPages[0]);
                }
            }
            foreach (Plugin pi in m_listPlugins)
            {
                pi.Start();
                if (m_sServerData != null)
                {
                    pi.ProcessServerData(m_sServerData);
                }
            }
        }

        private static void ShowPage(TabPage tab, PluginPage page)
        {
            tab.Controls.Clear();
            page.Dock = DockStyle.Fill;
            tab.Controls.Add(page);
        }

        private TabPage FindTab(Plugin pi)
        {
            foreach (TabPage tab in m_tabPlugins.TabPages)
            {
                if (tab.Tag == pi) return tab;
            }
            return null;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            foreach (Plugin pi in m_listPlugins)
            {
                pi.Save();
                pi.Stop();
            }
            base.OnFormClosing(e);
        }

        public void SwitchPlugin(Plugin piTarget, string sPageName)
        {
            TabPage tab = FindTab(piTarget);
            PluginPage page = Array.Find(piTarget.m_apipPages, p => p.m_sPageName == sPageName);
            if (tab != null && page != null)
            {
                ShowPage(tab, page);
                m_tabPlugins.SelectedTab = tab;
            }
        }

        public void SetTabImage(Plugin piSender, Bitmap bmImage)
        {
            TabPage tab = FindTab(piSender);
            if (tab != null && bmImage != null)
            {
                if (tab.ImageIndex < 0)
                {
                    m_imlTabs.Images.Add(bmImage);
                    tab.ImageIndex = m_imlTabs.Images.Count - 1;
                }
                else
                {
                    m_imlTabs.Images[tab.ImageIndex] = bmImage; // each tab keeps its one slot
                    m_tabPlugins.Invalidate();
                }
            }
        }

        public void ShowUserMessage(Plugin piSender, string sCaption, string sMessage, UserMessageFlags flags, SeverityLevel severity)
        {
            Console.WriteLine("{0}: message [{1}] {2}", piSender.m_sName, severity, sMessage);
            MessageBox.Show(this, sMessage, sCaption, MessageBoxButtons.OK,
                severity == SeverityLevel.Error ? MessageBoxIcon.Error : severity == SeverityLevel.Warning ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }

        public void PluginReady(Plugin piSender)
        {
            Console.WriteLine("{0}: ready", piSender.m_sName);
        }

        public string GetProperty(string sName)
        {
            string sValue;
            return m_dictProperties.TryGetValue(sName, out sValue) ? sValue : null;
        }

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new HostForm(args));
        }
    }
}
