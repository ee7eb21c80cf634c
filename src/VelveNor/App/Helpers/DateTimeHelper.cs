/*
 * Formats a time as a 24-hour clock with milliseconds, such as 14:05:09.123.
 */
using System.Globalization;

namespace VelveNor.App.Helpers;

public static class DateTimeHelper
{
    public static string FormatTimestamp(DateTime time) => time.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
}
