//=============================================
// Wow64 registry access redirection 
//=============================================
namespace TMachInfo
{
    using System;
    using System.Globalization;
    using Microsoft.Win32;

    public class CRegFix
    {
        /// <summary>
        /// Checks the pointer width of the running process, so this is true only for a 64-bit
        /// process, not merely a 64-bit OS.
        /// </summary>
        private static bool On64BitWindows() { return IntPtr.Size == 8; }
        /// <summary>
        /// Case-insensitively rewrites a key under SOFTWARE to the 32-bit view. For example,
        /// "SOFTWARE\A\B" becomes "SOFTWARE\Wow6432Node\A\B". Other keys are left unchanged. Always
        /// returns true.
        /// </summary>
        public static bool FixSubKey(ref string sSubKey)
        {
            //Need fix for registry redirection on the 64-bit windows (on the 64-bit windows the redirection occurs)
            if( On64BitWindows() )
            {
                if ( sSubKey.StartsWith(@"SOFTWARE\", true, CultureInfo.InvariantCulture ) )
                {
                    sSubKey = @"SOFTWARE\Wow6432Node\" + sSubKey.Substring(@"SOFTWARE\".Length);
                }
            }
            return true;
        }


        // getValue 
        public static string getValue(
                      string sSubKeyConfig,
                      string sName,
                      string sDefault)
        {
            string retval = null;

            FixSubKey(ref sSubKeyConfig);

            // The key is opened with write access. A missing key gives null and therefore the
            // default.
            using (RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                                              sSubKeyConfig, true))
            {
                // The default is returned both for a missing key and for a missing value. Any
                // stored value type is converted to text.
                retval = rk == null ? sDefault : rk.GetValue(sName, sDefault).ToString();
            }

            return retval;
        }        

    }//CRegFix ends
}
