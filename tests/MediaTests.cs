/*
 * Checks that a video chosen through a file-select command and then a screen sets that screen to a
 * mode matching its frame rate, and that another file falls back to a default mode.
 */
using System.IO;
using Xunit;

namespace AndroidRemoteLauncher.Tests
{
    public class MediaTests
    {
        [Fact]
        public void VideoSetsTheScreenToItsFrameRateAndOtherFileFallsBack()
        {
            Assert.Equal("+FilesListActivity+", Server.Service.setCmd(2)[1]);
            Assert.Equal("+ScreenListActivity+", Server.Service.openFileOrGetFilesInDirectory(Path.GetFullPath("data/video24fps.mp4"), "name")[1]);
            Assert.Equal(Resources.ModeFoundExec, Server.Service.setScreen("TV")[0]);
            // The video's 24 fps is matched by the TV's 24 Hz mode at 1920x1080.
            Assert.Equal("1920x1080@24hz", Server.CurrentMode("\\\\.\\DISPLAY2"));

            // An empty temporary file has no frame rate, so the default 60 Hz mode is used.
            string text = Path.GetTempFileName();
            Server.Service.openFileOrGetFilesInDirectory(text, "name");
            Assert.Equal(Resources.DefaultModeExec, Server.Service.setScreen("TV")[0]);
            Assert.Equal("1920x1080@60hz", Server.CurrentMode("\\\\.\\DISPLAY2"));
        }
    }
}
