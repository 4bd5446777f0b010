using System;

namespace ToodledoLib
{
    /// <summary>
    /// Converts between DateTime and the Unix timestamps (seconds since 1970-01-01 00:00:00 UTC) that Toodledo uses
    /// </summary>
    public class ToodleDoService
    {
        private static readonly DateTime _unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Converts a Unix timestamp to a UTC DateTime
        /// </summary>
        public static DateTime ConvertFromUnixTimestamp(double timestamp)
        {
            return _unixEpoch.AddSeconds(timestamp);
        }

        /// <summary>
        /// Converts a DateTime to a Unix timestamp
        /// </summary>
        public static double ConvertToUnixTimestamp(DateTime date)
        {
            return Math.Floor((date - _unixEpoch).TotalSeconds);
        }
    }
}
