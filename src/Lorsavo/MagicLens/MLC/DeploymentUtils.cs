/*
 * Compares two version strings numerically, field by field, for the deployment checks. Only the
 * first run of digits and dots in each string is used. Missing trailing fields count as zero, and
 * any unparsable field makes the result false.
 */
using Lorsavo.MagicLens.Core.Logger;
using System;
using System.Text.RegularExpressions;

namespace Lorsavo.MagicLens.MLC
{
    public static class DeploymentUtils
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        // Compares version strings of the form major.minor[.patch...], i.e 1.0 vs 1.0.0
        // returns true if the current version is the same as or later than the compared version
        public static bool IsVersionLater(this string current, string compare)
        {
            // Takes the first match of up to 11 dot-separated numbers, so "v1.2.3-beta" yields
            // "1.2.3"; a string without digits yields an empty value, which fails parsing below.
            Match MatchCurrent = Regex.Match(current, @"\d+(?:\.\d+){0,10}");
            Match MatchCompare = Regex.Match(compare, @"\d+(?:\.\d+){0,10}");

            string identifier = string.Format("Compare Versions {0} with {1}: Is ({2} > {3}):", current, compare, MatchCurrent.Value, MatchCompare.Value);

            string[] tokensVersionCurrent = MatchCurrent.Value.Split('.');
            string[] tokensVersionCompare = MatchCompare.Value.Split('.');

            // The shorter version is padded with zeros: "1.0" against "1.0.0" becomes [1,0,0]
            // against [1,0,0], which are equal and return true.
            int length = Math.Max(tokensVersionCurrent.Length, tokensVersionCompare.Length);
            int[] versionCurrent = new int[length];
            int[] versionCompare = new int[length];
            Array.Clear(versionCurrent, 0, length);
            Array.Clear(versionCompare, 0, length);

            for (int i = 0; i < tokensVersionCurrent.Length; i++)
            {
                // Fails for an empty token or a value beyond int range, e.g. "99999999999", and
                // the comparison then returns false.
                if (!Int32.TryParse(tokensVersionCurrent[i], out versionCurrent[i]))
                {
                    Log.Error(identifier + " Version number not valid " + current);
                    return false;
                }
            }
            for (int i = 0; i < tokensVersionCompare.Length; i++)
            {
                if (!Int32.TryParse(tokensVersionCompare[i], out versionCompare[i]))
                {
                    Log.Error(identifier + " Version number not valid " + compare);
                    return false;
                }
            }

            // The first differing field decides: "1.10" against "1.9" gives 10 > 9 at index 1, so
            // true, unlike a plain string comparison.
            for (int i = 0; i < length; i++)
            {
                if (versionCurrent[i] < versionCompare[i])
                {
                    //Current version is older
                    Log.Info(identifier + " False");
                    return false;
                }
                else if (versionCurrent[i] > versionCompare[i])
                {
                    //Current version is later
                    Log.Info(identifier + " True");
                    return true;
                }
            }
            //If all fields are identical, the current version counts as later.
            Log.Info(identifier + " True");
            return true;
        }
    }
}
