using System;

namespace UsbLibrary
{
    /// <summary>
    /// The reader with the given vendor and product id. CheckDevicePresent opens it as
    /// SpecifiedDevice64 in a 64-bit process and as SpecifiedDevice in a 32-bit one; its reports
    /// and its removal are handed on through OnDataRecieved and OnDeviceRemoved.
    /// </summary>
    public class UsbHidPort
    {
        private int vendor_id;
        private int product_id;

        public event DataRecievedEventHandler OnDataRecieved;
        public event DeviceRemovedEventHandler OnDeviceRemoved;

        public SpecifiedDevice64 SpecifiedDevice64 { get; private set; }
        public SpecifiedDevice SpecifiedDevice { get; private set; }

        public UsbHidPort(int vendorId, int productId)
        {
            vendor_id = vendorId;
            product_id = productId;
        }

        /// <summary>
        /// Looks for the reader and opens it. Returns false when it is not found.
        /// </summary>
        public bool CheckDevicePresent()
        {
            SpecifiedDevice64 oDevice = IntPtr.Size == 8 ? new SpecifiedDevice64() : new SpecifiedDevice();
            oDevice.DataRecieved += Device_DataRecieved;
            oDevice.OnDeviceRemoved += Device_Removed;
            if (!oDevice.Open(vendor_id, product_id))
            {
                return false;
            }
            if (IntPtr.Size == 8)
            {
                SpecifiedDevice64 = oDevice;
            }
            else
            {
                SpecifiedDevice = (SpecifiedDevice)oDevice;
            }
            return true;
        }

        private void Device_DataRecieved(object sender, DataRecievedEventArgs args)
        {
            DataRecievedEventHandler oHandler = OnDataRecieved;
            if (oHandler != null)
            {
                oHandler(this, args);
            }
        }

        private void Device_Removed(object sender, DeviceRemovedEventArgs args)
        {
            SpecifiedDevice64 = null;
            SpecifiedDevice = null;
            DeviceRemovedEventHandler oHandler = OnDeviceRemoved;
            if (oHandler != null)
            {
                oHandler(this, args);
            }
        }
    }
}
