using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Xml;

using PrivotixXmlData;
using PluginLib;

using Alerts.Properties;

namespace Alerts
{
    /// <summary>
    /// The Alerts plug-in. Reads the alerts out of the server data (the updates feed), keeps each
    /// alert's Presented, Viewed and Deleted states as "1" under Plugins\alerts\Data Items\ID, and
    /// tells the user of new alerts as the notification level allows.
    /// </summary>
    public class AlertsPlugin : Plugin
    {
        public enum NotificationLevel
        {
            All = 0,
            CriticalOnly = 1
        }

        private const string S_SETTINGS = "Settings";
        private const string S_NOTIFICATION_LEVEL = "NotificationLevel";
        private const string S_DATA_ITEMS = "Data Items\\";

        private static TraceSource tsTracer = new TraceSource("Alerts.AlertsPlugin");

        public event AlertsChangedEventHandler AlertsChanged;
        public event NotificationLevelChangedEventHandler NotificationLevelChanged;

        private Dictionary<string, Alert> m_dictAlerts = new Dictionary<string, Alert>();
        private List<Alert> m_listNewAlerts = new List<Alert>();
        private NotificationLevel m_level = NotificationLevel.All;

        public AlertsPlugin()
        {
            m_nDisplayOrder = 100;
            m_sCaption = Resources.PluginCaption;
            m_sName = "alerts";
            m_bmTabImage = Resources.Newspaper;
        }

        public Dictionary<string, Alert>.ValueCollection AlertsList
        {
            get { return m_dictAlerts.Values; }
        }

        public NotificationLevel Level
        {
            get { return m_level; }
            set
            {
                m_level = value;
                WriteProperty(S_SETTINGS, S_NOTIFICATION_LEVEL, (int)value);
                if (NotificationLevelChanged != null)
                {
                    NotificationLevelChanged(this);
                }
            }
        }

        public string NotificationLevelAsString
        {
            get { return m_level == NotificationLevel.CriticalOnly ? Resources.NotificationLevelCritical : Resources.NotificationLevelAll; }
        }

        public override uint Init(IPluginContainer picContainerApp)
        {
            uint nRC = 0;
            try
            {
                InitStateCheck();
                int nLevel = 0;
                ReadProperty(S_SETTINGS, S_NOTIFICATION_LEVEL, ref nLevel);
                // The cast accepts any stored integer unchecked; only 0 and 1 name a level.
                m_level = (NotificationLevel)nLevel;

                m_apipPages = new PluginPage[] { new HomePage(this), new SettingsPage(this) };
                nRC = base.Init(picContainerApp);
                // Raised after base.Init, so only handlers already subscribed by then receive the
                // stored level.
                if (NotificationLevelChanged != null)
                {
                    NotificationLevelChanged(this);
                }
            }
            catch (PluginException pex)
            {
                tsTracer.TraceEvent(TraceEventType.Error, 0, "{0}", pex);
                nRC = (uint)pex.Code;
            }
            catch (Exception ex)
            {
                tsTracer.TraceEvent(TraceEventType.Error, 0, "{0}", ex);
                nRC = (uint)UIComponentReturnCode.Failure;
            }
            return nRC;
        }

        /// <summary>Reads the alerts of the feed, refreshes the pages and tells of new ones.</summary>
        public override uint ProcessServerData(string sServerData)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the feed are not
                // fetched while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(sServerData);
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                // Alert's tsu: paths resolve only through this prefix binding.
                nsmgr.AddNamespace("tsu", Alert.S_TSU_NS);

                Dictionary<string, Alert> dictAlerts = new Dictionary<string, Alert>();
                // Only items with a category child whose text is exactly "alert" are read.
                foreach (XmlNode xItem in xmlDoc.SelectNodes("/rss/channel/item[category='alert']", nsmgr))
                {
                    Alert alt = new Alert(xItem, nsmgr);
                    // Items without a guid are skipped, and for a repeated guid the first item
                    // wins.
                    if (alt.Id != null && !dictAlerts.ContainsKey(alt.Id))
                    {
                        alt.Deleted = GetItemState(alt, "Deleted");
                        alt.Viewed = GetItemState(alt, "Viewed");
                        dictAlerts.Add(alt.Id, alt);
                    }
                }
                // The map is swapped whole, so alerts missing from this feed drop out and every
                // listed alert is a new object.
                m_dictAlerts = dictAlerts;
                // Cleared before AlertsChanged because the home page's handler rebuilds its list
                // and refills this one through TrackNewAlerts; NotifyNewAlerts must run after that
                // to count this refresh.
                m_listNewAlerts.Clear();
                if (AlertsChanged != null)
                {
                    AlertsChanged(this, new AlertsChangedEventArgs(null, AlertsChangedEventArgs.ChangeType.N_SERVER_REFRESH));
                }
                NotifyNewAlerts();
            }
            catch (Exception ex)
            {
                tsTracer.TraceEvent(TraceEventType.Error, 0, "{0}", ex);
                return (uint)UIComponentReturnCode.Failure;
            }
            return 0;
        }

        private bool GetItemState(Alert alt, string sState)
        {
            string sValue = null;
            ReadProperty(S_DATA_ITEMS + alt.Id, sState, ref sValue);
            // Only the exact string "1" counts as set; "0" and a missing value both read false.
            return sValue == "1";
        }

        /// <summary>Called for each alert the home page lists: one not presented before is new.</summary>
        public void TrackNewAlerts(Alert alt)
        {
            // Presented is stored at once, so an alert counts as new only the first time it is
            // listed, in any run, whether or not it is ever selected.
            if (!GetItemState(alt, "Presented"))
            {
                WriteProperty(S_DATA_ITEMS + alt.Id, "Presented", "1");
                m_listNewAlerts.Add(alt);
            }
        }

        /// <summary>The message counts the new alerts the level allows; the tab image shows whether there are any.</summary>
        private void NotifyNewAlerts()
        {
            // Under CriticalOnly, non-critical alerts are still marked Presented but not counted,
            // so they are never announced later.
            int cNew = m_listNewAlerts.FindAll(alt => alt.Critical || m_level == NotificationLevel.All).Count;
            m_bmTabImage = cNew > 0 ? Resources.BangInCircleBmp : Resources.Newspaper;
            m_picContainerApp.SetTabImage(this, m_bmTabImage);
            if (cNew > 0)
            {
                string sMessage = cNew == 1 ? Resources.YouHaveOneNewAlert : string.Format(Resources.YouHaveNewAlerts, cNew);
                m_picContainerApp.ShowUserMessage(this, Resources.PluginCaption, sMessage, UserMessageFlags.OK, SeverityLevel.Information);
            }
        }

        /// <summary>fDelete true deletes the alert, false restores it; the state is kept with the alert's data item.</summary>
        public void DeleteAlert(object oSender, Alert alt, bool fDelete)
        {
            alt.Deleted = fDelete;
            // "0" is written rather than removed; GetItemState reads it as not deleted.
            WriteProperty(S_DATA_ITEMS + alt.Id, "Deleted", fDelete ? "1" : "0");
            if (AlertsChanged != null)
            {
                AlertsChanged(oSender, new AlertsChangedEventArgs(alt, fDelete ? AlertsChangedEventArgs.ChangeType.N_ALERT_DELETED : AlertsChangedEventArgs.ChangeType.N_ALERT_UNDELETED));
            }
        }

        public override uint GetActiveItemCount()
        {
            // Relies on Init having put the HomePage first in m_apipPages.
            return ((HomePage)m_apipPages[0]).GetActiveAlertCount();
        }

        /// <summary>Keeps the Viewed state of the alerts the user has seen, then saves.</summary>
        public override uint Save()
        {
            foreach (Alert alt in m_dictAlerts.Values)
            {
                if (alt.Viewed)
                {
                    // Only true is written, so Save never clears a stored Viewed state.
                    WriteProperty(S_DATA_ITEMS + alt.Id, "Viewed", "1");
                }
            }
            return base.Save();
        }
    }
}
