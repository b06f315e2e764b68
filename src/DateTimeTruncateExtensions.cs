/*
 * Rounds a DateTime down to a whole multiple of a span by removing the remainder ticks, and keeps
 * its Kind. For example, 10:17:42 truncated to one minute gives 10:17:00.
 */
using System;

namespace Briraria.Platform.Testing
{
    public static class DateTimeTruncateExtensions
    {
        public static DateTime Truncate(this DateTime dateTime, TimeSpan timeSpan)
        {
            if (timeSpan == TimeSpan.Zero)
            {
                return dateTime;
            }

            if (dateTime == DateTime.MinValue || dateTime == DateTime.MaxValue)
            {
                return dateTime;
            }

            return dateTime.AddTicks(-(dateTime.Ticks % timeSpan.Ticks));
        }
    }
}
