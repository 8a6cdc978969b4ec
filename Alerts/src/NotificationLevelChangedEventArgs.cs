/*
 * The handler receives no level value, so receivers read it back from the plugin.
 */
using PrivotixXmlData;

namespace Alerts
{
    public delegate void NotificationLevelChangedEventHandler(object oSender);
}
