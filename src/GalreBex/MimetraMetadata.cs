/*
 * Builds one JSON string that describes the device, the signed-in subscriber, an optional tile,
 * the server base URLs and the app. ToJson writes nested objects through one static
 * JsonTextWriter. That writer feeds a StringWriter over a shared StringBuilder, and the static
 * constructor creates all three once. Because every call shares them, all writing happens under
 * WriterLock, and the builder is cleared afterwards so the next call starts from empty text.
 */
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace GalreBex
{
    public static class MimetraMetadata
    {
        /// <summary>
        /// Guards Builder, StrWriter and Writer. Without it, two concurrent ToJson calls would
        /// interleave their tokens in the same buffer.
        /// </summary>
        private static readonly object WriterLock;

        private static readonly StringBuilder Builder;
        private static readonly StringWriter StrWriter;
        /// <summary>
        /// Writes through StrWriter into Builder, so Builder.ToString() reads back whatever JSON
        /// has been written so far.
        /// </summary>
        private static readonly JsonWriter Writer;

        static MimetraMetadata()
        {
            WriterLock = new object();
            Builder = new StringBuilder();
            StrWriter = new StringWriter(Builder);
            Writer = new JsonTextWriter(StrWriter);
        }

        /// <summary>
        /// Serialize a metadata "object" based on given tile data
        /// </summary>
        public static string ToJson(Tile tile)
        {
            // The lock covers the whole object, the read-back and the reset in finally, so one
            // caller's text is never cleared or appended to by another caller.
            lock (WriterLock)
            {
                try
                {
                    // Top-level shape is
                    // {"deviceData":{...},"userData":{...},"tileData":{...},"serverData":{...},"appData":{...}},
                    // with the sections always written in this fixed order.
                    Writer.WriteStartObject();

                    // Device data
                    Writer.WritePropertyName("deviceData");
                    Writer.WriteStartObject();
                    Writer.WritePropertyName("deviceType");
                    Writer.WriteValue(Device.MetaData.FormFactor);
                    Writer.WritePropertyName("deviceModel");
                    Writer.WriteValue(Device.MetaData.Model);
                    Writer.WritePropertyName("osVersion");
                    Writer.WriteValue(Device.MetaData.OSVersion);
                    Writer.WritePropertyName("deviceUUID");
                    Writer.WriteValue(Device.MetaData.UUID);
                    Writer.WritePropertyName("platform");
                    Writer.WriteValue(Device.MetaData.Platform);
                    Writer.WritePropertyName("appVersion");
                    Writer.WriteValue(Device.MetaData.AppVersion);
                    Writer.WritePropertyName("appID");
                    Writer.WriteValue(Device.MetaData.AppID);
                    Writer.WritePropertyName("appsFlyerUID");
                    Writer.WriteValue(Device.MetaData.AppsFlyerUID);
                    Writer.WritePropertyName("oneSignalUID");
                    Writer.WriteValue(Device.MetaData.OneSignalUID);
                    Writer.WritePropertyName("lastUpdated");
                    Writer.WriteValue(Device.MetaData.DateTimeUpdated);
                    Writer.WriteEndObject();

                    // User data
                    Writer.WritePropertyName("userData");
                    Writer.WriteStartObject();
                    Writer.WritePropertyName("username");
                    Writer.WriteValue(Authentication.Subscriber.Username);
                    Writer.WritePropertyName("userId");
                    Writer.WriteValue(Authentication.Subscriber.Uuid);
                    Writer.WritePropertyName("authToken");
                    Writer.WriteValue(Authentication.Subscriber.AuthToken);
                    Writer.WriteEndObject();   // end "userData"

                    // Tile data
                    Writer.WritePropertyName("tileData");
                    Writer.WriteStartObject();
                    // A null tile still writes the section, just empty, giving "tileData":{} so
                    // readers always find the key.
                    if (tile != null)
                    {
                        Writer.WritePropertyName("title");
                        Writer.WriteValue(tile.title);
                        Writer.WritePropertyName("name");
                        Writer.WriteValue(tile.name);
                        Writer.WritePropertyName("abstractText");
                        Writer.WriteValue(tile.abstractText);
                        Writer.WritePropertyName("tileUUID");
                        Writer.WriteValue(tile.uuid);
                        Writer.WritePropertyName("contentUUID");
                        // The null-conditional chain writes a JSON null instead of throwing when
                        // the tile has no linked content or that content has no blob resource.
                        Writer.WriteValue(tile.LinkedContent?.uuid);
                        Writer.WritePropertyName("resourceUUID");
                        Writer.WriteValue(tile.LinkedContent?.BlobResource?.resourceUUID);
                    }
                    Writer.WriteEndObject();    // end "tileData"

                    // Server Data
                    Writer.WritePropertyName("serverData");
                    Writer.WriteStartObject();
                    Writer.WritePropertyName("entitlementUrl");
                    Writer.WriteValue(AppSettings.ENTITLEMENT_BASE_URL);
                    Writer.WritePropertyName("contentUrl");
                    Writer.WriteValue(AppSettings.CONTENT_API_BASE_URL);
                    Writer.WriteEndObject();    // end "serverData"

                    // App Data
                    Writer.WritePropertyName("appData");
                    Writer.WriteStartObject();
                    Writer.WritePropertyName("displayName");
                    Writer.WriteValue(AppSettings.AppName);
                    Writer.WritePropertyName("bundleId");
                    Writer.WriteValue(AppSettings.AppID);
                    Writer.WritePropertyName("uriScheme");
                    Writer.WriteValue("mimetra-app-guide");
                    Writer.WritePropertyName("version");
                    Writer.WriteValue(AppSettings.AppVersion);
                    Writer.WritePropertyName("mimetraVersion");
                    Writer.WriteValue(AppSettings.MimetraVersion);
                    Writer.WriteEndObject();    // end "appData"

                    Writer.WriteEndObject();    // end wrapper object "{}"
                    // The text is captured here, before finally runs, because finally empties the
                    // builder.
                    return Builder.ToString();
                }
                finally
                {
                    Writer.Flush();
                    // Clearing the builder resets the buffer while the writer itself is reused, so
                    // each call writes its object into an empty builder.
                    Builder.Clear();
                }
            }
        }
    }
}
