/*
 * Models a video output as a Device whose modes come from Windows EnumDisplaySettings, filtered by
 * colour depth and by the fixed-output setting. setListFilter rebuilds the list and is called by
 * the constructor, so a new DeviceVideo already holds its modes. addPreferedMode can then append
 * the screen's preferred mode, built from a DISPLAYCONFIG record. Modes are compared through the
 * "WxH@Fhz" text of DeviceModeVideo.ToString, and getDevMode finds a mode by its numbers or throws
 * NotFoundException.
 */
using System;

namespace AndroidRemoteLauncher
{
    // un ecran : son nom, son chemin et son mode prefere
    public class DeviceScreen
    {
        public string Name;
        public string DevicePath;
        public WinApi.DISPLAYCONFIG_TARGET_PREFERRED_MODE DevicePreferedMode;
    }

    // une sortie video (\\.\DISPLAY1) et les modes que la carte liste pour elle
    public class DeviceVideo : Device
    {
        public WinApi.DISPLAYCONFIG_PATH_INFO dpi;
        public DeviceScreen screen = new DeviceScreen();

        public DeviceVideo(ListFilter _listFilter, string _name)
        {
            Name = _name;
            deviceType = deviceType.DEVTYPE_VIDEO;
            setListFilter(_listFilter);
        }

        public override void setListFilter(ListFilter _listFilter)
        {
            deviceModesList.Clear();
            WinApi.DEVMODE devMode;
            // Mode indexes start at 0, and EnumDisplaySettings returns false past the last one,
            // which ends the loop.
            for (int i = 0; WinApi.User_32.EnumDisplaySettings(Name, i, out devMode); i++)
            {
                // The filter name is matched against text built from the bit depth, such as
                // "32Bits". Modes with a nonzero dmDisplayFixedOutput are kept only when
                // IncludeDmDisplayFixedMode is set.
                if (devMode.dmBitsPerPel + "Bits" == _listFilter.IncludeDeviceModeName
                    && (_listFilter.IncludeDmDisplayFixedMode || devMode.dmDisplayFixedOutput == 0))
                {
                    deviceModesList.Add(new DeviceModeVideo(devMode));
                }
            }
        }

        // ajoute le mode prefere de l'ecran s'il n'est pas dans la liste
        public void addPreferedMode(WinApi.DISPLAYCONFIG_TARGET_PREFERRED_MODE _preferedMode)
        {
            WinApi.DEVMODE devMode = new WinApi.DEVMODE();
            devMode.InitializeDMStruct();
            // The preferred mode gets a fixed 32 bits per pixel; only size and frequency come from
            // the record.
            devMode.dmBitsPerPel = 32;
            devMode.dmPelsWidth = _preferedMode.width;
            devMode.dmPelsHeight = _preferedMode.height;
            WinApi.DISPLAYCONFIG_RATIONAL vSyncFreq = _preferedMode.targetMode.targetVideoSignalInfo.vSyncFreq;
            // Integer division truncates, so 60000/1001 (59.94 Hz) gives 59 and the text "59hz".
            devMode.dmDisplayFrequency = vSyncFreq.Numerator / vSyncFreq.Denominator;
            DeviceModeVideo preferedMode = new DeviceModeVideo(devMode);
            // The duplicate check compares text only, so an existing mode with the same size and
            // rate blocks the add even if its other fields differ.
            if (!getDeviceModesStringList().Contains(preferedMode.ToString()))
            {
                deviceModesList.Add(preferedMode);
            }
        }

        public DeviceModeVideo getDevMode(UInt32 _width, UInt32 _height, UInt32 _frequency)
        {
            // Returns the first mode that matches width, height and frequency.
            foreach (DeviceModeVideo deviceMode in deviceModesList)
            {
                if (deviceMode.devMode.dmPelsWidth == _width && deviceMode.devMode.dmPelsHeight == _height
                    && deviceMode.devMode.dmDisplayFrequency == _frequency)
                {
                    return deviceMode;
                }
            }
            throw new NotFoundException(screen.Name + " has no mode " + _width + "x" + _height + "@" + _frequency + "hz");
        }
    }

    public class DeviceModeVideo : DeviceMode
    {
        public WinApi.DEVMODE devMode;

        public DeviceModeVideo(WinApi.DEVMODE _devMode)
        {
            devMode = _devMode;
        }

        // texte du mode montre par le telephone et le tray
        public override string ToString()
        {
            // For example 1920, 1080 and 60 give "1920x1080@60hz".
            return devMode.dmPelsWidth + "x" + devMode.dmPelsHeight + "@" + devMode.dmDisplayFrequency + "hz";
        }
    }
}
