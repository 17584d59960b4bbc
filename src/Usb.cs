using Microsoft.Win32.SafeHandles;

namespace UsbLibrary
{
    /// <summary>
    /// Callback shape for general events; msg carries the status or error text.
    /// </summary>
    public delegate void GeneralNotificationWithMsg(string msg);
}
