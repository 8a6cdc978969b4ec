/*
 * Builds one indented XML snapshot of the machine. The SysInfoWMI root holds one element per
 * queried WMI class, each filled with the non-null properties of every instance, followed by an
 * element with the OS version, culture and first-boot date. The public GatherInfo calls the
 * private helpers in a fixed order on one XmlTextWriter over a memory stream, then decodes the
 * stream into the ref string. The nesting stays valid only if each helper closes exactly the
 * elements it opened.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Globalization;
using System.Reflection;
using System.Management;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.Resources;


namespace TMachInfo
{
    public class CInfoWMI
    {
        private bool GatherInfoMiscDORRIVIA(ref XmlTextWriter xWriter)
        {
                // Source must be read after getDateFirstBoot, and the element order below keeps
                // that.
                CFirstBoot FirstBoot = new CFirstBoot();

                xWriter.WriteStartElement("DORRIVIA");
                
                xWriter.WriteElementString("VerOS", Environment.OSVersion.Version.ToString());
                xWriter.WriteElementString("VerStringOS", Environment.OSVersion.VersionString);
                xWriter.WriteElementString("ServicePackOS", Environment.OSVersion.ServicePack.ToString());
                xWriter.WriteElementString("DateBootFirst", FirstBoot.getDateFirstBoot());
                xWriter.WriteElementString("DateBootFirstSource", FirstBoot.Source);

                // The SKU element carries fixed text, not a queried value.
                xWriter.WriteElementString("SKU", "StockKeepingUnit.TBD");

                xWriter.WriteElementString("CultureInfo", CultureInfo.CurrentCulture.ToString());

                xWriter.WriteEndElement(); 

                return true;
        }

        /// <summary>
        /// Runs SELECT * on the named class and writes one element per non-null property, named
        /// after the property. The properties of several instances follow one another without a
        /// wrapper per instance, so names can repeat within the class element.
        /// </summary>
        private bool GatherInfo(ref XmlTextWriter xWriter, string sSectionWin32)
        {

            string sWMIStmt = String.Format("SELECT * from {0}", sSectionWin32);
            ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(sWMIStmt);


            xWriter.WriteStartElement(sSectionWin32);
            ManagementObjectCollection moResults = moSearcher.Get();
            foreach (ManagementObject MgtObj in moResults)
            {
                foreach (PropertyData pd in MgtObj.Properties)
                {
                    if (pd.Value != null)
                    {
                        xWriter.WriteStartElement(pd.Name);

                        foreach (QualifierData qd in pd.Qualifiers)
                        {
                            // Each qualifier becomes an XML attribute. Attributes must be written
                            // before any content, which is why they come before the value.
                            xWriter.WriteAttributeString(qd.Name, qd.Value.ToString());
                        }


                        string sType = pd.Type.ToString();
                        xWriter.WriteAttributeString("Type", sType);
                        // Arrays get an IsArray attribute. Only string arrays also get a Length
                        // attribute and one String child per entry; arrays of other types are
                        // written with no value.
                        if (pd.IsArray)
                        {
                            xWriter.WriteAttributeString("IsArray", pd.IsArray.ToString());
                            if (sType == "String")
                            {
                                object[] aValue = (object[]) pd.Value;
                                xWriter.WriteAttributeString("Length", aValue.Length.ToString());
                                for (int i = 0; i < aValue.Length; i++)
                                {
                                    xWriter.WriteElementString(sType, aValue[i].ToString());
                                }
                            }
                        }
                        else
                        {
                            xWriter.WriteString(pd.Value.ToString());
                        }
                        
                        xWriter.WriteEndElement();

                    }

                }
                MgtObj.Dispose();

            }
            moResults.Dispose();
            moSearcher.Dispose();
            xWriter.WriteEndElement(); 

            return true;
        }

        public bool GatherInfo(ref string sInfoXML)
        {
            MemoryStream xStream = new MemoryStream();
            // A null encoding makes XmlTextWriter write UTF-8, which matches the decoding below.
            XmlTextWriter xWriter = new XmlTextWriter(xStream, null);
            xWriter.Namespaces = true;
            xWriter.Formatting = System.Xml.Formatting.Indented;

            xWriter.WriteStartDocument();

            xWriter.WriteStartElement("SysInfoWMI");

            GatherInfo(ref xWriter, "Win32_BIOS");
            GatherInfo(ref xWriter, "Win32_ComputerSystemProduct");
            GatherInfo(ref xWriter, "Win32_ComputerSystem");
            GatherInfo(ref xWriter, "Win32_Processor");
            GatherInfo(ref xWriter, "Win32_OperatingSystem");
            GatherInfo(ref xWriter, "Win32_PnPEntity");
            GatherInfoMiscDORRIVIA(ref xWriter);

            xWriter.WriteEndElement();

            xWriter.WriteEndDocument();


            // Flush pushes buffered output into the stream before it is read back; without it the
            // string could come out short.
            xWriter.Flush();

            // Writing left the position at the end, so the stream is rewound before the copy.
            xStream.Seek(0, SeekOrigin.Begin);
            byte[] bXML = new byte[xStream.Length];
            xStream.Read(bXML, 0, (int)xStream.Length);

            // convert stream to string
            sInfoXML = Encoding.UTF8.GetString(bXML);


            return true;
        }


    }

    
}
