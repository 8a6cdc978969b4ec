// Stand-in for the updates server and the health-log server that TMachInfo talks to over HTTP,
// on 127.0.0.1:
//   UpdatesServer.exe PORT FEED_FILE DATA_DIR
// GET (any path) answers the feed file signed with the server's own key pair: the base64
// signature on the first line (RSASSA-PKCS1-v1_5 over the feed with MD5, as CVerify checks it), then
// the feed; a request sent through a proxy is answered the same. The key pair is made at first
// start and kept in DATA_DIR/key.xml; DATA_DIR/pubkey.xml is its public key, for
// Updates\REGION\PubKeys. The URL of the last GET is kept in DATA_DIR/last-query.txt. POST
// stores its body (a health log) in DATA_DIR/health/, named SERIAL-FILE from the query's sn and
// file.
namespace UpdatesServer
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web;

    static class Program
    {
        static void Main(string[] args)
        {
            int nPort = int.Parse(args[0]);
            string sFeedFile = args[1], sDataDir = args[2];
            Directory.CreateDirectory(Path.Combine(sDataDir, "health"));

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);
            string sKeyFile = Path.Combine(sDataDir, "key.xml");
            if (File.Exists(sKeyFile))
            {
                rsa.FromXmlString(File.ReadAllText(sKeyFile));
            }
            else
            {
                File.WriteAllText(sKeyFile, rsa.ToXmlString(true));
            }
            File.WriteAllText(Path.Combine(sDataDir, "pubkey.xml"), rsa.ToXmlString(false));

            TcpListener listener = new TcpListener(IPAddress.Loopback, nPort);
            listener.Start();
            Console.WriteLine("Serving {0} on 127.0.0.1:{1}", sFeedFile, nPort);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        Serve(client.GetStream(), rsa, sFeedFile, sDataDir);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }
        }

        /// <summary>One HTTP request. Its URL is kept whole, so a request through a proxy shows as one.</summary>
        static void Serve(NetworkStream stream, RSACryptoServiceProvider rsa, string sFeedFile, string sDataDir)
        {
            string[] sRequest = ReadLine(stream).Split(' ');
            string sMethod = sRequest[0], sUrl = sRequest[1];
            int cbBody = 0;
            string sHeader;
            while ((sHeader = ReadLine(stream)) != "")
            {
                if (sHeader.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    cbBody = int.Parse(sHeader.Substring(15).Trim());
                if (sHeader.StartsWith("Expect: 100-continue", StringComparison.OrdinalIgnoreCase))
                    stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
            }
            Console.WriteLine("{0} {1}", sMethod, sUrl);

            string sResp;
            if (sMethod == "POST")
            {
                byte[] rgbBody = new byte[cbBody];
                for (int cbRead = 0; cbRead < cbBody; )
                    cbRead += stream.Read(rgbBody, cbRead, cbBody - cbRead);
                NameValueCollection query = HttpUtility.ParseQueryString(new Uri(new Uri("http://127.0.0.1/"), sUrl).Query);
                string sName = Path.GetFileName((query["sn"] ?? "") + "-" + (query["file"] ?? "log"));
                File.WriteAllBytes(Path.Combine(sDataDir, "health", sName), rgbBody);
                sResp = "OK";
            }
            else
            {
                File.WriteAllText(Path.Combine(sDataDir, "last-query.txt"), sUrl);
                string sFeed = File.ReadAllText(sFeedFile, Encoding.UTF8);
                sResp = Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(sFeed), "MD5")) + "\n" + sFeed;
            }
            byte[] rgbResp = Encoding.UTF8.GetBytes(sResp);
            byte[] rgbHead = Encoding.ASCII.GetBytes(string.Format(
                "HTTP/1.1 200 OK\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n", rgbResp.Length));
            stream.Write(rgbHead, 0, rgbHead.Length);
            stream.Write(rgbResp, 0, rgbResp.Length);
        }

        static string ReadLine(NetworkStream stream)
        {
            StringBuilder sb = new StringBuilder();
            int c;
            while ((c = stream.ReadByte()) >= 0 && c != '\n')
                if (c != '\r') sb.Append((char)c);
            return sb.ToString();
        }
    }
}
