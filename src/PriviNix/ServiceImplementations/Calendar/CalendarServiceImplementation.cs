/*
 * Keeps one app-owned device calendar and adds, lists, reads and removes its events. Every public
 * method first awaits Initialize. That step reuses the calendar held in memory, or else loads it
 * by the ID saved under CALENDAR_KEY, or else creates a calendar named after the app and saves its
 * ID. Events are copied into the shared CalendarEvent model by ConvertEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PriviNix.ServiceImplementations.Calendar.Models;
using GalreBex;
using GalreBex.Utilities.Calendar;

namespace PriviNix.ServiceImplementations.Calendar{
	public class CalendarServiceImplementation: ICalendarService
	{
		/// <summary>
		/// Parameter key under which the calendar ID survives restarts.
		/// </summary>
		const string CALENDAR_KEY = "PriviNix.ServiceImplementations.Calendar.CalendarServiceImplementation.CALENDAR_KEY";
		ACCalendar AppCalendar;

		bool Initialized { get { return AppCalendar != null; } }

		/// <summary>
		/// Works synchronously and returns a completed task; once AppCalendar is set, later calls
		/// return at once.
		/// </summary>
		Task Initialize(){
			if (!Initialized) {
				//look for the calendar in the parameters
				var calendarID = Parameters.GetParameter (CALENDAR_KEY);
				// A saved ID that no longer resolves leaves AppCalendar null, so a new calendar is
				// created below.
				if (!string.IsNullOrEmpty (calendarID))
					ACCalendar.TryGetById (calendarID, out AppCalendar);
				//the calendar was not found, create it and save the ID
				if (AppCalendar == null) {
					try {
						//create the calendar if it doesn't exist
						AppCalendar = ACCalendar.Create (AppSettings.AppName);
						if (AppCalendar == null) {
							Logger.Error ("Android Calendar Error: calendar could not be found or created while trying to initialize application calendar.");
							throw new JSException(ErrorType.CalendarCreationError);
						}
						Parameters.SaveParameter (CALENDAR_KEY, AppCalendar.Id);
					} catch (Exception ex) {
						Logger.Error ("Android Calendar Error: \"" + ex.Message + "\" - occurred while trying to initialize application calendar.");
						// Any failure, including the null-result exception thrown just above,
						// clears the saved ID and reaches callers as CalendarCreationError.
						Parameters.SaveParameter (CALENDAR_KEY, null);
						throw new JSException(ErrorType.CalendarCreationError);
					}
				}					
			} 
			return Task.CompletedTask;
		}

		public async Task<string> AddEvent(CalendarEvent calEvent){
			await Initialize ();
			return AppCalendar.AddEvent (calEvent).Id;
		}

		public async Task<IEnumerable<CalendarEvent>> GetCalendar(){
			await Initialize ();
			// Select is lazy, so events are converted as the caller enumerates them, and null
			// events become null entries.
			return AppCalendar.Events.Select (e => ConvertEvent (e));
		}

		public async Task<CalendarEvent> GetEvent(string id){
			await Initialize ();
			ACEvent evt;
			// An unknown ID throws NoEventFound instead of returning null.
			if (!AppCalendar.TryGetEvent (id, out evt))
				throw new JSException(ErrorType.NoEventFound);
			return ConvertEvent (evt);
		}

		public async Task DeleteEvent(string id){
			await Initialize ();
			// No existence check is made before removal.
			AppCalendar.RemoveEvent (id);
		}

        CalendarEvent ConvertEvent(ACEvent evt){
			if(evt == null) {
				Logger.Error ("Android: ConvertEvent -> passed a null ACEvent");
				return null;
			}

			return new CalendarEvent {
				Alarms = evt.Alarms,
				End = evt.End,
				Id = evt.Id,
				Note = evt.Note,
				Start = evt.Start,
				Subject = evt.Subject
			};
		}
	}
}
