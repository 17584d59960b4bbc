using System;
using System.IO;
using System.Linq;
using System.Threading;
using UsbLibrary;
using Xunit;

namespace Tests
{
    public class IxvetroTests
    {
        private const string Card15693 = "0ac4814b000104e0";

        private static Session Find(int mask, params string[] lines)
        {
            Session session = new Session(lines);
            session.Do(reader => reader.find(true, mask));
            session.Start();
            return session;
        }

        /// <summary>
        /// Stops the find and waits for the reply still on its way.
        /// </summary>
        private static void Stop(Session session)
        {
            session.Do(reader => reader.find(false, 0));
            Thread.Sleep(1000);
            session.Do(reader => session.Results.Clear());
        }

        /// <summary>
        /// The session after a 15693 find and a stop, which read and write follow.
        /// </summary>
        private static Session Find15693AndStop()
        {
            Session session = Find(4, "card 3 " + Card15693);
            Assert.True(session.WaitFor(() => session.Results.Contains("3," + Card15693)));
            Stop(session);
            return session;
        }

        [Theory]
        [InlineData("04a1b2c3")]
        [InlineData("04a1b2c3d4e5f6")]
        public void FindReturnsA14443AUidOfEitherLength(string uid)
        {
            using (Session session = Find(1, "card 1 " + uid))
            {
                Assert.True(session.WaitFor(() => session.Results.Contains("1," + uid)));
            }
        }

        [Fact]
        public void FindMovesOnFromAMissing14443ACardToThe14443BCard()
        {
            using (Session session = Find(3, "card 2 1a2b3c4d"))
            {
                Assert.True(session.WaitFor(() => session.Results.Contains("2,1a2b3c4d")));
                Assert.Contains("1,", session.Results.Take(session.Results.IndexOf("2,1a2b3c4d")));
            }
        }

        [Fact]
        public void FindReturnsA15693Uid()
        {
            using (Session session = Find(4, "card 3 " + Card15693))
            {
                Assert.True(session.WaitFor(() => session.Results.Contains("3," + Card15693)));
            }
        }

        [Fact]
        public void AnotherFindStartsFromItsFirstRequestedStandard()
        {
            using (Session session = Find(4, "card 2 1a2b3c4d", "card 3 " + Card15693))
            {
                Assert.True(session.WaitFor(() => session.Results.Contains("3," + Card15693)));
                session.Do(reader => reader.find(true, 2));
                Assert.True(session.WaitFor(() => session.Results.Contains("2,1a2b3c4d")));
            }
        }

        [Fact]
        public void FindPollsFelicaAndMovesOnOnceBothPartsOfItsReplyAreIn()
        {
            using (Session session = Find(8, "card 4 0102030405060708"))
            {
                Assert.True(session.WaitFor(() => session.Replies.Any(r => r[1] == 0x07)));
                Assert.Equal(2, session.Replies.Count(r => r[1] == 0x05 && r[6] == 0x00));
                Assert.Contains("4,", session.Results);
            }
        }

        [Fact]
        public void NoCardOfTheRequestedStandardGivesOnlyItsNumberAndPollingGoesOn()
        {
            using (Session session = Find(1, "card 2 1a2b3c4d"))
            {
                Assert.True(session.WaitFor(() => session.Replies.Count(r => r[1] == 0x0b) >= 3));
                Assert.Contains("1,", session.Results);
                Assert.DoesNotContain(session.Results, result => result.Length > 2);
            }
        }

        [Fact]
        public void StopSendsNothingMore()
        {
            using (Session session = Find(1, "card 1 04a1b2c3"))
            {
                Assert.True(session.WaitFor(() => session.Results.Contains("1,04a1b2c3")));
                Stop(session);
                int replies = session.Replies.Count;
                Thread.Sleep(1000);
                Assert.Equal(replies, session.Replies.Count);
            }
        }

        [Fact]
        public void ReadReturnsThe15693UidOnce()
        {
            using (Session session = Find15693AndStop())
            {
                session.Do(reader => reader.read());
                Assert.True(session.WaitFor(() => session.Results.Contains("3," + Card15693)));
                Thread.Sleep(1000);
                Assert.Single(session.Results, "3," + Card15693);
            }
        }

        [Fact]
        public void WriteAddressesThe15693CardThatItHolds()
        {
            using (Session session = Find15693AndStop())
            {
                session.Do(reader => reader.write());
                Assert.True(session.WaitFor(() => session.Replies.Any(r => r[1] == 0x30)));
                Assert.Equal(0x00, session.Replies.Single(r => r[1] == 0x30)[6]);
            }
        }

        [Fact]
        public void StartUpWaitsForAPeerAndSendsTheSnepConnectToIt()
        {
            // A long reply delay: steps 0x4c and 0x4d must go out before their replies come in.
            StringWriter log = new StringWriter();
            Console.SetError(TextWriter.Synchronized(log));
            using (Session session = new Session("delay 500"))
            {
                session.Start();
                Assert.True(session.WaitFor(() => session.Replies.Count(r => r[6] == 0xfe) >= 3));
                Session.Plug("delay 500", "peer 5a");
                Assert.True(session.WaitFor(() => session.Replies.Any(r => r[1] == 0x13 && r[4] == 0x44)));
                // The stand-in's log of the commands: the connect carries the peer's byte.
                Assert.Contains("command 13 21 00 44 00 1c 00 00 c1 01 d4 06 5a 05", log.ToString());
            }
        }
    }
}
