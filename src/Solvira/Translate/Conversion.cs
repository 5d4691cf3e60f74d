using Solvira.PatientManager.Settings;

namespace Solvira.Translate
{
    public static class Conversion
    {
        /// <summary>
        /// The value with decimals digits and its unit's symbol, customUnit for Units.Custom:
        /// (72.5, Units.Mass_kg, 2, "") gives "72.50 kg". The units are metric, so the value is kept.
        /// </summary>
        public static string ConvertToCurrentUnitSystemToString(float value, Units unit, int decimals, string customUnit)
        {
            string symbol = unit == Units.Custom ? customUnit : unit.ToString().Substring(unit.ToString().IndexOf('_') + 1);
            return value.ToString("F" + decimals) + (string.IsNullOrEmpty(symbol) ? "" : " " + symbol);
        }
    }
}
