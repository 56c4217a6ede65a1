using System.Collections.Generic;
using System.ServiceModel;

namespace AndroidRemoteLauncher
{
    //服务端

    // 定义服务协定
    /// <summary>
    /// Only members marked OperationContract are callable by clients; every operation answers
    /// with a string list.
    /// </summary>
    [ServiceContract()]
    public interface IControlService 
    {
        /// <summary>
        /// The success and failure responses both use the "+NoChange+" activity.
        /// </summary>
        [OperationContract]
        List<string> addBookmark(string arg1, string arg2);

        [OperationContract]
        List<string> delBookmark(string arg1);

        // resultat : liste des commandes type "echo|$(custom1|reboot)|$(video|file|screen"
        [OperationContract]
        List<string> GetCmdList();
 
        // resultat : liste des screens type "outputA"
        [OperationContract]
        List<string> GetDevicesVideoStringList();

        // resultat : liste des modes du screen choisit type "1024x800@60hz"
        [OperationContract]
        List<string> GetDeviceModesStringList();

        /// <summary>
        /// arg1 is "+root+", "Bookmark:" followed by a name, or a full path. arg2 is the sort type,
        /// "date" or "name".
        /// </summary>
        [OperationContract]
        List<string> openFileOrGetFilesInDirectory(string arg1, string arg2);

        [OperationContract]
        List<string> notifyEndOfExecution(string _msgToDisplay);

        /// <summary>
        /// This always answers with an empty list that carries no header.
        /// </summary>
        [OperationContract]
        List<string> setPrimary(string arg1, string arg2);

        /// <summary>
        /// The command is chosen by an integer, unlike the string arguments elsewhere.
        /// </summary>
        [OperationContract]
        List<string> setCmd(int arg1);

        /// <summary>
        /// arg1 is a screen name taken from GetDevicesVideoStringList. setCmd must have been called
        /// before this.
        /// </summary>
        [OperationContract]
        List<string> setScreen(string arg1);

        [OperationContract]
        List<string> setMode(string arg1);
    }

}
