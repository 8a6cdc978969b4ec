/*
 * Wraps one UDP socket that is kept in the static m_Sock field, so every CSockUDP instance works
 * on the same socket. CreateAndBindSocket must run first. SetupCallback then posts a single
 * asynchronous receive into m_rgbDataRx. The supplied callback must finish that receive on the
 * same socket and call SetupCallback again to keep listening. SendMsg replies to a given endpoint
 * and discards any send error.
 */
namespace TMachInfo
{
    using System;    
    using System.Net;
    using System.Text;
    using System.Net.Sockets;

    public class CSockUDP
    {

        public    int m_cDataTx = 0;
        public    int m_cDataRx = 0;
        private   bool m_fDebug = false;

        public    int m_nReceiveBufferSize = 1024;

        /// <summary>
        /// Each receive can fill at most these 1024 bytes, and the buffer is reused for every
        /// datagram.
        /// </summary>
        public    byte[] m_rgbDataRx = new byte[1024];

        public static Socket m_Sock;

        private IAsyncResult m_AsyncResult;
        public void SendMsg(string sRespXML, EndPoint sendToEP)
        {
            try
            {                
                byte[] rgTx = Encoding.UTF8.GetBytes(sRespXML);
                m_Sock.SendTo(rgTx, SocketFlags.None, sendToEP);
            }
            catch( Exception ) 
            {
            }
        }

        public void SetupCallback(AsyncCallback pCallback)
        {
            // The BeginReceiveFrom call requires this placeholder. The real sender is obtained
            // when the callback calls EndReceiveFrom.
            EndPoint recvdfromEP = new IPEndPoint(IPAddress.Any, 0);
            
            m_AsyncResult = m_Sock.BeginReceiveFrom(m_rgbDataRx, 0, m_rgbDataRx.Length, 
                                        SocketFlags.None, ref recvdfromEP, pCallback, null);
        }



        public void ShutdownSocket()
        {
            m_Sock.Close();
        }

        // CreateAndBindSocket
        public Socket CreateAndBindSocket(string sAddrBind, int nPortBind)
        {
            m_Sock = new Socket(AddressFamily.InterNetwork,
                                  SocketType.Dgram, ProtocolType.Udp);

            IPEndPoint pToBind = new IPEndPoint(IPAddress.Parse(sAddrBind), nPortBind);

            m_Sock.Bind(pToBind);


            // Sets the socket's OS-level receive buffer to 1024 bytes.
            m_Sock.ReceiveBufferSize = m_nReceiveBufferSize;

            const uint IOC_IN       = 0x80000000; 
            const uint IOC_VENDOR   = 0x18000000; 
            // This combines to 0x9800000C. Passing false disables the Windows behaviour where an
            // ICMP port-unreachable, caused by an earlier reply to a closed client port, makes a
            // later receive fail with a connection reset.
            const uint SIO_UDP_CONNRESET  = IOC_IN | IOC_VENDOR | 12; 
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)   // Windows-only control code
                m_Sock.IOControl(unchecked((int)SIO_UDP_CONNRESET), new byte[] { Convert.ToByte(false) }, null);    

            return m_Sock;
        }    
    }//CSockUDP ends
}
