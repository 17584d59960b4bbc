// Stand-in for the Windows HID API (setupapi, hid and kernel32 calls of src/Win32Usb.cs) and for
// the contactless reader behind it, compiled in its place where the OS is not Windows. The reader,
// vendor id c0de and product id 0015, is plugged in while the file named by the environment
// variable READER_FILE exists. That file, re-read on each command, says what lies on the reader,
// one line each: "card <n> <hex id>", "peer <hex byte>", "delay <ms>" (reply delay, default 100).
// Reports are 65 bytes each way; each command and reply is written in hex to standard error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace UsbLibrary
{
    internal static partial class Win32Usb
    {
        private const string ReaderPath = @"\\?\hid#vid_c0de&pid_0015#1#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        private const int ReportLength = 65;

        private static readonly object oLock = new object();
        /// <summary>
        /// Replies not yet sent, in order, each with the time it is due.
        /// </summary>
        private static readonly Queue<KeyValuePair<DateTime, byte[]>> arrPending = new Queue<KeyValuePair<DateTime, byte[]>>();
        private static int nLastHandle;

        private static bool Plugged()
        {
            string strFile = Environment.GetEnvironmentVariable("READER_FILE");
            return strFile != null && File.Exists(strFile);
        }

        public static void HidD_GetHidGuid(out Guid gHid)
        {
            gHid = new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");
        }

        public static bool HidD_GetPreparsedData(IntPtr hFile, out IntPtr lpData)
        {
            lpData = hFile;
            return true;
        }

        public static bool HidD_FreePreparsedData(IntPtr lpData)
        {
            return true;
        }

        public static int HidP_GetCaps(IntPtr lpData, out HIDP_CAPS oCaps)
        {
            oCaps = new HIDP_CAPS();
            oCaps.InputReportByteLength = ReportLength;
            oCaps.OutputReportByteLength = ReportLength;
            return HIDP_STATUS_SUCCESS;
        }

        public static IntPtr SetupDiGetClassDevs(ref Guid gClass, string strEnumerator, IntPtr hParent, uint nFlags)
        {
            return new IntPtr(1);
        }

        /// <summary>
        /// The one HID interface, index 0, while the reader is plugged in.
        /// </summary>
        public static bool SetupDiEnumDeviceInterfaces(IntPtr lpDeviceInfoSet, IntPtr nDeviceInfoData, ref Guid gClass, uint nIndex, ref SP_DEVICE_INTERFACE_DATA oInterfaceData)
        {
            Guid gHid;
            HidD_GetHidGuid(out gHid);
            oInterfaceData.InterfaceClassGuid = gClass;
            return gClass == gHid && nIndex == 0 && Plugged();
        }

        /// <summary>
        /// Fails, as Windows does, when cbSize is not the one for this process's bitness.
        /// </summary>
        public static bool SetupDiGetDeviceInterfaceDetail(IntPtr lpDeviceInfoSet, ref SP_DEVICE_INTERFACE_DATA oInterfaceData, ref SP_DEVICE_INTERFACE_DETAIL_DATA oDetailData, uint nDeviceInterfaceDetailDataSize, out uint nRequiredSize, IntPtr lpDeviceInfoData)
        {
            nRequiredSize = (uint)(4 + (ReaderPath.Length + 1) * Marshal.SystemDefaultCharSize);
            if (oDetailData.cbSize != (IntPtr.Size == 8 ? 8 : 4 + Marshal.SystemDefaultCharSize))
            {
                return false;
            }
            oDetailData.DevicePath = ReaderPath;
            return true;
        }

        public static bool SetupDiDestroyDeviceInfoList(IntPtr lpInfoSet)
        {
            return true;
        }

        public static IntPtr CreateFile(string strName, uint nAccess, uint nShareMode, IntPtr lpSecurity, uint nCreationFlags, uint nAttributes, IntPtr lpTemplate)
        {
            if (strName != ReaderPath || !Plugged())
            {
                return INVALID_HANDLE_VALUE;
            }
            return new IntPtr(Interlocked.Increment(ref nLastHandle));
        }

        public static bool CloseHandle(IntPtr hFile)
        {
            return true;
        }

        /// <summary>
        /// Blocks until the next reply is due, and fails once the reader is unplugged.
        /// </summary>
        public static bool ReadFile(IntPtr hFile, byte[] lpBuffer, uint nBytesToRead, out uint nBytesRead, IntPtr lpOverlapped)
        {
            nBytesRead = 0;
            lock (oLock)
            {
                while (Plugged())
                {
                    if (arrPending.Count > 0 && arrPending.Peek().Key <= DateTime.UtcNow)
                    {
                        byte[] arrReply = arrPending.Dequeue().Value;
                        Log("reply", arrReply);
                        nBytesRead = (uint)Math.Min(nBytesToRead, arrReply.Length);
                        Array.Copy(arrReply, lpBuffer, nBytesRead);
                        return true;
                    }
                    Monitor.Wait(oLock, 5);
                }
            }
            return false;
        }

        /// <summary>
        /// Takes one command. Class c4 (field on/off) gets no reply; class 69 first drops every
        /// reply not yet sent; every other reply is due delay ms after its command.
        /// </summary>
        public static bool WriteFile(IntPtr hFile, byte[] lpBuffer, uint nBytesToWrite, out uint nBytesWritten, IntPtr lpOverlapped)
        {
            nBytesWritten = 0;
            string[] arrLines;
            try
            {
                arrLines = File.ReadAllLines(Environment.GetEnvironmentVariable("READER_FILE"));
            }
            catch (Exception)
            {
                return false;
            }
            Log("command", lpBuffer);
            int nDelay = 100;
            foreach (string strLine in arrLines)
            {
                string[] arrWords = strLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (arrWords.Length == 2 && arrWords[0] == "delay")
                {
                    nDelay = int.Parse(arrWords[1]);
                }
            }
            lock (oLock)
            {
                if (lpBuffer[4] == 0x69)
                {
                    arrPending.Clear();
                }
                if (lpBuffer[4] != 0xc4)
                {
                    DateTime tDue = DateTime.UtcNow.AddMilliseconds(nDelay);
                    foreach (byte[] arrReply in Answer(lpBuffer, arrLines))
                    {
                        arrPending.Enqueue(new KeyValuePair<DateTime, byte[]>(tDue, arrReply));
                    }
                }
            }
            nBytesWritten = nBytesToWrite;
            return true;
        }

        /// <summary>
        /// The reader's replies to a command.
        /// </summary>
        private static List<byte[]> Answer(byte[] arrCmd, string[] arrLines)
        {
            List<byte[]> arrReplies = new List<byte[]>();
            arrReplies.Add(Reply(arrCmd, 0x00, new byte[2]));
            return arrReplies;
        }

        /// <summary>
        /// [1] the command's sequence byte, [2] the length counted from byte 4, [4] the command's
        /// class, [6] the status, data from [7]. Two zero data bytes make the short reply.
        /// </summary>
        private static byte[] Reply(byte[] arrCmd, byte nStatus, byte[] arrData)
        {
            byte[] arrReply = new byte[ReportLength];
            arrReply[1] = arrCmd[1];
            arrReply[2] = (byte)(3 + arrData.Length);
            arrReply[4] = arrCmd[4];
            arrReply[6] = nStatus;
            Array.Copy(arrData, 0, arrReply, 7, arrData.Length);
            return arrReply;
        }

        private static void Log(string strWhat, byte[] arrReport)
        {
            int nCount = Math.Min(arrReport.Length - 1, arrReport[2] + 3);
            Console.Error.WriteLine(strWhat + " " + BitConverter.ToString(arrReport, 1, nCount).Replace('-', ' ').ToLower());
        }
    }
}
