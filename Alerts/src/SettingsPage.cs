using System;
using System.Drawing;
using System.Windows.Forms;
using PluginLib;
using Alerts.Properties;

namespace Alerts
{
    /// <summary>The "alerts.settings" page: the notification level, all alerts or critical ones only.</summary>
    public class SettingsPage : PluginPage
    {
        private AlertsPlugin m_piAlerts;
        private RadioButton m_rbAll = new RadioButton { Location = new Point(12, 40), AutoSize = true };
        private RadioButton m_rbCritical = new RadioButton { Location = new Point(12, 66), AutoSize = true };
        private LinkLabel m_lblHome = new LinkLabel { Location = new Point(12, 100), AutoSize = true };

        public SettingsPage(Plugin piParent)
            : base(piParent)
        {
            m_piAlerts = (AlertsPlugin)piParent;
            m_sCaption = Resources.SettingsPageCaption;
            m_sPageName = "alerts.settings";

            Label lblTitle = new Label { Location = new Point(12, 12), AutoSize = true, Text = Resources.SettingsPageCaption };
            m_rbAll.Text = Resources.NotificationLevelAll;
            m_rbCritical.Text = Resources.NotificationLevelCritical;
            m_lblHome.Text = Resources.HomePageCaption;
            m_rbAll.Name = "m_rbAll";
            m_rbCritical.Name = "m_rbCritical";
            Controls.AddRange(new Control[] { lblTitle, m_rbAll, m_rbCritical, m_lblHome });

            m_rbAll.CheckedChanged += Level_CheckedChanged;
            m_rbCritical.CheckedChanged += Level_CheckedChanged;
            m_lblHome.LinkClicked += (sender, e) => m_picContainerApp.SwitchPlugin(m_piAlerts, "alerts.home");
        }

        public override uint Init(IPluginContainer picContainerApp)
        {
            uint nRC = base.Init(picContainerApp);
            // Critical is checked only when the stored level is CriticalOnly, and any other level
            // shows All. Setting Checked raises CheckedChanged, but the handler skips the write
            // because the level already matches.
            m_rbCritical.Checked = m_piAlerts.Level == AlertsPlugin.NotificationLevel.CriticalOnly;
            m_rbAll.Checked = !m_rbCritical.Checked;
            return nRC;
        }

        private void Level_CheckedChanged(object sender, EventArgs e)
        {
            AlertsPlugin.NotificationLevel level = m_rbCritical.Checked ? AlertsPlugin.NotificationLevel.CriticalOnly : AlertsPlugin.NotificationLevel.All;
            // A switch raises CheckedChanged on both buttons, once for the button losing its
            // check. Only the newly checked sender counts, and Level is set only when it differs.
            if (((RadioButton)sender).Checked && level != m_piAlerts.Level)
            {
                m_piAlerts.Level = level;
            }
        }
    }
}
