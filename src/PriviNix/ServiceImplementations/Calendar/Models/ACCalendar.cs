using Android.Content;
using Android.Database;
using Android.Provider;
using Java.Util;
using System.Collections.Generic;
using System.Linq;
using GalreBex;

namespace PriviNix.ServiceImplementations.Calendar.Models
{
    /// <summary>
    /// Represents an instance of an Android Calendar stored on the device.
    /// </summary>
    public class ACCalendar
    {
        /// <summary>
        /// Column order here must match nothing positional; every read goes through GetColumnIndex,
        /// so entries can be reordered freely, but a column read in RetrieveFromDb must appear in
        /// this list.
        /// </summary>
        static readonly string[] Projection = new string[]
        {
            CalendarContract.Calendars.InterfaceConsts.Id,
            CalendarContract.Calendars.InterfaceConsts.AccountType,
            CalendarContract.Calendars.InterfaceConsts.AccountName,
            CalendarContract.Calendars.InterfaceConsts.OwnerAccount,
            NAME_COLUMN,
            CalendarContract.Calendars.InterfaceConsts.CalendarDisplayName,
            CalendarContract.Calendars.InterfaceConsts.CalendarColor,
            CalendarContract.Calendars.InterfaceConsts.AllowedReminders,
            CalendarContract.Calendars.InterfaceConsts.CalendarAccessLevel,
        };
        /// <summary>
        /// Static initializers run in textual order, but a const is a compile-time value, so
        /// Projection above already sees this name.
        /// </summary>
        private const string NAME_COLUMN = "name";

        /// <summary>
        /// Unique Id for the Calendar. It is assigned when saved to the database and stays the same for the entire lifetime of the application.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Name of the calendar that should be used to identify it. Often will be used when displaying calendar choices.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Determines the name of the calendar that is displayed directly within the Calendar.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Gets the color to display for the calendar.
        /// </summary>
        public long Color { get; private set; }

        /// <summary>
        /// The AccountName the Calendar is associated with.
        /// </summary>
        public string AccountName { get; private set; }

        /// <summary>
        /// The type of account the Calendar is associated with.
        /// </summary>
        public string AccountType { get; private set; }

        /// <summary>
        /// The account owner of the Calendar. If no Owner, defaults to the associated account.
        /// </summary>
        public string Owner { get; private set; }

        /// <summary>
        /// Retrieves a collection of all Events associated with this Calendar.
        /// </summary>
        public List<ACEvent> Events { get => ACEvent.GetAllForCalendar(Id).ToList(); }

        /// <summary>
        /// Always the application context, so these static helpers never hold on to an activity.
        /// </summary>
        static Context Context => Android.App.Application.Context;

        ACCalendar() { }

        /// <summary>
        /// Succeeds only when the event exists, is not deleted and belongs to this calendar; an id
        /// from another calendar gives false and a null event.
        /// </summary>
        public bool TryGetEvent(string id, out ACEvent evt)
        {
            if (ACEvent.TryGetById(id, out ACEvent retrieved) && retrieved.CalendarId == Id)
            {
                evt = retrieved;
                return true;
            }

            evt = null;
            return false;
        }

        public ACEvent AddEvent(GalreBex.Utilities.Calendar.CalendarEvent calEvent) => ACEvent.Create(this, calEvent);

        /// <summary>
        /// Silently does nothing when the id is unknown or belongs to another calendar.
        /// </summary>
        public void RemoveEvent(string id)
        {
            if (TryGetEvent(id, out ACEvent evt))
            {
                ACEvent.Delete(evt);
            }
        }

        /// <summary>
        /// Attempts to find a Calendar with a matching Id in the Device Calendars.
        /// </summary>
        /// <param name="id">The Id to search for.</param>
        /// <param name="calendar">The found calendar if it exists.</param>
        /// <returns>True if a calendar was found with a matching Id.</returns>
        public static bool TryGetById(string id, out ACCalendar calendar)
        {
            // The id is bound as a parameter, and soft-deleted rows are excluded.
            using var cursor = BuildCursor("_id=? AND deleted = 0", new[] { id });
            if (cursor.MoveToFirst())
            {
                calendar = RetrieveFromDb(cursor);
                return true;
            }

            calendar = null;
            return false;
        }

        /// <summary>
        /// Gets all Calendars from the Device.
        /// </summary>
        /// <param name="id">The Id to search for.</param>
        /// <returns>All Calendars on the Device</returns>
        public static IEnumerable<ACCalendar> GetAll(string id)
        {
            using var cursor = BuildCursor();
            while (cursor.MoveToNext())
            {
                yield return RetrieveFromDb(cursor);
            }
        }

        /// <summary>
        /// Creates a new Calendar with the provided Name.
        /// </summary>
        /// <param name="name">The Name of the Calendar.</param>
        /// <exception cref="JSException">Thrown if a Default Calendar for the Device could not be found.</exception>
        /// <returns>The created Calendar.</returns>
        public static ACCalendar Create(string name)
        {
            ACCalendar systemDefault = null;
            // The first calendar whose account name contains "@gmail" becomes the template for
            // account name and owner.
            using (var cursor = BuildCursor("account_name LIKE '%@gmail%'"))
            {
                if (cursor.MoveToFirst())
                {
                    systemDefault = RetrieveFromDb(cursor);
                }
            }

            // Falls back to the calendar with id "1" when no such account exists.
            if (systemDefault == null)
            {
                TryGetById("1", out systemDefault);
            }

            if (systemDefault == null)
            {
                throw new JSException(ErrorType.NoDefaultCalendar);
            }

            // Name and display name both take the given name; the calendar is visible and owned by
            // the account.
            var values = new ContentValues();
            values.Put(NAME_COLUMN, name);
            values.Put(CalendarContract.Calendars.InterfaceConsts.AccountType, "LOCAL");
            values.Put(CalendarContract.Calendars.InterfaceConsts.AccountName, systemDefault.AccountName);
            values.Put(CalendarContract.Calendars.InterfaceConsts.OwnerAccount, systemDefault.Owner);
            values.Put(CalendarContract.Calendars.InterfaceConsts.CalendarDisplayName, name);
            values.Put(CalendarContract.Calendars.InterfaceConsts.CalendarColor, 4285739641L);
            values.Put(CalendarContract.Calendars.InterfaceConsts.CalendarAccessLevel, (int)CalendarAccess.AccessOwner);
            values.Put(CalendarContract.Calendars.InterfaceConsts.Visible, 1);

            // Inserting as a sync adapter requires the account name and type as query parameters,
            // and they must match the values put above.
            var url = CalendarContract.Calendars.ContentUri.BuildUpon()
                .AppendQueryParameter("caller_is_syncadapter", "true")
                .AppendQueryParameter(CalendarContract.Calendars.InterfaceConsts.AccountName, systemDefault.AccountName)
                .AppendQueryParameter(CalendarContract.Calendars.InterfaceConsts.AccountType, "LOCAL")
                .Build();

            // Insert returns the new row's URI, whose last path segment is the new id.
            var inserted = Context.ContentResolver.Insert(url, values);

            // Reloads the row so the result carries provider-assigned fields; returns null if the
            // reload finds nothing.
            TryGetById(inserted.LastPathSegment, out ACCalendar calendar);
            return calendar;
        }

        static ICursor BuildCursor(string query = null, string[] args = null) => Context.ContentResolver.Query(CalendarContract.Calendars.ContentUri, Projection, query, args, null);

        /// <summary>
        /// Every read looks its column up by name, so each column must be in Projection.
        /// </summary>
        static ACCalendar RetrieveFromDb(ICursor cursor) => new()
        {
            Id = cursor.GetString(cursor.GetColumnIndex(CalendarContract.Calendars.InterfaceConsts.Id)),
            Name = cursor.GetString(cursor.GetColumnIndex(NAME_COLUMN)),
            DisplayName = cursor.GetString(cursor.GetColumnIndex(CalendarContract.Calendars.InterfaceConsts.CalendarDisplayName)),
            Color = cursor.GetLong(cursor.GetColumnIndex(CalendarContract.Calendars.InterfaceConsts.CalendarColor)),
            AccountName = cursor.GetString(cursor.GetColumnIndex(CalendarContract.Calendars.InterfaceConsts.AccountName)),
            AccountType = cursor.GetString(cursor.GetColumnIndex(CalendarContract.Calendars.InterfaceConsts.AccountType)),
            Owner = cursor.GetString(cursor.GetColumnIndex(CalendarContract.Calendars.InterfaceConsts.OwnerAccount)),
        };
    }
}
