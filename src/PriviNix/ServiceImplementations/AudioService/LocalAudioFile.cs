/*
 * Wraps one MediaPlayer per file, prepared synchronously in the constructor. Methods forward to
 * the player and raise PropertyChanged for the property they affect. IsPlaying, Position and
 * Duration read the player live each time.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Media;
using GalreBex.Utilities.AudioService;

namespace PriviNix.ServiceImplementations.AudioService
{
    /// <summary>
    /// An audio file played by Android's MediaPlayer. Disposed is raised, with the file as sender,
    /// when the file is disposed.
    /// </summary>
    public class LocalAudioFile : IAudioFile
    {
        private readonly MediaPlayer Player;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler Disposed;

        public string FileName { get; }

        /// <summary>
        /// Tells a pause apart from Stop, which also pauses the player but clears this flag.
        /// </summary>
        public bool IsPaused { get; private set; }

        public bool IsPlaying => Player.IsPlaying;

        public bool IsRepeating => Player.Looping;

        /// <summary>
        /// The player reports milliseconds; 185000 ms reads as 185.0 seconds.
        /// </summary>
        public double Duration => Player.Duration / 1000.0;

        public double Position => Player.CurrentPosition / 1000.0;

        public int Volume { get; private set; } = 100;

        public LocalAudioFile(string url)
        {
            FileName = url;
            Player = new MediaPlayer();
            Player.SetDataSource(url);
            // Prepare blocks until the source is ready, so a url that cannot be opened fails here,
            // inside the constructor.
            Player.Prepare();
        }

        public void Play()
        {
            Player.Start();
            IsPaused = false;
            Changed(nameof(IsPlaying));
        }

        public void Pause()
        {
            Player.Pause();
            IsPaused = true;
            Changed(nameof(IsPlaying));
        }

        public void Stop()
        {
            // Stop is a pause followed by a rewind to 0, so the player stays prepared and Play can
            // start it again.
            Player.Pause();
            Player.SeekTo(0);
            IsPaused = false;
            Changed(nameof(IsPlaying));
        }

        public void Restart()
        {
            Player.SeekTo(0);
            Play();
        }

        public void ToggleRepeat()
        {
            Player.Looping = !Player.Looping;
            Changed(nameof(IsRepeating));
        }

        public void SetVolume(int percent)
        {
            // The percentage is clamped to 0–100, so 150 becomes 100 and -5 becomes 0. A value of
            // 40 sets both channels to 0.4f.
            Volume = Math.Max(0, Math.Min(100, percent));
            Player.SetVolume(Volume / 100f, Volume / 100f);
            Changed(nameof(Volume));
        }

        public void Seek(double seconds)
        {
            // Seconds become whole milliseconds by truncation; 12.3456 seeks to 12345 ms.
            Player.SeekTo((int)(seconds * 1000));
            Changed(nameof(Position));
        }

        public void Dispose()
        {
            Player.Release();
            // Disposed is raised after Release, with this file as the sender.
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        private void Changed([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
