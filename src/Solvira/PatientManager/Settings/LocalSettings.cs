namespace Solvira.PatientManager.Settings
{
    /// <summary>
    /// Settings of this machine, from the JSON after "--localSettings" or from local.settings.
    /// </summary>
    public class LocalSettings
    {
        public static LocalSettings Singleton { get; set; }

        public Paths paths = new Paths();

        public class Paths
        {
            /// <summary>
            /// The data folder (params.json, results.json, translations/, common.settings). Empty gives the default folder.
            /// </summary>
            public string solviraData = "";
        }
    }
}
