using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;
using OneSignalSDK.Xamarin.Core;

namespace GalreBex
{
    [XmlRoot("event")]
	public class InHouseAnalyticsEvent
	{
		[XmlElement("tileID")]
		public long? tileID;		// Optional.

		[XmlIgnore]
		public Tile tile { get; set; }          // Optional.
		[XmlIgnore]
		public string tileUuid { get { return tile?.uuid ?? ""; } }
		[XmlIgnore]
		public string notificationID { get; set; } = "";          // Optional, the ID of the push notification that led to this event
		[XmlIgnore]
		public string searchTerm { get; set; } = "";              // Optional, when the event is a search we can use this parameter to record the searchString

		[XmlElement("eventType")]
		public EventCategory eventType;	// Required,  this will help you categorize your event
		[XmlElement("eventTimestamp")]
		public string eventTimestamp;  // Required, this tells us when the event was fired
		[XmlElement("eventName")]
		public string eventName;        // Optional
		[XmlElement("customData")]
		public string customData;       

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor. Events built this way get no
		/// timestamp or type from this class.
		/// </summary>
		public InHouseAnalyticsEvent() { }

		public InHouseAnalyticsEvent(EventCategory eventType, string searchTerm) : this(eventType)
		{
			this.searchTerm = searchTerm;
		}

		public InHouseAnalyticsEvent(EventCategory eventType, Notification notification) : this(eventType)
		{
			// A null or empty ID is recorded as "Unknown ID" so the event is still sent. The
			// notification itself must not be null, or this throws.
			if (string.IsNullOrEmpty(notification.notificationId))
			{
				Logger.Error("Notification opened with unknown ID.");
				notificationID = "Unknown ID";
				return;
			}
				
			notificationID = notification.notificationId;
		}

		public InHouseAnalyticsEvent(EventCategory eventType, Tile tile) : this(eventType)
        {
			this.tile = tile;
			this.tileID = tile?.tileID;
        }

		public InHouseAnalyticsEvent(EventCategory eventType, string eventName, Dictionary<string, object> parameters) : this(eventType)
		{
			this.eventName = eventName;
			// With no parameters, customData stays null rather than holding serialized JSON.
			if (parameters != null)
				this.customData = JsonConvert.SerializeObject(parameters);
		}

		/// <summary>
		/// Every other typed constructor chains here, so the timestamp marks construction time.
		/// </summary>
		public InHouseAnalyticsEvent(EventCategory eventType)
        {
			this.eventTimestamp = DateUtil.ServerNowString;	// Required, this tells us when the event was fired
			this.eventType = eventType;
        }

	}
}
