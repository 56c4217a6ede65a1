using System;
using System.ServiceModel;
using System.Windows.Forms;

namespace AndroidRemoteLauncher
{
    public static class Program
    {
        // demarrage : icone du tray et service WCF, jusqu'a Exit
        [STAThread]
        public static void Main()
        {
            ServiceHost host = OpenHost(new ControlService());
            Application.Run();
            host.Close();
        }

        // le service declare dans App.config, sur l'instance unique
        public static ServiceHost OpenHost(ControlService _controlService)
        {
            ServiceHost host = new ServiceHost(_controlService);
            host.Open();
            return host;
        }
    }
}
