/*
 * Keeps the machine's OEM part number and the sales-region code derived from it. Initialize first
 * looks for a part number cached in the registry. If none is found, it pulls the OEM string out of
 * the gathered WMI XML, extracts the part number and writes it back to the registry for later
 * calls. The region comes from a single character of the part number. PartNumber and Region only
 * hold meaningful values after Initialize has run.
 */
namespace TMachInfo
{
    using System;
    using libTMachInfo;
    using Microsoft.Win32;

    class CPartNumManager
    {
        const string 
            S_UPDATES_REG_KEY       = @"SOFTWARE\Solvimex\TSU\Updates",
            S_PART_NUMBER           = "sOemPartNumber"
            ;
        /// <summary>
        /// Zero-based index, so the region is the sixth character, and a part number needs at least
        /// six characters before any region other than the default can be chosen.
        /// </summary>
        const int N_PARTNUM_REGION_IDX = 5;   // char location in part num for the "region".
        string m_sPartNumber = "";
        string m_sRegion     = "";
        public string PartNumber
        {
            get { return m_sPartNumber; }
        }

        public string Region
        {
            get { return m_sRegion;     }
        }
        
        //-------------------------------------------------
        // See Aurora part number spreadsheet.
        //-------------------------------------------------
        void MapPartNumToRegion(string sPartNum)
        {
            // The default is set before the length check, so an empty or short part number also
            // yields "TAIS".
            m_sRegion = "TAIS";
            if( sPartNum.Length > N_PARTNUM_REGION_IDX )
            {
                // Example: for "12345K7", index 5 is 'K', which selects "TDMK". Any letter not
                // listed below, and any lowercase letter, falls to the default.
                char cAreaCode = sPartNum[N_PARTNUM_REGION_IDX];

                switch( cAreaCode )
                {
                    case 'A':
                        m_sRegion = "TAP";
                        break;

                    case 'C':
                        m_sRegion = "TCL";
                        break;

                    case 'E':   // crossgrade
                    case 'F':
                    case 'R':   // crossgrade
                    case 'V':   // crossgrade
                        m_sRegion = "TRO";
                        break;

                    case 'G':
                         m_sRegion = "TIPL";
                        break;

                    case 'H':
                    case 'L':
                    case 'T':
                        m_sRegion = "TSP";
                        break;

                    case 'J':
                    case 'N':
                    case 'Z':
                        m_sRegion = "TJPN";
                        break;
                        
                    case 'K':
                        m_sRegion = "TDMK";
                        break;

                    case 'Q':
                        m_sRegion = "TPCS";
                        break;

                    default:    // 'B', 'D', 'I', 'M', 'O', 'P', 'S', 'U', 'W', 'X', 'Y'
                        m_sRegion = "TAIS";
                        break;
                }
            }
        }

        //-------------------------------------------------
        //
        //-------------------------------------------------
        bool InPreinstallAuditMode()
        {
            // Reports audit mode only when the ImageState value exists and is not
            // "IMAGE_STATE_COMPLETE". A missing value or a failed read counts as not in audit
            // mode.
            bool fInPreinstallAuditMode = false;

            try 
            {
                string sImageState = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Setup\State", "ImageState", null);
                if( sImageState != null && sImageState != "IMAGE_STATE_COMPLETE" )
                {
                    fInPreinstallAuditMode = true;
                }
            }
            catch( Exception ) 
            { }

            return fInPreinstallAuditMode;
        }

        //-------------------------------------------------
        //
        //-------------------------------------------------
        public bool Initialize(string sInfoWMI_XML)
        {
            bool fSuccess = true;

            // The registry copy takes priority, so WMI is consulted only when nothing is cached,
            // or when the cached value is blank after trimming.
            m_sPartNumber = GetPartNumberFromReg();
            if( m_sPartNumber == "" )
            {
                CCmdGet clsCmdGet = new CCmdGet();

                m_sPartNumber = clsCmdGet.GetValueWMI("/SysInfoWMI/Win32_ComputerSystem/OEMStringArray/String", sInfoWMI_XML);
                m_sPartNumber = CMachInfo.ExtractPartNumFromOemString(m_sPartNumber);

                // Only part numbers long enough to contain a region character are cached. The
                // cache is skipped while the image is still in audit mode, so a value seen during
                // preinstallation is not persisted.
                if( m_sPartNumber.Length > N_PARTNUM_REGION_IDX )
                {
                    if( !InPreinstallAuditMode() )
                    {
                        SavePartNumber(m_sPartNumber);
                    }
                }
            }

            MapPartNumToRegion(m_sPartNumber);

            // Always true. Neither a registry failure nor a WMI failure is reported here.
            return fSuccess;
        }


        //-------------------------------------------------
        //
        //-------------------------------------------------
        string GetPartNumberFromReg()
        {
            string strPartNumRst = "";

            try 
            {
                string strSubKey = S_UPDATES_REG_KEY;
                // The key is redirected to its Wow6432Node form in a 64-bit process, so reads and
                // writes land on the same key that a 32-bit process would use.
                CRegFix.FixSubKey( ref strSubKey );
                // A missing key makes Registry.GetValue return null, which becomes an empty
                // string. That empty string is what makes Initialize fall back to WMI.
                strPartNumRst = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\"+strSubKey, S_PART_NUMBER, "") ?? "";
                strPartNumRst = strPartNumRst.Trim();
            }
            catch( Exception ) 
            { 
            }

            return strPartNumRst;
        }


        //-------------------------------------------------
        //
        //-------------------------------------------------
        bool SavePartNumber(string sPartNum)
        {
            bool fSuccess = true;

            try
            {
                string strSubKey = S_UPDATES_REG_KEY;
                CRegFix.FixSubKey( ref strSubKey );
                // Registry.SetValue creates the key if it does not exist. Any failure, such as
                // lacking write rights, is swallowed and the method still returns true.
                Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\"+strSubKey, S_PART_NUMBER, sPartNum);
            }
            catch( Exception ) 
            { 
            }

            return fSuccess;
        }
    }
}
