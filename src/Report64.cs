using System;

namespace UsbLibrary
{
    /// <summary>
    /// One report of the device's length, report ID at byte 0.
    /// </summary>
    public abstract class Report64
    {
        private byte[] arrBuffer;
        protected Report64(int nLength)
        {
            arrBuffer = new byte[nLength];
        }
        public byte[] Buffer
        {
            get
            {
                return arrBuffer;
            }
        }
    }

    /// <summary>
    /// A report read from the device: the device reads it straight into Buffer, then calls
    /// ProcessData.
    /// </summary>
    public abstract class InputReport64 : Report64
    {
        public InputReport64(HIDDevice64 oDev)
            : base(oDev.InputReportLength)
        { }
        public abstract void ProcessData();
    }

    /// <summary>
    /// A report to write to the device.
    /// </summary>
    public abstract class OutputReport64 : Report64
    {
        public OutputReport64(HIDDevice64 oDev)
            : base(oDev.OutputReportLength)
        { }
    }
}
