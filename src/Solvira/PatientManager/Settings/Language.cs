/*
 * Languages that CommonSettings.GetLanguage can return; unknown names fall back to EN.
 */
namespace Solvira.PatientManager.Settings
{
    public enum Language
    {
        EN,
        FR
    }
}
