/*
 * Parses enum names through Enum.Parse with case ignored. The second overload returns the given
 * default instead when parsing throws for any reason, such as a null, empty or unknown value.
 */
using System;

namespace Mellera.OnlineBackup.Common.Helpers
{
    public static class EnumHelper
    {
        /// <summary>
        /// Parse A string to enum
        /// </summary>
        public static T ParseEnum<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        public static T ParseEnum<T>(string value, T defaultValue)
        {
            T retVal = defaultValue;

            try
            {
                retVal = ParseEnum<T>(value);
            }
            catch (Exception)
            {
            }

            return retVal;
        }
    }
}
