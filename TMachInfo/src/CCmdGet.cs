/*
 * Reads values from an XML string with an XPath expression: GetValueWMI returns the inner text of
 * the first match, and GetValuesWMI returns the inner text of every match in document order. Each
 * call parses the whole string again. Both return null when the XML or the XPath fails to parse.
 */
using System;
using System.Xml;
using TMachInfo;

namespace TMachInfo
{
    public class CCmdGet
    {
        private bool GetVerBIOS(ref string sVer, string sInfoWMI)
        {

            return true;
        }

        public string GetValueWMI(String sNameXPATH, string sInfoWMI_XML)
        {
            String  sValue = null;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(sInfoWMI_XML);
                XmlNode xmlNode = xmlDoc.SelectSingleNode(sNameXPATH);
                // SelectSingleNode yields null when nothing matches, and the resulting
                // NullReferenceException is swallowed below, so a missing node also comes back as
                // null.
                sValue = xmlNode.InnerText;
            }
            catch (Exception)
            {
            }
            return sValue;
        }

        public String[] GetValuesWMI(String sNameXPATH, string sInfoWMI_XML)
        {
            String[] sEntries = null;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(sInfoWMI_XML);
                XmlNodeList xmlNodes = xmlDoc.SelectNodes(sNameXPATH);
                // The array is sized from the match count, so no match gives an empty array rather
                // than null.
                sEntries = new string[xmlNodes.Count];
                int i = 0;
                foreach (XmlNode node in xmlNodes)
                {
                    sEntries[i++] = node.InnerText;
                }
            }
            catch (Exception)
            {
            }
            return sEntries;

        }
    }


}
