/*
 * Reports changes in the state of alert and software-update plugin items. ProcessPluginData lists
 * the item subkeys under the two plugin registry paths and works out each item's current state
 * from flag values. It compares that state with the one last saved under the Reported key and adds
 * only the items that differ to the list. BuildQueryString turns the list into ID:type:state
 * entries. SaveLastReportedItemStates writes the listed states back, so a later pass reports only
 * newer changes.
 */
using System.Collections.Generic;
using System.Text;
using System;
using System.ServiceProcess;
using Microsoft.Win32;
using libTMachInfo;

namespace TMachInfo
{
    /// <summary>
    /// Holds one item's ID, kind and state; the integer value of the state is what goes into the
    /// query string.
    /// </summary>
    public class ItemStatus
    {
        public enum eItemType
        {
            Alert = 0,
            SoftwareUpdate
        }

        /// <summary>
        /// Ordered by progress, so the values 0 to 4 go out as numbers. Enum.Parse reads a saved
        /// state back from either its name or its number.
        /// </summary>
        public enum eItemState
        {
            NotApplicable = 0,
            Presented,
            Viewed,
            Downloaded,
            Installed
        }

        String                  m_sItemID;
        eItemType               m_itemType;
        eItemState              m_itemState;

        public String ItemID
        {
            get
            {
                return m_sItemID;
            }
            set
            {
                m_sItemID = value;
            }
        }

        public eItemType Type
        {
            get
            {
                return m_itemType;
            }
            set
            {
                m_itemType = value;
            }
        }

        /// <summary>
        /// Maps the type to the letter used in the query string. A value outside the enum throws
        /// NotSupportedException, and BuildQueryString passes it on.
        /// </summary>
        public char TypeAsChar
        {
            get
            {
                char c;

                switch (m_itemType)
                {
                    case eItemType.SoftwareUpdate:
                       c = 's';
                       break;

                    case eItemType.Alert:
                        c = 'a';
                        break;

                    default:
                        throw new NotSupportedException("Unrecognized eItemType value!");
                }
                return c;
            }
        }

        public eItemState State
        {
            get
            {
                return m_itemState;
            }
            set
            {
                m_itemState = value;
            }
        }

        public ItemStatus (String sItemID, eItemType itemType, eItemState itemState)
        {
            m_sItemID = sItemID;
            m_itemType = itemType;
            m_itemState = itemState;
        }
    }

    public class ClientBehavior 
    {

        /// <summary>
        /// Filled by ProcessAlerts and ProcessSwUpdates and never cleared, so calling
        /// ProcessPluginData twice on one instance adds the changed items twice.
        /// </summary>
        List<ItemStatus>        m_listItemStatuses        = new List<ItemStatus>();

        const string S_DOWNLOADED_KEY   = "Downloaded";
        const string S_INSTALLED_KEY    = "Installed";
        const string S_LAST_STATUS      = "LastStatus";
        const string S_PRESENTED_KEY    = "Presented";
        const string S_VIEWED_KEY       = "Viewed";

        const string S_PLUGIN_REGPATH   = @"HKEY_LOCAL_MACHINE\SOFTWARE\Solvimex\TSU\Plugins";
        const string S_ALERTS_REGPATH   = @"HKEY_LOCAL_MACHINE\SOFTWARE\Solvimex\TSU\Plugins\alerts\Data Items";
        const string S_SWUPDATES_REGPATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\Solvimex\TSU\Plugins\swupdates\Data Items";
        const string S_REPORTED_ITEM_REGPATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\Solvimex\TSU\Reported\Data Items";

        public string BuildQueryString()
        {
            // The item count is only a starting capacity. For example, alert A1 now Viewed and
            // update U7 now Installed give A1:a:2;U7:s:4;. An empty list gives "".
            StringBuilder sbStr = new StringBuilder(m_listItemStatuses.Count);

            foreach (ItemStatus itemStatus in m_listItemStatuses)
            {
                sbStr.Append(itemStatus.ItemID + ":" + itemStatus.TypeAsChar + ":" + (int)itemStatus.State + ";");

            }

           return sbStr.ToString();

        }

        /// <summary>
        /// Checks the flags in increasing order, so the last one holding the string "1" wins; a
        /// Viewed flag gives Viewed even when Presented is unset. A non-string value throws on the
        /// cast, and the state reached so far is returned. An alert never gets past Viewed.
        /// </summary>
        private ItemStatus.eItemState GetAlertStatus(String sAlertID)
        {
            ItemStatus.eItemState itemState = ItemStatus.eItemState.NotApplicable;
            String sRegPath = S_ALERTS_REGPATH + "\\" + sAlertID;
            
            try
            {
                String sValue;
                sValue = (String)Registry.GetValue(sRegPath, S_PRESENTED_KEY, null);
                if (sValue == "1")
                {
                    itemState = ItemStatus.eItemState.Presented;
                }

                sValue = (String)Registry.GetValue(sRegPath, S_VIEWED_KEY, null);
                if (sValue == "1")
                {
                    itemState = ItemStatus.eItemState.Viewed;
                }


            }
            catch (Exception) 
            {
            }
            return itemState;
        }

        /// <summary>
        /// Returns NotApplicable when nothing is saved yet or the stored text does not parse. A new
        /// item that is still NotApplicable therefore counts as unchanged.
        /// </summary>
        private ItemStatus.eItemState GetItemStateLastReported(String sItemID)
        {
            ItemStatus.eItemState itemState = ItemStatus.eItemState.NotApplicable;
            try
            {
                String sRegPath = S_REPORTED_ITEM_REGPATH + "\\" + sItemID;
                String sValue = (String)Registry.GetValue(sRegPath, S_LAST_STATUS, null);
                if (sValue != null)
                {
                    itemState = (ItemStatus.eItemState)Enum.Parse(typeof(ItemStatus.eItemState), sValue);
                }
            }
            catch (Exception)
            {
            }

            return itemState;
        }

        public void SaveLastReportedItemStates()
        {
            foreach (ItemStatus itemStatus in m_listItemStatuses)
            {
                SetItemStateLastReported(itemStatus);
            }

        }

        private void SetItemStateLastReported(ItemStatus itemStatus)
        {
            try
            {
                String sRegPath = S_REPORTED_ITEM_REGPATH + "\\" + itemStatus.ItemID;
                // Registry.SetValue creates the item's key if it is missing. Failures are ignored,
                // so such an item is reported again on the next pass.
                Registry.SetValue(sRegPath, S_LAST_STATUS, itemStatus.State);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true with a new ItemStatus only when the current state differs from the saved
        /// one; otherwise itemStatus is null. A state that goes backwards, such as flags cleared,
        /// also counts as a change.
        /// </summary>
        private bool ProcessAlert(out ItemStatus itemStatus, String sAlertID)
        {
            bool bChanged = false;
            itemStatus = null;

            ItemStatus.eItemState currentState = GetAlertStatus(sAlertID);
            ItemStatus.eItemState lastReportedState = GetItemStateLastReported(sAlertID);
            if (currentState != lastReportedState)
            {
                bChanged = true;
                itemStatus = new ItemStatus(sAlertID, ItemStatus.eItemType.Alert, currentState);
            }
           return bChanged;
        }

        private void ProcessAlerts()
        {
            CCmdReg cmdReg = new CCmdReg();

            String[] saAlertIDs = null;

            // Each subkey name is an alert ID; if the subkeys cannot be listed, no alerts are
            // added.
            CMachInfo.ReturnCode rcode = cmdReg.EnumRegSubKeys(ref saAlertIDs, S_ALERTS_REGPATH);
            if (rcode == CMachInfo.ReturnCode.Success)
            {
                ItemStatus itemStatus;
                foreach (string sAlertID in saAlertIDs)
                {
                    if (ProcessAlert(out itemStatus, sAlertID) == true)
                    {
                        m_listItemStatuses.Add(itemStatus);
                    }
                }

            }
        }

        /// <summary>
        /// Same scheme as GetAlertStatus with two further flags. For example, Presented=1 and
        /// Downloaded=1 with Viewed unset gives Downloaded.
        /// </summary>
        private ItemStatus.eItemState GetSwUpdateStatus(String sSwUpdateID)
        {
            ItemStatus.eItemState itemState = ItemStatus.eItemState.NotApplicable;
            String sRegPath = S_SWUPDATES_REGPATH + "\\" + sSwUpdateID;

            try
            {
                String sValue;
                sValue = (String)Registry.GetValue(sRegPath, S_PRESENTED_KEY, null);
                if (sValue == "1")
                {
                    itemState = ItemStatus.eItemState.Presented;
                }

                sValue = (String)Registry.GetValue(sRegPath, S_VIEWED_KEY, null);
                if (sValue == "1")
                {
                    itemState = ItemStatus.eItemState.Viewed;
                }

                sValue = (String)Registry.GetValue(sRegPath, S_DOWNLOADED_KEY, null);
                if (sValue == "1")
                {
                    itemState = ItemStatus.eItemState.Downloaded;
                }

                sValue = (String)Registry.GetValue(sRegPath, S_INSTALLED_KEY, null);
                if (sValue == "1")
                {
                    itemState = ItemStatus.eItemState.Installed;
                }

            }
            catch (Exception) 
            {
            }

            return itemState;
        }

        /// <summary>
        /// Same comparison as ProcessAlert, but the item is marked as a software update.
        /// </summary>
        private bool ProcessSwUpdate (out ItemStatus itemStatus, String sSwUpdateID)
        {
            bool bChanged = false;
            itemStatus = null;
            ItemStatus.eItemState currentState = GetSwUpdateStatus(sSwUpdateID);
            ItemStatus.eItemState lastReportedState = GetItemStateLastReported(sSwUpdateID);
            if (currentState != lastReportedState)
            {
                bChanged = true;
                itemStatus = new ItemStatus(sSwUpdateID, ItemStatus.eItemType.SoftwareUpdate, currentState);
            }
            return bChanged;
        }

        private void ProcessSwUpdates()
        {
            CCmdReg cmdReg = new CCmdReg();

            String[] saSwUpdateIDs = null;

            CMachInfo.ReturnCode rcode = cmdReg.EnumRegSubKeys(ref saSwUpdateIDs, S_SWUPDATES_REGPATH);
            if (rcode == CMachInfo.ReturnCode.Success)
            {
                ItemStatus itemStatus;
                foreach (string sSwUpdateID in saSwUpdateIDs)
                {
                    if (ProcessSwUpdate(out itemStatus, sSwUpdateID) == true)
                    {
                        m_listItemStatuses.Add(itemStatus);
                    }
                }

            }

        }

        /// <summary>
        /// Alerts are added before updates, which sets their order in the query string.
        /// </summary>
        public void ProcessPluginData()
        {
            ProcessAlerts();
            ProcessSwUpdates();
        }


    }
}
