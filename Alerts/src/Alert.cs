using System;
using System.Globalization;
using System.Xml;

namespace PrivotixXmlData
{
    /// <summary>One alert of the updates feed: an RSS item whose category is "alert".</summary>
    public class Alert
    {
        /// <summary>
        /// The root below must be prefixed with "tsu" wherever a tsu: path is resolved, as
        /// ProcessServerData does.
        /// </summary>
        public const string S_TSU_NS = "http://www.dorrivia.com/";

        public string Id;
        public string Name;
        public bool Critical;
        public DateTime? Posted;
        public DateTime? Updated;
        public string HtmlDesc;
        public bool DependenciesMet;
        public bool Deleted;
        public bool Viewed;

        /// <summary>
        /// guid, title, description, pubDate (Posted), tsu:updated, tsu:critical and
        /// tsu:dependenciesMet ("true" or "false"; met when the item has none).
        /// </summary>
        public Alert(XmlNode xItem, XmlNamespaceManager nsmgr)
        {
            Id = Text(xItem, "guid", nsmgr);
            Name = Text(xItem, "title", nsmgr) ?? "";
            HtmlDesc = Text(xItem, "description", nsmgr) ?? "";
            // The comparison is exact and case-sensitive, so only the text "true" marks an alert
            // critical.
            Critical = Text(xItem, "tsu:critical", nsmgr) == "true";
            // Only the exact text "false" leaves dependencies unmet; any other value, such as
            // "False", counts as met.
            DependenciesMet = Text(xItem, "tsu:dependenciesMet", nsmgr) != "false";
            Posted = Date(Text(xItem, "pubDate", nsmgr));
            Updated = Date(Text(xItem, "tsu:updated", nsmgr));
        }

        private static string Text(XmlNode xItem, string sXPath, XmlNamespaceManager nsmgr)
        {
            XmlNode xNode = xItem.SelectSingleNode(sXPath, nsmgr);
            // A present but empty element yields an empty string, not null; only a missing element
            // gives null.
            return xNode == null ? null : xNode.InnerText.Trim();
        }

        private static DateTime? Date(string sDate)
        {
            DateTime date;
            // An unparseable date becomes null rather than an error, and a parsed date with an
            // offset is converted to UTC.
            if (sDate != null && DateTime.TryParse(sDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date))
            {
                return date;
            }
            return null;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
