// Stand-in for WMI's System.Management, whose Mono build throws NotImplementedException from
// ManagementObjectSearcher.Get(). It holds only the members TMachInfo calls, and answers
// "SELECT * from CLASS" with the instances of CLASS in the XML data file named by the environment
// variable TSU_WMI_DATA:
//   <WMI>
//     <Instance Class="Win32_Processor">
//       <Property Name="Name" Type="String" Value="CPU A"><Qualifier Name="key" Value="True"/></Property>
//       <Property Name="OEMStringArray" Type="String" IsArray="true"><Item>first</Item></Property>
//     </Instance>
//   </WMI>
// A Property without Value (and not an array) has a null value. No file gives no instances.
// Nothing here holds a native resource, so Dispose has nothing to release.
namespace System.Management
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Xml;

    public enum CimType
    {
        None = 0, SInt16 = 2, SInt32 = 3, Real32 = 4, Real64 = 5, String = 8, Boolean = 11, Object = 13,
        SInt8 = 16, UInt8 = 17, UInt16 = 18, UInt32 = 19, SInt64 = 20, UInt64 = 21,
        DateTime = 101, Reference = 102, Char16 = 103
    }

    public enum ImpersonationLevel { Default, Anonymous, Identify, Impersonate, Delegate }

    public enum AuthenticationLevel { Default, None, Connect, Call, Packet, PacketIntegrity, PacketPrivacy, Unchanged }

    public class ManagementException : Exception
    {
        public ManagementException(string sMessage) : base(sMessage) { }
    }

    public class QualifierData
    {
        public string Name { get; internal set; }
        public object Value { get; internal set; }
    }

    public class PropertyData
    {
        public string Name { get; internal set; }
        public object Value { get; internal set; }
        public CimType Type { get; internal set; }
        public bool IsArray { get; internal set; }
        public List<QualifierData> Qualifiers { get; } = new List<QualifierData>();
    }

    public class ManagementObject : IDisposable
    {
        public List<PropertyData> Properties { get; } = new List<PropertyData>();

        public void Dispose() { }

        public object this[string sName]
        {
            get
            {
                PropertyData pd = Properties.Find(p => string.Equals(p.Name, sName, StringComparison.OrdinalIgnoreCase));
                if (pd == null)
                {
                    throw new ManagementException("Not found: " + sName);
                }
                return pd.Value;
            }
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string m_sQuery;

        public void Dispose() { }

        public ManagementObjectSearcher(string sQuery) { m_sQuery = sQuery; }

        /// <summary>
        /// The scope is ignored; System.Management queries that scope's namespace.
        /// </summary>
        public ManagementObjectSearcher(string sScope, string sQuery) : this(sQuery) { }

        public ManagementObjectCollection Get()
        {
            // Only SELECT * FROM one class is understood; a property list or WHERE clause throws
            // here, though WQL allows them.
            Match m = Regex.Match(m_sQuery, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new ManagementException("Invalid query: " + m_sQuery);
            }
            ManagementObjectCollection coll = new ManagementObjectCollection();
            string sPath = Environment.GetEnvironmentVariable("TSU_WMI_DATA");
            if (string.IsNullOrEmpty(sPath) || !File.Exists(sPath))
            {
                return coll;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(sPath);
            foreach (XmlElement xInst in xmlDoc.SelectNodes("/WMI/Instance"))
            {
                if (!string.Equals(xInst.GetAttribute("Class"), m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                ManagementObject mo = new ManagementObject();
                foreach (XmlElement xProp in xInst.SelectNodes("Property"))
                {
                    PropertyData pd = new PropertyData();
                    pd.Name = xProp.GetAttribute("Name");
                    pd.Type = (CimType)Enum.Parse(typeof(CimType), xProp.GetAttribute("Type"));
                    pd.IsArray = xProp.GetAttribute("IsArray").ToLowerInvariant() == "true";
                    if (pd.IsArray)
                    {
                        List<string> items = new List<string>();
                        foreach (XmlElement xItem in xProp.SelectNodes("Item"))
                        {
                            items.Add(xItem.InnerText);
                        }
                        pd.Value = items.ToArray();
                    }
                    else if (xProp.HasAttribute("Value"))
                    {
                        // Value stays a string whatever Type says; System.Management gives the CIM
                        // type, such as a uint for UInt32.
                        pd.Value = xProp.GetAttribute("Value");
                    }
                    foreach (XmlElement xQual in xProp.SelectNodes("Qualifier"))
                    {
                        pd.Qualifiers.Add(new QualifierData { Name = xQual.GetAttribute("Name"), Value = xQual.GetAttribute("Value") });
                    }
                    mo.Properties.Add(pd);
                }
                coll.Add(mo);
            }
            return coll;
        }
    }

    public class ManagementPath
    {
        public ManagementPath(string sPath) { Path = sPath; }
        public string Path { get; set; }
    }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }
        public AuthenticationLevel Authentication { get; set; }
        public bool EnablePrivileges { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>Connecting is a no-op: the data file is the only namespace there is.</summary>
    public class ManagementScope
    {
        public ManagementPath Path { get; set; }
        public ConnectionOptions Options { get; set; }
        public void Connect() { }
    }
}
