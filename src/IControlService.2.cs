using System.ServiceModel;
using System.Collections.Generic;

namespace AndroidRemoteLauncher
{
    //服务端

    // 定义服务协定
    [ServiceContract]
    public interface IControlService
    {
        /// <summary>
        /// Only members marked OperationContract are callable by clients; every operation answers
        /// with a string list.
        /// </summary>
        [OperationContract]
        List<string> GetCmdList();
        [OperationContract]
        List<string> GetDevicesVideoStringList();
        [OperationContract]
        List<string> GetDeviceModesStringList();
        [OperationContract]
        List<string> setPrimary(string arg1, string arg2);
        [OperationContract]
        List<string> openFileOrGetFilesInDirectory(string arg1, string arg2);
        [OperationContract]
        List<string> setScreen(string arg1);
        [OperationContract]
        List<string> setMode(string arg1);
        /// <summary>
        /// The command is chosen by an integer, unlike the string arguments elsewhere.
        /// </summary>
        [OperationContract]
        List<string> setCmd(int arg1);
        [OperationContract]
        List<string> addBookmark(string arg1, string arg2);
        [OperationContract]
        List<string> delBookmark(string arg1);
    }
}
