/*
 * SendData copies data into the 64-bit output report's Buffer from index 1 on, leaving index 0 as
 * it was. When data is longer than Buffer, it copies nothing and returns false.
 */
using System;

namespace UsbLibrary
{
    public class SpecifiedOutputReport64 : OutputReport64
    {
        public SpecifiedOutputReport64(HIDDevice64 oDev)
            : base(oDev)
        { }
        public bool SendData(byte[] data)
        {
            byte[] buff = Buffer;
            if(buff.Length<data.Length)
            {
                return false;
            }
            for (int i = 1; i < data.Length; i++)
            {
                buff[i] = data[i];
            }
            return true;
        }
    }
}
