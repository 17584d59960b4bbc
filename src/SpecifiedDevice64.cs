using System;

namespace UsbLibrary
{
    /// <summary>
    /// The reader in a 64-bit process: commands go out as SpecifiedOutputReport64 and each
    /// report read comes back as a SpecifiedInputReport64 in DataRecieved.
    /// </summary>
    public class SpecifiedDevice64 : HIDDevice64
    {
        public event DataRecievedEventHandler DataRecieved;

        public override InputReport64 CreateInputReport()
        {
            return new SpecifiedInputReport64(this);
        }

        /// <summary>
        /// Nothing is written when data is longer than the output report.
        /// </summary>
        public void SendData(byte[] data)
        {
            SpecifiedOutputReport64 oRep = new SpecifiedOutputReport64(this);
            if (oRep.SendData(data))
            {
                Write(oRep);
            }
        }

        protected override void HandleDataReceived(InputReport64 oInRep)
        {
            DataRecievedEventHandler oHandler = DataRecieved;
            if (oHandler != null)
            {
                oHandler(this, new DataRecievedEventArgs(((SpecifiedInputReport64)oInRep).Data));
            }
        }
    }
}
