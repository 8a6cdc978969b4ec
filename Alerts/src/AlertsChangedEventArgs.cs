/*
 * Pairs one alert with the kind of change made to it; subscribers switch on Change to update their
 * alert lists.
 */
using System;

using PrivotixXmlData;


namespace Alerts
{
    public delegate void AlertsChangedEventHandler(object oSender, AlertsChangedEventArgs e);

    public class AlertsChangedEventArgs : EventArgs
    {
        public AlertsChangedEventArgs(Alert alt, ChangeType change)
        {
            this.Alert = alt;
            this.Change = change;
        }

        public readonly Alert Alert;
        public enum ChangeType
        {
            /// <summary>
            /// For this value and N_SERVER_REFRESH, the home page ignores Alert and rebuilds its
            /// list from AlertsList.
            /// </summary>
            N_ALERTS_MODIFIED,
            N_ALERT_DELETED,
            N_ALERT_UNDELETED,
            N_SERVER_REFRESH
        }
        public readonly ChangeType Change;
    }
}
