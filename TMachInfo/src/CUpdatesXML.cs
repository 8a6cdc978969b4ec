namespace TMachInfo
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Fetches the updates feed: the request carries the part number, serial number, region,
    /// culture, the changed item states and the usage counts. The answer is the base64 signature
    /// on its first line, then the feed; a feed that a key of the region verifies is cached under
    /// ALLUSERSPROFILE and returned.
    /// </summary>
    public class CUpdatesXML
    {
        const string S_UPDATES_REG_KEY = @"SOFTWARE\Solvimex\TSU\Updates";

        public bool m_fErrNetwork = false;
        public bool m_fErrValidation = false;
        private string m_sProxyURI = null;

        public void SetProxyURI(string sProxyURI)
        {
            m_sProxyURI = sProxyURI;
        }

        public static string GetCachePath()
        {
            // If ALLUSERSPROFILE is unset, the path is relative to the working directory.
            return Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE") ?? "", "Solvimex", "TSU", "UpdatesXML.xml");
        }

        public bool GetUpdatesFromCache(ref string sContent)
        {
            try
            {
                sContent = File.ReadAllText(GetCachePath(), Encoding.UTF8);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool GetUpdatesXML(ref string sContent, string sInfoWMI, string sPreferredCulture)
        {
            CPartNumManager pnm = new CPartNumManager();
            pnm.Initialize(sInfoWMI);
            string sSerNum = new CCmdGet().GetValueWMI("/SysInfoWMI/Win32_BIOS/SerialNumber", sInfoWMI) ?? "";

            ClientBehavior cb = new ClientBehavior();
            cb.ProcessPluginData();
            CProcessFinder cpf = new CProcessFinder();

            CWebRequest webReq = new CWebRequest();
            if (m_sProxyURI != null)
            {
                webReq.SetProxyURI(m_sProxyURI);
            }

            string sURL = CRegFix.getValue(S_UPDATES_REG_KEY, "sUpdatesURL", "");
            StringBuilder sbQuery = new StringBuilder(sURL);
            // This keeps any query that the stored URL already carries.
            sbQuery.Append(sURL.Contains("?") ? "&" : "?");
            sbQuery.Append(webReq.EncodeParam("pn", pnm.PartNumber)).Append("&");
            sbQuery.Append(webReq.EncodeParam("sn", sSerNum)).Append("&");
            sbQuery.Append(webReq.EncodeParam("region", pnm.Region)).Append("&");
            sbQuery.Append(webReq.EncodeParam("culture", sPreferredCulture ?? System.Globalization.CultureInfo.CurrentCulture.Name)).Append("&");
            // The whole item list is encoded as one parameter. The process part supplies its own
            // leading "&".
            sbQuery.Append(webReq.EncodeParam("items", cb.BuildQueryString()));
            sbQuery.Append(cpf.GetProcessQueryStringPart(webReq));

            string sResp = null;
            try
            {
                webReq.IssueReqViaURL(ref sResp, sbQuery.ToString());
            }
            catch (Exception)
            {
                m_fErrNetwork = true;
                return false;
            }

            // The signature runs up to the first newline. Everything after it is the feed, and
            // only that part is verified. No newline counts as a validation failure.
            int nEndSig = sResp.IndexOf('\n');
            string sFeed = nEndSig < 0 ? "" : sResp.Substring(nEndSig + 1);
            // Trim removes a trailing "\r" when the lines end in CRLF.
            if (nEndSig < 0 || !IsSignedByRegion(sFeed, sResp.Substring(0, nEndSig).Trim(), pnm.Region))
            {
                m_fErrValidation = true;
                return false;
            }

            // The cache is written only after the feed has been verified.
            Directory.CreateDirectory(Path.GetDirectoryName(GetCachePath()));
            File.WriteAllText(GetCachePath(), sFeed, Encoding.UTF8);

            // The server has answered well: what it was sent counts as reported.
            cb.SaveLastReportedItemStates();
            // Item states and counts are marked as sent only after a verified answer. A failed
            // request therefore sends them again next time.
            cpf.ResetProcessCounts();

            if (m_sProxyURI != null)
            {
                CHealthUpdate.SetProxyURL(m_sProxyURI);
            }
            CHealthUpdate healthUpdate = new CHealthUpdate();
            healthUpdate.SetHealthUpdateUrlFromXml(sFeed, pnm.PartNumber, sSerNum);
            healthUpdate.PostLogFilesIfEnabled(pnm.PartNumber, sSerNum);

            sContent = sFeed;
            return true;
        }

        private static bool IsSignedByRegion(string sFeed, string sSigBase64, string sRegion)
        {
            CVerify cv = new CVerify(sRegion);
            try
            {
                // Any one of the region's keys is enough. If the region has no key set, the
                // failure is caught and the feed counts as unsigned.
                foreach (string sPubKeyXML in cv.getPubKeysXML())
                {
                    if (cv.VerifyData(sFeed, sSigBase64, sPubKeyXML))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
