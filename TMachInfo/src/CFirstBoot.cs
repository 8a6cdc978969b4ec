/*
 * Finds the machine's first boot date as a string. It asks the BIOS first, then reads the first
 * line of a fbd.sys file in the Drivers folder under the system directory or SysWOW64, and
 * otherwise falls back to a fixed date. getDateFirstBoot records which source gave the answer, so
 * Source is only meaningful after that call.
 */
using System;
using System.IO;
using System.Security.Principal;

namespace TMachInfo
{
    public class CFirstBoot
    {
        /// <summary>
        /// Empty until getDateFirstBoot runs; afterwards it holds one of the three S_FBD_SOURCE_
        /// values.
        /// </summary>
        private string          m_sSource = "";

        public String Source
        {
            get
            {
                return m_sSource;
            }
        }

        const String S_FBD_SOURCE_BIOS      = "BIOS";
        const String S_FBD_SOURCE_FBDSYS    = "FBD.sys";
        const String S_FBD_SOURCE_NONE      = "None"; 
        String GetFBDFromBIOS()
        {
            return new TBIOSCall().GetFirstBootDate();
        }



        String GetFBDFromFbdSys()
        {
            String sFBD = "";

            String sDrvDir0 = Environment.SystemDirectory;
            String sDrvDir1 = Environment.GetEnvironmentVariable("windir") + "\\SysWOW64"; 
            
            String[] sDriverDir = { sDrvDir0, sDrvDir1  } ;

            foreach (String sDir in sDriverDir)
            {
                try
                {
                    String sFilePath = String.Format(@"{0}\Drivers\fbd.sys", sDir);
                    using (StreamReader TextFileReader = File.OpenText(sFilePath))
                    {
                        string sLine = TextFileReader.ReadLine(); 
                        // Only the text before the first '#' is kept, and a line without '#' is
                        // taken whole. An empty file makes sLine null, so the exception moves the
                        // loop on to the next folder.
                        String[] sToks = sLine.Split('#');
                        sFBD = sToks[0];
                        // Stops at the first folder whose file could be read.
                        break;
                    }
                }
                catch (Exception)
                {
                }
            }
            return sFBD;
        }

        public String getDateFirstBoot()
        {
            m_sSource = S_FBD_SOURCE_BIOS;
            String sFBD = GetFBDFromBIOS();
            // Both lookups signal failure with an empty string, not null.
            if (sFBD == "")
            {
                m_sSource = S_FBD_SOURCE_FBDSYS;
                sFBD = GetFBDFromFbdSys();
                if (sFBD == "")
                {
                    m_sSource = S_FBD_SOURCE_NONE;
                    // When neither source gives a date, this fixed date is returned and Source
                    // reads None.
                    sFBD = "2001-01-01";
                }
            }
            return sFBD;
        }
    }
}
