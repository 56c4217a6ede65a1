/*
 * Declares user32 display functions, together with the structures and flag values they exchange,
 * laid out to match the native definitions so they can be passed by value, by ref or in unmanaged
 * buffers. There are two families: EnumDisplaySettings and ChangeDisplaySettingsEx, which work on
 * DEVMODE, and the DISPLAYCONFIG calls, which work on path, mode and device-info records. Only the
 * enum members the program needs are declared. DisplayConfigGetDeviceInfo is overloaded once per
 * request packet, and each packet starts with a header whose type and size tell Windows what to
 * fill.
 */
using System;
using System.Runtime.InteropServices;

namespace AndroidRemoteLauncher
{
    // declarations Win32 de la configuration d'affichage (user32.dll), avec les layouts de Windows
    public class WinApi
    {
        [Flags]
        public enum DisplayConfigFlags : uint
        {
            /// <summary>
            /// Makes QueryDisplayConfig return only the paths currently in use.
            /// </summary>
            QDC_ONLY_ACTIVE_PATHS = 0x2
        }

        public enum DISPLAYCONFIG_DEVICE_INFO_TYPE : uint
        {
            /// <summary>
            /// Sets the header type, which chooses the packet DisplayConfigGetDeviceInfo fills; it
            /// must match the struct passed to the overload.
            /// </summary>
            DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME = 1,
            DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME = 2,
            DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_PREFERRED_MODE = 3
        }

        public enum DISPLAYCONFIG_MODE_INFO_TYPE : uint
        {
            /// <summary>
            /// Tells which member of the mode union holds data: the source mode or the target mode.
            /// </summary>
            DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE = 1,
            DISPLAYCONFIG_MODE_INFO_TYPE_TARGET = 2
        }

        public enum DISPLAYCONFIG_PIXELFORMAT : uint
        {
            DISPLAYCONFIG_PIXELFORMAT_32BPP = 4
        }

        public enum DISPLAYCONFIG_SCANLINE_ORDERING : uint
        {
            DISPLAYCONFIG_SCANLINE_ORDERING_PROGRESSIVE = 1
        }

        [Flags]
        public enum DEVMODE_Flags : uint
        {
            /// <summary>
            /// dmFields bits mark the DEVMODE fields that ChangeDisplaySettingsEx should read;
            /// fields left unmarked are ignored.
            /// </summary>
            DM_POSITION = 0x20,
            DM_PELSWIDTH = 0x80000,
            DM_PELSHEIGHT = 0x100000
        }

        [Flags]
        public enum ChangeDisplayFlags : uint
        {
            /// <summary>
            /// CDS_UPDATEREGISTRY stores the change, CDS_SET_PRIMARY makes the device primary, and
            /// CDS_NORESET stores the change without applying it until a later call applies all
            /// pending changes.
            /// </summary>
            CDS_UPDATEREGISTRY = 0x1,
            CDS_SET_PRIMARY = 0x10,
            CDS_NORESET = 0x10000000
        }

        public enum DisplaySetting_Results : int
        {
            /// <summary>
            /// Zero means the change succeeded; every other result is a failure code.
            /// </summary>
            DISP_CHANGE_SUCCESSFUL = 0
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LUID
        {
            /// <summary>
            /// Holds the adapter's 64-bit identifier in two halves, so both parts must match to
            /// name the same adapter.
            /// </summary>
            public uint LowPart;
            public int HighPart;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINTL
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_RATIONAL
        {
            /// <summary>
            /// The value is Numerator divided by Denominator, for example 60000/1001 ≈ 59.94 Hz.
            /// </summary>
            public uint Numerator;
            public uint Denominator;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_2DREGION
        {
            public uint cx;
            public uint cy;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_PATH_SOURCE_INFO
        {
            public LUID adapterId;
            public uint id;
            /// <summary>
            /// modeInfoIdx is an index into the mode array that QueryDisplayConfig returns with the
            /// paths.
            /// </summary>
            public uint modeInfoIdx;
            public uint statusFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_PATH_TARGET_INFO
        {
            public LUID adapterId;
            public uint id;
            public uint modeInfoIdx;
            public uint outputTechnology;
            public uint rotation;
            public uint scaling;
            public DISPLAYCONFIG_RATIONAL refreshRate;
            public DISPLAYCONFIG_SCANLINE_ORDERING scanLineOrdering;
            /// <summary>
            /// This is a Win32 BOOL, so it is a 4-byte int and not a bool, to keep the layout
            /// right.
            /// </summary>
            public int targetAvailable;
            public uint statusFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_PATH_INFO
        {
            public DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;
            public DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
            public uint flags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_VIDEO_SIGNAL_INFO
        {
            /// <summary>
            /// This 8-byte field sets the alignment of the whole signal record.
            /// </summary>
            public ulong pixelRate;
            public DISPLAYCONFIG_RATIONAL hSyncFreq;
            public DISPLAYCONFIG_RATIONAL vSyncFreq;
            public DISPLAYCONFIG_2DREGION activeSize;
            public DISPLAYCONFIG_2DREGION totalSize;
            public uint videoStandard;
            public DISPLAYCONFIG_SCANLINE_ORDERING scanLineOrdering;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_TARGET_MODE
        {
            public DISPLAYCONFIG_VIDEO_SIGNAL_INFO targetVideoSignalInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_SOURCE_MODE
        {
            public uint width;
            public uint height;
            public DISPLAYCONFIG_PIXELFORMAT pixelFormat;
            public POINTL position;
        }

        // union : mode cible ou mode source selon infoType
        [StructLayout(LayoutKind.Explicit)]
        public struct DISPLAYCONFIG_MODE_INFO_UNION
        {
            /// <summary>
            /// Both members start at offset 0, the union is as large as the larger one, and only
            /// the member named by infoType holds data.
            /// </summary>
            [FieldOffset(0)]
            public DISPLAYCONFIG_TARGET_MODE targetMode;
            [FieldOffset(0)]
            public DISPLAYCONFIG_SOURCE_MODE sourceMode;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_MODE_INFO
        {
            public DISPLAYCONFIG_MODE_INFO_TYPE infoType;
            public uint id;
            public LUID adapterId;
            public DISPLAYCONFIG_MODE_INFO_UNION mode;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_DEVICE_INFO_HEADER
        {
            public DISPLAYCONFIG_DEVICE_INFO_TYPE type;
            /// <summary>
            /// size must equal Marshal.SizeOf of the whole request packet, not of the header alone.
            /// </summary>
            public uint size;
            public LUID adapterId;
            public uint id;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DISPLAYCONFIG_SOURCE_DEVICE_NAME
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            /// <summary>
            /// ByValTStr with CharSet.Unicode stores up to 32 UTF-16 characters inline. This source
            /// name has the \\.\DISPLAYn form that EnumDisplaySettings takes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string viewGdiDeviceName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DISPLAYCONFIG_TARGET_DEVICE_NAME
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            public uint flags;
            public uint outputTechnology;
            public ushort edidManufactureId;
            public ushort edidProductCodeId;
            public uint connectorInstance;
            /// <summary>
            /// The friendly name and the device path are fixed inline buffers of 64 and 128
            /// characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string monitorFriendlyDeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string monitorDevicePath;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_TARGET_PREFERRED_MODE
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            public uint width;
            public uint height;
            /// <summary>
            /// width and height give the preferred resolution, and targetMode holds the signal
            /// timing whose vSyncFreq DeviceVideo turns into a frequency.
            /// </summary>
            public DISPLAYCONFIG_TARGET_MODE targetMode;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEVMODE
        {
            /// <summary>
            /// With CharSet.Unicode this struct has the wide-character layout that the W entry
            /// points declared below expect.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public ushort dmSpecVersion;
            public ushort dmDriverVersion;
            public ushort dmSize;
            public ushort dmDriverExtra;
            public DEVMODE_Flags dmFields;
            public POINTL dmPosition;
            public uint dmDisplayOrientation;
            /// <summary>
            /// Fixed output 0 is the default output; nonzero values select stretched or centred
            /// output, which DeviceVideo can filter out.
            /// </summary>
            public uint dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public ushort dmLogPixels;
            public uint dmBitsPerPel;
            public uint dmPelsWidth;
            public uint dmPelsHeight;
            public uint dmDisplayFlags;
            public uint dmDisplayFrequency;
            public uint dmICMMethod;
            public uint dmICMIntent;
            public uint dmMediaType;
            public uint dmDitherType;
            public uint dmReserved1;
            public uint dmReserved2;
            public uint dmPanningWidth;
            public uint dmPanningHeight;

            /// <summary>
            /// dmSize must hold the marshalled size of this struct before it goes to the display
            /// calls, and the two strings are set to empty.
            /// </summary>
            public void InitializeDMStruct()
            {
                dmDeviceName = "";
                dmFormName = "";
                dmSize = (ushort)Marshal.SizeOf(typeof(DEVMODE));
            }
        }

        public class User_32
        {
            /// <summary>
            /// Passed as modeNum, this reads the mode in use instead of an indexed mode.
            /// </summary>
            public const int ENUM_CURRENT_SETTINGS = -1;

            [DllImport("user32.dll")]
            public static extern int GetDisplayConfigBufferSizes(uint flags, out uint numPathArrayElements, out uint numModeInfoArrayElements);

            [DllImport("user32.dll")]
            public static extern int QueryDisplayConfig(uint flags, out uint numPathArrayElements, IntPtr pathInfoArray, out uint numModeInfoArrayElements, IntPtr modeInfoArray, IntPtr currentTopologyId);

            [DllImport("user32.dll")]
            public static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_TARGET_DEVICE_NAME requestPacket);

            [DllImport("user32.dll")]
            public static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_SOURCE_DEVICE_NAME requestPacket);

            [DllImport("user32.dll")]
            public static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_TARGET_PREFERRED_MODE requestPacket);

            [DllImport("user32.dll")]
            public static extern int SetDisplayConfig(uint numPathArrayElements, IntPtr pathArray, uint numModeInfoArrayElements, IntPtr modeInfoArray, uint flags);

            [DllImport("user32.dll", EntryPoint = "EnumDisplaySettingsW", CharSet = CharSet.Unicode)]
            public static extern bool EnumDisplaySettings(string deviceName, int modeNum, out DEVMODE devMode);

            [DllImport("user32.dll", EntryPoint = "ChangeDisplaySettingsExW", CharSet = CharSet.Unicode)]
            public static extern int ChangeDisplaySettingsEx(string deviceName, ref DEVMODE devMode, IntPtr hwnd, ChangeDisplayFlags flags, IntPtr lParam);

            [DllImport("user32.dll", EntryPoint = "ChangeDisplaySettingsExW", CharSet = CharSet.Unicode)]
            public static extern int ChangeDisplaySettingsEx(string deviceName, IntPtr devMode, IntPtr hwnd, ChangeDisplayFlags flags, IntPtr lParam);
        }
    }
}
