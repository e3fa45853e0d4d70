/*
 * Persists miscellaneous plugin options as localsettings.xml in a Misc folder under the roaming
 * application-data folder.
 */
using System;
using CynoLin.Helpers;
using XmlSerialization = System.Xml.Serialization;

namespace CynoLin.Cache
{
    [XmlSerialization.XmlRoot()]
    public class LocalSettings : XData
    {
        private const string FILENAME = "localsettings.xml";
        private static readonly string FOLDER = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\nimbleStreamNTPlugin\\Misc\\";


        [XmlSerialization.XmlAttribute()]
        public bool FilterZeroVolumeTicks { get; set; }

        public LocalSettings()
        {

        }

        public void Save()
        {
            var xml = this.XmlSerialize<LocalSettings>();
            FileHelper.SaveFile(FILENAME, xml, FOLDER);
        }

        public static LocalSettings Load()
        {
            var xml = FileHelper.LoadFile(FILENAME, FOLDER);
            // When deserialization gives null, a new instance is returned, so
            // FilterZeroVolumeTicks defaults to false and callers never get null.
            return XmlDeSerialize<LocalSettings>(xml) ?? new LocalSettings();
        }
    }
}
