namespace TMachInfo
{
    using System;
    using System.Security;
    using libTMachInfo;
    using Microsoft.Win32;

    /// <summary>
    /// The registry commands of the scripts. Keys come as "HKEY_LOCAL_MACHINE\..." or "HKLM\...",
    /// with or without a trailing backslash. A missing key or value gives fileNotFound.
    /// </summary>
    public class CCmdReg
    {
        /// <summary>fWrite: open for writing, creating the key when fCreate.</summary>
        private static RegistryKey OpenKey(string sKey, bool fWrite, bool fCreate)
        {
            // Trimming first lets "HKLM\Software\" and "HKLM\Software" name the same key. A bare
            // root name gives an empty subkey path.
            string sSubKey = sKey.TrimEnd('\\');
            int nSep = sSubKey.IndexOf('\\');
            string sRoot = nSep < 0 ? sSubKey : sSubKey.Substring(0, nSep);
            sSubKey = nSep < 0 ? "" : sSubKey.Substring(nSep + 1);

            if (!sRoot.Equals("HKEY_LOCAL_MACHINE", StringComparison.OrdinalIgnoreCase) &&
                !sRoot.Equals("HKLM", StringComparison.OrdinalIgnoreCase))
            {
                // Any other root is refused here, and Run turns this into accessDenied.
                throw new UnauthorizedAccessException("Only HKEY_LOCAL_MACHINE is served: " + sKey);
            }
            // CreateSubKey always opens for writing and creates missing parent keys. Without
            // fCreate, a missing key gives null and so fileNotFound.
            return fCreate ? Registry.LocalMachine.CreateSubKey(sSubKey) : Registry.LocalMachine.OpenSubKey(sSubKey, fWrite);
        }

        private delegate CMachInfo.ReturnCode RegAction(RegistryKey rk);

        private static CMachInfo.ReturnCode Run(string sKey, bool fWrite, bool fCreate, RegAction action)
        {
            try
            {
                using (RegistryKey rk = OpenKey(sKey, fWrite, fCreate))
                {
                    return rk == null ? CMachInfo.ReturnCode.fileNotFound : action(rk);
                }
            }
            catch (UnauthorizedAccessException)
            {
                return CMachInfo.ReturnCode.accessDenied;
            }
            catch (SecurityException)
            {
                return CMachInfo.ReturnCode.accessDenied;
            }
            catch (Exception)
            {
                // Every other failure, such as DWORD text that int.Parse rejects in WriteReg, maps
                // to unknownWMI.
                return CMachInfo.ReturnCode.unknownWMI;
            }
        }

        /// <summary>A DWORD reads back as its decimal text.</summary>
        public CMachInfo.ReturnCode ReadReg(ref string sValue, string sKey, string sName)
        {
            string sRead = null;
            CMachInfo.ReturnCode rc = Run(sKey, false, false, delegate(RegistryKey rk)
            {
                // GetValue expands environment variables in REG_EXPAND_SZ values.
                object oValue = rk.GetValue(sName);
                sRead = oValue == null ? null : oValue.ToString();
                return oValue == null ? CMachInfo.ReturnCode.fileNotFound : CMachInfo.ReturnCode.Success;
            });
            // sValue is left unchanged on any failure and is assigned only when a value was read.
            if (sRead != null)
            {
                sValue = sRead;
            }
            return rc;
        }

        /// <summary>Creates the key when missing. A DWord comes as decimal text.</summary>
        public CMachInfo.ReturnCode WriteReg(string sKey, string sName, string sValue, RegistryValueKind kind)
        {
            return Run(sKey, true, true, delegate(RegistryKey rk)
            {
                // Non-numeric or out-of-range text throws here, and Run returns unknownWMI without
                // writing.
                object oValue = kind == RegistryValueKind.DWord ? (object)int.Parse(sValue) : sValue;
                rk.SetValue(sName, oValue, kind);
                return CMachInfo.ReturnCode.Success;
            });
        }

        private static CMachInfo.ReturnCode EnumReg(ref string[] sArNames, string sKey, Func<RegistryKey, string[]> list)
        {
            string[] sArRead = null;
            CMachInfo.ReturnCode rc = Run(sKey, false, false, delegate(RegistryKey rk)
            {
                sArRead = list(rk);
                return CMachInfo.ReturnCode.Success;
            });
            // On failure sArNames is set to null, unlike ReadReg, which leaves its output
            // unchanged.
            sArNames = sArRead;
            return rc;
        }

        public CMachInfo.ReturnCode EnumRegSubKeys(ref string[] sArRegKeys, string sKey)
        {
            return EnumReg(ref sArRegKeys, sKey, rk => rk.GetSubKeyNames());
        }

        public CMachInfo.ReturnCode EnumRegNames(ref string[] sArRegNames, string sKey)
        {
            return EnumReg(ref sArRegNames, sKey, rk => rk.GetValueNames());
        }

        /// <summary>Deletes the value sName of the key.</summary>
        public CMachInfo.ReturnCode DelReg(string sKey, string sName)
        {
            return Run(sKey, true, false, delegate(RegistryKey rk)
            {
                // Checking first reports a missing value as fileNotFound instead of letting
                // DeleteValue throw.
                if (rk.GetValue(sName) == null)
                {
                    return CMachInfo.ReturnCode.fileNotFound;
                }
                rk.DeleteValue(sName);
                return CMachInfo.ReturnCode.Success;
            });
        }
    }
}
