/*
 * Base for every stored record: an ID, two text timestamps and a slot for XML elements that match
 * no property, which DBCollection saves as extra columns. GetPropsForType splits a type's public
 * properties into DBObject-valued ones and the rest, and keeps each split per type in static
 * dictionaries. Equality compares IDs only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

using Newtonsoft.Json;

namespace GalreBex
{
	public abstract class DBObject : INotifyPropertyChanged
	{
		/// <summary>
		/// Filled on first use by GetPropsForType, one entry per type in each map.
		/// </summary>
		static Dictionary<Type, IEnumerable<PropertyInfo>> referenceMemberMap = new Dictionary<Type, IEnumerable<PropertyInfo>>();
		static Dictionary<Type, IEnumerable<PropertyInfo>> primitiveMemberMap = new Dictionary<Type, IEnumerable<PropertyInfo>>();

		public abstract long ID { get; }
		public abstract IEnumerable<DBObject> GetChildren();

		public event PropertyChangedEventHandler PropertyChanged;

		public static IEnumerable<PropertyInfo> GetPropsForType(Type t, bool getRefTypes)
		{
			var map = getRefTypes ? referenceMemberMap : primitiveMemberMap;

			if (!map.TryGetValue(t, out var properties))
			{
				if (getRefTypes)
					// return properties that are DBObjects
					properties = t.GetProperties().Where(x => x.PropertyType.IsSubclassOf(typeof(DBObject)) || typeof(IEnumerable<DBObject>).IsAssignableFrom(x.PropertyType));
				else
					// return all other properties
					properties = t.GetProperties().Where(x => !x.PropertyType.IsSubclassOf(typeof(DBObject)));

				map.Add(t, properties);
			}

			return properties;
		}

		[JsonIgnore]
		[XmlAnyElement]
		public XmlElement[] UnknownElements { get; set; }

		[DBColumnSchema]
		[JsonProperty("dateTimeCreated")]
		[XmlElement("dateTimeCreated")]
		public virtual string dateTimeCreated { get; set; }

		[DBColumnSchema]
		[JsonProperty("dateTimeModified")]
		[XmlElement("dateTimeModified")]
		public virtual string dateTimeModified { get; set; }

		/// <summary>
		/// A record with ID 0 downloads nothing. Otherwise all downloadable children start at once
		/// and the returned task ends when every one has finished; an error while gathering them is
		/// logged and a completed task returned.
		/// </summary>
		public virtual Task DownloadResources(bool realTime = false)
		{
			if (ID != 0)
			{
				try
				{
					var childDownloadables = GetDownloadables();
					if (childDownloadables.Any())
						return Task.WhenAll(childDownloadables.Select(o => o.DownloadResources(realTime)));
				}
				catch (Exception ex)
				{
					Logger.Information(ex);
				}
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Only children from GetChildren that implement IDownloadable are included.
		/// </summary>
		public virtual IEnumerable<IDownloadable> GetDownloadables()
		{
			GetPropsForType(GetType(), true);
			return GetChildren().OfType<IDownloadable>().Where(o => o != null);
		}

		public static PropertyInfo GetPropertyInfo<TSource>(string propertyName)
		{
			// First throws InvalidOperationException when the type has no readable property of
			// that name.
			return GetPropsForType(typeof(TSource), false).First(p => p.Name == propertyName && p.CanRead);
		}

		/// <summary>
		/// DBCollection.MergeUpdate calls this on the cached copy, which then takes the incoming
		/// timestamps and unknown elements; subclasses extend it for their own fields.
		/// </summary>
		public virtual void MergeUpdate(DBObject newObject)
		{
			dateTimeModified = newObject.dateTimeModified;
			dateTimeCreated = newObject.dateTimeCreated;
			UnknownElements = newObject.UnknownElements;
		}

		public override string ToString()
		{
			var props = GetPropsForType(GetType(), false);
			return "DBObject: { " + string.Join(", ", props.Select(p => p.Name + ": " + p.GetValue(this)?.ToString())) + " }";
		}

		/// <summary>
		/// Any two DBObjects with the same ID are equal, even when their types differ.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj != null && obj is DBObject o)
				return o.ID == ID;

			return false;
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
