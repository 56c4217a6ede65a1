/*
 * Drives display-mode changes through the tray menu and through the service, then reads the result
 * back with Server.CurrentMode. The answers name \\.\DISPLAY1 "Monitor" and \\.\DISPLAY2 "TV".
 */
using Xunit;

namespace AndroidRemoteLauncher.Tests
{
    public class DisplayTests
    {
        [Fact]
        public void TrayModePickSwitchesThatDisplay()
        {
            // The tray has one submenu per screen, named after it, whose items are mode texts;
            // clicking an item switches that display.
            Server.TrayItem(Server.TrayItem(Server.TrayItems(), "TV").MenuItems, "1920x1080@50hz").PerformClick();
            Assert.Equal("1920x1080@50hz", Server.CurrentMode("\\\\.\\DISPLAY2"));
        }

        [Fact]
        public void ServiceAnswersTheScreens()
        {
            Assert.Equal(new[] { "+NoMessage+", "+ScreenListActivity+", "Monitor", "TV" }, Server.Service.GetDevicesVideoStringList());
        }

        [Fact]
        public void ModeSelectAnswersFilteredModesThenSetModeSwitchesTheScreen()
        {
            // After the message and activity markers, only the modes that pass the filter are
            // listed. setScreen and GetDeviceModesStringList answer the same list because the
            // chosen screen is kept.
            string[] monitorModes = { "+NoMessage+", "+ScreenModeListActivity+", "1920x1080@60hz", "2560x1440@24hz", "2560x1440@50hz", "2560x1440@60hz" };
            Assert.Equal("+ScreenListActivity+", Server.Service.setCmd(3)[1]);
            Assert.Equal(monitorModes, Server.Service.setScreen("Monitor"));
            Assert.Equal(monitorModes, Server.Service.GetDeviceModesStringList());

            // setMode applies a mode chosen from that list to the screen selected just before.
            Assert.Equal(new[] { Resources.ExecWithSelectedMode, "+Finished+" }, Server.Service.setMode("2560x1440@50hz"));
            Assert.Equal("2560x1440@50hz", Server.CurrentMode("\\\\.\\DISPLAY1"));
        }

        [Fact]
        public void SetPrimarySwitchesTheNamedScreen()
        {
            Server.Service.setPrimary("TV", "1280x720@60hz");
            Assert.Equal("1280x720@60hz", Server.CurrentMode("\\\\.\\DISPLAY2"));
        }

        [Fact]
        public void GetDevModeThrowsForAModeTheScreenLacks()
        {
            // The C# literal is \\.\DISPLAY2 at run time, and the filter keeps 32-bit modes.
            DeviceVideo tv = new DeviceVideo(new ListFilter { IncludeDeviceModeName = "32Bits" }, "\\\\.\\DISPLAY2");
            Assert.Equal("1920x1080@24hz", tv.getDevMode(1920, 1080, 24).ToString());
            // This screen has no 1920x1080 mode at 30 Hz, so the lookup throws.
            Assert.Throws<NotFoundException>(() => tv.getDevMode(1920, 1080, 30));
        }
    }
}
