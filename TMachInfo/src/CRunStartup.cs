/*
 * Keeps a value under the machine-wide Windows Run registry key so that the given executable path
 * starts at logon. One method writes the value, one deletes it if it is present, and one reports
 * whether it exists, each returning false instead of throwing when something fails. Each works on
 * a copy of the subkey path passed through CRegFix.FixSubKey, so the field itself never changes. A
 * separate method returns the directory of the running assembly.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace TMachInfo
{
    public class CRunStartup
    {
        string m_sSubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        string m_sTSS = "SolvimexServiceStation";

        
	    public bool EnableRunAtStartup(string sPathExe)
	    {
            bool bReturn = false;
            
		    try
		    {
                string sSubKey = m_sSubKey;

                CRegFix.FixSubKey(ref sSubKey);

			    RegistryKey rkSub = Registry.LocalMachine.OpenSubKey(sSubKey, true);
			    // If the key can't be opened for writing, or the write fails, the exception is
			    // caught and the method returns false.
			    rkSub.SetValue(m_sTSS, sPathExe);
			    bReturn = true;
		    }
		    catch (Exception ex)
		    {
		    }
            return bReturn;
    	}

	    public bool DisableRunAtStartup(string sPathExe)
	    {
		    bool bReturn = false;
		    try
		    {
                string sSubKey = m_sSubKey;

                CRegFix.FixSubKey(ref sSubKey);

			    RegistryKey rkSub = Registry.LocalMachine.OpenSubKey(sSubKey, true);
			    Object obj = rkSub.GetValue(m_sTSS, null);
                // The value is deleted only if it is present, so a missing entry still counts as
                // success and returns true.
                if (obj != null)
                {
				    rkSub.DeleteValue(m_sTSS);
				   
                }
                bReturn = true;
            }
		    catch (Exception ex)
		    {
		    }
            return bReturn;
    	}

	    public bool IsRunAtStartupEnabled()
	    {
            bool bReturn = false;
            
            try
		    {
			    string sSubKey = m_sSubKey;

                CRegFix.FixSubKey(ref sSubKey);
                
                RegistryKey rkSub = Registry.LocalMachine.OpenSubKey(sSubKey, false);
			    Object obj = rkSub.GetValue(m_sTSS, null);
                // The key is closed before the result is checked, so only the value read earlier
                // decides the answer.
                rkSub.Close();
                if(obj != null)
                {
				    bReturn = true;
                }

            }
		    catch (Exception ex)
		    {
		    }

            return bReturn;
	    }

        public bool GetDirService(ref string sDir)
	    {
            sDir = Path.GetDirectoryName(this.GetType().Assembly.CodeBase).Replace(@"file:\", "");
		    return true;
	    }



        
    }
}
