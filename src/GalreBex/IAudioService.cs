/*
 * Contract for loading audio by URL, with ducking and background-play settings.
 */
namespace GalreBex
{
    public interface IAudioService
    {
        bool DuckOthers { get; set; }
        bool PlayInBackground { get; set; }

        Utilities.AudioService.IAudioFile Load(string url);
    }
}
