namespace libTMachInfo
{
    using System;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// The datagrams between the host's scripts and the service:
    /// command &lt;Cmd name="NAME"&gt;&lt;Param&gt;P1&lt;/Param&gt;...&lt;/Cmd&gt;,
    /// answer &lt;Resp rc="N"&gt;&lt;Value&gt;V1&lt;/Value&gt;...&lt;/Resp&gt; (a null value is an empty Value).
    /// </summary>
    public class CSerializeXML
    {
        private static string Serialize(string sElement, string sAttr, string sAttrValue, string sChild, string[] asItems)
        {
            StringWriter sw = new StringWriter();
            // Omitting the declaration keeps the datagram to the element alone. Otherwise the
            // StringWriter would declare it UTF-16.
            using (XmlWriter xWriter = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                xWriter.WriteStartElement(sElement);
                xWriter.WriteAttributeString(sAttr, sAttrValue);
                // A null list gives an element with no children, which reads back as an empty
                // array.
                foreach (string sItem in asItems ?? new string[0])
                {
                    // A null item is written as an empty element, so it reads back as "", not
                    // null.
                    xWriter.WriteElementString(sChild, sItem ?? "");
                }
                xWriter.WriteEndElement();
            }
            return sw.ToString();
        }

        private static XmlElement DeSerialize(ref string[] asItems, string sXML, string sElement, string sChild)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, loading fetches no external DTDs or entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(sXML);
            XmlElement xRoot = xmlDoc.DocumentElement;
            // This check stops a response from being read as a command, and a command as a
            // response.
            if (xRoot.Name != sElement)
            {
                throw new FormatException("Expected <" + sElement + ">");
            }
            // A bare name selects direct children only, in document order, so the item order is
            // kept.
            XmlNodeList xItems = xRoot.SelectNodes(sChild);
            asItems = new string[xItems.Count];
            for (int i = 0; i < xItems.Count; i++)
            {
                asItems[i] = xItems[i].InnerText;
            }
            return xRoot;
        }

        public void SerializeCmdXML(ref string sCmdXML, string sCmdName, string[] sCmdParams)
        {
            sCmdXML = Serialize("Cmd", "name", sCmdName, "Param", sCmdParams);
        }

        public void DeSerializeCmdXML(ref string sCmdName, ref string[] sCmdParams, string sCmdXML)
        {
            // A missing name attribute gives "", not null.
            sCmdName = DeSerialize(ref sCmdParams, sCmdXML, "Cmd", "Param").GetAttribute("name");
        }

        public void SerializeRespXML(ref string sRespXML, CMachInfo.ReturnCode rc, string[] sValues)
        {
            sRespXML = Serialize("Resp", "rc", ((int)rc).ToString(), "Value", sValues);
        }

        public void DeSerializeRespXML(ref CMachInfo.ReturnCode rc, ref string[] sValues, string sRespXML)
        {
            // A missing rc attribute gives "", which makes int.Parse throw. A number outside the
            // enum casts without error.
            rc = (CMachInfo.ReturnCode)int.Parse(DeSerialize(ref sValues, sRespXML, "Resp", "Value").GetAttribute("rc"));
        }
    }
}
