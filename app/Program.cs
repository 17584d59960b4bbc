using System;
using System.Globalization;
using System.Threading;
using UsbLibrary;

namespace App
{
    /// <summary>
    /// Start program: opens the reader with the vendor and product id given in hex, ticks
    /// doTimer every 10 ms, hands each report to parserUID and prints the IDs found, and takes
    /// typed commands.
    /// </summary>
    internal static class Program
    {
        private const string Commands = "commands: find <mask> (1 14443A, 2 14443B, 4 15693, 8 Felica), stop, read, write, quit";

        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: App.exe <vendor id> <product id> (hex)");
                return 1;
            }
            object oLock = new object();
            UsbHidPort usb = new UsbHidPort(int.Parse(args[0], NumberStyles.HexNumber), int.Parse(args[1], NumberStyles.HexNumber));
            Ixvetro reader = new Ixvetro(usb);
            usb.OnDataRecieved += (sender, e) =>
            {
                string uid;
                lock (oLock)
                {
                    uid = reader.parserUID(e);
                }
                // "n," alone carries no ID.
                if (uid.Length > 2)
                {
                    Console.WriteLine(uid);
                }
            };
            usb.OnDeviceRemoved += (sender, e) => Console.WriteLine("removed: " + e.deviceString);
            if (!usb.CheckDevicePresent())
            {
                Console.WriteLine("reader not found");
                return 1;
            }
            Timer timer = new Timer(state =>
            {
                lock (oLock)
                {
                    reader.doTimer();
                }
            }, null, 10, 10);
            Console.WriteLine(Commands);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int mask;
                lock (oLock)
                {
                    if (words.Length == 2 && words[0] == "find" && int.TryParse(words[1], out mask))
                    {
                        reader.find(true, mask);
                    }
                    else if (words.Length == 1 && words[0] == "stop")
                    {
                        reader.find(false, 0);
                    }
                    else if (words.Length == 1 && words[0] == "read")
                    {
                        reader.read();
                    }
                    else if (words.Length == 1 && words[0] == "write")
                    {
                        reader.write();
                    }
                    else
                    {
                        Console.WriteLine(Commands);
                    }
                }
            }
            GC.KeepAlive(timer);
            return 0;
        }
    }
}
