using System;

namespace UsbLibrary
{
	/// <summary>
	/// Carries the removed device's string to handlers; null is stored unchanged.
	/// </summary>
	public class DeviceRemovedEventArgs : EventArgs
	{
		public string deviceString;

		public DeviceRemovedEventArgs(string deviceString)
		{
			this.deviceString = deviceString;
		}
	}

	/// <summary>
	/// Signature for handlers raised when a USB device is unplugged.
	/// </summary>
	public delegate void DeviceRemovedEventHandler( object sender, DeviceRemovedEventArgs args);
}
