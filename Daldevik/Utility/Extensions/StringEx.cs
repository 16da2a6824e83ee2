using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Daldevik.Utility.Extensions
{
    public static class StringEx
    {
        /// <summary>
        /// Case-insensitive equality for paths and names; two nulls are equal.
        /// </summary>
        public static bool EQ(this string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same comparison as EQ, used for annotation subjects.
        /// </summary>
        public static bool IsEqual(this string a, string b)
        {
            return a.EQ(b);
        }

        /// <summary>
        /// The text before the first separator, e.g. "A101 - Ground Floor" gives "A101". Without
        /// a separator the whole text is returned.
        /// </summary>
        public static string GetBefore(this string text, string separator)
        {
            int i = text.IndexOf(separator, StringComparison.Ordinal);
            return i < 0 ? text : text.Substring(0, i);
        }

        /// <summary>
        /// The text after the first separator, e.g. "A101 - Ground Floor" gives "Ground Floor".
        /// Without a separator the result is empty.
        /// </summary>
        public static string GetAfter(this string text, string separator)
        {
            int i = text.IndexOf(separator, StringComparison.Ordinal);
            return i < 0 ? string.Empty : text.Substring(i + separator.Length);
        }

        /// <summary>
        /// Reads a PDF date ("D:YYYYMMDDHHmmSSOHH'mm'", every part after the year optional) or
        /// any text DateTime can parse. Dates with a time zone are returned in local time. Null or
        /// empty text gives DateTime.MinValue; other unreadable text throws FormatException.
        /// </summary>
        public static DateTime ToDate(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return DateTime.MinValue;

            var m = Regex.Match(text.Trim(), @"^(?:D:)?(\d{4})(\d{2})?(\d{2})?(\d{2})?(\d{2})?(\d{2})?(?:(Z)(?:00'?(?:00'?)?)?|([+-])(\d{2})'?(\d{2})?'?)?$");
            if (!m.Success)
                return DateTime.Parse(text, CultureInfo.InvariantCulture);

            Func<int, int, int> part = (g, def) => m.Groups[g].Success ? int.Parse(m.Groups[g].Value) : def;
            var date = new DateTime(part(1, 1), part(2, 1), part(3, 1), part(4, 0), part(5, 0), part(6, 0));
            if (m.Groups[7].Success)
                return DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
            if (!m.Groups[8].Success)
                return date;

            var offset = new TimeSpan(part(9, 0), part(10, 0), 0);
            return new DateTimeOffset(date, m.Groups[8].Value == "-" ? offset.Negate() : offset).LocalDateTime;
        }

        /// <summary>
        /// Keeps the first number in the text and drops its units, e.g. "200 mm" gives "200".
        /// Text without a number gives an empty string.
        /// </summary>
        public static string StripUnits(this string text)
        {
            if (text == null)
                return null;
            return Regex.Match(text, @"[-+]?\d*[.,]?\d+").Value;
        }

        /// <summary>
        /// Reads a number with a point or comma as decimal separator; unreadable text gives 0.
        /// </summary>
        public static double ToDouble(this string text)
        {
            double.TryParse(text?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value);
            return value;
        }
    }
}
