/*
 * Holds the application's display name on one lazily created instance; GetInstance builds it on
 * the first call and returns the same object afterwards.
 */
namespace AndroidRemoteLauncher
{
    // constantes de l'application (singleton)
    public class Constants
    {
        private static Constants instance;

        public string AppName = "Android Remote Launcher Server";

        public static Constants GetInstance()
        {
            if (instance == null)
            {
                instance = new Constants();
            }
            return instance;
        }
    }
}
