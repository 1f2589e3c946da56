using System.Xml.Serialization;

namespace GalreBex
{
    /// <summary>
    /// The device and app identity sent as &lt;device&gt; in the credentials XML. The values are read
    /// from the device each time, so values in a server reply are ignored.
    /// </summary>
    public class DeviceMetaData
    {
        [XmlElement("formFactor")]
        public string FormFactor { get => Device.Idiom.ToString(); set { } }

        [XmlElement("model")]
        public string Model { get => Xamarin.Essentials.DeviceInfo.Model; set { } }

        [XmlElement("osVersion")]
        public string OSVersion { get => Xamarin.Essentials.DeviceInfo.VersionString; set { } }

        [XmlElement("uuid")]
        public string UUID { get => UuidService.DeviceID; set { } }

        [XmlElement("platform")]
        public string Platform { get => Device.RuntimePlatform; set { } }

        [XmlElement("appVersion")]
        public string AppVersion { get => AppSettings.AppVersion; set { } }

        [XmlElement("appID")]
        public string AppID { get => AppSettings.AppID; set { } }

        [XmlElement("appsFlyerUID")]
        public string AppsFlyerUID { get; set; } = "";

        /// <summary>
        /// Set by the push notification service once the device is registered.
        /// </summary>
        [XmlElement("oneSignalUID")]
        public string OneSignalUID { get; set; }

        [XmlElement("dateTimeUpdated")]
        public string DateTimeUpdated { get => DateUtil.ServerNowString; set { } }
    }
}
