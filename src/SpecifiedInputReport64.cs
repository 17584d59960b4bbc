/*
 * Input report for the 64-bit HID path. ProcessData keeps what Buffer returns, and Data hands it
 * out; Data is null before the first ProcessData call.
 */
using System;

namespace UsbLibrary
{
    public class SpecifiedInputReport64 : InputReport64
    {
        private byte[] arrData = null;
        public SpecifiedInputReport64(HIDDevice64 oDev)
            : base(oDev)
        { }
        public override void ProcessData()
        {
           
            arrData = Buffer;
        }

        public byte[] Data
        {
            get
            {
                return arrData;
            }
        }
    }
}
