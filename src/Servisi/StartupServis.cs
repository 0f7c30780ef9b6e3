/*
 * Makes the program start at Windows logon by writing a one-line cmd script into the user's
 * Startup folder. Whether that file exists is all that IsApplicationInStartup reports.
 */
namespace FiskalniPrevoditelj.Servisi
{
    /// <summary>
    /// Starts the program with Windows: FiskalniPrevoditelj.cmd in the user's Startup folder.
    /// </summary>
    public class StartupServis
    {
        private static string StartupFajl => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Microsoft", "Windows", "Start Menu", "Programs", "Startup", "FiskalniPrevoditelj.cmd");

        public string GetExecutablePath() => Environment.ProcessPath;

        public void AddApplicationToStartup()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StartupFajl));
            // The empty quoted title is needed because start would otherwise take the quoted
            // executable path as the window title.
            File.WriteAllText(StartupFajl, $"start \"\" \"{GetExecutablePath()}\"\r\n");
        }

        public void RemoveApplicationFromStartup()
        {
            if (IsApplicationInStartup())
            {
                File.Delete(StartupFajl);
            }
        }

        public bool IsApplicationInStartup() => File.Exists(StartupFajl);
    }
}
