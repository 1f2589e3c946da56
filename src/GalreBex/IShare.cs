/*
 * Declares one method that shows a share prompt from a title, a message and a URL.
 */
namespace GalreBex
{
    public interface IShare
    {
        void Show(string title, string message, string url);
    }
}
