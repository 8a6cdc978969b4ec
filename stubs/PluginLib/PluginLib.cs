// Stand-in for PluginLib, the plug-in API of the host application, which is not to be had. It holds
// only the members the Alerts and PC Health plug-ins call. Plug-in properties are kept under
// HKLM\SOFTWARE\Solvimex\TSU\Plugins\NAME\SECTION (NAME is m_sName), where other parts read them.
namespace PluginLib
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.Win32;

    public enum UIComponentReturnCode : uint { Success = 0, Failure, Busy }

    [Flags]
    public enum UserMessageFlags { OK = 0, OKCancel = 1, YesNo = 2 }

    public enum SeverityLevel { Information, Warning, Error }

    public class PluginException : Exception
    {
        public PluginException(UIComponentReturnCode code, string sMessage) : base(sMessage) { Code = code; }
        public UIComponentReturnCode Code { get; private set; }
    }

    /// <summary>What the host application offers its plug-ins.</summary>
    public interface IPluginContainer
    {
        void SwitchPlugin(Plugin piTarget, string sPageName);
        void SetTabImage(Plugin piSender, Bitmap bmImage);
        void ShowUserMessage(Plugin piSender, string sCaption, string sMessage, UserMessageFlags flags, SeverityLevel severity);
        void PluginReady(Plugin piSender);
        string GetProperty(string sName);
    }

    public class PluginPage : UserControl
    {
        public string m_sCaption;
        public string m_sPageName;
        public IPluginContainer m_picContainerApp;
        protected Plugin m_piParent;

        public PluginPage() { }

        public PluginPage(Plugin piParent) { m_piParent = piParent; }

        public virtual uint Init(IPluginContainer picContainerApp)
        {
            m_picContainerApp = picContainerApp;
            return 0;
        }

        public virtual uint Save() { return 0; }

        public virtual uint Stop() { return 0; }
    }

    public class Plugin
    {
        public const string S_PLUGINS_KEY = @"SOFTWARE\Solvimex\TSU\Plugins";

        public int m_nDisplayOrder;
        public string m_sCaption;
        public string m_sName;
        public Bitmap m_bmTabImage;
        public PluginPage[] m_apipPages = new PluginPage[0];
        public IPluginContainer m_picContainerApp;

        private readonly Dictionary<string, object> m_dictPending = new Dictionary<string, object>();
        private bool m_fInitialized = false;

        /// <summary>Throws when the plug-in was already initialized.</summary>
        protected void InitStateCheck()
        {
            if (m_fInitialized)
            {
                throw new PluginException(UIComponentReturnCode.Failure, m_sName + " is already initialized");
            }
        }

        /// <summary>Keeps the container, then Inits each page; the first failure is returned.</summary>
        public virtual uint Init(IPluginContainer picContainerApp)
        {
            m_picContainerApp = picContainerApp;
            m_fInitialized = true;
            foreach (PluginPage page in m_apipPages)
            {
                uint nRC = page.Init(picContainerApp);
                if (nRC != 0)
                {
                    return nRC;
                }
            }
            return 0;
        }

        public virtual uint Start() { return 0; }

        public virtual uint Stop()
        {
            foreach (PluginPage page in m_apipPages)
            {
                page.Stop();
            }
            return 0;
        }

        /// <summary>Writes what WriteProperty set to the registry, then saves each page.</summary>
        public virtual uint Save()
        {
            foreach (KeyValuePair<string, object> kv in m_dictPending)
            {
                int nSep = kv.Key.LastIndexOf('\n');
                using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(GetSectionKey(kv.Key.Substring(0, nSep))))
                {
                    rk.SetValue(kv.Key.Substring(nSep + 1), kv.Value);
                }
            }
            m_dictPending.Clear();
            foreach (PluginPage page in m_apipPages)
            {
                page.Save();
            }
            return 0;
        }

        public virtual uint GetActiveItemCount() { return 0; }

        public virtual uint ProcessServerData(string sServerData) { return 0; }

        public string GetSectionKey(string sSection)
        {
            return S_PLUGINS_KEY + "\\" + m_sName + "\\" + sSection;
        }

        private object ReadProperty(string sSection, string sName)
        {
            object oValue;
            if (m_dictPending.TryGetValue(sSection + "\n" + sName, out oValue))
            {
                return oValue;
            }
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(GetSectionKey(sSection)))
            {
                return rk == null ? null : rk.GetValue(sName);
            }
        }

        /// <summary>Leaves nValue as it is when nothing is stored.</summary>
        public bool ReadProperty(string sSection, string sName, ref int nValue)
        {
            object oValue = ReadProperty(sSection, sName);
            int nRead;
            if (oValue == null || !int.TryParse(oValue.ToString(), out nRead))
            {
                return false;
            }
            nValue = nRead;
            return true;
        }

        /// <summary>Leaves sValue as it is when nothing is stored.</summary>
        public bool ReadProperty(string sSection, string sName, ref string sValue)
        {
            object oValue = ReadProperty(sSection, sName);
            if (oValue == null)
            {
                return false;
            }
            sValue = oValue.ToString();
            return true;
        }

        public void WriteProperty(string sSection, string sName, int nValue)
        {
            m_dictPending[sSection + "\n" + sName] = nValue;
        }

        public void WriteProperty(string sSection, string sName, string sValue)
        {
            m_dictPending[sSection + "\n" + sName] = sValue;
        }
    }
}
