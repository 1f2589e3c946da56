/*
 * Declares a disposable audio file that raises property-change notifications; its state properties
 * have only getters, so callers change playback, repeat, volume and position through the methods.
 */
using System;
using System.ComponentModel;

namespace GalreBex.Utilities.AudioService
{
    public interface IAudioFile : IDisposable, INotifyPropertyChanged
    {
        string FileName { get; }

        bool IsPaused { get; }

        bool IsPlaying { get; }

        bool IsRepeating { get; }

        double Duration { get; }

        double Position { get; }

        int Volume { get; }

        void Play();

        void Pause();

        void Stop();

        void Restart();

        void ToggleRepeat();

        void SetVolume(int percent);

        void Seek(double seconds);

    }
}
