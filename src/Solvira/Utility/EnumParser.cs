using System;

namespace Solvira.Utility
{
    public static class EnumParser
    {
        /// <summary>
        /// The member named value, case ignored, or defaultValue when value is null or names no member.
        /// </summary>
        public static T Parse<T>(string value, T defaultValue) where T : struct, Enum
        {
            return Enum.TryParse(value, true, out T result) && Enum.IsDefined(result) ? result : defaultValue;
        }
    }
}
