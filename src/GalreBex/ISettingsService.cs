/*
 * Declares a single parameterless operation, with no result, for opening settings.
 */
namespace GalreBex
{
    public interface ISettingsService
    {
        void OpenAppSettings();
    }
}
