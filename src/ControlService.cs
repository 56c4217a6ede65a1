/*
 * Serves a remote client over WCF and also runs a tray icon on the server. A client works through
 * a chain of calls. It starts with GetCmdList and setCmd, can then call
 * openFileOrGetFilesInDirectory until a file is picked, and can then call setScreen and setMode.
 * At each step the command's properties from execManager decide which list is sent next. The
 * chosen command, media file and screen are kept in fields between calls, so with
 * InstanceContextMode.Single every client shares one selection. Every reply except setPrimary
 * starts with a message entry and a "+Activity+" entry naming the screen the client shows next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;

namespace AndroidRemoteLauncher
{
    [ServiceBehaviorAttribute(InstanceContextMode=InstanceContextMode.Single)]
    public class ControlService : IControlService 
    {
        private NotifyIcon trayIcon;
        private ContextMenu trayMenu;

        private DevicesManager devicesManager;
        /// <summary>
        /// Created empty in the constructor and filled by getDirectoriesAndFilesFrom when a file
        /// path is opened; its FileFullPath is the argument setScreen and setMode pass to the
        /// command.
        /// </summary>
        private MediaFile selectedMediaFile;
        /// <summary>
        /// Set by setCmd and read by setScreen, setMode and the file-listing path to look up
        /// command properties and run the command, so setCmd has to come first in the chain.
        /// </summary>
        private Int32 selectedCmdId;
        /// <summary>
        /// Set by setScreen; GetDeviceModesStringList() and setMode dereference it, so they must
        /// follow setScreen.
        /// </summary>
        private DeviceVideo selectedDeviceVideo;
        /// <summary>
        /// Mode picked by setScreen; its ToString text is the mode description handed to
        /// setPrimary.
        /// </summary>
        private DeviceModeVideo selectedDeviceModeVideo;
        private ExecManager execManager;
        private BookmarkManager bookmarkManager;
        private Constants constants;

        public ControlService()
        {
            // Loaded first because the tray icon text below reads AppName from it.
            constants = Constants.GetInstance();
            execManager = new ExecManager();
            bookmarkManager = new BookmarkManager();

            // application tray icon
            trayMenu = new ContextMenu();
            // This Exit-only menu is cleared and rebuilt by refreshTrayIcon once the device
            // manager exists.
            trayMenu.MenuItems.Add(Resources.Exit, new EventHandler(OnExit));

            trayIcon = new NotifyIcon();
            trayIcon.Text = constants.AppName;
            // Uses the icon associated with the running executable.
            trayIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);

            trayIcon.ContextMenu = trayMenu;
            trayIcon.Visible = true;

            // device manager
            devicesManager = new DevicesManager();
            // Every later rescan, including the one after each display mode switch, rebuilds the
            // tray menu through this handler.
            devicesManager.Changed += new DevicesManager.ChangedEventHandler(ChangesNotifier);
            // The DevicesManager constructor already scanned and raised Changed before the handler
            // above was attached, so the menu is built here once by hand.
            ChangesNotifier(this, EventArgs.Empty);
            selectedMediaFile = new MediaFile();
        }

        private void OnCommandEditor(object sender, EventArgs e)
        {
            execManager.showEditor();
        }

        private void onAbout(object sender, EventArgs e)
        {
            // The version shown comes from the product version of the running application.
            Version version = new Version(Application.ProductVersion);

            // Lines are joined with carriage returns, and the year shown is the current one.
            MessageBox.Show(  "Android Remote Launcher Server version " 
                            + version.ToString()
                            + "\rJean Dupont - " + DateTime.Today.Year.ToString()
                            + "\rWebSite : www.remotelauncher.example"
                            + "\rEmail: contact@remotelauncher.example"
                            , "Android Remote Launcher Server", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void OnBookmarkEditor(object sender, EventArgs e)
        {
            bookmarkManager.showEditor();
        }

        private void OnExit(object sender, EventArgs e)
        {
            //  quit 
            trayIcon.Dispose();
            // The icon is disposed before exiting so it does not stay in the notification area.
            System.Windows.Forms.Application.Exit();
        }

        private void ChangesNotifier(object sender, EventArgs e)
        {
            refreshTrayIcon();
        }

        private void refreshTrayIcon()
        {
           // refresh tray items
            trayMenu.MenuItems.Clear();

            // Each device becomes a submenu titled with its screen name; the cast assumes every
            // entry is a DeviceVideo.
            for(int i = 0; i<devicesManager.devicesList.Count; i++)
            {
                MenuItem screenMenuItem = new MenuItem(((DeviceVideo)devicesManager.devicesList[i]).screen.Name);
                trayMenu.MenuItems.Add(screenMenuItem);
                // getDeviceByName returns the first device with this source name, which for unique
                // names is the current entry itself.
                List<DeviceMode> deviceModesList = devicesManager.getDeviceByName(devicesManager.devicesList[i].Name).deviceModesList;
                for (int j = 0; j < deviceModesList.Count; j++)
                {
                    // Modes are added last first: with modes m0, m1, m2 the submenu reads m2, m1,
                    // m0. Each item's text is the mode string that OnNewModeSelected passes back
                    // to setPrimaryW7.
                    screenMenuItem.MenuItems.Add((deviceModesList[(deviceModesList.Count - 1) - j]).ToString(), new EventHandler(OnNewModeSelected));
                }
            }
            // The fixed items always follow the device submenus, so Exit ends the menu.
            trayMenu.MenuItems.Add(Resources.CommandsEditor, new EventHandler(OnCommandEditor));
            trayMenu.MenuItems.Add(Resources.BookmarkEditor, new EventHandler(OnBookmarkEditor));
            trayMenu.MenuItems.Add(Resources.About, new EventHandler(onAbout));
            trayMenu.MenuItems.Add(Resources.Exit, new EventHandler(OnExit));
        }

        // gere la selection d'un mode d'affichage via le tray
        private void OnNewModeSelected(object sender, System.EventArgs e)
        {
            // The sender is the clicked mode item, and its parent is the screen submenu built in
            // refreshTrayIcon.
            MenuItem selectedMode = (MenuItem)sender;
            // The parent text is a screen name, which setPrimaryW7 accepts in place of a device
            // name. When no exception occurs it rescans, which rebuilds this menu.
            devicesManager.setPrimaryW7(((MenuItem)selectedMode.Parent).Text, selectedMode.Text);
        }

        private void btnLoadAll_Click(object sender, EventArgs e)
        {
            // Rescans active displays and raises Changed, which rebuilds the tray menu.
            devicesManager.syncAllDevices();
        }

        // liste des commandes disponibles, l'app peut choisir differentes actions en fonction
        public List<string> GetCmdList()
        {
            List<string> returnedList = execManager.GetCmdList();
            // For example, commands [a, b] become [+NoMessage+, +HomeActivity+, a, b].
            return addHeaderToList(returnedList, "", "HomeActivity");
        }

        // demande la liste des writableSurface au service
        private List<string> GetDevicesVideoStringList(string _MsgToDisplay)
        {
            List<string> returnedList = devicesManager.GetDevicesVideoStringList();
            // The given message becomes the first header entry, ahead of the screen names.
            return addHeaderToList(returnedList , _MsgToDisplay, "ScreenListActivity");
        }

        // demande la liste des writableSurface au service
        public List<string> GetDevicesVideoStringList()
        {
            return GetDevicesVideoStringList("");
        }

        // demande la liste des modes video d'une surfasce au service
        private List<string> GetDeviceModesStringList(string _screenName)
        {
            // An unknown screen name makes the lookup return null, so this line throws.
            List<string> returnedList = (devicesManager.getDeviceVideoByScreenName(_screenName)).getDeviceModesStringList();
            return addHeaderToList(returnedList, "", "ScreenModeListActivity");
        }

        // demande la liste des modes video d'une surfasce au service
        public List<string> GetDeviceModesStringList()
        {
            // Uses the screen stored by setScreen.
            return GetDeviceModesStringList(selectedDeviceVideo.screen.Name);
        }

        // mise en place d'une surface d'affichage comme primaire
        public List<string> setScreen(string arg1)
        {
            // The name is expected to be one of the screen names from GetDevicesVideoStringList;
            // if none matches, this is null and the lines below throw.
            selectedDeviceVideo = (DeviceVideo)devicesManager.getDeviceVideoByScreenName(arg1);
            // With automaticVideoMode the mode follows the media file: the preferred width and
            // height at the file's rounded frame rate. For example, a 24 fps file on a 1920x1080
            // panel asks for 1920x1080 at 24.
            if (execManager.getProperty(selectedCmdId, "automaticVideoMode").ToLower().CompareTo("true") == 0)
            {
                // If obtainMediaInformation returns false, the automatic path is skipped entirely.
                if (selectedMediaFile.obtainMediaInformation())
                {
                    // The try covers the mode lookup, the switch and the launch; a
                    // NotFoundException from any of them falls through to the modeSelect or
                    // default path below.
                    try
                    {
                        selectedDeviceModeVideo = selectedDeviceVideo.getDevMode(
                                   selectedDeviceVideo.screen.DevicePreferedMode.width,
                                   selectedDeviceVideo.screen.DevicePreferedMode.height,
                                   selectedMediaFile.RoundedFps);
                        // setPrimary hands the screen name and mode text to setPrimaryW7, which
                        // matches the name against both device and screen names.
                        setPrimary(arg1, selectedDeviceModeVideo.ToString());
                        execManager.executeCommand(selectedCmdId, selectedMediaFile.FileFullPath);
                        return notifyEndOfExecution(Resources.ModeFoundExec);
                    }
                    catch (NotFoundException)
                    {
                        //mode not found
                    }
               }
            }
            // With modeSelect the client gets this screen's mode list, and the switch waits for
            // setMode.
            if (execManager.getProperty(selectedCmdId, "modeSelect").ToLower().CompareTo("true") == 0)
            {
                return GetDeviceModesStringList(arg1);
            }
            else
            {
                // Otherwise the preferred resolution is used at the preferred mode's refresh rate
                // as a whole number. The rational vsync is divided and cast to byte, so 60000/1001
                // gives 59 and 60/1 gives 60.
                byte maxAvailableFreq = (byte)(selectedDeviceVideo.screen.DevicePreferedMode.targetMode.targetVideoSignalInfo.vSyncFreq.Numerator / selectedDeviceVideo.screen.DevicePreferedMode.targetMode.targetVideoSignalInfo.vSyncFreq.Denominator);
                selectedDeviceModeVideo = selectedDeviceVideo.getDevMode(
                                    selectedDeviceVideo.screen.DevicePreferedMode.width,
                                    selectedDeviceVideo.screen.DevicePreferedMode.height,
                                    maxAvailableFreq);
                setPrimary(arg1, selectedDeviceModeVideo.ToString());
                execManager.executeCommand(selectedCmdId, selectedMediaFile.FileFullPath);
                return notifyEndOfExecution(Resources.DefaultModeExec);
            }
        }

        // mise en place d'un mode d'affichage et exec de la commande
        public List<string> setMode(string arg1)
        {
            // selectedDeviceVideo.Name is the device source name; arg1 is expected to be one of
            // the mode strings returned by GetDeviceModesStringList.
            setPrimary(selectedDeviceVideo.Name, arg1);
            // Only commands with fileSelect receive the stored file path; the others run with an
            // empty argument.
            if (execManager.getProperty(selectedCmdId, "fileSelect").ToLower().CompareTo("true") == 0)
            {
                execManager.executeCommand(selectedCmdId, selectedMediaFile.FileFullPath);
            }
            else
            {
                execManager.executeCommand(selectedCmdId, "");
            }
            return notifyEndOfExecution(Resources.ExecWithSelectedMode);
        }


        // selection d'une commande
        public List<string> setCmd(int arg1)
        {
            // Stored before branching so that later calls in the chain run this command.
            selectedCmdId = arg1;
            // fileSelect is checked before videoSelect. For a command with both, the screen list
            // comes later, after a file is opened in getDirectoriesAndFilesFrom.
            if (execManager.getProperty(arg1, "fileSelect").ToLower().CompareTo("true") == 0)
            {
                // The root listing ignores the sort argument.
                return openFileOrGetFilesInDirectory("+root+"   , "date");
            }
            if (execManager.getProperty(arg1, "videoSelect").ToLower().CompareTo("true") == 0)
            {
                return GetDevicesVideoStringList("");
            }
            // A command needing neither a file nor a screen runs at once with no argument, and the
            // client is told the chain is finished.
            execManager.executeCommand(selectedCmdId, "");
            return notifyEndOfExecution("");
        }

        // retourne un liste avec les répertoires raçines + bookmark
        private List<string> getRootPathAndBookmarksList()
        {
            // After the header comes +root+, in the slot where a directory listing puts its full
            // path. Then follow a separator carrying the root label, the ready drives, a bookmark
            // separator and the bookmarks.
            List<string> returnedList = new List<string>();
            returnedList.Add("+root+");
            returnedList.Add("+Sep" + Resources.RootPath + "+");
            DriveInfo[] myDrives = DriveInfo.GetDrives();
            foreach (DriveInfo myDrive in myDrives)
            {
                // Drives that are not ready, such as an empty optical drive, are left out.
                if (myDrive.IsReady == true)
                {
                    returnedList.Add(myDrive.Name);
                }
            }
            returnedList.Add("+Sep" + Resources.Bookmarks + "+");
            returnedList.AddRange(bookmarkManager.GetBookmarksList());
            return addHeaderToList(returnedList, "", "FilesListActivity");
        }

        // si on sélectionne un fichier on le lance
        // sinon on retourne le contenu du dossier
        private List<string> getDirectoriesAndFilesFrom(string _fullPath, string _sortType)
        {
            List<string> returnedList = new List<string>();

            // A file path ends the browsing. The file is remembered, then either the screen list
            // is sent (videoSelect) or the command runs on it now.
            if (System.IO.File.Exists(_fullPath))
            {
                selectedMediaFile.setMediaFile(_fullPath);
                if (execManager.getProperty(selectedCmdId, "videoSelect").ToLower().CompareTo("true") == 0)
                {
                    return GetDevicesVideoStringList("");
                }
                else
                {
                    execManager.executeCommand(selectedCmdId, _fullPath);
                }
                // pour ne pas revenir en boucle dans le choix des fichiers, je ne renvoi pas ici les dossiers
                return notifyEndOfExecution(Resources.ExecWithSelectedFile);
            }
            else if (System.IO.Directory.Exists(_fullPath))
            {
                // adding files and directories
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(_fullPath);

                // recupération et tri des fichiers et dossiers
                System.IO.FileInfo[] files = di.GetFiles();
                // Copied into lists so they can be sorted with the comparers from DateCompareInfo.
                List<System.IO.FileInfo> valuesFiles = new List<System.IO.FileInfo>();
                foreach (System.IO.FileInfo file in files)
                {
                    valuesFiles.Add(file);
                }
                System.IO.DirectoryInfo[] dirs = di.GetDirectories();
                List<System.IO.DirectoryInfo> valuesDirs = new List<System.IO.DirectoryInfo>();

                foreach (System.IO.DirectoryInfo dir in dirs)
                {
                    valuesDirs.Add(dir);
                }

                // "date" puts the oldest first and "name" uses culture-aware string order; any
                // other sort type keeps the order GetFiles and GetDirectories returned.
                if (_sortType == "date")
                {
                    valuesFiles.Sort(new dateCompareFileInfo());
                    valuesDirs.Sort(new dateCompareDirInfo());
                }
                else if (_sortType == "name")
                {
                    valuesFiles.Sort(new nameCompareFileInfo());
                    valuesDirs.Sort(new nameCompareDirInfo());
                }
                // le nom de chemin est ajouté pour permettre de le réutiliser plus tard
                returnedList.Add(di.FullName);
                // les dossiers
                foreach (System.IO.DirectoryInfo dirInfo in valuesDirs)
                {
                    // Directories come first with prefix d and files after with prefix f. For
                    // example, D:\Videos holding folder A and file x.mkv gives [+NoMessage+,
                    // +FilesListActivity+, D:\Videos, dA, fx.mkv].
                    returnedList.Add("d"+dirInfo.Name);
                }
                // les fichiers
                foreach (System.IO.FileInfo fileInfo in valuesFiles)
                {
                    returnedList.Add("f" + fileInfo.Name);
                }
            }
            else
            {
                // A path that is neither a file nor a directory ends the chain with an error
                // message.
                return notifyEndOfExecution(Resources.ErrSelectedFileDirOrBookmark);
            }

            return addHeaderToList(returnedList, "", "FilesListActivity");
        }

        // retourne un liste de fichiers et dossiers à partir d'un dossier donné
        public List<string> openFileOrGetFilesInDirectory(string arg1, string arg2)
        {
            List<string> returnedList = new List<string>();
            try
            {

                // arg1 is the +root+ marker, a "Bookmark:" entry, or any other path, which is
                // listed or opened directly.
                if (arg1 == "+root+")
                {
                    returnedList = getRootPathAndBookmarksList();
                }
                else if (arg1.StartsWith( "Bookmark:") )
                {
                    // The prefix is stripped to get the bookmark name: "Bookmark:Movies" has
                    // length 15, so Substring(9, 6) gives "Movies", and that bookmark's stored
                    // path is listed.
                    returnedList = getDirectoriesAndFilesFrom(bookmarkManager.getPath(arg1.Substring("Bookmark:".Length, arg1.Length - "Bookmark:".Length)), arg2);
                }
                else
                {
                    returnedList = getDirectoriesAndFilesFrom(arg1, arg2);
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a folder whose contents can't be read, is logged to stderr
                // and sent to the client as a finished step with the error message.
                System.Console.Error.WriteLine(e.Message);
                returnedList = notifyEndOfExecution(Resources.ErrSelectedFileDirOrBookmark);
            }
            return returnedList;
        }

        // ajout d'un header avec le message et le type d'action suivant
        private List<string> addHeaderToList(List<string> _returnedList, string _msg, string _selectedActivity)
        {
            // Changes the given list in place and returns it. The message, or +NoMessage+ when it
            // is empty, goes to index 0, and the activity wrapped in plus signs goes to index 1.
            // For example, [x] with an empty message and Finished becomes [+NoMessage+,
            // +Finished+, x].
            if (_msg.Length > 0)
            {
                _returnedList.Insert(0, _msg);
            }
            else
            {
                _returnedList.Insert(0, "+NoMessage+");
            }
            _returnedList.Insert(1, "+"+_selectedActivity+"+");
            return _returnedList;
        }

        // remplacement du header avec le message et le type d'action suivant
        private List<string> editHeaderOfList(List<string> _returnedList, string _msg, string _selectedActivity)
        {
            // Overwrites an existing header instead of inserting one, so the list must already
            // hold at least two entries; delBookmark calls it on a root listing that already has
            // its header.
            if (_msg.Length > 0)
            {
                _returnedList[0] = _msg;
            }
            else
            {
                _returnedList[0] = "+NoMessage+";
            }
            _returnedList[1] = "+" + _selectedActivity + "+";
            return _returnedList;
        }


        // Ajout un dossier raçine
        public List<string> addBookmark(string arg1, string arg2)
        {
            List<string> returnedList = new List<string>();
            // The reply holds only a header carrying the success or failure message.
            if (bookmarkManager.addBookmark(arg1, arg2))
            {
                return ( addHeaderToList(returnedList, Resources.BookmarkAddSucceeded, "+NoChange+") );
            }
            return (addHeaderToList(returnedList, Resources.BookmarkAddFailed, "+NoChange+"));
        }

        // Retire un dossier raçine
        public List<string> delBookmark(string arg1)
        {
            List<string> returnedList = new List<string>();
            if (bookmarkManager.delBookmark(arg1))
            {
                // On success the root listing is rebuilt so the removed bookmark disappears, and
                // its header message is replaced by the success text.
                returnedList = getRootPathAndBookmarksList();
                return (editHeaderOfList(returnedList, Resources.BookmarkDelSucceeded, "FilesListActivity"));
            }
            return (addHeaderToList(returnedList, Resources.BookmarkDelFailed, "+NoChange+"));
        }

        public List<string> setPrimary(string arg1, string arg2)
        {
            // The bool from setPrimaryW7 is not passed on; the reply is an empty list without the
            // header the other operations carry.
            devicesManager.setPrimaryW7(arg1, arg2);
            return new List<string>();
        }

         public List<string> notifyEndOfExecution(string _msgToDisplay)
        {
            List<string> returnedList = new List<string>();
            // Tells the client the chain is done; an empty message gives [+NoMessage+,
            // +Finished+].
            return (addHeaderToList(returnedList, _msgToDisplay, "Finished"));
        }

    }
}
