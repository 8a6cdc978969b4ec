/*
 * Stores health-collection settings taken from an RSS-style XML feed in the registry. When the
 * health components report enabled, accepted and installed, it posts log files on a background
 * thread. PostLogFilesIfEnabled copies the URL, part number and serial number into static fields
 * and then starts UpdateThread, which reads them and the static proxy when it runs. These fields
 * are shared by all instances. A named global mutex lets only one posting thread run at a time on
 * the machine.
 */
using System;
using System.Threading;
using libHealth;
using Microsoft.Win32;
using System.Xml;

namespace TMachInfo
{
    public class CHealthUpdate
    {
        /// <summary>
        /// The thread start delegate takes no arguments, so the values reach UpdateThread through
        /// these statics.
        /// </summary>
        static private string   m_sURL;
        static private string   m_sNumPart;
        static private string   m_sNumSer;
        static private string   m_sProxyURL = null;

        public static void SetProxyURL(String sProxyURL)
        {
            m_sProxyURL = sProxyURL;
        }

        public static void UpdateThread()
        {
            bool AlreadyLaunched;
            String sInstanceName = "Global\\TMachInfo.HealthUpdateThread";
            // The Global\ prefix makes the mutex visible across sessions. It is created unowned,
            // so the WaitOne below is what takes ownership.
            Mutex mutexExclusive = new Mutex(false, sInstanceName, out AlreadyLaunched);

            // Waits at most 500 ms; if another thread still holds the mutex, this one returns
            // without posting anything.
            if (mutexExclusive.WaitOne(500, true) == false)
            {
                // already running, just punt and return
                mutexExclusive.Close();
                return;
            } 
            try
            {
                CHealthUpdatePost healthUpdatePost = new CHealthUpdatePost();
                if (m_sProxyURL != null)
                {
                    healthUpdatePost.SetProxyURL(m_sProxyURL);
                }
                healthUpdatePost.m_sPartNum         = m_sNumPart;
                healthUpdatePost.m_sSerNum          = m_sNumSer;
                healthUpdatePost.m_nDelayPostMS     = 500;
                healthUpdatePost.m_sUpdateURL       = m_sURL;
                healthUpdatePost.PostLogFiles(2,41);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Release is reached only after WaitOne succeeded, because the early return above
                // leaves before the try block.
                mutexExclusive.ReleaseMutex();
                mutexExclusive.Close();
            }
        }

        public  bool PostLogFilesIfEnabled(String sPartNum, String sSerNum)
        {
            CHealthOME      healthOME = new CHealthOME();

            // All three checks must pass, or nothing is posted; the method returns true either
            // way.
            if (healthOME.isEnabledTPCHM() && healthOME.hasUserAcceptedDataCollectionAgreementTSU() && healthOME.isInstalledTPHM())
            {
                String  sURL = null;

                healthOME.GetHealthUpdateURL(ref sURL);
                
                m_sURL      = sURL;
                m_sNumPart  = sPartNum;
                m_sNumSer   = sSerNum;

                Thread thread = new Thread(UpdateThread);
                thread.Start();
                
            }
            return true;
        }

        /// <summary>
        /// Writes the URL and the enabled flag under HKLM only when the URL scheme starts with
        /// "http", which covers http and https; other schemes are skipped without notice. new Uri
        /// throws on a relative or malformed URL. Boolean.Parse throws on anything but true or
        /// false, after the registry write has already happened. The caller's catch absorbs both.
        /// </summary>
        bool  SaveHealthUpdateParams(String sURL, String sfEnabled, String sPartNum, String sSerNum)
        {
            Uri uri = new Uri(sURL);
            if (uri.Scheme.StartsWith("http"))
            {
                string skeyHealth = @"SOFTWARE\Solvimex\TSU\Health";
                RegistryKey healthKey = Registry.LocalMachine.CreateSubKey(skeyHealth);
                healthKey.SetValue("sHealthUpdateURL", sURL);
                healthKey.SetValue("fEnabledHealthUpdate", sfEnabled);
                healthKey.Close();
                bool bfEnabled = Boolean.Parse(sfEnabled);
            }

            return true;
        }

        public void  SetHealthUpdateUrlFromXml(String sDataXML, String sNumPart, String sNumSer)
        {
            if (sDataXML != "")
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // A null resolver stops the document from fetching external DTDs or entities.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(sDataXML);
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                    nsmgr.AddNamespace("tsu", "http://www.dorrivia.com/");
                    // Without a healthDataCollection element in the tsu namespace directly under
                    // /rss, nothing is saved.
                    XmlNode xmlRoot = xmlDoc.SelectSingleNode("/rss/tsu:healthDataCollection", nsmgr);
                    if (xmlRoot != null)
                    {
                        // If either child is missing, SelectSingleNode returns null and the
                        // exception is swallowed below, so nothing is saved.
                        String sHealthUpdateURL = xmlRoot.SelectSingleNode("tsu:sHealthUpdateURL", nsmgr).InnerText;
                        String sfEnabledHealthUpdate = xmlRoot.SelectSingleNode("tsu:fEnabledHealthUpdate", nsmgr).InnerText;
                        SaveHealthUpdateParams(sHealthUpdateURL, sfEnabledHealthUpdate, sNumPart, sNumSer);
                    }
                }
                catch (Exception)
                {
                }
            }
        }


    }
}
