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
