/*
 * Sends a plain HTTP GET, through a proxy if one was set, and returns the whole response body as a
 * string. It also formats name=value pairs for query strings.
 */
using System;
using System.Net;
using System.IO;

namespace TMachInfo
{
    public class CWebRequest
    {

        String m_sProxyURI = "";

        public bool SetProxyURI (string sProxyURI)
        {
            m_sProxyURI = sProxyURI;
            return true;
        }

        public String EncodeParam(String sName, String sValue)
        {
            String sStr = String.Format("{0}={1}", sName, sValue);

            // Only spaces are escaped, to %20; characters such as & or = pass through unchanged.
            sStr = sStr.Replace(" ", "%20");

            return sStr;
        }

        public bool IssueReqViaURL(ref String sResp, String sReqURL)
        {

            HttpWebRequest webReq;

            webReq = WebRequest.Create(sReqURL) as HttpWebRequest;

            // An empty string means no explicit proxy, so the request keeps its default proxy.
            if (m_sProxyURI != "")
            {
                WebProxy proxy = new WebProxy(m_sProxyURI);

                webReq.Proxy = proxy;
            }

            webReq.AllowWriteStreamBuffering = false;

            // Set timeout value to 30 seconds
            webReq.Timeout = 1000 * 30;
            // Try to get a response
            bool bSuccess = false;
            // GetResponse throws on timeouts and on error status codes, so this method either
            // returns true or throws.
            using (HttpWebResponse webResp = webReq.GetResponse() as HttpWebResponse)
            {
                StreamReader reader = new StreamReader(webResp.GetResponseStream());

                sResp = reader.ReadToEnd();
                bSuccess = true;
            }
            return bSuccess;
        }
    }
}
