/*
 * Wraps a JSON annotation record as a database object. The raw JSON is held as a parsed JObject,
 * and the deleted flag, text and quote are read from or written into that object rather than kept
 * as separate fields. The JToken constructor takes the ID and tile UUID from the JSON with
 * SuppressMutations set around the assignments, while the json setter re-parses and calls
 * PersistMutations. MergeUpdate copies another annotation's fields under the same suppression and
 * clears the cached tile, so the Tile property looks it up again by tileUUID.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Mono.Data.Sqlite;

namespace GalreBex
{
    [DBTableSchema("annotation")]
    [JsonObject("annotation")]
    [XmlRoot("annotation")]
    public class Annotation : MutableDBObject
    {
        [JsonIgnore]
        [XmlIgnore]
        static readonly Regex QuoteCleaner = new Regex(@"\s{2,}");

        private Tile _Tile;

        [DBColumnSchema(true)]
        [JsonProperty("annotationID")]
        [XmlElement("annotationID")]
        public long annotationID { get; set; }

        /// <summary>
        /// json, deleted, Text, Quote and CleanedQuote all use this object, so the json setter or
        /// the JToken constructor must set it before any of them is read; the parameterless
        /// constructor leaves it null.
        /// </summary>
        private JObject jsonObj { get;  set; }

        [DBColumnSchema]
        [JsonProperty("json")]
        [XmlElement("json")]
        public string json
        { 
            get
            {
                return jsonObj.ToString();
            }
            set 
            {
                // Parsing replaces the whole object, so a flag earlier written through deleted
                // survives only if the new text carries it; JObject.Parse throws on text that is
                // not a JSON object.
                jsonObj = JObject.Parse(value);
                PersistMutations();
            }
        }

        [JsonProperty("deleted")]
        [DBColumnSchema]
        [XmlElement("deleted")]
        public override bool deleted
        {
            // The flag comes from the JSON key "isDeleted", not from the base field; a missing key
            // reads as false.
            get => Convert.ToBoolean(jsonObj["isDeleted"]);
            set
            {
                // Both the base field and the JSON key are written, so the json text reports the
                // deletion too.
                base.deleted = value;

                jsonObj["isDeleted"] = value;
            }
        }

        [JsonIgnore]
        [XmlIgnore]
        public string Text => jsonObj["text"]?.Value<string>() ?? "";

        [JsonIgnore]
        [XmlIgnore]
        public string SearchableString => Text + "|" + Quote;


        [JsonIgnore]
        [XmlIgnore]
        public string Quote => jsonObj["quote"]?.Value<string>() ?? "";

        [JsonIgnore]
        [XmlIgnore]
        public string CleanedQuote => QuoteCleaner.Replace(jsonObj["quote"]?.Value<string>() ?? "", " ");

        [DBColumnSchema]
        [JsonProperty("tileUUID")]
        [XmlElement("tileUUID")]
        public string tileUUID { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public string KeyName
        {
            get
            {
                // An annotationID of 42 gives "annotator.offline/annotation.42".
                return "annotator.offline/annotation." + this.annotationID;
            }
        }

        [JsonIgnore]
        [XmlIgnore]
        public override long ID
        {
            get
            {
                return annotationID;
            }
        }

        [JsonIgnore]
        [XmlIgnore]
        public Tile Tile
        {
            get
            {
                // Looked up by tileUUID on first use and cached; MergeUpdate resets the cache to
                // null.
                if (this._Tile == null)
                {
                    this._Tile = App.model.Tiles.GetTileByUUID(tileUUID);
                }
                return this._Tile;
            }
        }

        public Annotation()
        {

        }

        public Annotation(JToken jsObj)
        {
            // jsObj must be a JObject with annotationID and tileUUID keys, otherwise the cast or
            // the lookups throw.
            SuppressMutations = true;
            synced = false;

            jsonObj = (JObject)jsObj;
            annotationID = jsObj["annotationID"].ToObject<long>();
            tileUUID = jsObj["tileUUID"].ToString();

            // Creation and modification times are stamped with the current server time, not read
            // from the JSON.
            this.dateTimeCreated = DateUtil.ServerNowString;
            this.dateTimeModified = this.dateTimeCreated;

            SuppressMutations = false;
        }

        public override void MergeUpdate(DBObject newObject)
        {
            if (newObject is Annotation mergable)
            {
                SuppressMutations = true;

                base.MergeUpdate(mergable);

                this.annotationID = mergable.annotationID;
                // json is copied before deleted, so the copied flag is written into the newly
                // parsed object rather than into one about to be replaced.
                this.json = mergable.json;
                this.deleted = mergable.deleted;
                this.tileUUID = mergable.tileUUID;
                // tileUUID may have changed, so the cached tile is dropped.
                this._Tile = null;

                SuppressMutations = false;
            }
        }

        public override System.Collections.Generic.IEnumerable<DBObject> GetChildren()
        {
            // Yields whatever the Tile lookup returned, which can be null if no tile matches the
            // UUID.
            yield return this.Tile;
        }

    }
}
