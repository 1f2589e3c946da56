/*
 * Lists how often an alarm repeats, from never up to once a year.
 */
namespace GalreBex
{
    public enum AlarmInterval
    {
        None,
        Minutely,
        Hourly,
        Daily,
        Weekly,
        Monthly,
        Annually,
    }
}
