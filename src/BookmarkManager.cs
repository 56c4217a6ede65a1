/*
 * Keeps named folder bookmarks in a one-table DataSet that is loaded from Bookmarks.xml beside the
 * executable and written back to it. The constructor declares the Bookmark table with name and
 * path columns before reading, so a missing file leaves the table empty. Lookups go through
 * getBookmark, a linear scan by name. addBookmark and delBookmark change the table and save at
 * once. The editor writes into this same table, so rows it saves are seen by later lookups.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace AndroidRemoteLauncher
{
    // les dossiers favoris, gardes dans Bookmarks.xml a cote de l'exe
    public class BookmarkManager
    {
        private DataSet bookmarks = new DataSet("Bookmarks");
        private string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Bookmarks.xml");

        public BookmarkManager()
        {
            DataTable table = bookmarks.Tables.Add("Bookmark");
            table.Columns.Add("name");
            table.Columns.Add("path");
            if (File.Exists(fileName))
            {
                // IgnoreSchema reads rows into the two columns just declared; data that does not
                // fit them is dropped.
                bookmarks.ReadXml(fileName, XmlReadMode.IgnoreSchema);
            }
            // Marks the loaded rows as unchanged, so only later edits count as changes.
            bookmarks.AcceptChanges();
        }

        // les elements de la liste racine, renvoyes par le telephone comme "Bookmark:<nom>"
        public List<string> GetBookmarksList()
        {
            List<string> returnedList = new List<string>();
            foreach (DataRow bookmark in bookmarks.Tables[0].Rows)
            {
                // A bookmark named Music becomes "Bookmark:Music", the form the phone sends back
                // to open it.
                returnedList.Add("Bookmark:" + bookmark["name"]);
            }
            return returnedList;
        }

        private DataRow getBookmark(string _name)
        {
            foreach (DataRow bookmark in bookmarks.Tables[0].Rows)
            {
                // The comparison is exact and case-sensitive, and the first match wins.
                // addBookmark never creates a duplicate, but the file or the editor can.
                if (bookmark["name"].ToString() == _name)
                {
                    return bookmark;
                }
            }
            return null;
        }

        public string getPath(string _name)
        {
            DataRow bookmark = getBookmark(_name);
            // An unknown name gives null rather than an empty path.
            return bookmark == null ? null : bookmark["path"].ToString();
        }

        public bool addBookmark(string _name, string _path)
        {
            // Refuses an empty or already used name, and returns false so the caller knows nothing
            // was saved.
            if (_name.Length == 0 || getBookmark(_name) != null)
            {
                return false;
            }
            bookmarks.Tables[0].Rows.Add(_name, _path);
            save();
            return true;
        }

        public bool delBookmark(string _name)
        {
            DataRow bookmark = getBookmark(_name);
            if (bookmark == null)
            {
                return false;
            }
            bookmarks.Tables[0].Rows.Remove(bookmark);
            save();
            return true;
        }

        private void save()
        {
            bookmarks.AcceptChanges();
            // Writes the whole DataSet and overwrites the file.
            bookmarks.WriteXml(fileName);
        }

        public void showEditor()
        {
            // The editor receives the live table and the file name; it edits a copy and changes
            // this table only on Save.
            new EditorForm(Resources.BookmarkEditor, bookmarks.Tables[0], fileName).Show();
        }
    }
}
