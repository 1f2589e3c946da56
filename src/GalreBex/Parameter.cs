/*
 * Names the keys under which login tokens, sync times, the last known version and similar state
 * are stored through Parameters. Each property returns a fixed upper-case string, so callers write
 * Parameter.AuthToken instead of the key text.
 */
using GalreBex;

namespace GalreBex
{
	public struct Parameter
	{
		public static string Username { get { return "USERNAME"; } }
		public static string SubscriberID { get { return "SUBSCRIBERID"; } }
		public static string AuthToken { get { return "AUTHTOKEN"; } }
		public static string FacebookAuthToken { get { return "FACEBOOKAUTHTOKEN"; } }
		public static string GoogleAuthToken { get { return "GOOGLEAUTHTOKEN"; } }
		/// <summary>
		/// The stored key text differs from the property name, so look this value up through the
		/// property.
		/// </summary>
		public static string LastAuthRenewal { get { return "LASTRENEWEDDATE"; } }
		public static string LastReceipt { get { return "LASTRECEIPT"; } }
		public static string CustomUserData { get { return "CUSTOMUSERDATA"; } }
		public static string DateTimeModelUpdated { get { return "DATETIMEUPDATED"; } }
		public static string DateTimeAccountSynced { get { return "DATETIMEACCOUNTSYNCED"; } }
		public static string LastKnownVersion { get { return "LASTKNOWNVERSION"; } }
		public static string AuthenticationProvider { get { return "AUTHENTICATIONPROVIDER"; } }
		public static string NextReviewRequestAllowed { get { return "NEXTREVIEWREQUESTALLOWED"; } }
	}
}
