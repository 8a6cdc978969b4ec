/*
 * Turns one serialized command into one serialized response. ProcCmd deserializes the command name
 * and parameter array and picks a branch by exact, case-sensitive name. It calls the matching
 * helper (file, registry, WMI, battery, startup or update content) and serializes a return code
 * plus an array of string values. State that must outlive a single command is held in static
 * fields, because CThreadProc creates a new CProcCmd for every datagram. This state is the
 * gathered WMI XML, the preferred culture and the proxy URI. Set.CultureInfo and Set.ProxyURI
 * therefore affect later Get.UpdatesXML calls. An unrecognized name matches no branch and leaves
 * the response empty.
 */
namespace TMachInfo
{
    using System;
    using libTMachInfo;
    using Microsoft.Win32;


    public class CProcCmd {

        //--------------------------------------------------------
        // 
        //--------------------------------------------------------
        static int m_cImport = 0;

        /// <summary>
        /// Cached WMI snapshot shared by all instances. It is filled on first use and never
        /// refreshed while the process runs.
        /// </summary>
        static string m_sInfoWMI = null;
        static bool m_fDebug = false;


        private bool GetInfoWMI_XML(ref string sInfoWMI_XML)
        {
            // If GatherInfo leaves the XML null, the cache stays null and the next call gathers
            // again. The method always returns true.
            if( m_sInfoWMI == null )
            {
                CInfoWMI c = new CInfoWMI();
                c.GatherInfo(ref sInfoWMI_XML);
                m_sInfoWMI = sInfoWMI_XML;
            }
            else
            {
                sInfoWMI_XML = m_sInfoWMI;
            }

            return true;
        }

        /// <summary>
        /// Both values persist across commands and start as null until a Set.CultureInfo or
        /// Set.ProxyURI command arrives.
        /// </summary>
        static string m_sCultureInfoPreferred = null;
        static string m_sProxyURI             = null;

        /// <summary>The central controller for processing each method in the script.</summary>
        /// <param name="sCmdXML">Serialized xml string describes command name and parameters.</param>
        /// <returns>Return serialized xml string to the script with return code and return values.</returns>
        public string ProcCmd(string sCmdXML)
        {
            // Stays empty when no branch matches. OnReceive sends nothing for an empty response.
            string sRespXML = "";

            try
            {

                CSerializeXML clsXML = new CSerializeXML();

                string sCmdName = null;
                string[] sCmdParams = null;

                // Branches index sCmdParams without a length check in several places. A missing
                // parameter raises an exception there, which the outer catch turns into
                // unknownWMI.
                clsXML.DeSerializeCmdXML(ref sCmdName, ref sCmdParams, sCmdXML);

                if( sCmdName == "Init" )
                {
                    clsXML.SerializeRespXML(ref sRespXML, CMachInfo.ReturnCode.Success, new string[1]{m_cImport.ToString()});
                }
                else if( sCmdName == "Battery.SerialNum.ACPI" )
                {
                    CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;

                    string sBatteryNum = sCmdParams[0];
                    // Non-numeric text throws and is reported through the outer catch. Any
                    // non-zero number is clamped to 1, so only battery indexes 0 and 1 are ever
                    // queried. For example, "3" queries battery 1.
                    uint nBatteryNum = Convert.ToUInt32(sBatteryNum);
                    if (nBatteryNum != 0) { nBatteryNum = 1; }

                    CBatteryACPI clsBattery = new CBatteryACPI();
                    string sRetVal = clsBattery.GetBatterySerialNumber(nBatteryNum);

                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{sRetVal});
                }
                else if( sCmdName == "Battery.SerialNum.WMI" )
                {
                    CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;

                    
                    CBatteryWMI clsBattery = new CBatteryWMI();
                    string sRetVal = clsBattery.GetBatterySerialNumber();

                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{sRetVal});
                }
                else if( sCmdName == "Date.FirstBoot" )
                {
                    CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;

                    CFirstBoot clsDate = new CFirstBoot();
                    string sRetVal = clsDate.getDateFirstBoot();

                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{sRetVal});
                }
                else if( sCmdName == "Enable.Run" )
                {
                    CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;
                    // Returned unchanged when no parameter is supplied. In that case no startup
                    // change is made.
                    string sPath = "$Revision: 1.74 $";

                    if( sCmdParams.Length > 0 )
                    {
                        CRunStartup crs = new CRunStartup();
                        
                        // Actual bin dir location is not consistent depends on the install location.
                        string sPathBin = null;
                        crs.GetDirService(ref sPathBin);
                        // Builds a quoted executable path inside the service's bin directory
                        // followed by a /hide:60 argument. The same string is used to enable,
                        // disable and report the entry.
                        sPath = string.Format("\"{0}\\{1}\" {2}", sPathBin, "SolvimexServiceStation.exe", "/hide:60");

                        // Boolean.Parse accepts only "True" or "False", in any case. Text such as
                        // "1" throws, and the command ends as unknownWMI.
                        if ( Boolean.Parse(sCmdParams[0]) )
                        {
                            if( !crs.EnableRunAtStartup(sPath) )
                            {
                                rc = CMachInfo.ReturnCode.unknownWMI;
                            };
                        }
                        else
                        {
                            if( !crs.DisableRunAtStartup(sPath) )
                            {
                                rc = CMachInfo.ReturnCode.unknownWMI;
                            };
                        }
                    }

                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{sPath});
                }
                else if( sCmdName == "File.Delete" )
                {
                    string sPathFile = sCmdParams[0];

                    CFileInfo c = new CFileInfo();
                    CMachInfo.ReturnCode rc = c.DeleteFile(sPathFile);

                    // The single value is the return code's name, for example "accessDenied" when
                    // the path is outside the allowed folder.
                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{rc.ToString()});
                }
                else if( sCmdName == "File.Ver" )
                {
                    CFileInfo c = new CFileInfo();

                    string sVer = "";
                    CMachInfo.ReturnCode rc = c.GetFileVersion(ref sVer, sCmdParams[0]);

                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{sVer} );
                }
                else if( sCmdName == "File.DateTime" )
                {
                    CFileInfo c = new CFileInfo();

                    string sFileDateTime = "";
                    CMachInfo.ReturnCode rc = c.GetFileDateTime(ref sFileDateTime, sCmdParams[0]);

                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{sFileDateTime});
                }
                else if( sCmdName == "File.Size" )
                {
                    CFileInfo c = new CFileInfo();

                    long nFileSize = 0;
                    CMachInfo.ReturnCode rc = c.GetFileSize(ref nFileSize, sCmdParams[0]);

                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{nFileSize.ToString()} );
                }
                //----------------------------------------------
                // WMI start
                //----------------------------------------------
                else if( sCmdName == "GetValueWMI" )
                {
                    // WMI
                    string sInfoWMI = "";
                    GetInfoWMI_XML( ref sInfoWMI );
                    CCmdGet clsCmdGet = new CCmdGet();
                    // The parameter is a query path into the cached WMI XML. Initialize in
                    // CPartNumManager uses the same form, for example
                    // "/SysInfoWMI/Win32_ComputerSystem/OEMStringArray/String".
                    string sRetVal = clsCmdGet.GetValueWMI( sCmdParams[0], sInfoWMI);
                    CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;

                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{sRetVal});
                }
                else if( sCmdName == "GetValuesWMI" )
                {
                    // WMI
                    string sInfoWMI = "";
                    GetInfoWMI_XML( ref sInfoWMI );

                    CCmdGet clsCmdGet = new CCmdGet();

                    string[] astrValues = clsCmdGet.GetValuesWMI( sCmdParams[0], sInfoWMI );                    

                    // A null result is replaced with one empty string, so the response always
                    // carries at least one value.
                    if( astrValues == null )
                    {
                        // Graceful way for no data found.
                        astrValues = new string[1]{""};
                    }

                    CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;

                    clsXML.SerializeRespXML(ref sRespXML, rc, astrValues);
                }
                //----------------------------------------------
                // WMI end
                //----------------------------------------------

                //-------------------------------------------
                // Registry Start
                //-------------------------------------------
                else if( sCmdName == "Reg.Read" )
                {
                    CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;
                    string sRetVal = "";

                    // With the wrong parameter count the registry is not read, yet the response
                    // reports Success with an empty value.
                    if( sCmdParams.Length == 2 )
                    {
                        CCmdReg clsReg = new CCmdReg();
                        rc = clsReg.ReadReg(ref sRetVal, sCmdParams[0], sCmdParams[1]);
                    }

                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{sRetVal});
                }
                else if( sCmdName == "Reg.Write" )
                {
                    CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;
                    // With a parameter count other than three, nothing is written and Success is
                    // still returned.
                    if( sCmdParams.Length == 3 )
                    {
                        CCmdReg clsReg = new CCmdReg();
                        rc = clsReg.WriteReg(sCmdParams[0], sCmdParams[1], sCmdParams[2], RegistryValueKind.String);
                    }

                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{rc.ToString()});
                }
                else if( sCmdName == "Reg.WriteDword" )
                {
                    CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;
                    if( sCmdParams.Length == 3 )
                    {
                        CCmdReg clsReg = new CCmdReg();
                        rc = clsReg.WriteReg(sCmdParams[0], sCmdParams[1], sCmdParams[2], RegistryValueKind.DWord);
                    }

                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{rc.ToString()});
                }
                else if( sCmdName == "Reg.EnumRegSubKeys" )
                {
                    CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;

                    string[] sArRegKeys = null;
                    if( sCmdParams.Length == 1 )
                    {
                        CCmdReg clsReg = new CCmdReg();
                        rc = clsReg.EnumRegSubKeys(ref sArRegKeys, sCmdParams[0]);
                    }

                    // A null array, from a wrong parameter count or a failed enumeration, is
                    // replaced by the return code's name as the only value.
                    if( sArRegKeys != null )
                    {
                        clsXML.SerializeRespXML(ref sRespXML, rc, sArRegKeys);
                    }
                    else
                    {
                        clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{rc.ToString()});
                    }
                }
                else if( sCmdName == "Reg.EnumRegNames" )
                {
                    CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;

                    string[] sArRegNames = null;
                    if( sCmdParams.Length == 1)
                    {
                        CCmdReg clsReg = new CCmdReg();
                        rc = clsReg.EnumRegNames(ref sArRegNames, sCmdParams[0]);
                    }

                    if( sArRegNames != null )
                    {
                        clsXML.SerializeRespXML(ref sRespXML, rc, sArRegNames );
                    }
                    else
                    {
                        clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{rc.ToString()});
                    }
                }
                else if( sCmdName == "Reg.Delete" )
                {
                    CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;
                    // Expects exactly a key and a value name. Otherwise nothing is deleted and
                    // Success is reported.
                    if( sCmdParams.Length == 2 )
                    {
                        CCmdReg clsReg = new CCmdReg();
                        rc = clsReg.DelReg(sCmdParams[0], sCmdParams[1]);
                    }

                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{rc.ToString()});
                }
                //-------------------------------------------
                // Registry End
                //-------------------------------------------
                else if( sCmdName == "Region" )
                {
                    CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;

                    // WMI
                    string sInfoWMI = "";
                    // The region lookup reuses the cached WMI snapshot. Its registry caching of
                    // the part number happens inside Initialize.
                    GetInfoWMI_XML( ref sInfoWMI );

                    CPartNumManager pnm = new CPartNumManager();
                    pnm.Initialize(sInfoWMI);

                    string sRetVal = pnm.Region;
                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{sRetVal});
                }
                else if( sCmdName == "Get.UpdatesXML" )
                {
                    // param[0] = [bool]fPreferNetworkContent;
                    bool fPreferNetworkContent = false;

                    if( sCmdParams.Length == 1 )
                    {   
                        // The first test accepts "True" or "1". TryParse then overrides the result
                        // only when the text parses as a boolean, which includes case-insensitive
                        // "true"/"false". For example, "1" fails TryParse and keeps true, while
                        // "false" parses and gives false.
                        fPreferNetworkContent = (sCmdParams[0] == "True" || sCmdParams[0] == "1");  // Data comes in sometime as "True"/"False", or 1/0
                        fPreferNetworkContent = Boolean.TryParse(sCmdParams[0], out bool fParsed) ? fParsed : fPreferNetworkContent;
                    }

                    // This value remains when the network fetch fails without setting either error
                    // flag, or when the cache lookup fails.
                    CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.fileNotFound;
                    
                    string sContent = null;
                    if( fPreferNetworkContent )
                    {
                        string sInfoWMI = null;
                        GetInfoWMI_XML( ref sInfoWMI );

                        CUpdatesXML uxml = new CUpdatesXML();
                        if( m_sProxyURI != null )
                        {
                            uxml.SetProxyURI(m_sProxyURI);
                        }

                        if( uxml.GetUpdatesXML(ref sContent, sInfoWMI, m_sCultureInfoPreferred) )
                        {
                            if( sContent != null )
                            {
                                rc = CMachInfo.ReturnCode.Success;
                            }
                            else 
                            {
                                rc = CMachInfo.ReturnCode.unknownWMI;
                            }
                        }
                        else
                        {
                            // Both flags are checked in turn, so when both are set the result is
                            // errValidation.
                            if( uxml.m_fErrNetwork )
                            {
                                rc = CMachInfo.ReturnCode.errNetwork;
                            }
                            if( uxml.m_fErrValidation )
                            {
                                rc = CMachInfo.ReturnCode.errValidation;
                            }
                        }
                    }
                    else
                    {
                        // Grab from cache to avoid unnecessary network access.
                        CUpdatesXML uxml = new CUpdatesXML();
                        if( uxml.GetUpdatesFromCache(ref sContent) )
                        {
                            rc = CMachInfo.ReturnCode.Success;
                        }
                    }

                    // sContent may still be null here when no content was obtained.
                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{sContent});
                }
                else if( sCmdName == "Set.CultureInfo" )
                {
                    CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;

                    if( sCmdParams.Length == 1 )
                    {
                        // A null or empty culture string is stored as given. The response echoes
                        // the current value, which may be null.
                        m_sCultureInfoPreferred = sCmdParams[0];
                    }
                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{m_sCultureInfoPreferred});
                }
                else if( sCmdName == "Set.ProxyURI" )
                {
                    CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;

                    if( sCmdParams.Length == 1 )
                    {
                        // An empty string clears the proxy, and the response then shows "none".
                        if( sCmdParams[0].Length > 0 )
                        {
                            m_sProxyURI = sCmdParams[0];
                        }
                        else
                        {
                            m_sProxyURI = null;
                        }
                    }
                    clsXML.SerializeRespXML(ref sRespXML, rc, new string[1]{m_sProxyURI ?? "none"});
                }
            }
            catch( Exception )
            {
                // Any exception from deserialization, a parse or a helper becomes a single empty
                // value with unknownWMI. A fresh serializer is used because clsXML is out of scope
                // here.
                new CSerializeXML().SerializeRespXML(ref sRespXML, CMachInfo.ReturnCode.unknownWMI, new string[1]{""});
            }


            return sRespXML;
        }
    }
}
