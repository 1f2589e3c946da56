/*
 * Static facade over a platform IAudioService. The static constructor resolves the implementation
 * once through DependencyService. The facade then forwards the ducking flag, the background-play
 * flag and file loading to it.
 */
using GalreBex.Utilities.AudioService;
using Xamarin.Forms;

namespace GalreBex
{
	public static class AudioService
	{
		private static IAudioService ServiceImplementation { get; set; }

		public static bool DuckOthers
		{
			get => ServiceImplementation.DuckOthers;
			set => ServiceImplementation.DuckOthers = value;
		}

		public static bool PlayInBackground
		{
			get => ServiceImplementation.PlayInBackground;
			set => ServiceImplementation.PlayInBackground = value;
		}

		static AudioService()
		{
			ServiceImplementation = DependencyService.Get<IAudioService>();
		}

		public static IAudioFile LoadAudioFile(string audioFilePath)
		{
			return ServiceImplementation.Load(audioFilePath);
		}
	}
}
