/*
 * Exercises bookmarks through the shared service in Server: adding them, listing them in the root,
 * opening them, deleting them, editing them from the tray editor, and listing a folder by name or
 * by date. Answers are string lists read at fixed positions: index 0 holds the message and index 1
 * the next activity. All tests share one service and its XML files, so a test that stops midway
 * can leave a row behind for the next one.
 */
using System;
using System.IO;
using Xunit;

namespace AndroidRemoteLauncher.Tests
{
    public class BookmarkTests
    {
        /// <summary>
        /// Builds a temporary folder with subfolders a and b and files a.txt and b.txt whose write
        /// times cross, so sorting by date gives a different order from sorting by name.
        /// </summary>
        private static string makeFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Any fixed day works; the times only need to differ by one day.
            DateTime day = new DateTime(2020, 1, 1);
            foreach (string name in new[] { "a", "b" })
            {
                Directory.CreateDirectory(Path.Combine(folder, name));
                File.WriteAllText(Path.Combine(folder, name + ".txt"), name);
            }
            // "a" is the newer folder and the older file
            Directory.SetLastWriteTime(Path.Combine(folder, "a"), day.AddDays(1));
            Directory.SetLastWriteTime(Path.Combine(folder, "b"), day);
            File.SetLastWriteTime(Path.Combine(folder, "a.txt"), day);
            File.SetLastWriteTime(Path.Combine(folder, "b.txt"), day.AddDays(1));
            return folder;
        }

        [Fact]
        public void BookmarkAddedIsListedAndOpensThenRemoved()
        {
            string folder = makeFolder();
            Assert.Equal(Resources.BookmarkAddSucceeded, Server.Service.addBookmark("Try", folder)[0]);
            // Adding an existing name fails, and so does adding an empty name.
            Assert.Equal(Resources.BookmarkAddFailed, Server.Service.addBookmark("Try", "/")[0]);
            Assert.Equal(Resources.BookmarkAddFailed, Server.Service.addBookmark("", "/")[0]);
            // FindLast with an always-true test takes the last item, where bookmarks come after
            // the other root entries.
            Assert.Equal("Bookmark:Try", Server.Service.openFileOrGetFilesInDirectory("+root+", "name").FindLast(item => true));
            // Opening a bookmark answers the folder's full path at index 2.
            Assert.Equal(new DirectoryInfo(folder).FullName, Server.Service.openFileOrGetFilesInDirectory("Bookmark:Try", "name")[2]);

            Assert.Equal(Resources.BookmarkDelFailed, Server.Service.delBookmark("Nothing")[0]);
            var answer = Server.Service.delBookmark("Try");
            // A successful delete also answers the root list, so the phone goes back to it.
            Assert.Equal(new[] { Resources.BookmarkDelSucceeded, "+FilesListActivity+", "+root+" }, answer.GetRange(0, 3));
            Assert.DoesNotContain("Bookmark:Try", answer);
        }

        [Fact]
        public void BookmarkAddedInTheEditorIsInTheRootList()
        {
            // The row is added and saved through the editor. Because it writes into the manager's
            // own table, the service sees it at once.
            Server.EditFromTray("Bookmark editor", row =>
            {
                row["name"] = "Edited";
                row["path"] = "/";
            });
            Assert.Contains("Bookmark:Edited", Server.Service.openFileOrGetFilesInDirectory("+root+", "date"));
            // A null fill together with a name removes that row instead of adding one.
            Server.EditFromTray("Bookmark editor", null, "Edited");
            Assert.DoesNotContain("Bookmark:Edited", Server.Service.openFileOrGetFilesInDirectory("+root+", "date"));
        }

        [Fact]
        public void FolderIsListedByNameOrDateAndMissingPathAnswersTheError()
        {
            string folder = makeFolder();
            // From index 3, folders come first with a "d" prefix and files follow with an "f"
            // prefix, each group in alphabetical order.
            Assert.Equal(new[] { "da", "db", "fa.txt", "fb.txt" }, Server.Service.openFileOrGetFilesInDirectory(folder, "name").GetRange(3, 4));
            // By date the older entry comes first in each group: folder b before a, and a.txt
            // before b.txt.
            Assert.Equal(new[] { "db", "da", "fa.txt", "fb.txt" }, Server.Service.openFileOrGetFilesInDirectory(folder, "date").GetRange(3, 4));
            // A missing path answers only the error message and "+Finished+".
            Assert.Equal(new[] { Resources.ErrSelectedFileDirOrBookmark, "+Finished+" },
                         Server.Service.openFileOrGetFilesInDirectory(Path.Combine(folder, "missing"), "name"));
        }
    }
}
