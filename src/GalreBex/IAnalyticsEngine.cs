using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalreBex
{
    /// <summary>
    /// An analytics dispatcher that AnalyticsService passes events to.
    /// </summary>
    public interface IAnalyticsEngine
    {
        Task TrackEvent(EventCategory type, object data);
        Task TrackCustomEvent(string eventName, Dictionary<string, object> parameters);
    }
}
