using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace UsbLibrary
{
    /// <summary>
    /// A HID device found by vendor and product id, opened once for reading and once for
    /// writing. A background thread reads each report into a new input report and hands it on;
    /// when a read fails (the device is unplugged) the handles are closed and OnDeviceRemoved is
    /// raised with the device path.
    /// </summary>
    public abstract class HIDDevice64
    {
        public event DeviceRemovedEventHandler OnDeviceRemoved;

        private IntPtr m_hRead;
        private IntPtr m_hWrite;
        private string m_sDevicePath;
        private int m_nInputReportLength;
        private int m_nOutputReportLength;

        public int InputReportLength
        {
            get
            {
                return m_nInputReportLength;
            }
        }
        public int OutputReportLength
        {
            get
            {
                return m_nOutputReportLength;
            }
        }

        /// <summary>
        /// cbSize of the device-path detail struct in a 64-bit process.
        /// </summary>
        protected virtual int DetailSize
        {
            get
            {
                return 8;
            }
        }

        /// <summary>
        /// Looks for a present HID device whose path holds vid_xxxx&amp;pid_xxxx and opens it.
        /// Returns false when none is found or it cannot be opened.
        /// </summary>
        public bool Open(int nVid, int nPid)
        {
            string strSearch = string.Format("vid_{0:x4}&pid_{1:x4}", nVid, nPid);
            Guid gHid;
            Win32Usb.HidD_GetHidGuid(out gHid);
            IntPtr hInfoSet = Win32Usb.SetupDiGetClassDevs(ref gHid, null, IntPtr.Zero, Win32Usb.DIGCF_DEVICEINTERFACE | Win32Usb.DIGCF_PRESENT);
            try
            {
                Win32Usb.SP_DEVICE_INTERFACE_DATA oInterface = new Win32Usb.SP_DEVICE_INTERFACE_DATA();
                oInterface.cbSize = Marshal.SizeOf(oInterface);
                for (uint i = 0; Win32Usb.SetupDiEnumDeviceInterfaces(hInfoSet, IntPtr.Zero, ref gHid, i, ref oInterface); i++)
                {
                    Win32Usb.SP_DEVICE_INTERFACE_DETAIL_DATA oDetail = new Win32Usb.SP_DEVICE_INTERFACE_DETAIL_DATA();
                    oDetail.cbSize = DetailSize;
                    uint nRequiredSize;
                    if (Win32Usb.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, ref oDetail, (uint)Marshal.SizeOf(oDetail), out nRequiredSize, IntPtr.Zero)
                        && oDetail.DevicePath.ToLower().Contains(strSearch))
                    {
                        return Initialise(oDetail.DevicePath);
                    }
                }
            }
            finally
            {
                Win32Usb.SetupDiDestroyDeviceInfoList(hInfoSet);
            }
            return false;
        }

        private bool Initialise(string strPath)
        {
            uint nShare = Win32Usb.FILE_SHARE_READ | Win32Usb.FILE_SHARE_WRITE;
            m_hRead = Win32Usb.CreateFile(strPath, Win32Usb.GENERIC_READ, nShare, IntPtr.Zero, Win32Usb.OPEN_EXISTING, 0, IntPtr.Zero);
            m_hWrite = Win32Usb.CreateFile(strPath, Win32Usb.GENERIC_WRITE, nShare, IntPtr.Zero, Win32Usb.OPEN_EXISTING, 0, IntPtr.Zero);
            IntPtr lpData;
            if (m_hRead != Win32Usb.INVALID_HANDLE_VALUE && m_hWrite != Win32Usb.INVALID_HANDLE_VALUE
                && Win32Usb.HidD_GetPreparsedData(m_hRead, out lpData))
            {
                Win32Usb.HIDP_CAPS oCaps;
                int nStatus = Win32Usb.HidP_GetCaps(lpData, out oCaps);
                Win32Usb.HidD_FreePreparsedData(lpData);
                if (nStatus == Win32Usb.HIDP_STATUS_SUCCESS)
                {
                    m_sDevicePath = strPath;
                    m_nInputReportLength = oCaps.InputReportByteLength;
                    m_nOutputReportLength = oCaps.OutputReportByteLength;
                    Thread oReader = new Thread(ReadReports);
                    oReader.IsBackground = true;
                    oReader.Start();
                    return true;
                }
            }
            Close();
            return false;
        }

        private void Close()
        {
            if (m_hRead != Win32Usb.INVALID_HANDLE_VALUE)
            {
                Win32Usb.CloseHandle(m_hRead);
            }
            if (m_hWrite != Win32Usb.INVALID_HANDLE_VALUE)
            {
                Win32Usb.CloseHandle(m_hWrite);
            }
        }

        private void ReadReports()
        {
            uint nRead;
            InputReport64 oInRep = CreateInputReport();
            while (Win32Usb.ReadFile(m_hRead, oInRep.Buffer, (uint)oInRep.Buffer.Length, out nRead, IntPtr.Zero))
            {
                oInRep.ProcessData();
                HandleDataReceived(oInRep);
                oInRep = CreateInputReport();
            }
            Close();
            DeviceRemovedEventHandler oHandler = OnDeviceRemoved;
            if (oHandler != null)
            {
                oHandler(this, new DeviceRemovedEventArgs(m_sDevicePath));
            }
        }

        /// <summary>
        /// Sends one output report; a failed write throws, and the read thread then sees the
        /// device gone.
        /// </summary>
        protected void Write(OutputReport64 oOutRep)
        {
            uint nWritten;
            if (!Win32Usb.WriteFile(m_hWrite, oOutRep.Buffer, (uint)oOutRep.Buffer.Length, out nWritten, IntPtr.Zero))
            {
                throw new IOException("Write failed: " + m_sDevicePath);
            }
        }

        public abstract InputReport64 CreateInputReport();

        protected abstract void HandleDataReceived(InputReport64 oInRep);
    }
}
