/*
 * Converts raw values read from SQLite into .NET types, turning null or DBNull into a default, and
 * writes dates back as integers. The nullable readers return null on a missing value; the plain
 * ones reuse them and fall back to zero. FromDbDate and ToDbDate are inverses at second
 * resolution. Also groups shot times into observing nights, compares days and looks up reader
 * columns by name.
 */
using System;
using System.Data.SQLite;
using System.Globalization;

namespace BradaRa.Common
{
    /// <summary>
    /// Conversions between the database values and the .NET types.
    /// Dates are stored as INTEGER in the form yyyyMMddHHmmss.
    /// </summary>
    public static class Extensions
    {
        #region Public methods

        public static bool FromDbBool(this object value)
        {
            if (IsNull(value))
            {
                return false;
            }

            if (value is string text)
            {
                // Only "1" and a case-insensitive "true" give true; any other text, such as "2" or
                // "yes", gives false.
                return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
            }

            // Numbers of any type go through Convert.ToInt64, which rounds: 0.4 gives 0, so false,
            // and 0.6 gives 1, so true.
            return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
        }

        public static DateTime FromDbDate(this object value)
        {
            if (IsNull(value))
            {
                return DateTime.MinValue;
            }

            // The integer is left-padded to 14 digits before parsing, so a value with too few
            // digits ends up with a zero year and ParseExact throws FormatException. The result
            // has an unspecified DateTimeKind.
            return DateTime.ParseExact(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString("00000000000000", CultureInfo.InvariantCulture),
                "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        public static DateTime? FromDbDateNullable(this object value)
        {
            if (IsNull(value))
            {
                return null;
            }

            return value.FromDbDate();
        }

        public static double FromDbDouble(this object value)
        {
            return value.FromDbDoubleNullable() ?? 0;
        }

        public static double? FromDbDoubleNullable(this object value)
        {
            if (IsNull(value))
            {
                return null;
            }

            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public static long FromDbLong(this object value)
        {
            return value.FromDbLongNullable() ?? 0;
        }

        public static long? FromDbLongNullable(this object value)
        {
            if (IsNull(value))
            {
                return null;
            }

            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Aggregates (SUM, COUNT) : NULL on no rows gives 0, a decimal result is truncated.
        /// </summary>
        public static long FromDbLongStrict(this object value)
        {
            if (IsNull(value))
            {
                return 0;
            }

            // Going through double accepts a REAL result and truncates toward zero: 2.9 gives 2
            // and -2.9 gives -2.
            return (long)Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public static string FromDbString(this object value)
        {
            if (IsNull(value))
            {
                return null;
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Night of a shot : before noon, the shot belongs to the night started the day before.
        /// </summary>
        public static DateTime GetNightDate(this DateTime date)
        {
            // Times before 12:00 belong to the previous night: a shot at 03:00 returns the day
            // before at midnight, while a shot at 12:00 or 23:00 returns its own day.
            if (date.Hour < 12)
            {
                return date.Date.AddDays(-1);
            }

            return date.Date;
        }

        public static bool HasColumn(this SQLiteDataReader reader, string name)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // Comparing names case-insensitively means "Id" matches "ID"; a reader with no
                // fields returns false.
                if (string.Equals(reader.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same day, whatever the time.
        /// </summary>
        public static bool IsSameDate(this DateTime date, DateTime other)
        {
            return date.Date == other.Date;
        }

        public static long ToDbDate(this DateTime date)
        {
            // Milliseconds are dropped, so reading the value back with FromDbDate returns the same
            // time to the second.
            return long.Parse(date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        #endregion

        #region Private methods

        private static bool IsNull(object value)
        {
            return value == null || value is DBNull;
        }

        #endregion
    }
}
