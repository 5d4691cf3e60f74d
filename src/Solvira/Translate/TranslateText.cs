using Solvira.PatientManager.Settings;

namespace Solvira.Translate
{
    public static class TranslateText
    {
        /// <summary>
        /// The text of the common settings' language: french for FR, english otherwise.
        /// </summary>
        public static string GetTranslation(string english, string french)
        {
            return CommonSettings.GetLanguage() == Language.FR ? french : english;
        }
    }
}
