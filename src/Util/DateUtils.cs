/*
 * Converts dates to and from ISO 8601 text and Unix-epoch millisecond strings, and counts whole
 * days between dates.
 */
using System;

namespace DraneVo.Util
{
    class DateUtils
    {
        public static DateTime NULL_DATE = new DateTime();

        public static DateTime ISO8601StringToDate(string iso)
        {
            return DateTime.Parse( iso);
        }

        public static string DateToISO8601String(DateTime date)
        {
            return date.ToString( "O");
        }

        public static int DaysRemaining(DateTime targetDate)
        {
            int days = DaysUntil(DateTime.Today, targetDate);
            // A target date already past is clamped to 0 rather than reported as negative.
            return Math.Max( 0, days);
        }

        public static int DaysUntil(DateTime testDate, DateTime futureDate)
        {
            // TimeSpan.Days truncates partial days, so a 36-hour gap gives 1.
            return (futureDate - testDate).Days;
        }

        public static DateTime MillisecondsSinceEpochStringToDate(string msSinceEpoch)
        {
            DateTime epochStart = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epochStart.AddMilliseconds( Int64.Parse( msSinceEpoch));
        }
    }
}
