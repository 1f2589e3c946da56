/*
 * Keeps the app's colour table and two lists of locally edited records, annotations and policy
 * acceptances, which carry a synced flag. ColorManager looks up MimetraColor rows by casting an
 * AppColor value to an ID. When a row is missing or its hex string failed to parse, it falls back
 * along chains of default properties, and it inverts results in dark mode. It also derives
 * inactive and pressed shades by blending channels toward white or black. MutableDBObject marks an
 * object unsynced, stamps its modified time and raises ObjectMutated when its deleted flag or
 * owner is set. The two managers index their records by tile UUID, and their XML form holds only
 * unsynced records and the IDs of deleted ones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// A colour row whose ID is its colorID. The hex string is parsed when it is assigned, and the
    /// parsed value is what AsColor returns.
    /// </summary>
    [DBTableSchema("color")]
    [XmlRoot("color")]
    public class MimetraColor : DBObject
    {
        [XmlIgnore]
        public override long ID => colorID;

        [DBColumnSchema(primaryKey: true)]
        [XmlElement("colorID")]
        public long colorID { get; set; }

        [DBColumnSchema]
        [XmlElement("name")]
        public string name { get; set; }


        private string _hexValue;

        [DBColumnSchema]
        [XmlElement("hexValue")]
        public string hexValue
        {
            get => _hexValue;
            set
            {
                try
                {
                    // Stored before parsing, so a value that fails still reads back through
                    // hexValue, while XFColor keeps whatever it held before.
                    _hexValue = value;
                    XFColor = Color.FromHex(value);
                    // Reset on each good value, so a valid hex after a bad one clears the flag
                    // that GetColor checks.
                    ParseFailed = false;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"MimetraColor->SetHexValue(hexValue = {value}): Has failed during parse. Please check database entry for this color.");
                    // Until a later valid value is assigned, GetColor uses the default for this
                    // object.
                    ParseFailed = true;
                }
            }
        }


        /// <summary>
        /// GetColor treats a row with this flag the same as a missing row and uses the fallback.
        /// </summary>
        [XmlIgnore]
        public bool ParseFailed;

        /// <summary>
        /// Not serialized. It is rebuilt by the hexValue setter, which XML deserialization also
        /// calls.
        /// </summary>
        [XmlIgnore]
        private Color XFColor { get; set; }

        public Color AsColor()
        {
            return this.XFColor;
        }


        /// <summary>
        /// Assigning hexValue runs its setter, which reparses and updates ParseFailed. An object of
        /// another type is ignored.
        /// </summary>
        public override void MergeUpdate(DBObject newObject)
        {
            if (newObject is MimetraColor newColor)
            {
                base.MergeUpdate(newColor);
                this.colorID = newColor.colorID;
                this.name = newColor.name;
                this.hexValue = newColor.hexValue;

                // An invalid hex value that the setter tolerated is not parsed again, so it cannot
                // throw here.
                if (!ParseFailed)
                    this.XFColor = Color.FromHex(this.hexValue);
            }
        }

        public override IEnumerable<DBObject> GetChildren() => Enumerable.Empty<DBObject>();
    }

    /// <summary>
    /// Each colour property is recomputed on every read: it looks up its row, otherwise falls back
    /// to another property, ending at a fixed colour. For example, MenuText with no rows goes
    /// MenuText, then DefaultText, then DefaultDark, then ForMode(Black), giving black in light
    /// mode and inverted black in dark mode.
    /// </summary>
    [XmlRoot("colorList")]
    public class ColorManager : DBCollection<MimetraColor>
    {
        /// <summary>
        /// Taken from AppSettings rather than the table, so these two ignore InDarkMode.
        /// </summary>
        public static Color SplashBackground => AppSettings.SplashBackground;
        public static Color SplashText => AppSettings.SplashText;
        public Color MenuHeader => GetColor(AppColor.MenuHeader, DefaultBackground);
        public Color MenuBackground => GetColor(AppColor.MenuBackground, DefaultBackground);
        public Color MenuText => GetColor(AppColor.MenuText, DefaultText);
        public Color ActionBarText => GetColor(AppColor.ActionBarText, DefaultLightBrand);
        public Color ActionBarBackground => GetColor(AppColor.ActionBarBackground, DefaultBrand);
        public Color TextEntry => GetColor(AppColor.TextEntry, DefaultText);
        public Color TextEntryPlaceholder => GetColor(AppColor.TextEntryPlaceholder, DefaultInactive);
        public Color ListPageBackground => GetColor(AppColor.ListPageBackground, DefaultBackground);
        public Color ListPageText => GetColor(AppColor.ListPageText, DefaultText);
        public Color RefreshSpinner => GetColor(AppColor.RefreshSpinner, DefaultText);
        public Color TextHighlighter => GetColor(AppColor.TextHighlighter, ForMode(Color.LightYellow));
        public Color ButtonPositiveText => GetColor(AppColor.ButtonPositiveText, ForMode(Color.White));
        public Color ButtonPositive => GetColor(AppColor.ButtonPositive, ForMode(Color.FromHex("#4BB543")));
        /// <summary>
        /// Derived from whatever ButtonPositive resolves to, so it follows a stored row and dark
        /// mode as well.
        /// </summary>
        public Color ButtonPositiveInactive => GetInactiveVariant(ButtonPositive);
        public Color ButtonPositivePressed => GetPressedVariant(ButtonPositive);
        public Color ButtonNegativeText => GetColor(AppColor.ButtonNegativeText, ForMode(Color.White));
        public Color ButtonNegative => GetColor(AppColor.ButtonNegative, ForMode(Color.FromHex("#D6492F")));
        public Color ButtonNegativeInactive => GetInactiveVariant(ButtonNegative);
        public Color ButtonNegativePressed => GetPressedVariant(ButtonNegative);
        public Color DefaultButtonText => GetColor(AppColor.DefaultButtonText, DefaultLight);
        public Color DefaultButton => GetColor(AppColor.DefaultButton, DefaultDark);
        public Color DefaultButtonInactive => GetInactiveVariant(DefaultButton);
        public Color DefaultButtonPressed => GetPressedVariant(DefaultButton);
        public Color DefaultText => GetColor(AppColor.DefaultText, DefaultDark);
        public Color DefaultBackground => GetColor(AppColor.DefaultBackground, DefaultLight);
        public Color DefaultBrand => GetColor(AppColor.DefaultBrand, DefaultDark);
        public Color DefaultLightBrand => GetColor(AppColor.DefaultLightBrand, DefaultLight);
        public Color DefaultActive => GetColor(AppColor.DefaultActive, ForMode(Color.FromHex("#0533FF")));
        public Color DefaultInactive => GetColor(AppColor.DefaultInactive, ForMode(Color.LightGray));
        public Color DefaultLight => GetColor(AppColor.DefaultLight, ForMode(Color.White));
        public Color DefaultDark => GetColor(AppColor.DefaultDark, ForMode(Color.Black));

        [XmlElement("color")]
        public override List<MimetraColor> ObjectsToLoad { get; set; }

        [XmlElement("colorIDToDelete")]
        public override List<long> ObjectIDsToDelete { get; set; }

        /// <summary>
        /// Read on every colour access, so switching it changes all colours read afterwards without
        /// reloading rows.
        /// </summary>
        [XmlIgnore]
        public bool InDarkMode { get; set; } = false;


        /// <summary>
        /// The enum value is cast to the row ID, so AppColor values must equal the colorID values
        /// stored in the table.
        /// </summary>
        public Color GetColor(AppColor color, Color? defaultColor = null)
        {
            var mimetraColor = GetObjectByID((long)color, true);

            // Black is the result only when no usable row exists and no default was given.
            var returnColor = Color.Black;
            if (mimetraColor == null || mimetraColor.ParseFailed)
            {
                if (defaultColor == null)
                {
                    Logger.Error($"ColorManager->GetColor({color.ToString()}, null): Color not found, no default color given.\n\n---- StackTrace ----\n{Environment.StackTrace}");
                }
                else
                {
                    // A fallback is already in the current mode: chained ones such as DefaultText
                    // resolved through GetColor, fixed ones through ForMode.
                    return (Color)defaultColor;
                }
            }
            else
            {
                returnColor = mimetraColor.AsColor();
            }

            // Dark mode inverts stored colours and the black of a missing colour.
            if (this.InDarkMode)
            {
                returnColor = returnColor.InvertLuminosity();
            }

            return returnColor;
        }

        /// <summary>
        /// A fixed fallback colour, given for light mode, as the current mode shows it.
        /// </summary>
        private Color ForMode(Color lightModeColor) => InDarkMode ? lightModeColor.InvertLuminosity() : lightModeColor;

        /// <summary>
        /// Keeps 30% of the colour and fills the rest with white. For example, R 0.0 becomes
        /// 0.0*0.3+0.7 = 0.7.
        /// </summary>
        public static Color GetInactiveVariant(Color originalColor)
        {
            return MultiplyColor(originalColor, .3);
        }
        /// <summary>
        /// MultiplyColor reduces 1.3 to a darkening amount of 0.3, so each channel is scaled by
        /// 0.7. For example, R 1.0 becomes 0.7.
        /// </summary>
        public static Color GetPressedVariant(Color originalColor)
        {
            return MultiplyColor(originalColor, 1.3);
        }
        /// <summary>
        /// Channels are the 0..1 doubles of Xamarin.Forms Color, and alpha passes through
        /// unchanged. Below 1 the colour is mixed toward white, above 1 toward black, and exactly 1
        /// returns it as it is.
        /// </summary>
        public static Color MultiplyColor(Color originalColor, double multiplier)
        {
            if (multiplier == 1)
            {
                return originalColor;
            }
            else if (multiplier < 1)
            {
                double newR, newG, newB;
                // A negative multiplier is clamped to 0, which gives pure white.
                if (multiplier < 0)
                {
                    multiplier = 0;
                }

                // With m and a channel both in 0..1, the result stays in 0..1. For example, m=0.5
                // and G=0.2 give 0.1+0.5 = 0.6.
                newR = (originalColor.R * multiplier) + (1 - multiplier);
                newG = (originalColor.G * multiplier) + (1 - multiplier);
                newB = (originalColor.B * multiplier) + (1 - multiplier);

                return Color.FromRgba(newR, newG, newB, originalColor.A);
            }
            else
            {
                // Above 2 the darkening amount is capped at 1, making every channel 0. From 1 to 2
                // the amount is multiplier-1, so 2 itself also gives black.
                if (multiplier > 2)
                {
                    multiplier = 1;
                }
                else
                {
                    multiplier -= 1;
                }

                double newR, newG, newB;

                // Scales each channel by one minus the amount. For example, amount 0.25 turns B
                // 0.8 into 0.6.
                newR = (originalColor.R * (1 - multiplier));
                newG = (originalColor.G * (1 - multiplier));
                newB = (originalColor.B * (1 - multiplier));

                return Color.FromRgba(newR, newG, newB, originalColor.A);
            }
        }


        /// <summary>
        /// Accepts "#..." strings or compact "rgba(r,g,b,a)" strings without spaces, since the
        /// pattern allows no whitespace. An rgba colour is flattened onto white and its alpha is
        /// dropped from the result.
        /// </summary>
        public Color FromRGBA(string rgba)
        {
            var hex = "#";
            double alpha = 1;
            // The fallback is resolved before parsing, so it reflects the dark mode setting at the
            // time of the call.
            var returnColor = DefaultBackground;
            // A string starting with "#" is converted as it is. Any other prefix returns
            // DefaultBackground.
            if (rgba.StartsWith("#"))
            {
                hex = rgba;
                returnColor = Color.FromHex(hex);
            }
            else if (rgba.StartsWith("rgba"))
            {
                // The alpha group takes one leading digit with optional decimals, such as 1, 0.5
                // or 0.25. Any text after the closing parenthesis is ignored.
                var regex = @"rgba\((\d+),(\d+),(\d+),(\d\.?\d*)\).*";
                var colorMatches = Regex.Matches(rgba, regex);
                // Any match has five groups, the whole match plus four captures. Alpha is parsed
                // with the invariant culture so the decimal separator is always a dot. An alpha
                // outside 0..1 leaves the result DefaultBackground.
                if (colorMatches.Count > 0 && colorMatches[0].Groups.Count == 5 && double.TryParse(colorMatches[0].Groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out alpha) && alpha >= 0 && alpha <= 1)
                {
                    // Each of the three channels is appended in order as two hex digits. A channel
                    // out of 0..255 ends the loop before the colour is built, so the result stays
                    // DefaultBackground.
                    for (var i = 1; i < 4; i++)
                    {
                        if (int.TryParse(colorMatches[0].Groups[i].Value, out int val) && val >= 0 && val < 256)
                        {
                            // Composites the channel over white. Convert.ToInt32 rounds halves to
                            // even, so rgba(0,0,0,0.5) gives 0+127.5, rounded to 128, written "80"
                            // for each channel: #808080.
                            var blendedValue = Convert.ToInt32((val * alpha) + (255 * (1 - alpha)));
                            hex += (blendedValue > 255 ? 255 : blendedValue).ToString("X2");
                            if (i == 3)
                            {
                                // Converted only after the third channel, so a partial hex string
                                // is never passed to FromHex.
                                returnColor = Color.FromHex(hex);
                            }
                        }
                        else
                            break;
                    }
                }
            }

            return returnColor;
        }

    }


    /// <summary>
    /// Carries a message and an optional inner exception, both handed to Exception.
    /// </summary>
    public class PolicyNotFoundException : Exception
    {
        public PolicyNotFoundException()
        {
        }

        public PolicyNotFoundException(string message)
            : base(message)
        {
        }

        public PolicyNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Base for locally edited records. Setting deleted or username goes through PersistMutations,
    /// and SuppressMutations lets subclasses set fields without that effect.
    /// </summary>
    public abstract class MutableDBObject : DBObject
    {
        protected bool SuppressMutations = false;
        private bool _deleted { get; set; }
        public event EventHandler ObjectMutated;

        /// <summary>
        /// Starts true, but the getter forces it false for any ID of 0 or below, so such objects
        /// always read as unsynced.
        /// </summary>
        protected bool _synced = true;
        [DBColumnSchema]
        [Newtonsoft.Json.JsonIgnore]
        [XmlIgnore]
        public virtual bool synced
        {
            get
            {
                if (this.ID <= 0)
                {
					this._synced = false;
                }
                return _synced;
            }
            set
            {
                // Only true is refused for such IDs. False is always accepted, which
                // PersistMutations relies on.
                if (value && this.ID <= 0)
                {
                    throw new ArgumentException("Favourite -> (setter) -> synced: Favourite cannot be synced while holding a generated (negative) ID.");
                }

                _synced = value;
            }
        }

		[DBColumnSchema]
		[Newtonsoft.Json.JsonProperty("deleted")]
		[XmlElement("deleted")]
		public virtual bool deleted
		{
			get => _deleted;
			set
			{
				_deleted = value;
				PersistMutations();
			}
		}

		private string _username { get; set; }

        [DBColumnSchema]
        [Newtonsoft.Json.JsonProperty("username")]
        [XmlElement("username")]
        public string username
        {
            get
            {
                // A null owner is filled from the current subscriber on first read and kept,
                // without calling PersistMutations.
                if(this._username == null)
                {
                    this._username = Authentication.Subscriber.Uuid;
                }
                return _username;
            }
            set
            {
                _username = value;
                PersistMutations();
            }
        }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsAvailableToUser
        {
            get
            {
                // Because the getter fills a null owner, the first test holds only if the
                // subscriber Uuid was null or empty at that read, or the owner was set to an empty
                // string.
                return string.IsNullOrEmpty(this.username) || (Authentication.Authenticated && this.username == Authentication.Subscriber.Uuid);
            }
        }

        /// <summary>
        /// An owner that does not change is not written, so the record stays as it was.
        /// </summary>
        public void TakeOwnership(string user)
        {
			if (this.username != user)
				this.username = user;
        }

        public void PersistMutations()
        {
            // Outside these conditions, the setter's new value is kept but synced, the timestamp
            // and the event are left unchanged. That applies when mutations are suppressed,
            // dateTimeModified is empty or ID is 0.
            if (!SuppressMutations && !string.IsNullOrEmpty(this.dateTimeModified) && this.ID != 0)
            {
                this.synced = false;
                this.dateTimeModified = DateUtil.ServerNowString;

                // Tell the class that subscribed to this event that this object has been mutated.
                ObjectMutated?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// deleted and username are set through setters that call PersistMutations, which clears
        /// synced, so synced is copied last to end with the incoming value. Copying true throws
        /// when this object's ID is 0 or below.
        /// </summary>
        public override void MergeUpdate(DBObject newObject)
        {
            if (newObject is MutableDBObject newMutableObject)
            {
                base.MergeUpdate(newMutableObject);
				this.deleted = newMutableObject.deleted;
				this.username = newMutableObject.username;
                this.synced = newMutableObject.synced;
            }
        }

        public override IEnumerable<DBObject> GetChildren() => Enumerable.Empty<DBObject>();
    }

    /// <summary>
    /// Annotations are cached by ID and also in a non-unique tileUUID index, which the tile lookups
    /// below read.
    /// </summary>
    [XmlRoot("annotationList")]
    public class AnnotationManager : MutableDBCollection<Annotation>
    {
        public AnnotationManager() : base()
        {
            this.Cache.CreateNonUniqueCache("tileUUID");
        }

        /// <summary>
        /// On writing, only annotations that are not synced are emitted. On reading, ObjectsToLoad
        /// is filled, and a null array becomes an empty list.
        /// </summary>
        [XmlElement("annotation")]
        public Annotation[] _ObjectsToLoad
        {
            get
            {
                return this.GetUnsyncedObjects().ToArray();
            }
            set
            {
                this.ObjectsToLoad = value?.ToList() ?? new List<Annotation>();
            }
        }

        /// <summary>
        /// On writing, the IDs of deleted annotations are emitted. On reading, ObjectIDsToDelete is
        /// filled, and null becomes an empty list.
        /// </summary>
        [XmlElement("annotationIDToDelete")]
        public long[] _ObjectIDsToDelete
        {
            get
            {
                return this.GetDeletedObjectIDs().ToArray();
            }
            set
            {
                this.ObjectIDsToDelete = value?.ToList() ?? new List<long>();
            }
        }




        public IEnumerable<string> GetAnnotatedTileUUIDs()
        {
            // Returns each key of the tileUUID index once.
            return this.Cache.GetObjectCache("tileUUID").Select(kvp => (string)kvp.Key);
        }

        public HashSet<Annotation> GetAnnotationsForTile(Tile tile)
        {
            return this.GetAnnotationsByTileUUID(tile.uuid);
        }

        public HashSet<Annotation> GetAnnotationsByTileUUID(string tileUUID)
        {
            return this.Cache.GetFilteredCache("tileUUID", tileUUID);
        }

        /// <summary>
        /// Anything that is not an Annotation is treated as an ID and looked up before it is
        /// deleted.
        /// </summary>
        public void Delete(object anno)
        {
			if(!(anno is Annotation annotation))
			{
				annotation = this.GetObjectByID(anno, false);
			}

			this.DeleteObject(annotation);
        }


        /// <summary>
        /// Expects a JSON object whose property values are annotations. Each one is matched to the
        /// stored annotation by its ID.
        /// </summary>
        public void SaveFromJS(string jsonString)
        {
            try
            {
                var annoCollection = Newtonsoft.Json.Linq.JObject.Parse(jsonString);
                var parsedAnnotations = annoCollection.Properties().Select(p => p.Name);

				foreach (var key in parsedAnnotations)
                {
                    var jsonAnno = new Annotation(annoCollection[key]);
                    var persistedAnno = this.GetObjectByID(jsonAnno.ID, true);

                    // A deleted flag is acted on whether or not a stored copy exists. The stored
                    // copy, null when there is none, goes to DeleteObject.
                    if (jsonAnno.deleted)
                    {
						this.DeleteObject(persistedAnno);
                    }
                    else if (persistedAnno == null)
                    {
                        // Saved and then cached, so later lookups by ID and by tileUUID find the
                        // new annotation.
                        this.SaveRecord(jsonAnno);
                        this.CacheObject(jsonAnno);
                    }
                    else
                    {
                        // The stored creation time replaces the page's value before merging, so
                        // merging keeps the original.
                        jsonAnno.dateTimeCreated = persistedAnno.dateTimeCreated;
                        persistedAnno.MergeUpdate(jsonAnno);
                    }
                }
			}
            catch (Exception ex)
            {
                // A parse failure partway through leaves the annotations handled before it saved;
                // the rest are skipped and the page is told.
                Logger.Debug(ex, "DEBUG");
                throw;
            }
        }

        /// <summary>
        /// Builds JavaScript for the tile's page: it first removes stored keys under the annotation
        /// prefix, then writes each annotation's json under its KeyName. With notes disabled it
        /// returns an empty string. Each script part sits in its own try/catch, so an error is
        /// swallowed in the page.
        /// </summary>
        public string GetAnnotationInjection(Tile tile)
        {
            var retval = "";
            if (AppSettings.NotesEnabled)
            {
                var anno = tile.Annotations;

                retval = "try{ customStorage.purgeWithFilter('annotator.offline/annotation.'); }catch(e){};";

                if (anno != null && anno.Any())
                {
                    // The serialized dictionary is embedded as a JavaScript object literal. Two
                    // annotations with the same KeyName make ToDictionary throw.
                    var annosToSave = Newtonsoft.Json.JsonConvert.SerializeObject(new
                    {
                        annotations = anno.ToDictionary(x => x.KeyName, x => x.json)
                    });
                    // Only this first piece is interpolated, so only its braces are doubled. The
                    // final "}}" is in a plain string and closes both the for loop and the try.
                    retval += $"try{{ var annotationJson = {annosToSave};var keys = Object.keys(annotationJson.annotations);" +
                                "for (var i = 0; i < keys.length; i++){" +
                                    "  customStorage.setItem(keys[i], annotationJson.annotations[keys[i]]);" +
                                "}}catch(e){};";
                }
            }

            return retval;
        }
    }

    /// <summary>
    /// Uses the same XML form and tileUUID index as AnnotationManager, but an acceptance counts
    /// only for the current Username.
    /// </summary>
    [XmlRoot("policyAcceptanceList")]
    public class PolicyAcceptanceManager : MutableDBCollection<PolicyAcceptance>
    {

        [XmlElement("policyAcceptance")]
        public PolicyAcceptance[] _ObjectsToLoad
        {
            get
            {
                return this.GetUnsyncedObjects().ToArray();
            }
            set
            {
                this.ObjectsToLoad = value?.ToList() ?? new List<PolicyAcceptance>();
            }
        }

        [XmlElement("policyAcceptanceIDToDelete")]
        public long[] _ObjectIDsToDelete
        {
            get
            {
                return this.GetDeletedObjectIDs().ToArray();
            }
            set
            {
                this.ObjectIDsToDelete = value?.ToList() ?? new List<long>();
            }
        }



        public PolicyAcceptanceManager() : base()
        {
            this.Cache.CreateNonUniqueCache("tileUUID");
        }


		/// <summary>
		/// Scans the tile's acceptances for one whose username equals Username, and returns null
		/// when none does. HashSet order is unspecified, so if several match, any one of them may
		/// be returned.
		/// </summary>
		public PolicyAcceptance GetPolicyAcceptanceForTile(Tile tile)
        {
			var accs = this.Cache.GetFilteredCache("tileUUID", tile.uuid);
			if (accs.Any())
			{
				foreach (var pa in accs)
				{
					if (pa.username == Username)
					{
						return pa;
					}
				}
			}

			return null;
		}
        
		public bool IsAccepted(Tile policyTile)
        {
			return this.GetPolicyAcceptanceForTile(policyTile) != null;
        }

        /// <summary>
        /// Only a tile whose tileAction is LINKTOPOLICY can be accepted. Calling again returns the
        /// existing acceptance instead of creating another.
        /// </summary>
        public PolicyAcceptance AcceptPolicyTile(Tile policyTile)
        {
			if (policyTile.tileAction == "LINKTOPOLICY")
			{
				var existingPA = this.GetPolicyAcceptanceForTile(policyTile);
				if(existingPA == null)
				{
					existingPA = new PolicyAcceptance(policyTile);
					// Caching reads the ID, which makes the acceptance's negative ID before it is saved.
					this.CacheObject(existingPA);
					this.SaveRecord(existingPA);
				}

				return existingPA;
			}
			else
			{
				throw new ArgumentException($"PolicyAcceptanceManager -> AcceptPolicyTile(uuid = '{policyTile.uuid}'): There is no policy associated with this tile.");
			}
        }


    }
}
