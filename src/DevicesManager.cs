/*
 * Finds the active display paths through the Windows display configuration API and keeps one
 * DeviceVideo per source, holding its path, its friendly monitor name and its preferred mode. The
 * primary display can be switched in two ways. setPrimary sets the target with
 * ChangeDisplaySettingsEx, detaches the others and applies the changes. setPrimaryW7 hands a
 * single hand-built path and its two modes to SetDisplayConfig. Both end with syncAllDevices,
 * which rescans and raises Changed for listeners such as the tray menu. A rescan only appends
 * devices whose names are new, so existing entries keep their stored data.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace AndroidRemoteLauncher
{
    public class DevicesManager
    {
        public delegate void ChangedEventHandler(object sender, EventArgs e);
        /// <summary>
        /// These fields are only read for their Marshal.SizeOf sizes below; QueryDisplayConfig
        /// declares its own local dpi.
        /// </summary>
        private static WinApi.DISPLAYCONFIG_PATH_INFO dpi;
        private static WinApi.DISPLAYCONFIG_MODE_INFO dmi;

        // taille des structures pour calcul d'offset du pointeur
        int dmiStructSize = Marshal.SizeOf(dmi);
        /// <summary>
        /// Byte sizes used to step through unmanaged arrays of these structures: element i lives at
        /// base + i * size.
        /// </summary>
        int dpiStructSize = Marshal.SizeOf(dpi);
    
        /// <summary>
        /// Only QueryDisplayConfig adds to this list, and it only appends; ControlService and the
        /// tray menu index it directly.
        /// </summary>
        public List<Device> devicesList;
        /// <summary>
        /// Handed to every DeviceVideo created during a scan.
        /// </summary>
        private ListFilter listFilter;

        // 1° constructeur
        public DevicesManager()
        {
            try
            {
                // The filter and the list are set up before the first scan, because
                // QueryDisplayConfig hands the filter to each new DeviceVideo and appends to the
                // list.
                listFilter = new ListFilter();
                listFilter.IncludeDeviceModeName = "32Bits";
                listFilter.IncludeDmDisplayFixedMode = false;
                devicesList = new List<Device>();
                syncAllDevices();
            }
            catch(Exception e)
            {
                // The exception is shown in a message box instead of thrown, so construction still
                // completes; a listener attached afterwards misses this first Changed event.
                MessageBox.Show(Resources.DeviceManagerInitFailure+": "+e.Message);
            }
        }

        public void syncAllDevices()
        {
            // The scan runs before the notification, so handlers see the updated list.
            QueryDisplayConfig();
            OnChanged(EventArgs.Empty);
        }

        public void QueryDisplayConfig()
        {
            // GetDisplayConfigBufferSizes fills these counts, which then size both buffers;
            // QueryDisplayConfig updates them to the number actually written.
            uint pathInfoElements = 0, modeInfoElements = 0;

            // count combien de chemins de rendu
            WinApi.User_32.GetDisplayConfigBufferSizes(
                    (uint) WinApi.DisplayConfigFlags.QDC_ONLY_ACTIVE_PATHS, 
                    out pathInfoElements, 
                    out modeInfoElements);

            // allocation de l'espace memoire pour les n modes de rendu
            IntPtr pDmi = (Marshal.AllocHGlobal((int) (dmiStructSize * modeInfoElements)));

            // allocation de l'espace memoire pour les n chemins de rendu
            IntPtr pDpi = (Marshal.AllocHGlobal((int) (dpiStructSize * pathInfoElements)));
            // The base address as a number, so each path can be found by adding i * dpiStructSize.
            long dpiAddr = pDpi.ToInt64();

            // A nonzero result from QueryDisplayConfig is treated as failure. The path count is
            // set to zero so the loop is skipped, while finally still frees both buffers.
            try
            {
                // execution de la query donnant les infos d'affichage (reco dpi & dmi)
                if (WinApi.User_32.QueryDisplayConfig(
                        (uint) WinApi.DisplayConfigFlags.QDC_ONLY_ACTIVE_PATHS, 
                        out pathInfoElements, 
                        pDpi, 
                        out modeInfoElements, 
                        pDmi, 
                        IntPtr.Zero) != 0)
                {
                    // echec de la query : aucun chemin de rendu n'est lu
                    pathInfoElements = 0;
                }

                WinApi.DISPLAYCONFIG_PATH_INFO dpi;
                string sourceName;
                for (int i = 0; i < pathInfoElements; i++)
                {

                    // For example, if dpiStructSize were 72, path 2 is read from base + 144.
                    dpi = (WinApi.DISPLAYCONFIG_PATH_INFO) Marshal.PtrToStructure(new IntPtr(dpiAddr + (dpiStructSize * i)), typeof(WinApi.DISPLAYCONFIG_PATH_INFO));

                    // The GDI source name becomes the device Name, the key used by getDeviceByName
                    // and the display-settings calls.
                    sourceName = DisplayConfigGetSourceDeviceName(dpi.sourceInfo.id, dpi.sourceInfo.adapterId);
                    // on commence  a avoir une surface d'affichage identifiee a 100%
                    if (dpi.targetInfo.targetAvailable == 1)
                    {
                        // Only targets marked available get their monitor name queried.
                        WinApi.DISPLAYCONFIG_TARGET_DEVICE_NAME name = DisplayConfigGetDeviceInfo(dpi.targetInfo.id, dpi.targetInfo.adapterId);

                        DeviceVideo newDevice = (DeviceVideo)getDeviceByName(sourceName);
                        // A device already known by source name is left as it is, so a rescan
                        // keeps its stored path and modes.
                        if (newDevice == null)
                        {
                            newDevice = new DeviceVideo(listFilter, sourceName);
                            newDevice.dpi = dpi;
                            // A monitor without a friendly name is labelled with the UnknowScreen
                            // resource, a space and the source id.
                            if (name.monitorFriendlyDeviceName == "")
                            {
                                 newDevice.screen.Name = Resources.UnknowScreen + " " + dpi.sourceInfo.id;
                            }
                            else
                            {
                                newDevice.screen.Name = name.monitorFriendlyDeviceName;
                            }
                            // The screen stores the preferred mode, and setScreen later reads its
                            // resolution and refresh rate; the same mode is also added to the
                            // device's modes.
                            newDevice.screen.DevicePreferedMode = DisplayConfigGetPreferedTargetMode(dpi.targetInfo.id, dpi.targetInfo.adapterId);
                            newDevice.addPreferedMode(newDevice.screen.DevicePreferedMode);
                            // A device is added only if neither its source name nor its screen
                            // name is already taken, so a second monitor with the same friendly
                            // name is not listed.
                            if (!deviceOrScreenExist(newDevice.Name, newDevice.screen.Name))
                            {
                                devicesList.Add(newDevice);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Freed in finally so the buffers are released even when the loop throws.
                Marshal.FreeHGlobal(pDmi);
                Marshal.FreeHGlobal(pDpi);
            }
        }

        public WinApi.DISPLAYCONFIG_TARGET_DEVICE_NAME DisplayConfigGetDeviceInfo(UInt32 _targetId, WinApi.LUID _luid)
        {
            WinApi.DISPLAYCONFIG_TARGET_DEVICE_NAME DcTargetName = new WinApi.DISPLAYCONFIG_TARGET_DEVICE_NAME();
            DcTargetName.header.type = WinApi.DISPLAYCONFIG_DEVICE_INFO_TYPE.DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME;
            DcTargetName.header.adapterId.HighPart = _luid.HighPart;
            DcTargetName.header.adapterId.LowPart = _luid.LowPart;
            DcTargetName.header.id = _targetId;
            // The header's type, adapter LUID, id and size tell DisplayConfigGetDeviceInfo which
            // request it got and which target to fill in.
            DcTargetName.header.size = (uint)Marshal.SizeOf(DcTargetName);
            WinApi.User_32.DisplayConfigGetDeviceInfo(ref DcTargetName);
            return DcTargetName;
        }

        public string DisplayConfigGetSourceDeviceName(uint _sourceId, WinApi.LUID _luid)
        {
            WinApi.DISPLAYCONFIG_SOURCE_DEVICE_NAME DcSourceName = new WinApi.DISPLAYCONFIG_SOURCE_DEVICE_NAME();
            DcSourceName.header.type = WinApi.DISPLAYCONFIG_DEVICE_INFO_TYPE.DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME;
            DcSourceName.header.adapterId.HighPart = _luid.HighPart;
            DcSourceName.header.adapterId.LowPart = _luid.LowPart;
            DcSourceName.header.id = _sourceId;
            DcSourceName.header.size = (uint)Marshal.SizeOf(DcSourceName);

            WinApi.User_32.DisplayConfigGetDeviceInfo(ref DcSourceName);

            // The returned GDI name is the one that EnumDisplaySettings and
            // ChangeDisplaySettingsEx take elsewhere in this class.
            return DcSourceName.viewGdiDeviceName;
        }

        public WinApi.DISPLAYCONFIG_TARGET_PREFERRED_MODE DisplayConfigGetPreferedTargetMode(uint _targetId, WinApi.LUID _luid)
        {
            
            // The header is filled the same way as in the two name queries, but with the
            // preferred-mode request type.
            WinApi.DISPLAYCONFIG_TARGET_PREFERRED_MODE DcTargetMode = new WinApi.DISPLAYCONFIG_TARGET_PREFERRED_MODE();
            DcTargetMode.header.type = WinApi.DISPLAYCONFIG_DEVICE_INFO_TYPE.DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_PREFERRED_MODE;
            DcTargetMode.header.adapterId.HighPart = _luid.HighPart;
            DcTargetMode.header.adapterId.LowPart = _luid.LowPart;
            DcTargetMode.header.id = _targetId;
            DcTargetMode.header.size = (uint)Marshal.SizeOf(DcTargetMode);

            WinApi.User_32.DisplayConfigGetDeviceInfo(ref DcTargetMode);

            return DcTargetMode;
        }

        public void setListFilter(ListFilter _listFilter)
        {
            // The filter is kept for devices found by later scans and pushed to every existing
            // device.
            listFilter = _listFilter;
            for (int i = 0; i < devicesList.Count; i++)
            {
                devicesList[i].setListFilter(_listFilter);
            }
        }

        // getDeviceByName : environnement monocarte video
        public Device getDeviceByName(string _name)
        {
            // Returns the first match by source name, or null when there is none.
            for (int i = 0; i < devicesList.Count; i++)
            {
                if (_name == devicesList[i].Name)
                {
                    return devicesList[i];
                }
            }
            return null;
        }

        // DeviceExists : environnement monocarte video
        public bool deviceOrScreenExist(string _deviceName, string _ScreenName)
        {
            // Returns true as soon as any entry matches by source name or any entry's screen name
            // matches; every entry is cast to DeviceVideo.
            for (int i = 0; i < devicesList.Count; i++)
            {
                if (_deviceName == devicesList[i].Name)
                {
                    return true;
                }
                if (_ScreenName == ((DeviceVideo)devicesList[i]).screen.Name)
                {
                    return true;
                }
            }
            return false;
        }

        // getDeviceByScreenDevicePath : environnement multicarte video
        public Device getDeviceByScreenDevicePath(string _devicePath)
        {
            for (int i = 0; i < devicesList.Count; i++)
            {
                // Matches on the screen's DevicePath and returns the first hit, or null.
                if (_devicePath == ((DeviceVideo)devicesList[i]).screen.DevicePath)
                {
                    return devicesList[i];
                }
            }
            return null;
        }

        public Device getDeviceVideoByScreenName(string _name)
        {
            for (int i = 0; i < devicesList.Count; i++)
            {
                // The type is checked before the cast, so only video devices are compared; the
                // first match is returned, or null.
                if ((devicesList[i].deviceType == deviceType.DEVTYPE_VIDEO) && (((DeviceVideo)devicesList[i]).screen.Name == _name))
                {
                    return (devicesList[i]);
                }
            }
            return null;
        }

        // recupere la liste des noms d'ecrans
        public List<string> GetDevicesVideoStringList()
        {
            List<string> returnedList = new List<string>();
            for (int i = 0; i < devicesList.Count; i++)
            {
                // Only video devices are listed, in list order; these screen names are what
                // setScreen accepts.
                if (devicesList[i].deviceType == deviceType.DEVTYPE_VIDEO)
                {
                    returnedList.Add(((DeviceVideo)devicesList[i]).screen.Name);
                }
            }
            return returnedList;
        }

        private WinApi.DisplaySetting_Results disableDevice(string _deviceName)
        {
            WinApi.DEVMODE DevModeA = new WinApi.DEVMODE();
            DevModeA.InitializeDMStruct();

            // Reads the current settings. A display already at 0x0 counts as off and is reported
            // as successful without any change call.
            WinApi.User_32.EnumDisplaySettings(_deviceName, WinApi.User_32.ENUM_CURRENT_SETTINGS, out DevModeA);

            if (DevModeA.dmPelsHeight != 0 || DevModeA.dmPelsWidth != 0)
            {
                DevModeA.dmPelsHeight = 0;
                DevModeA.dmPelsWidth = 0;
                // Zero width and height with CDS_UPDATEREGISTRY and CDS_NORESET store a detach in
                // the registry without applying it; applyDisplayChanges later applies all pending
                // changes together.
                DevModeA.dmFields = WinApi.DEVMODE_Flags.DM_PELSWIDTH | WinApi.DEVMODE_Flags.DM_PELSHEIGHT | WinApi.DEVMODE_Flags.DM_POSITION;
                return (WinApi.DisplaySetting_Results)WinApi.User_32.ChangeDisplaySettingsEx(_deviceName, ref DevModeA, IntPtr.Zero, WinApi.ChangeDisplayFlags.CDS_UPDATEREGISTRY | WinApi.ChangeDisplayFlags.CDS_NORESET, IntPtr.Zero);
            }
            return WinApi.DisplaySetting_Results.DISP_CHANGE_SUCCESSFUL;
        }

        private WinApi.DisplaySetting_Results setDeviceToPrimaryWithMode(string _deviceName, WinApi.DEVMODE _DevMode)
        {
            // est ce que le device a une position dans l'espace ?
            WinApi.DEVMODE DevModeA = new WinApi.DEVMODE();
            DevModeA.InitializeDMStruct();

            WinApi.User_32.EnumDisplaySettings(_deviceName, WinApi.User_32.ENUM_CURRENT_SETTINGS, out DevModeA);
            WinApi.ChangeDisplayFlags flags = WinApi.ChangeDisplayFlags.CDS_UPDATEREGISTRY | WinApi.ChangeDisplayFlags.CDS_NORESET;
            // The primary display sits at desktop origin (0,0), so CDS_SET_PRIMARY is added only
            // when this device is elsewhere; the mode below then places it at the origin.
            if (DevModeA.dmPosition.x != 0 || DevModeA.dmPosition.y != 0)
            {
                flags = flags | WinApi.ChangeDisplayFlags.CDS_SET_PRIMARY;
            }
            // Only width, height and position from the given mode are marked as fields to apply.
            _DevMode.dmFields = WinApi.DEVMODE_Flags.DM_PELSWIDTH | WinApi.DEVMODE_Flags.DM_PELSHEIGHT | WinApi.DEVMODE_Flags.DM_POSITION;
            _DevMode.dmPosition.x = 0;
            _DevMode.dmPosition.y = 0;
            return (WinApi.DisplaySetting_Results)WinApi.User_32.ChangeDisplaySettingsEx(_deviceName, ref _DevMode, IntPtr.Zero, flags, IntPtr.Zero);
        }

        private WinApi.DisplaySetting_Results applyDisplayChanges()
        {
            // A null device and null mode with no flags apply every change stored earlier with
            // CDS_NORESET.
            return (WinApi.DisplaySetting_Results)WinApi.User_32.ChangeDisplaySettingsEx(null, IntPtr.Zero, IntPtr.Zero, 0, IntPtr.Zero);
        }

        private int setDeviceToPrimaryWithModeW7(string _deviceName, WinApi.DEVMODE _DevMode)
        {
            // One path and two mode slots: the target mode goes in slot 0 and the source mode in
            // slot 1, matching the indexes set on the path below.
            uint modeArraySize = 2;
            uint pathArraySize = 1;

            IntPtr pDmi = (Marshal.AllocHGlobal((int) (dmiStructSize * modeArraySize)));
            long dmiAddr = pDmi.ToInt64();
            IntPtr pDpi = (Marshal.AllocHGlobal((int) (dpiStructSize * pathArraySize)));

            DeviceVideo deviceToPrimary = (DeviceVideo)getDeviceByName(_deviceName);
            // je update le dpi
            deviceToPrimary.dpi.sourceInfo.modeInfoIdx = 1;
            deviceToPrimary.dpi.targetInfo.modeInfoIdx = 0;
            deviceToPrimary.dpi.sourceInfo.id = 0;
            deviceToPrimary.dpi.flags = 1;
            deviceToPrimary.dpi.sourceInfo.statusFlags = 1;
            deviceToPrimary.dpi.targetInfo.statusFlags = 1;
            deviceToPrimary.dpi.targetInfo.targetAvailable = 1;
            // The refresh rate is written as a whole-number rational, so 60 Hz becomes 60/1.
            deviceToPrimary.dpi.targetInfo.refreshRate.Numerator = _DevMode.dmDisplayFrequency;
            deviceToPrimary.dpi.targetInfo.refreshRate.Denominator = 1;

            Marshal.StructureToPtr(deviceToPrimary.dpi, pDpi, false);
            // chargement des valeurs du DISPLAYCONFIG_MODE_INFO avec le DEVMODE
            WinApi.DISPLAYCONFIG_MODE_INFO sourceModeInfo = new WinApi.DISPLAYCONFIG_MODE_INFO();
            sourceModeInfo.infoType = WinApi.DISPLAYCONFIG_MODE_INFO_TYPE.DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE;
            sourceModeInfo.adapterId = deviceToPrimary.dpi.sourceInfo.adapterId;
            sourceModeInfo.id = deviceToPrimary.dpi.sourceInfo.id;
            // For example, a 1920x1080 60 Hz mode gives a 1920x1080 32bpp source and a 1920x1080
            // progressive target at 60/1.
            sourceModeInfo.mode.sourceMode.height = _DevMode.dmPelsHeight;
            sourceModeInfo.mode.sourceMode.width = _DevMode.dmPelsWidth;
            sourceModeInfo.mode.sourceMode.pixelFormat = WinApi.DISPLAYCONFIG_PIXELFORMAT.DISPLAYCONFIG_PIXELFORMAT_32BPP;
            // Written at byte offset dmiStructSize, which is slot 1.
            Marshal.StructureToPtr(sourceModeInfo, new IntPtr(dmiAddr + dmiStructSize), false);
            var targetModeInfo = new WinApi.DISPLAYCONFIG_MODE_INFO();
            targetModeInfo.adapterId = deviceToPrimary.dpi.sourceInfo.adapterId;
            targetModeInfo.id = deviceToPrimary.dpi.targetInfo.id;
            targetModeInfo.infoType = WinApi.DISPLAYCONFIG_MODE_INFO_TYPE.DISPLAYCONFIG_MODE_INFO_TYPE_TARGET;
            targetModeInfo.mode.targetMode.targetVideoSignalInfo.scanLineOrdering = WinApi.DISPLAYCONFIG_SCANLINE_ORDERING.DISPLAYCONFIG_SCANLINE_ORDERING_PROGRESSIVE;
            targetModeInfo.mode.targetMode.targetVideoSignalInfo.activeSize.cx = _DevMode.dmPelsWidth;
            targetModeInfo.mode.targetMode.targetVideoSignalInfo.activeSize.cy = _DevMode.dmPelsHeight;
            targetModeInfo.mode.targetMode.targetVideoSignalInfo.vSyncFreq.Numerator = _DevMode.dmDisplayFrequency;
            targetModeInfo.mode.targetMode.targetVideoSignalInfo.vSyncFreq.Denominator = 1;
            // Written at the buffer start, which is slot 0.
            Marshal.StructureToPtr(targetModeInfo, pDmi, false);
            
            // Only this one path is handed to SetDisplayConfig; its raw result is returned, and
            // setPrimaryW7 counts 0 as success.
            int res = WinApi.User_32.SetDisplayConfig(
                        pathArraySize,
                        pDpi,
                        modeArraySize,
                        pDmi,
                        1184u /* SDC_USE_SUPPLIED_DISPLAY_CONFIG | SDC_APPLY | SDC_ALLOW_CHANGES */);
            Marshal.FreeHGlobal(pDmi);
            Marshal.FreeHGlobal(pDpi);
            return res;
        }

        // principe : on set le device cible avec le DEVMODE d'index _screenModeID, on applique les chagements
        //            on passe a faux le reste des devices
        //            si on a bien mis les devices a faux ou bien défini le primaire, ont renvoi un succes
        public bool setPrimary(string _deviceStr, string _deviceModeStr)
        {
            try
            {
                int error=0;
                // aucun device ni ecran de ce nom : on ne desactive rien
                if (!deviceOrScreenExist(_deviceStr, _deviceStr))
                {
                    return false;
                }
                // set sur _deviceStr
                for (int i = 0; i < devicesList.Count; i++)
                {
                    // Only the first device that matches by source or screen name gets the new
                    // mode and becomes primary.
                    if ((devicesList[i].Name == _deviceStr) || (((DeviceVideo)devicesList[i]).screen.Name == _deviceStr))
                    {
                        error = error + (int)setDeviceToPrimaryWithMode(devicesList[i].Name, devicesList[i].getDevModeByStringDesc(_deviceModeStr));
                        break;
                    }
                }

                //disable les x autres dispositifs
                for (int i = 0; i < devicesList.Count; i++)
                {
                    if ((devicesList[i].Name != _deviceStr) && (((DeviceVideo)devicesList[i]).screen.Name != _deviceStr))
                    {
                        // Every other device is detached, so once the changes are applied the
                        // chosen one is the only active display.
                        error = error + (int)disableDevice(devicesList[i].Name);
                    }
                }

                //apply
                error = error + (int)applyDisplayChanges();

                // The list is rescanned and Changed raised whatever the result codes were; only a
                // sum of zero returns true.
                syncAllDevices();
                if (error == 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                // Any exception is written to the console and reported as false, without a rescan.
                Console.Out.WriteLine(e.Message);
                return false;
            }
        }

        public bool setPrimaryW7(string _deviceStr, string _deviceModeStr)
        {
            try
            {
                int error = 0;
                // set sur _deviceStr
                for (int i = 0; i < devicesList.Count; i++)
                {
                    if ((devicesList[i].Name == _deviceStr) || (((DeviceVideo)devicesList[i]).screen.Name == _deviceStr))
                    {
                        // Only the first match is switched. With no match nothing is switched,
                        // error stays 0, and the method rescans and returns true.
                        error = error + setDeviceToPrimaryWithModeW7(devicesList[i].Name, devicesList[i].getDevModeByStringDesc(_deviceModeStr));
                        break;
                    }
                }

                // Rescans and raises Changed, which rebuilds the tray menu.
                syncAllDevices();
                if (error == 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(e.Message);
                return false;
            }
        }

        public event ChangedEventHandler Changed;
        protected virtual void OnChanged(EventArgs e)
        {
            // Raised by syncAllDevices; with no subscribers the null check skips the call.
            if (Changed != null)
                Changed(this, e);
        }
    }
}
