/*
 * Declares a contract for sending a remote message, reading whether notifications are on and
 * setting the subscription asynchronously.
 */
namespace GalreBex
{
    public interface IRemoteNotificationService
    {
        void SendMessage(string message);

        bool NotificationsEnabled { get; }

        System.Threading.Tasks.Task<bool> SetSubscription(bool enabled);
    }
}
