/*
 * Orders DateTime values but treats any two that are closer than the tolerance as equal. With the
 * default 1000 ms, values 0.5 s apart compare as 0, while values 1 s or 2 s apart are ordered
 * normally.
 */
namespace Briraria.Platform.Testing
{
    public class DateTimeComparer : IComparer<DateTime>
    {
        private readonly double _tolerance;

        public DateTimeComparer(double millisecondsTolerance = 1000)
        {
            _tolerance = millisecondsTolerance;
        }

        public int Compare(DateTime x, DateTime y)
        {
            var difference = x - y;

            return Math.Abs(difference.TotalMilliseconds) < _tolerance
                ? 0 // Equal within tolerance
                : x.CompareTo(y); // Fall back to normal comparison
        }
    }
}
