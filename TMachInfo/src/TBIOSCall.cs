/*
 * Reads the first boot date from the firmware through a driver. A block of six registers is copied
 * to unmanaged memory, sent by DeviceIoControl through CTVALZ, and read back in place.
 * GetFirstBootDate opens the driver, makes one call, decodes a packed date from EDX and closes the
 * driver in a finally block. Any failure gives an empty string, which CFirstBoot takes as the cue
 * to try its next source.
 */
using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace TMachInfo
{
    internal class TBIOSCall
    {
        /// <summary>
        /// Sequential layout keeps the six 32-bit fields in declared order, 24 bytes in all, which
        /// is the buffer size sent to the driver.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct GHCI_INTERFACE
        {
            public uint GHCI_EAX;
            public uint GHCI_EBX;
            public uint GHCI_ECX;
            public uint GHCI_EDX;
            public uint GHCI_ESI;
            public uint GHCI_EDI;
        }

        private CTVALZ  m_TVALZ = new CTVALZ();

        public TBIOSCall()
        {
        }

        /// <summary>
        /// One buffer serves as both input and output, so the driver's reply overwrites the
        /// request, and the struct is read back even when the call fails. EAX is shifted right by 8
        /// afterwards, so the caller's zero test sees only the upper bits.
        /// </summary>
        bool            HCICall(ref GHCI_INTERFACE ghciInterface)
        {
            uint    uiBytesReturned = 0;

            Type typeGHCI_INTERFACE         = typeof(GHCI_INTERFACE);
            int  iSizeof_typeGHCI_INTERFACE = Marshal.SizeOf(typeGHCI_INTERFACE);
            
            IntPtr intPtrGHCIInterfaceStructure = Marshal.AllocHGlobal(iSizeof_typeGHCI_INTERFACE);
            Marshal.StructureToPtr(ghciInterface, intPtrGHCIInterfaceStructure, false);

            bool bDevIo = CTVALZ.DeviceIoControl(m_TVALZ.Driver,
                                                 CTVALZ.IOCTL_TVALZ_GHCI,
                                                 intPtrGHCIInterfaceStructure,
                                                 (uint)iSizeof_typeGHCI_INTERFACE,
                                                 intPtrGHCIInterfaceStructure,
                                                 (uint)iSizeof_typeGHCI_INTERFACE,
                                                 ref uiBytesReturned,
                                                 IntPtr.Zero);
            ghciInterface = (GHCI_INTERFACE)Marshal.PtrToStructure(intPtrGHCIInterfaceStructure, typeGHCI_INTERFACE);

            Marshal.FreeHGlobal(intPtrGHCIInterfaceStructure);

            ghciInterface.GHCI_EAX = ghciInterface.GHCI_EAX >> 8;

            return bDevIo;
        }

        public String GetFirstBootDate()
        {
            String sFirstBootDate = "";

            uint    uiYear, uiMonth, uiDay;

            GHCI_INTERFACE  GHCIInterface;
            GHCIInterface.GHCI_EAX = 0xFE00;
            GHCIInterface.GHCI_EBX = 0x009F;
            GHCIInterface.GHCI_ECX = 0x00;
            GHCIInterface.GHCI_EDX = 0x00;
            GHCIInterface.GHCI_ESI = 0x00;
            GHCIInterface.GHCI_EDI = 0x00;

            try
            {
                bool bDeviceOpen = m_TVALZ.OpenDriver();

                if (bDeviceOpen && (this.HCICall(ref GHCIInterface)))
                {
                    // Bit 0 of EDX must be clear. EDX packs the year offset in bits 10 to 15, the
                    // month in bits 6 to 9 and the day in bits 1 to 5. For example, 0x7956 gives
                    // offset 30, month 5 and day 11, so 2020-05-11.
                    if ((GHCIInterface.GHCI_EAX == 0x00) && (0x00 == GHCIInterface.GHCI_EDX % 2)) // (bit 0 == 0)
                    {
                        uiYear  = (( GHCIInterface.GHCI_EDX & 0xFC00) >> 10);
                        uiMonth = (( GHCIInterface.GHCI_EDX & 0x03C0) >> 6);
                        uiDay   = (( GHCIInterface.GHCI_EDX & 0x003E) >> 1);

                        // A zero year offset counts as no date. Month and day are not
                        // range-checked, and the 6-bit offset limits years to 1990 to 2053.
                        if (0 != uiYear)
                        {
                            sFirstBootDate = String.Format("{0}-{1:d2}-{2:d2}", (uiYear + 1990), uiMonth, uiDay);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Runs even when OpenDriver failed or threw.
                m_TVALZ.CloseDriver();
            }
            return sFirstBootDate;
        }
    }
}
