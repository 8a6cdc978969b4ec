/*
 * Checks RSA PKCS#1 v1.5 signatures over strings against public keys stored in the registry. The
 * region given to the constructor picks which PubKeys subkey getPubKeysXML reads, and each value
 * there holds an RSA key as XML. VerifyData hashes the data's UTF-8 bytes with MD5 and checks the
 * Base64 signature against one key passed in.
 */
using System;
using System.Security.Cryptography;
using Microsoft.Win32;


using System.Management;
using System.Collections;

using System.Text;
using System.IO;

using libHealth;

namespace TMachInfo
{
    public class CVerify
    {
        private string m_sRegion;
        /// <summary>
        /// Must name the same algorithm that GetDigest hashes with, or VerifyHash will reject every
        /// signature.
        /// </summary>
        private string m_sHashAlgOID = CryptoConfig.MapNameToOID("MD5");

        public CVerify(string sRegion)
        {
            m_sRegion = sRegion;
        }

        public string[] getPubKeysXML()
        {
            {
                // For region EU, the path ends in Updates\EU\PubKeys.
                string sSubKey = @"SOFTWARE\Solvimex\TSU\Updates\" + m_sRegion + @"\PubKeys";

                CRegFix.FixSubKey(ref sSubKey);

                RegistryKey rkSub = Registry.LocalMachine.OpenSubKey(sSubKey);
              

                ArrayList aList = new ArrayList();

                string[] sValueNames = rkSub.GetValueNames();
                foreach (string sName in sValueNames)
                {
                    // Value names are dropped and only each value's data, as a string, is kept.
                    aList.Add(rkSub.GetValue(sName).ToString());
                }
                rkSub.Close();

                return (string[])aList.ToArray(typeof(string));
            }
        }

        
        private bool GetDigest(ref Byte[] rgbDigest, Byte[] rgbText)
        {
            HashAlgorithm hash = HashAlgorithm.Create("MD5");

            rgbDigest = hash.ComputeHash(rgbText);
            return true;
        }

        // Function to verify an RSASSA-PKCS1-V1_5 signature.
        public bool VerifyData(string sData, string sDigSigBase64, string sPubKeyXML)
        {
            bool bReturn = false;

            try
            {

                Byte[] rgbHash = null;

                // The signer must have hashed the same string in UTF-8, or the digests will
                // differ.
                GetDigest(ref rgbHash, System.Text.Encoding.UTF8.GetBytes(sData));

                Byte[] rgbSignature = System.Convert.FromBase64String(sDigSigBase64);

                RSACryptoServiceProvider rsaCSP = new RSACryptoServiceProvider();
                rsaCSP.FromXmlString(sPubKeyXML);

                // Bad Base64, malformed key XML or a mismatched signature all leave the result
                // false.
                bReturn = rsaCSP.VerifyHash(rgbHash, m_sHashAlgOID, rgbSignature);
            }
            catch (System.Exception ex)
            {
            }

            return bReturn;
        }
    }
}
