/*
 * Counts, in DWORD values under one HKLM key, how many polls have run and in how many of them each
 * watched process was running, and turns the counts into a query-string fragment. The map from
 * process name to registry value name starts with one entry. ExamineProcesses is the step for one
 * poll, GetProcessQueryStringPart reads the counters, and ResetProcessCounts zeroes them all, each
 * through CCmdReg.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using libTMachInfo;

namespace TMachInfo
{
    class CProcessFinder
    {

        // Hash table setup as follows:  Process Name   vs    Registry Value Name
        System.Collections.Hashtable m_hashProcessReg = new System.Collections.Hashtable();

        static string sRegKeyBase = @"HKEY_LOCAL_MACHINE\Software\Solvimex\TSU\TSS\";
        static string sRegKeyPollCount = "TosAppPoll";

        public CProcessFinder()
        {
            m_hashProcessReg.Add("TosBulletinBoard", "BBRun");
        }

        public void ExamineProcesses()
        {
            CCmdReg cmdReg = new CCmdReg();

            CMachInfo.ReturnCode retCode = CMachInfo.ReturnCode.Success;

            foreach (string sProcName in m_hashProcessReg.Keys)
            {
                String sCount = "";
                string sRegKeyName = (string)m_hashProcessReg[sProcName];

                // A missing or unreadable value starts the count at 0. Convert.ToInt32 throws on a
                // non-numeric string, and that is not caught here.
                retCode = cmdReg.ReadReg(ref sCount, sRegKeyBase, sRegKeyName);

                int iCount;
                if (retCode == CMachInfo.ReturnCode.Success)
                {
                    iCount = Convert.ToInt32(sCount);
                }
                else
                {
                    iCount = 0;
                }

                // The count is written back only when the process is running, so a stopped process
                // leaves its stored value as it was.
                if (IsProcessRunning(sProcName))
                {
                    iCount++;
                    retCode = cmdReg.WriteReg(sRegKeyBase, sRegKeyName, iCount.ToString(), RegistryValueKind.DWord);

                }
            }

           String sPollCount = "";
           retCode = cmdReg.ReadReg(ref sPollCount, sRegKeyBase, sRegKeyPollCount);
           int iPollCount;
           if (retCode != CMachInfo.ReturnCode.Success)
           {
               iPollCount = 0;
           }
           else
           {
                iPollCount = Convert.ToInt32(sPollCount);
           }
           // The poll counter grows on every call. For example, after 10 polls with the process
           // seen in 4 of them, the values hold 10 and 4.
           iPollCount++;
           retCode = cmdReg.WriteReg(sRegKeyBase, sRegKeyPollCount, iPollCount.ToString(), RegistryValueKind.DWord);


        }

        public String GetProcessQueryStringPart(CWebRequest WebReq)
        {
            // The fragment starts with '&' so it can be appended to an existing query. Each name
            // is 'n' plus the registry value name, giving for example &nTosAppPoll=10&nBBRun=4.
            System.Text.StringBuilder  sbStr = new System.Text.StringBuilder("&");

            CCmdReg  cmdReg = new CCmdReg();

            CMachInfo.ReturnCode retCode = CMachInfo.ReturnCode.Success;
            
            String  sPollCount = "";
            retCode = cmdReg.ReadReg(ref sPollCount, sRegKeyBase, sRegKeyPollCount);
            if (retCode != CMachInfo.ReturnCode.Success)
            {
                // A missing counter is sent as 0 rather than left out.
                sPollCount = "0";
            }
            sbStr.Append(WebReq.EncodeParam("n" + sRegKeyPollCount, sPollCount));



            foreach (string sProcName in m_hashProcessReg.Keys)
            {
                String sCount = "";
                string sRegKeyName = (string)m_hashProcessReg[sProcName];

                retCode = cmdReg.ReadReg(ref sCount, sRegKeyBase, sRegKeyName);
                if (retCode != CMachInfo.ReturnCode.Success)
                {
                    sCount = "0";
                }
                sbStr.Append("&");
                sbStr.Append(WebReq.EncodeParam("n" + sRegKeyName, sCount));
            }

            return sbStr.ToString();
        }

        public void ResetProcessCounts()
        {
            CCmdReg cmdReg = new CCmdReg();
            CMachInfo.ReturnCode retCode = CMachInfo.ReturnCode.Success;

               retCode = cmdReg.WriteReg(sRegKeyBase, sRegKeyPollCount, "0", RegistryValueKind.DWord);

                foreach (string sProcName in m_hashProcessReg.Keys) 
                {
                   retCode = cmdReg.WriteReg(sRegKeyBase, (string)m_hashProcessReg[sProcName], "0", RegistryValueKind.DWord);
                }
        }

        /// <summary>
        /// True when at least one process has this name, given without the .exe extension. Any
        /// lookup error counts as not running.
        /// </summary>
        public static bool IsProcessRunning(string sProcessName)
        {
            bool bRunning = false;
            try
            {
                Process[] procAry = Process.GetProcessesByName(sProcessName);
                if (procAry.Length > 0)
                {
                    bRunning = true;
                }
            }
            catch (Exception)
            {
            }
            return bRunning;
        }
    }
}
