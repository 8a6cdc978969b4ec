namespace libTMachInfo
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;
    using TMachInfo;

    /// <summary>
    /// The client of the TMachInfo service: sends a command datagram to 127.0.0.1 at the service's
    /// port setting and waits a bounded time for the answer. No answer, or a failure code, throws.
    /// </summary>
    public class CMachInfo
    {
        /// <summary>The rc that the service's answers carry.</summary>
        public enum ReturnCode
        {
            Success = 0,
            fileNotFound,
            accessDenied,
            unknownWMI,
            errNetwork,
            errValidation
        }

        public int m_nTimeoutMS = 5000;

        private string[] SendCmd(string sCmdName, params string[] sCmdParams)
        {
            int nPort = int.Parse(CRegFix.getValue(@"SOFTWARE\Solvimex\TSU\Updates", "nPortBind", "1233"));
            CSerializeXML clsXML = new CSerializeXML();
            string sCmdXML = null;
            clsXML.SerializeCmdXML(ref sCmdXML, sCmdName, sCmdParams);

            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                udp.Client.ReceiveTimeout = m_nTimeoutMS;
                byte[] rgTx = Encoding.ASCII.GetBytes(sCmdXML);
                udp.Send(rgTx, rgTx.Length, new IPEndPoint(IPAddress.Loopback, nPort));
                IPEndPoint epFrom = null;
                string sRespXML = Encoding.UTF8.GetString(udp.Receive(ref epFrom));

                ReturnCode rc = ReturnCode.Success;
                string[] sValues = null;
                clsXML.DeSerializeRespXML(ref rc, ref sValues, sRespXML);
                if (rc != ReturnCode.Success)
                {
                    throw new ApplicationException(string.Format("{0} failed: {1}", sCmdName, rc));
                }
                return sValues;
            }
        }

        /// <summary>Reads a registry value through the service's Reg.Read, as a number.</summary>
        public void ReadRegistry(ref int nValue, string sKey, string sName)
        {
            nValue = int.Parse(SendCmd("Reg.Read", sKey, sName)[0]);
        }

        /// <summary>Reads fEnabledHealthUpdate, which the service saves from the updates feed.</summary>
        public void GetHealthTxEnabled(ref bool fEnabled)
        {
            fEnabled = bool.Parse(SendCmd("Reg.Read", @"HKLM\SOFTWARE\Solvimex\TSU\Health", "fEnabledHealthUpdate")[0]);
        }

        /// <summary>
        /// The part number in an OEM string is the first token of six letters or digits, a dash,
        /// then more letters or digits, e.g. "PSK1JE-0HU00LEN". Null or no such token gives "".
        /// </summary>
        public static string ExtractPartNumFromOemString(string sOemString)
        {
            if (sOemString == null)
            {
                return "";
            }
            return Regex.Match(sOemString, @"\b[A-Z0-9]{6}-[A-Z0-9]+\b").Value;
        }
    }
}
