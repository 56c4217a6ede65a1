/*
 * Reads the frame rate of the chosen file through the ANSI entry points of the MediaInfo native
 * library and keeps it, rounded, in RoundedFps. setMediaFile must be called before
 * obtainMediaInformation. That method opens a handle, asks for the FrameRate text of the first
 * video stream, frees the handle, and only then parses the text.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace AndroidRemoteLauncher
{
    // le fichier choisi par le telephone et sa frequence d'images, lue avec la bibliotheque MediaInfo
    public class MediaFile
    {
        /// <summary>
        /// These are passed unchanged to MediaInfoA_Get as the stream kind, info kind and search
        /// kind.
        /// </summary>
        private const int Stream_Video = 1;
        private const int Info_Text = 1;
        private const int Info_Name = 0;

        [DllImport("mediainfo")]
        private static extern IntPtr MediaInfoA_New();
        [DllImport("mediainfo")]
        private static extern UIntPtr MediaInfoA_Open(IntPtr _handle, string _fileName);
        [DllImport("mediainfo")]
        private static extern IntPtr MediaInfoA_Get(IntPtr _handle, int _streamKind, UIntPtr _streamNumber, string _parameter, int _infoKind, int _searchKind);
        [DllImport("mediainfo")]
        private static extern void MediaInfoA_Close(IntPtr _handle);
        [DllImport("mediainfo")]
        private static extern void MediaInfoA_Delete(IntPtr _handle);

        public string FileFullPath = "";
        public UInt32 RoundedFps;

        public void setMediaFile(string _fileFullPath)
        {
            FileFullPath = _fileFullPath;
        }

        // vrai si la frequence d'images de la video est connue (RoundedFps), faux sinon
        public bool obtainMediaInformation()
        {
            IntPtr handle = MediaInfoA_New();
            MediaInfoA_Open(handle, FileFullPath);
            // Stream number zero is the first video stream. PtrToStringAnsi builds a managed
            // string before the handle is closed.
            string frameRate = Marshal.PtrToStringAnsi(MediaInfoA_Get(handle, Stream_Video, UIntPtr.Zero, "FrameRate", Info_Text, Info_Name));
            MediaInfoA_Close(handle);
            MediaInfoA_Delete(handle);
            double fps;
            // The invariant culture makes "23.976" parse with a dot under any locale. Empty text,
            // as from a file with no video stream, fails and leaves RoundedFps unchanged.
            if (!double.TryParse(frameRate, NumberStyles.Float, CultureInfo.InvariantCulture, out fps))
            {
                return false;
            }
            // Math.Round turns 23.976 into 24 and 29.97 into 30; a value of exactly 24.5 rounds to
            // the even 24.
            RoundedFps = (UInt32)Math.Round(fps);
            return true;
        }
    }
}
