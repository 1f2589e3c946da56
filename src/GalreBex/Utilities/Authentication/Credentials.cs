/*
 * One stored record holding the signed-in account's names, ids, tokens and provider, written both
 * as a database row and as the XML posted to the sign-in server. Password and Device appear only
 * in the XML, and Authenticated is computed from the token rather than stored.
 */
using System.Xml.Serialization;
using Xamarin.Forms;
using System;
using Serilog;

namespace GalreBex.Utilities.Authentication
{
    [DBTableSchema("credentials"), XmlRoot("credentials")]
    public class Credentials : DBSingleRecordTable<Credentials>
    {
		private string _username = "";

		[XmlElement("username"), DBColumnSchema]
		public string Username { get => _username; set => _username = value; }

		[XmlElement("uuid"), DBColumnSchema]
		public string Uuid { get; set; } = "";

		[XmlElement("authenticationMethod"), DBColumnSchema]
		public AuthenticationProvider AuthenticationType { get; set; }

		[XmlElement("authToken"), DBColumnSchema]
        public string AuthToken { get; set; }

        [XmlElement("firstname"), DBColumnSchema]
        public string Firstname { get; set; }

        [XmlElement("lastname"), DBColumnSchema]
        public string Lastname { get; set; }
        [XmlElement("serviceAuthToken"), DBColumnSchema]
        public string ServiceAuthToken { get; set; }

        [XmlElement("email"), DBColumnSchema]
        public string Email { get; set; }

        [XmlElement("password")]
        public string Password { get; set; }

        [XmlElement("device")]
        public DeviceMetaData Device
        {
            get
            {
                return GalreBex.Device.MetaData;
            }
            set
            {
                System.Console.Write(value);
            }
        }

        /// <summary>
        /// True for any non-empty AuthToken; a null or empty token counts as signed out.
        /// </summary>
        [XmlIgnore]
        public bool Authenticated
        {
            get
            {
                return !string.IsNullOrEmpty(AuthToken);
            }
        }

        /// <summary>
        /// Empties the identity, token and password fields, which makes Authenticated false, then
        /// saves; names, email and provider keep their values.
        /// </summary>
        public void Clear()
        {
			Username = "";
			this.Uuid = "";
			AuthToken = "";
			ServiceAuthToken = "";
			Password = "";
			this.Save();
		}
    }
}
