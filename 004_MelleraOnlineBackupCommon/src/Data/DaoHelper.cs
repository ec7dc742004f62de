using System;
using System.Data;
using System.Globalization;

namespace Mellera.OnlineBackup.Common.Data
{
    public static class DaoHelper
    {
        /// <summary>
        /// Reads a column as T. A NULL value, or a column the query did not select, gives
        /// default(T). Times are stored as invariant "yyyy-MM-dd HH:mm:ss" text.
        /// </summary>
        public static T GetValue<T>(IDataReader reader, string columnName)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (!string.Equals(reader.GetName(i), columnName, StringComparison.OrdinalIgnoreCase))
                    continue;

                object value = reader.GetValue(i);

                if (value == null || value is DBNull)
                    return default(T);

                if (value is T typedValue)
                    return typedValue;

                if (typeof(T) == typeof(Guid))
                    return (T)(object)(value is byte[] bytes ? new Guid(bytes) : new Guid(value.ToString()));

                if (typeof(T) == typeof(DateTime))
                    return (T)(object)DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);

                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }

            return default(T);
        }
    }
}
