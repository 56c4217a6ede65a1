/*
 * Checks the tray menu's top-level entries and its TV submenu of screen modes, then opens the
 * service host, calls GetCmdList over a client channel and closes the host.
 */
using System.Linq;
using System.ServiceModel;
using Xunit;

namespace AndroidRemoteLauncher.Tests
{
    public class StartTests
    {
        [Fact]
        public void TrayListsScreensWithModesAndServiceAnswersAtItsEndpoint()
        {
            Assert.Equal(new[] { "Monitor", "TV", "Commands editor", "Bookmark editor", "About", "Exit" },
                         Server.TrayItems().Cast<System.Windows.Forms.MenuItem>().Select(item => item.Text));
            // The TV entry's submenu must list these modes in exactly this order.
            Assert.Equal(new[] { "1920x1080@60hz", "1920x1080@50hz", "1920x1080@24hz", "1280x720@60hz" },
                         Server.TrayItem(Server.TrayItems(), "TV").MenuItems.Cast<System.Windows.Forms.MenuItem>().Select(item => item.Text));

            ServiceHost host = Program.OpenHost(Server.Service);
            try
            {
                // The client uses BasicHttpBinding, so the host's first base address has to be an
                // HTTP one.
                ChannelFactory<IControlService> factory = new ChannelFactory<IControlService>(new BasicHttpBinding(), host.BaseAddresses[0].ToString());
                Assert.Equal(new[] { "+NoMessage+", "+HomeActivity+", "Say hello", "Open a file", "Play a video", "Choose a screen mode" },
                             factory.CreateChannel().GetCmdList());
            }
            finally
            {
                // Closing in finally releases the endpoint even when an assertion fails.
                host.Close();
            }
        }
    }
}
