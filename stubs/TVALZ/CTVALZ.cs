// Stand-in for the TVALZ BIOS driver, which is a device and not on this machine. OpenDriver opens
// the stand-in device file named by the environment variable TSU_TVALZ_DEVICE (without it,
// OpenDriver fails). Each line of that file is "FUNC=EDX" in hex: the GHCI read of function FUNC
// (EBX) answers status 0 and that EDX, e.g. "009F=5066" for the first-boot date. Any other call
// answers the GHCI status "not supported" (0x8000).
namespace TMachInfo
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    public class CTVALZ
    {
        public const uint IOCTL_TVALZ_GHCI = 0x222414;
        const uint GHCI_READ = 0xFE00, GHCI_SUCCESS = 0x0000, GHCI_NOT_SUPPORTED = 0x8000;

        private FileStream m_fsDevice;

        public SafeFileHandle Driver
        {
            get { return m_fsDevice == null ? null : m_fsDevice.SafeFileHandle; }
        }

        public bool OpenDriver()
        {
            string sPath = Environment.GetEnvironmentVariable("TSU_TVALZ_DEVICE");
            try
            {
                m_fsDevice = File.OpenRead(sPath);
            }
            catch (Exception)
            {
                m_fsDevice = null;
            }
            return m_fsDevice != null;
        }

        public void CloseDriver()
        {
            if (m_fsDevice != null)
            {
                m_fsDevice.Close();
                m_fsDevice = null;
            }
        }

        /// <summary>The buffer holds the six GHCI registers EAX, EBX, ECX, EDX, ESI, EDI.</summary>
        public static bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode,
                                           IntPtr lpInBuffer, uint nInBufferSize,
                                           IntPtr lpOutBuffer, uint nOutBufferSize,
                                           ref uint lpBytesReturned, IntPtr lpOverlapped)
        {
            if (hDevice == null || hDevice.IsInvalid || dwIoControlCode != IOCTL_TVALZ_GHCI || nInBufferSize < 24 || nOutBufferSize < 24)
            {
                return false;
            }
            uint uiEAX = (uint)Marshal.ReadInt32(lpInBuffer, 0);
            uint uiEBX = (uint)Marshal.ReadInt32(lpInBuffer, 4);
            uint uiStatus = GHCI_NOT_SUPPORTED, uiEDX = 0;

            using (FileStream fs = new FileStream(new SafeFileHandle(hDevice.DangerousGetHandle(), false), FileAccess.Read))
            {
                fs.Seek(0, SeekOrigin.Begin);
                StreamReader reader = new StreamReader(fs);
                string sLine;
                while (uiEAX == GHCI_READ && (sLine = reader.ReadLine()) != null)
                {
                    string[] sToks = sLine.Split('=');
                    if (sToks.Length == 2 && Convert.ToUInt32(sToks[0].Trim(), 16) == uiEBX)
                    {
                        uiEDX = Convert.ToUInt32(sToks[1].Trim(), 16);
                        uiStatus = GHCI_SUCCESS;
                        break;
                    }
                }
            }

            Marshal.WriteInt32(lpOutBuffer, 0, (int)uiStatus);
            Marshal.WriteInt32(lpOutBuffer, 4, (int)uiEBX);
            Marshal.WriteInt32(lpOutBuffer, 12, (int)uiEDX);
            lpBytesReturned = 24;
            return true;
        }
    }
}
