/*
 * Holds data for the settings screen and forwards Initialize, Show and Hide to a Controller, which
 * has to be assigned first. SessionUpload turns a session file path into a display name plus a
 * local date and time. SettingsConfiguration carries serializable feature flags that default to
 * off.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Lorsavo.MagicLens.MLC.Settings {
    public class SettingsScreen {

        public string sessionJson; // the path to the session file that is created

        public SessionUpload[] sessionUpload;
        public SessionUpload[] syncedSessions;

        #region constructed in the Application
        public SettingsScreenController Controller { get; set; }
		#endregion

        public SettingsScreen () {
        }

        public void Initialize (MagicLensApp magicLensApp) {
            Controller.Initialize (this, magicLensApp);
        }

        public void Show () {
            Controller.Show ();
        }

        public void Hide () {
            Controller.Hide ();
        }
    }

    [Serializable]
    public class SessionUpload {

        public string name;
        public string date;
        public string time;
        public string path;
        public int progress;

        /// <summary>
        /// Splits the last path segment into runs of letters, digits and spaces. For
        /// "dir/session_YYYY-MM-DD_hh-mm-ss.mls" the runs are the word, six numbers and "mls". The
        /// first run becomes the upper-case name, and the next six become the UTC date and time.
        /// Fewer than seven runs makes the indexing throw, and a part that fails to parse becomes
        /// 0, which DateTime rejects as a month or day.
        /// </summary>
        public SessionUpload (string name, string path, int progress) {
            this.path = path;
            this.progress = progress;

            string regex = @"([a-z A-Z 0-9])+";
            Regex rg = new Regex (regex);
            MatchCollection matches = rg.Matches (name.Substring (name.LastIndexOf ('/') + 1));

            this.name = matches [0].Value.ToUpper ();
            ExtractDateTime (
                ParseIntOrDefault (matches [1].Value), 
                ParseIntOrDefault (matches [2].Value), 
                ParseIntOrDefault (matches [3].Value), 
                ParseIntOrDefault (matches [4].Value), 
                ParseIntOrDefault (matches[5].Value), 
                ParseIntOrDefault(matches[6].Value), 
                out this.date,
                out this.time
            );
        }

        private void ExtractDateTime (int year, int month, int day, int hour, int min, int sec, out string date, out string time) {

            // The parts are taken as UTC, then converted to the device's local time and formatted
            // with de-AT short date and time patterns.
            DateTime dateTime = new DateTime (year, month, day, hour, min, sec, DateTimeKind.Utc); // UTC time

            var dateTimeLocal = dateTime.ToLocalTime ();
            CultureInfo dateformat = CultureInfo.GetCultureInfo ("de-AT");

            date = dateTimeLocal.ToString (dateformat.DateTimeFormat.ShortDatePattern);
            time = dateTimeLocal.ToString (dateformat.DateTimeFormat.ShortTimePattern);
        }

        /// <summary>
        /// Returns def when n does not parse as an int.
        /// </summary>
        private int ParseIntOrDefault (string n, int def = 0) {

            int i = 0;

            if (int.TryParse (n, out i)) {
                return i;
            }

            return def;
        }

        public override string ToString () {
            return string.Format ("{0} : {1} : {2}", name, path, progress);
        }
    }

    [Serializable]
	public class SettingsConfiguration
	{
		public bool enableSessionSyncing = false;
        public string appversion = string.Empty;
		public bool enableProfile = false;

        public SettingsConfiguration ()
		{

		}
	}
}
