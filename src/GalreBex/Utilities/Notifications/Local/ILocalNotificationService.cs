/*
 * Declares local notifications: initializing, sending by title and message or by
 * AlarmNotification, and cancelling by int id.
 */
namespace GalreBex.Utilities.Notifications.Local
{
    public interface ILocalNotificationService
    {
        void Initialize();

        void SendNotification(string title, string message);

        void SendNotification(AlarmNotification alarm);

        void Cancel(int id);
    }
}
