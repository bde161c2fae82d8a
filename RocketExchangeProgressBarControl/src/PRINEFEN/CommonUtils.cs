/*
 * Formats raw byte counts, bit rates and durations as short display strings. Each helper is a pure
 * static function with no shared state.
 */
using Rocket.PRINEFEN.ELSANIA;
using RocketExchangeProgressBarControl.ProgressTypes;
using System;

namespace RocketExchangeProgressBarControl.PRINEFEN
{
    static class CommonUtils
    {
        /// <summary>
        /// Uses binary 1024 steps: 1536 gives "1.50 KB", 2147483648 gives "2.00 GB", and exactly
        /// 1073741824 gives "1024.00 MB" because GB needs gb above 1.
        /// </summary>
        public static string bytesToString(double bytes)
        {
            // bytes to kb
            double kb = bytes / 1024;

            // kb to mb
            double mb = kb / 1024;

            // mb to GB
            double gb = mb / 1024;

            if (gb > 1)
            {
                return string.Format("{0:0.00} GB", gb);
            }

            if (mb < 1)
            {
                return string.Format("{0:0.00} KB", kb);
            }

            return string.Format("{0:0.00} MB", mb);
        }

        /// <summary>
        /// Uses decimal 1000 steps, with kbit as the smallest unit: 2500000 gives 2500, which is
        /// not below 1000, so the result is "2.50 Mbit".
        /// </summary>
        public static string bitrateToString(double bytes)
        {
            // bytes to kb
            double bit = bytes / 1000;

            if (bit < 1000)
            {
                return string.Format("{0:0.00} kbit", bit);
            }

            // kb to mb
            double mbit = bit / 1000;

            if (mbit < 1000)
            {
                return string.Format("{0:0.00} Mbit", mbit);
            }

            // mb to Gbit
            double gbit = mbit / 1000;

            return string.Format("{0:0.00} Gbit", gbit);
        }

        /// <summary>
        /// Appends only the non-zero parts, each preceded by a space except days, so 3725 gives " 1
        /// h 2 m 5 sec" and zero gives an empty string.
        /// </summary>
        public static string secondsToString(double seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(seconds);
            string timeString = string.Empty;
            if (time.Days > 0)
            {
                timeString = time.ToString("%d") + " d";
            }
            if (time.Hours > 0)
            {
                timeString = timeString + " " + time.ToString("%h") + " h";
            }

            if (time.Minutes > 0)
            {
                timeString = timeString + " " + time.ToString("%m") + " m";
            }
            if (time.Seconds > 0)
            {
                timeString = timeString + " " + time.ToString("%s") + " sec";
            }

            // A leftover fraction with zero whole seconds shows as one second, so 0.5 gives " 1
            // sec" and 60.5 gives " 1 m 1 sec".
            if (time.Seconds == 0 && time.Milliseconds > 0)
            {
                timeString += " 1 sec";
            }
            return timeString;
        }
    }
}
