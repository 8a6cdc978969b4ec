namespace libHealth
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;

    /// <summary>
    /// Posts the PC Health log files (*.log under %ALLUSERSPROFILE%\Solvimex\TPHM\Logs, oldest
    /// first) to m_sUpdateURL, with the part and serial numbers in the query, m_nDelayPostMS apart.
    /// </summary>
    public class CHealthUpdatePost
    {
        public string m_sPartNum;
        public string m_sSerNum;
        public int m_nDelayPostMS;
        public string m_sUpdateURL;
        private string m_sProxyURL = null;

        public void SetProxyURL(string sProxyURL)
        {
            m_sProxyURL = sProxyURL;
        }

        public static string GetLogDir()
        {
            // If ALLUSERSPROFILE is unset, this becomes the relative path Solvimex\TPHM\Logs under
            // the current directory.
            return Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE") ?? "", "Solvimex", "TPHM", "Logs");
        }

        /// <summary>Posts up to nMaxFiles files, trying each up to nAttempts times. Returns how many were posted.</summary>
        public int PostLogFiles(int nAttempts, int nMaxFiles)
        {
            int cPosted = 0;
            if (string.IsNullOrEmpty(m_sUpdateURL) || !Directory.Exists(GetLogDir()))
            {
                return cPosted;
            }
            string[] sFiles = Directory.GetFiles(GetLogDir(), "*.log");
            // Array.Sort is not stable, so files with equal last-write times come in no fixed
            // order.
            Array.Sort(sFiles, (a, b) => File.GetLastWriteTimeUtc(a).CompareTo(File.GetLastWriteTimeUtc(b)));

            // A value of 0 or less for nMaxFiles posts nothing.
            for (int i = 0; i < sFiles.Length && i < nMaxFiles; i++)
            {
                if (i > 0)
                {
                    // The delay falls only between files. There is none before the first file or
                    // between retries of one file.
                    Thread.Sleep(m_nDelayPostMS);
                }
                // A value of 0 or less for nAttempts skips the file. Retries follow at once.
                for (int nTry = 0; nTry < nAttempts; nTry++)
                {
                    if (PostLogFile(sFiles[i]))
                    {
                        cPosted++;
                        break;
                    }
                }
            }
            return cPosted;
        }

        private bool PostLogFile(string sFile)
        {
            try
            {
                using (WebClient wc = new WebClient())
                {
                    if (m_sProxyURL != null)
                    {
                        wc.Proxy = new WebProxy(m_sProxyURL);
                    }
                    // A null part or serial number is still sent, as an empty parameter.
                    wc.QueryString.Add("pn", m_sPartNum ?? "");
                    wc.QueryString.Add("sn", m_sSerNum ?? "");
                    wc.QueryString.Add("file", Path.GetFileName(sFile));
                    // UploadData throws on an error HTTP status as well as on network failure, and
                    // either one counts as a failed try.
                    wc.UploadData(m_sUpdateURL, "POST", File.ReadAllBytes(sFile));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
