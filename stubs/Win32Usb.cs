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
        /// <summary>
        /// Blocks written to 15693 cards: UID and block number, then the block's 4 bytes in hex.
        /// </summary>
        private static readonly Dictionary<string, string> arrBlocks = new Dictionary<string, string>();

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
        /// Blocks until the next reply is due, and fails once the reader is unplugged, which drops
        /// the replies not yet sent.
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
                arrPending.Clear();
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
            for (int i = 0; i < arrLines.Length; i++)
            {
                arrLines[i] = string.Join(" ", arrLines[i].ToLower().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            }
            string strDelay = Value(arrLines, "delay");
            int nDelay = strDelay == null ? 100 : int.Parse(strDelay);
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
        /// The reader's replies to a command, from the cards and the peer on it. For class 44 the
        /// payload starts at [9] ([8] holds a1 before the 15693 inventories d3 and d2). A listed
        /// payload with no card to answer it gets the short reply 01 (fe for the peer wait);
        /// anything else the short reply 00.
        /// </summary>
        private static byte[][] Answer(byte[] arrCmd, string[] arrLines)
        {
            string strPayload = arrCmd[4] == 0x44 ? BitConverter.ToString(arrCmd, 9, arrCmd[6]).Replace("-", "").ToLower() : "";
            string strId;
            if (strPayload.StartsWith("a126"))
            {
                strId = Value(arrLines, "card 1");
                if (strId != null)
                {
                    byte[] arrReply = Reply(arrCmd, 0x00, 9 + strId.Length / 2);
                    arrReply[10] = (byte)(strId.Length == 8 ? 0x04 : 0x44);
                    return new byte[][] { Put(arrReply, 16, strId) };
                }
            }
            else if (strPayload.StartsWith("b1000003"))
            {
                strId = Value(arrLines, "card 2");
                if (strId != null)
                {
                    return new byte[][] { Put(Reply(arrCmd, 0x00, 7), 10, strId) };
                }
            }
            else if (strPayload == "d3" || strPayload == "d2")
            {
                strId = Value(arrLines, "card 3");
                if (strId != null)
                {
                    return new byte[][] { Put(Reply(arrCmd, 0x00, 13), 12, strId) };
                }
            }
            else if (strPayload.StartsWith("dd02000c") || strPayload.StartsWith("dd020081"))
            {
                strId = strPayload.StartsWith("dd02000c") ? Value(arrLines, "card 3") : strPayload.Substring(8, 16);
                if (strId != null && Array.IndexOf(arrLines, "card 3 " + strId) >= 0)
                {
                    return new byte[][] { Put(Reply(arrCmd, 0x00, 12), 9, strId) };
                }
            }
            else if (strPayload.StartsWith("d800"))
            {
                // d8 00, the card's UID, the block number and its 4 bytes.
                if (Array.IndexOf(arrLines, "card 3 " + strPayload.Substring(4, 16)) >= 0)
                {
                    arrBlocks[strPayload.Substring(4, 18)] = strPayload.Substring(22, 8);
                    return new byte[][] { Reply(arrCmd, 0x00, 2) };
                }
            }
            else if (strPayload.StartsWith("f10fffff02"))
            {
                // IDm in the first report, PMm (all zero) in the second; [8] of the first holds
                // the two reports' lengths added up.
                strId = Value(arrLines, "card 4");
                if (strId != null)
                {
                    byte[] arrFirst = Put(Reply(arrCmd, 0x00, 10), 9, strId);
                    byte[] arrSecond = Reply(arrCmd, 0x00, 8);
                    arrFirst[8] = (byte)(arrFirst[2] + arrSecond[2]);
                    return new byte[][] { arrFirst, arrSecond };
                }
            }
            else if (strPayload.StartsWith("c00101") || strPayload.StartsWith("c00100"))
            {
                strId = Value(arrLines, "peer");
                if (strId != null)
                {
                    return new byte[][] { Put(Reply(arrCmd, 0x00, 8), 0x0c, strId) };
                }
                return new byte[][] { Reply(arrCmd, 0xfe, 2) };
            }
            else
            {
                return new byte[][] { Reply(arrCmd, 0x00, 2) };
            }
            return new byte[][] { Reply(arrCmd, 0x01, 2) };
        }

        /// <summary>
        /// [1] the command's sequence byte, [2] the length counted from byte 4, [4] the command's
        /// class, [6] the status, then nDataLength zero data bytes from [7]; 2 makes the short
        /// reply.
        /// </summary>
        private static byte[] Reply(byte[] arrCmd, byte nStatus, int nDataLength)
        {
            byte[] arrReply = new byte[ReportLength];
            arrReply[1] = arrCmd[1];
            arrReply[2] = (byte)(3 + nDataLength);
            arrReply[4] = arrCmd[4];
            arrReply[6] = nStatus;
            return arrReply;
        }

        /// <summary>
        /// Writes the hex bytes into the reply from nIndex on.
        /// </summary>
        private static byte[] Put(byte[] arrReply, int nIndex, string strHex)
        {
            for (int i = 0; i < strHex.Length / 2; i++)
            {
                arrReply[nIndex + i] = Convert.ToByte(strHex.Substring(2 * i, 2), 16);
            }
            return arrReply;
        }

        /// <summary>
        /// What follows the key in the first line of the reader file that begins with it.
        /// </summary>
        private static string Value(string[] arrLines, string strKey)
        {
            foreach (string strLine in arrLines)
            {
                if (strLine.StartsWith(strKey + " "))
                {
                    return strLine.Substring(strKey.Length + 1);
                }
            }
            return null;
        }

        private static void Log(string strWhat, byte[] arrReport)
        {
            int nCount = Math.Min(arrReport.Length - 1, arrReport[2] + 3);
            Console.Error.WriteLine(strWhat + " " + BitConverter.ToString(arrReport, 1, nCount).Replace('-', ' ').ToLower());
        }
    }
}
