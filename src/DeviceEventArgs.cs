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

	/// <summary>
	/// Carries one report that the device sent, report ID at byte 0.
	/// </summary>
	public class DataRecievedEventArgs : EventArgs
	{
		public byte[] data;

		public DataRecievedEventArgs(byte[] data)
		{
			this.data = data;
		}
	}

	/// <summary>
	/// Signature for handlers raised when the device sends a report.
	/// </summary>
	public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);
}
