using System.IO;
using System.Linq;
using UsbLibrary;
using Xunit;

namespace Tests
{
    public class UsbHidPortTests
    {
        [Fact]
        public void StepZeroGoesToTheReaderFoundByItsIdsAndItsReplyComesBack()
        {
            using (Session session = new Session())
            {
                session.Do(reader => reader.doTimer());
                Assert.True(session.WaitFor(() => session.Replies.Any(r => r[1] == 0x07 && r[4] == 0x01)));
            }
        }

        [Fact]
        public void AStepThatCouldNotBeSentGoesToTheReaderOnceItIsBack()
        {
            using (Session session = new Session())
            {
                // The first tick most likely finds the device still held and its write failing,
                // the second finds it gone.
                File.Delete(Session.ReaderFile);
                session.Do(reader => reader.doTimer());
                Assert.True(session.Unplug());
                session.Do(reader => reader.doTimer());
                Session.Plug();
                Assert.True(session.Port.CheckDevicePresent());
                session.Do(reader => reader.doTimer());
                Assert.True(session.WaitFor(() => session.Replies.Any(r => r[1] == 0x07 && r[4] == 0x01)));
            }
        }

        [Fact]
        public void OtherIdsFindNothing()
        {
            using (new Session())
            {
                Assert.False(new UsbHidPort(Session.VendorId, Session.ProductId + 1).CheckDevicePresent());
                Assert.False(new UsbHidPort(Session.VendorId + 1, Session.ProductId).CheckDevicePresent());
            }
        }

        [Fact]
        public void UnpluggingRaisesTheRemovedEventWithTheDevicePath()
        {
            Session session = new Session();
            Assert.True(session.Unplug());
            Assert.Contains("vid_c0de&pid_0015", session.RemovedPath);
        }
    }
}
