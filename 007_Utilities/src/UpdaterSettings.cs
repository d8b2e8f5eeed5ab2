/*
 * Persists updater options in Settings.xml under the updater directory. The constructor either
 * writes defaults when the file is absent or reads each element back through XmlUtils, and
 * SaveSettings writes the string that Serialize builds. StartupTime is stored as a twelve-hour
 * WakeupTime element, so only its hour and minute survive a round trip.
 */
using System;
using System.IO;
using System.Xml;

namespace Utilities {
    public class UpdaterSettings {
        public bool AutoUpdate { get; set; }

        public bool DisableNotifications { get; set; }
        public DateTime StartupTime { get; set; }

        public string LocationId { get; set; }

        /// <summary>
        /// A missing file gets defaults and is saved at once, leaving LocationId null. The read
        /// path uses different per-element defaults, so a file that lacks AutoUpdate loads as true.
        /// </summary>
        public UpdaterSettings() {
            if ( !File.Exists( Strings.UpdaterDirectory + "Settings.xml" ) ) {
                AutoUpdate = false;
                DisableNotifications = false;
                StartupTime = new DateTime( DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 30, 00 );
                SaveSettings();
            } else {
                // A null XmlResolver keeps the parser from fetching external resources that the
                // file references.
                var doc = new XmlDocument { XmlResolver = null };
                string xml = File.ReadAllText( Strings.UpdaterDirectory + "Settings.xml" );
                doc.LoadXml( xml );
                XmlElement root = doc.DocumentElement;

                AutoUpdate = XmlUtils.GetElementBoolean( root, "AutoUpdate", true );
                DisableNotifications = XmlUtils.GetElementBoolean( root, "DisableNotifications", false );
                // A time-only value such as "11:30 PM" parses to that time on the current date.
                StartupTime = XmlUtils.GetElementTime( root, "WakeupTime", "11:30 PM" );
                LocationId = XmlUtils.GetElementValue(root, "LocationId");
            }
        }

        public string Serialize() {
            try {
                var doc = new XmlDocument();
                // The reader takes DocumentElement without checking its name, so the root's name
                // does not affect loading.
                XmlElement root = doc.CreateElement( "Settings.xml" );

                doc.AppendChild( doc.CreateXmlDeclaration( "1.0", null, null ) );
                doc.AppendChild( root );

                AddElement( doc, root, "AutoUpdate", AutoUpdate.ToString() );

                // Under a culture with AM/PM designators, 23:30 becomes "11:30 PM", the same form
                // as the reader's default.
                string time = StartupTime.ToString("hh:mm tt");
                AddElement( doc, root, "WakeupTime", time );

                AddElement( doc, root, "DisableNotifications", DisableNotifications.ToString() );

                AddElement(doc, root, "LocationId", LocationId);

                return doc.OuterXml;
            } catch ( Exception ) {
                return null;
            }
        }

        private static void AddElement( XmlDocument doc, XmlElement root, string name, string value ) {
            XmlElement newElement = doc.CreateElement( name );
            newElement.InnerText = value;
            root.AppendChild( newElement );
        }

        public void SaveSettings() {
            try {
                Log.WriteLog( "--- Saving Settings ---" );
                string xml = Serialize();
                Log.WriteLog( "--- Settings: " + xml + " ---" );
                File.WriteAllText( Strings.UpdaterDirectory + "Settings.xml", xml );
                Log.WriteLog( "--- Settings Saved ---" );
            } catch ( Exception ex ) {
                // Errors are logged and swallowed, so callers cannot tell whether the write
                // happened.
                Log.Instance.WriteLog( ex, Verbosity.Error );
            }
        }
    }
}
