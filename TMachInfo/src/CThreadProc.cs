//Note
//libTMachInfo:CMachInfo contains Return code
namespace TMachInfo
{
    using System;
    using System.Threading;
    using System.Net;
    using System.Text;
    using System.Net.Sockets;

    public class CThreadProc
    {
        // Use MRE to stop locking call.
        public static ManualResetEvent  m_MRE_RequestStop = new ManualResetEvent(false);
        public static ManualResetEvent  m_MRE_Stopped     = new ManualResetEvent(false);
        private static int m_cWait     = 0;
        private static bool m_fDebug    = false;
        public  static Socket m_SockServer = null;

        private static CSockUDP m_SockUDP = new CSockUDP();

        /// <summary>
        /// Runs on a thread-pool thread for each completed receive. It decodes the datagram, runs
        /// the command, replies to the sender and then re-arms the receive.
        /// </summary>
        static void OnReceive(IAsyncResult asyncResult)
        {
            EndPoint recvdfromEP = new IPEndPoint(IPAddress.Any, 0);
            int nDataSizeRx = 0;
            try
            {
                // If ending the receive fails, for example after the socket is closed, the size
                // stays 0. Nothing is processed or sent, but re-arming is still attempted and its
                // failure is swallowed.
                nDataSizeRx = m_SockServer.EndReceiveFrom(asyncResult, ref recvdfromEP);
            }
            catch( Exception ) 
            {
            }

            //-------------------------------------
            // Process received data
            //-------------------------------------
            string sCmdXML = Encoding.ASCII.GetString(m_SockUDP.m_rgbDataRx, 0, nDataSizeRx);

            //-------------------------------
            // Main processing
            //-------------------------------
            string sRespXML = "<ErrorProcCmdFailed/>";
            try
            {
                // A zero-length datagram skips processing. A command that throws keeps the
                // "<ErrorProcCmdFailed/>" response.
                if(nDataSizeRx > 0 )
                {
                    CProcCmd c = new CProcCmd();
                    sRespXML = c.ProcCmd(sCmdXML);
                }
            }
            catch( Exception )
            {
            }

            // An empty response, as produced for an unknown command name, is not sent.
            if( nDataSizeRx > 0 && sRespXML.Length > 0 )
            {
                m_SockUDP.SendMsg(sRespXML, recvdfromEP);
            }

            try
            {
                m_SockUDP.SetupCallback(new AsyncCallback(OnReceive));
            }
            catch( Exception )
            {}
        }


        //---------------------------------------
        // entry point from Main
        //---------------------------------------
        public static void Run()
        {
            try
            {
                //------------------------------------
                // Bind port number
                //------------------------------------
                string sPortBind = CRegFix.getValue(@"SOFTWARE\Solvimex\TSU\Updates", "nPortBind", "1233");
                // The port comes from the registry through CRegFix.getValue, with "1233" as the
                // default. A non-numeric value throws and is written to the log file instead of
                // starting the listener.
                int nPortBind = int.Parse(sPortBind);

                RunInstance(nPortBind);
            }
            catch( Exception ex )
            {
                // Unexpected.

                System.IO.StreamWriter sw = new System.IO.StreamWriter(@"c:\TMachInfo.log");
                sw.Write( ex.ToString() );
                sw.Close();

                // Called from SCM so not much we can do here.
            }
        }


        //---------------------------------------
        //
        //---------------------------------------
        public static void RunInstance(int nPortBind)
        {
            try
            {
                // Binds only to the loopback address, so only local processes can send commands.
                // The returned socket is the same object held in CSockUDP.m_Sock.
                m_SockServer = m_SockUDP.CreateAndBindSocket("127.0.0.1", nPortBind);

                m_SockUDP.SetupCallback(new AsyncCallback(OnReceive));
            }
            catch( Exception ex)
            {
                System.IO.StreamWriter sw = new System.IO.StreamWriter(@"c:\TMachInfo.log");
                sw.Write( ex.ToString() );
                sw.Close();
            }

            // Even when binding failed above, execution continues into the wait loop, so the stop
            // events still work.
            m_MRE_RequestStop.Reset();
            m_MRE_Stopped.Reset();


            Version versionOsSupportAudit = new Version("6.1.7600");

            do
            {
                // Perform request every so often.
                if( m_cWait++ % 900 == 0 &&  Environment.OSVersion.Version >= versionOsSupportAudit )
                {
                    // Run at start up enabled check
                    CRunStartup cRun = new CRunStartup();
                    if( cRun.IsRunAtStartupEnabled() && IsAgreementAccepted() )
                    {
                        CProcessFinder cpf = new CProcessFinder();
                        cpf.ExamineProcesses();
                    }
                }
            }
            while( m_MRE_RequestStop.WaitOne(1000, true) == false );


            try
            {
                // If binding failed, m_SockServer is null and Shutdown throws. The exception is
                // caught, and the null-conditional Close skips the null socket.
                m_SockServer.Shutdown(SocketShutdown.Both);
            }
            catch( Exception ) 
            {}
            finally
            {
                m_SockServer?.Close();
            }

            // Signals whoever requested the stop that the socket has been released.
            m_MRE_Stopped.Set();
        }

        public static bool IsAgreementAccepted()
        {
            bool fAccepted = false;
            string hive = @"HKEY_LOCAL_MACHINE\SOFTWARE\Solvimex\TSU\TSS";
            string regname = "AccessAgreementAccepted";
            string sRetVal = "";
            try
            {
                CCmdReg clsReg = new CCmdReg();
                libTMachInfo.CMachInfo.ReturnCode rc = clsReg.ReadReg(ref sRetVal, hive, regname);
                if (rc == libTMachInfo.CMachInfo.ReturnCode.Success)
                {
                   // A value that is not an integer throws and leaves the result false. Only a
                   // positive integer counts as accepted.
                   int iAccepted = int.Parse(sRetVal);
                   fAccepted = iAccepted > 0;
                }
            }
            catch( Exception ) 
            {}
            return fAccepted;
        }
    } //CThreadProc ends
}
