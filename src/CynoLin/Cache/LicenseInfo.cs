/*
 * Describes the application's license and identity fields and can write itself as XML to info.lcs;
 * LoadLicense builds a fresh default instance rather than reading that file.
 */
using System;
using CynoLin.Helpers;
using XmlSerialization = System.Xml.Serialization;

namespace CynoLin.Cache
{
    [XmlSerialization.XmlRoot()]
    public class LicenseInfo : XData
    {
        public string UserName { get; set; }
        public string UserEmail { get; set; }
        public string Phone { get; set; }
        public string StreamApiEndPoint { get; set; }
        public string StreamApiKey { get; set; }
        public bool Enabled { get; set; }
        public bool Activated { get; set; }
        public bool Premium { get; set; }
        public DateTime LicenseExpiration { get; set; }
        /// <summary>
        /// Only BrokerName and AppName become XML attributes; the other public properties serialize
        /// as child elements.
        /// </summary>
        [XmlSerialization.XmlAttribute()]
        public string BrokerName { get; set; }
        [XmlSerialization.XmlAttribute()]
        public string AppName { get; set; }
        public string AppId { get; set; }
        public string HardwareID { get; set; }

        public static LicenseInfo LoadLicense()
        {
            // Contact fields start as empty strings, while Enabled, Activated, Premium and
            // LicenseExpiration keep their type defaults (false and DateTime.MinValue).
            var li = new LicenseInfo
            {
                UserName = string.Empty,
                UserEmail = string.Empty,
                AppName = "CynoLin",
                BrokerName = "gfdl",
                Phone = string.Empty
            }; 
            // Identifiers are filled from SysInfo last, so every instance built here carries them
            // before Save is called.
            li.InitAppId();
            return li;
        }

        public void Save()
        {
            var xml = this.XmlSerialize<LicenseInfo>();
            FileHelper.SaveFile("info.lcs", xml, null);
        }

        private void InitAppId()
        {
            AppId = SysInfo.GetBackCompatibleAppID();
            HardwareID = SysInfo.GetApplicationID();
        }
    }
}
