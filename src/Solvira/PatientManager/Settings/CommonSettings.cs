using Solvira.Utility;

namespace Solvira.PatientManager.Settings
{
    /// <summary>
    /// Settings shared by the programs of the data folder, from the JSON after "--commonSettings" or from common.settings.
    /// </summary>
    public class CommonSettings
    {
        public static CommonSettings Singleton { get; set; }

        public Localization localization = new Localization();

        /// <summary>
        /// The language of localization.language, English when it is unknown or not loaded.
        /// </summary>
        public static Language GetLanguage()
        {
            return EnumParser.Parse(Singleton?.localization?.language, Language.EN);
        }

        public class Localization
        {
            /// <summary>
            /// The translation file's name: "en" reads translations/en.js.
            /// </summary>
            public string language = "en";
        }
    }
}
