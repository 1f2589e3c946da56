/*
 * Names the errors a page call can fail with; JSException builds its message from a member's code
 * and its description text.
 */
namespace GalreBex
{
    /// <summary>
    /// Errors reported to pages as "E" and the four-digit number; the numbers must not change.
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// Numbering starts at 1, so the enum's default value 0 matches no member and never stands
        /// for a real error.
        /// </summary>
        [Description("The app calendar could not be created.")]
        CalendarCreationError = 1,
        [Description("No camera is available on this device.")]
        CameraUnavailable = 2,
        [Description("The coordinates given are not valid.")]
        InvalidCoordinates = 3,
        [Description("The product identifier is not valid.")]
        InvalidSku = 4,
        [Description("The time given has no time zone.")]
        InvalidTimeZone = 5,
        [Description("No default calendar was found on this device.")]
        NoDefaultCalendar = 6,
        [Description("No event was found with this identifier.")]
        NoEventFound = 7,
        [Description("Purchasing is unavailable on this device.")]
        PurchasingUnavailable = 8
    }
}
