using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;

namespace AndroidRemoteLauncher
{
    // les commandes que le telephone peut lancer, lues dans Commands.xml a cote de l'exe
    public class ExecManager
    {
        private DataSet commands = new DataSet("Commands");
        private string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Commands.xml");

        public ExecManager()
        {
            DataTable table = commands.Tables.Add("Command");
            table.Columns.Add("name");
            table.Columns.Add("program");
            table.Columns.Add("arguments");
            foreach (string flag in new string[] { "fileSelect", "videoSelect", "modeSelect", "automaticVideoMode" })
            {
                table.Columns.Add(flag, typeof(bool)).DefaultValue = false;
            }
            commands.ReadXml(fileName, XmlReadMode.IgnoreSchema);
            commands.AcceptChanges();
        }

        // les noms des commandes, dans l'ordre : la position est le numero donne a setCmd
        public List<string> GetCmdList()
        {
            List<string> returnedList = new List<string>();
            foreach (DataRow command in commands.Tables[0].Rows)
            {
                returnedList.Add(command["name"].ToString());
            }
            return returnedList;
        }

        public string getProperty(int _cmdId, string _name)
        {
            return commands.Tables[0].Rows[_cmdId][_name].ToString();
        }

        // lance le programme de la commande, avec le fichier en plus s'il y en a un, sans attendre
        public void executeCommand(int _cmdId, string _filePath)
        {
            DataRow command = commands.Tables[0].Rows[_cmdId];
            string arguments = command["arguments"].ToString();
            if (_filePath.Length > 0)
            {
                arguments = arguments + " \"" + _filePath + "\"";
            }
            ProcessStartInfo startInfo = new ProcessStartInfo(command["program"].ToString(), arguments);
            startInfo.UseShellExecute = false;
            Process.Start(startInfo);
        }

        public void showEditor()
        {
            new EditorForm(Resources.CommandsEditor, commands.Tables[0], fileName).Show();
        }
    }
}
