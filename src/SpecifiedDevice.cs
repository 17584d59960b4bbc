using System;
using System.Runtime.InteropServices;

namespace UsbLibrary
{
    /// <summary>
    /// The reader in a 32-bit process. Only the size given for the device-path detail struct
    /// differs from the 64-bit device.
    /// </summary>
    public class SpecifiedDevice : SpecifiedDevice64
    {
        protected override int DetailSize
        {
            get
            {
                return 4 + Marshal.SystemDefaultCharSize;
            }
        }
    }
}
