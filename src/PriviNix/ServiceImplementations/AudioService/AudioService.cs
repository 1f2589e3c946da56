/*
 * Tracks every audio file returned by Load. When the app sleeps with background play off, it
 * pauses the files that are playing and resumes them on the next resume. Sleep registers a
 * one-shot resume handler that unsubscribes itself. A file's Disposed event removes that file from
 * both lists, so neither list keeps a disposed file.
 */
using Android.Content;
using Android.Media;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using GalreBex;

namespace PriviNix.ServiceImplementations.AudioService
{
    public class AudioService : IAudioService, IDisposable
    {
        readonly Context LocalContext;
        readonly AudioManager AudioManager;
        readonly List<LocalAudioFile> LoadedFiles;
        readonly List<LocalAudioFile> ToResumePlaying;

        bool _DuckOthers;
        public bool DuckOthers { get => _DuckOthers; set => _DuckOthers = value; }

        public bool _PlayInBackground;
        public bool PlayInBackground { get => _PlayInBackground; set => _PlayInBackground = value; }

        public AudioService()
        {
            LoadedFiles = new List<LocalAudioFile>();
            ToResumePlaying = new List<LocalAudioFile>();
            LocalContext = Platform.CurrentActivity;

            App.Sleeping += OnAppSleep;
        }

        public GalreBex.Utilities.AudioService.IAudioFile Load(string url)
        {
            var file = new LocalAudioFile(url);
            file.Disposed += OnPlayerDisposed;

            LoadedFiles.Add(file);
            return file;
        }

        void OnAppSleep(object sender, EventArgs args)
        {
            if(!_PlayInBackground)
            {
                foreach (var file in LoadedFiles)
                {
                    if (file.IsPlaying)
                    {
                        file.Pause();
                        ToResumePlaying.Add(file);
                    }
                }

                // Subscribed here rather than in the constructor, so resuming only acts after a
                // sleep that may have paused files.
                App.Resuming += OnAppResume;
            }
        }
        void OnAppResume(object sender, EventArgs args)
        {
            App.Resuming -= OnAppResume;

            // Walks backwards so RemoveAt(i) never shifts an entry not yet visited; e.g. with two
            // files, index 1 plays and is removed, then index 0.
            for (int i = ToResumePlaying.Count - 1; i >= 0; i--)
            {
                ToResumePlaying[i].Play();
                ToResumePlaying.RemoveAt(i);
            }
        }
        void OnPlayerDisposed(object sender, EventArgs args)
        {
            LocalAudioFile file = sender as LocalAudioFile;

            file.Disposed -= OnPlayerDisposed;

            LoadedFiles.Remove(file);
            ToResumePlaying.Remove(file);
        }

        public void Dispose()
        {
            App.Sleeping -= OnAppSleep;

            LoadedFiles.Clear();
            ToResumePlaying.Clear();
        }
    }
}
