/*
 * Formats a date as a four-digit year, a hyphen and a two-digit month.
 */
using System;

namespace Teltario.Common
{
    public static class DateTimeExtension
    {
        public static string YearAndMonth(this DateTime date)
        {
            return date.ToString("yyyy-MM");
        }
    }
}
