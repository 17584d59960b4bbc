using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UsbLibrary;
using Xunit;

// The tests share the one reader file that READER_FILE names.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Joins UsbHidPort and Ixvetro as the start program does, on the stand-in reader: doTimer
    /// on a 10 ms tick and parserUID on each report, under one lock. Disposing unplugs the reader.
    /// </summary>
    internal class Session : IDisposable
    {
        public const int VendorId = 0xc0de;
        public const int ProductId = 0x0015;
        public static readonly string ReaderFile = Path.Combine(Path.GetTempPath(), "reader-" + Guid.NewGuid() + ".txt");

        public readonly UsbHidPort Port;
        public readonly Ixvetro Reader;
        public readonly List<byte[]> Replies = new List<byte[]>();
        public readonly List<string> Results = new List<string>();
        public string RemovedPath;

        private readonly object oLock = new object();
        private readonly AutoResetEvent removed = new AutoResetEvent(false);
        private Timer timer;

        static Session()
        {
            Environment.SetEnvironmentVariable("READER_FILE", ReaderFile);
        }

        public Session(params string[] lines)
        {
            Plug(lines);
            Port = new UsbHidPort(VendorId, ProductId);
            Port.OnDataRecieved += (sender, args) =>
            {
                lock (oLock)
                {
                    Replies.Add(args.data);
                    Results.Add(Reader.parserUID(args));
                }
            };
            Port.OnDeviceRemoved += (sender, args) =>
            {
                RemovedPath = args.deviceString;
                removed.Set();
            };
            Assert.True(Port.CheckDevicePresent());
            Reader = new Ixvetro(Port);
        }

        public static void Plug(params string[] lines)
        {
            File.WriteAllLines(ReaderFile, lines);
        }

        public void Start()
        {
            timer = new Timer(state => Do(reader => reader.doTimer()), null, 10, 10);
        }

        public void Do(Action<Ixvetro> action)
        {
            lock (oLock)
            {
                action(Reader);
            }
        }

        /// <summary>
        /// Waits, at most 20 s, until the condition holds on the replies and results so far.
        /// </summary>
        public bool WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            while (DateTime.UtcNow < end)
            {
                lock (oLock)
                {
                    if (condition())
                    {
                        return true;
                    }
                }
                Thread.Sleep(10);
            }
            return false;
        }

        public bool Unplug()
        {
            File.Delete(ReaderFile);
            return removed.WaitOne(20000);
        }

        public void Dispose()
        {
            if (timer != null)
            {
                timer.Dispose();
            }
            Unplug();
        }
    }
}
