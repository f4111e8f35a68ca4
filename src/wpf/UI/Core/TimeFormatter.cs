/*
 * Formats milliseconds as whole minutes and two-digit seconds, so 125000 gives 2:05; minutes never
 * wrap into hours.
 */
using System;

namespace ObvoTia.wpf.UI.Core
{
    public static class TimeFormatter
    {
        /// <summary>
        /// Milliseconds as m:ss.
        /// </summary>
        public static string Format(long milliseconds)
        {
            TimeSpan time = TimeSpan.FromMilliseconds(milliseconds);
            return (int) time.TotalMinutes + ":" + time.Seconds.ToString("00");
        }
    }
}
