/*
 * Four comparers order FileInfo and DirectoryInfo objects for directory listings: two by
 * LastWriteTime with the oldest first, and two by Name using String.Compare. ControlService picks
 * the pair that matches the requested sort type.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AndroidRemoteLauncher
{
    public class dateCompareFileInfo : IComparer<FileInfo>
    {
        public int Compare(FileInfo x, FileInfo y)
        {
            return DateTime.Compare(x.LastWriteTime , y.LastWriteTime);
        }
    }
    public class dateCompareDirInfo : IComparer<DirectoryInfo>
    {
        public int Compare(DirectoryInfo x, DirectoryInfo y)
        {
            return DateTime.Compare(x.LastWriteTime, y.LastWriteTime);
        }
    }

    public class nameCompareFileInfo : IComparer<FileInfo>
    {
        public int Compare(FileInfo x, FileInfo y)
        {
            // String.Compare without options compares case-sensitively under the current culture.
            return String.Compare(x.Name, y.Name);
        }
    }
    public class nameCompareDirInfo : IComparer<DirectoryInfo>
    {
        public int Compare(DirectoryInfo x, DirectoryInfo y)
        {
            return String.Compare(x.Name, y.Name);
        }
    }
}
