using System;
using System.Collections.Generic;

namespace AndroidRemoteLauncher
{
    public enum deviceType
    {
        DEVTYPE_VIDEO
    }

    // un peripherique et ses modes, du plus petit au plus grand
    public abstract class Device
    {
        public string Name;
        public deviceType deviceType;
        public List<DeviceMode> deviceModesList = new List<DeviceMode>();

        // retrouve le DEVMODE d'un mode a partir de son texte ("1024x800@60hz")
        public WinApi.DEVMODE getDevModeByStringDesc(string _desc)
        {
            foreach (DeviceMode deviceMode in deviceModesList)
            {
                if (deviceMode.ToString() == _desc)
                {
                    return ((DeviceModeVideo)deviceMode).devMode;
                }
            }
            throw new NotFoundException(Name + " has no mode " + _desc);
        }

        public List<string> getDeviceModesStringList()
        {
            return deviceModesList.ConvertAll(deviceMode => deviceMode.ToString());
        }

        // relit les modes que le filtre garde
        public abstract void setListFilter(ListFilter _listFilter);
    }

    // un mode d'un peripherique
    public class DeviceMode
    {
    }

    // modes gardes : ceux de la profondeur de couleur nommee, sans les variantes etirees ou centrees si demande
    public class ListFilter
    {
        public string IncludeDeviceModeName;
        public bool IncludeDmDisplayFixedMode;
    }

    public class NotFoundException : Exception
    {
        public NotFoundException(string _message) : base(_message)
        {
        }
    }
}
