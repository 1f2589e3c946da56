/*
 * Declares asynchronous calendar operations; AddEvent returns a string, the same type GetEvent and
 * DeleteEvent take as id.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

namespace GalreBex.Utilities.Calendar
{
    public interface ICalendarService
    {
        Task<string> AddEvent(CalendarEvent calEvent);

        Task<CalendarEvent> GetEvent(string id);

        Task<IEnumerable<CalendarEvent>> GetCalendar();

        Task DeleteEvent(string id);

    }
}
