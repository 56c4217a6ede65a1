/*
 * Checks the answer setCmd gives for different commands, and that a command added in the tray
 * editor is listed, launched and then removed.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace AndroidRemoteLauncher.Tests
{
    public class CommandTests
    {
        [Fact]
        public void SetCmdAnswersRootListOrScreensOrRunsAtOnce()
        {
            // The indexes refer to rows of the Commands.xml that the tests run with: 1 leads to
            // the file list, 3 to the screen list, and 0 runs with no further question.
            Assert.Equal("+FilesListActivity+", Server.Service.setCmd(1)[1]);
            Assert.Equal("+ScreenListActivity+", Server.Service.setCmd(3)[1]);
            Assert.Equal(new[] { "+NoMessage+", "+Finished+" }, Server.Service.setCmd(0));
        }

        [Fact]
        public void CommandAddedInTheEditorIsListedAndRunsThenRemoved()
        {
            string touched = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Server.EditFromTray("Commands editor", row =>
            {
                row["name"] = "Touch";
                row["program"] = "touch";
                row["arguments"] = touched;
            });
            // Six commands come before the new row, so it appears at index 6.
            Assert.Equal("Touch", Server.Service.GetCmdList()[6]);

            Server.Service.setCmd(4);
            // The process starts without being waited for, so the test polls for the file for up
            // to 50 × 100 ms.
            for (int i = 0; i < 50 && !File.Exists(touched); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(touched));
            File.Delete(touched);

            Server.EditFromTray("Commands editor", null, "Touch");
            // After the removal the list is back to its six rows.
            Assert.Equal(6, Server.Service.GetCmdList().Count);
        }
    }
}
