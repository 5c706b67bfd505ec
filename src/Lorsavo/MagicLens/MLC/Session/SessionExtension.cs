/*
 * Converts between UTC DateTime values and Unix-epoch milliseconds; SessionManager uses the
 * reverse direction to turn a timestamp into a date for session ids.
 */
using System;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using Lorsavo.MagicLens.Core.Utils;
using Lorsavo.MagicLens.MLC.Annotation;

namespace Lorsavo.MagicLens.MLC.Session
{
    public static class SessionExtension
    {
        static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
 
        public static long ConvertUTCDateToUnixMilliseconds(this DateTime date)
        {
            // Subtraction ignores DateTimeKind, so a local time is measured as if it were UTC. The
            // double result is rounded to a long, e.g. 1.5 seconds after the epoch gives 1500.
            return Convert.ToInt64((date - epoch).TotalMilliseconds);
        }
 
        public static DateTime ConvertUnixMillisecondsToDate(this long unixTime)
        {
            return epoch.AddMilliseconds(unixTime);
        }
    }
}
