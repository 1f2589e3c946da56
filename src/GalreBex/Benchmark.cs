/*
 * Keeps named stopwatches in one static map, so code anywhere can start, pause, resume and stop a
 * timing by passing the same id. Start creates the entry on first use and resumes it afterwards.
 * Pause stops the stopwatch and stores its total elapsed milliseconds beside it. End stops it and
 * drops the entry, and Restart swaps in a fresh stopwatch under the same id. Calls for an id with
 * no entry are ignored, apart from Start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GalreBex
{
    public static class Benchmark
    {
        /// <summary>
        /// Maps each id to its stopwatch and to the milliseconds stored at the last Pause, which is
        /// 0 until then.
        /// </summary>
        static Dictionary<string, Tuple<Stopwatch, long>> activeBenchmarks = new Dictionary<string, Tuple<Stopwatch, long>>();

        public static void Start(string id)
        {
            var watch = GetTimer(id);

            if (watch != null)
            {
                if (!watch.IsRunning)
                    watch.Start();
            }
            else
            {
                // On first use of an id, the entry starts with a stored total of 0.
                watch = new Stopwatch();
                activeBenchmarks.Add(id, new Tuple<Stopwatch, long>(watch, 0));
                watch.Start();
            }
        }

        public static void Pause(string id)
        {
            var b = GetBenchmark(id);

            if (b != null)
            {
                var watch = b.Item1;

                watch.Stop();
                // The stopwatch's elapsed time already includes earlier runs, so after pausing at
                // 100 ms, resuming and pausing at 150 ms the stored total is 150.
                activeBenchmarks[id] = new Tuple<Stopwatch, long>(watch, watch.ElapsedMilliseconds);
            }
        }

        public static void End(string id)
        {
            var watch = GetTimer(id);

            if (watch != null)
            {
                watch.Stop();
                activeBenchmarks.Remove(id);
            }
        }

        public static void Restart(string id)
        {
            var watch = GetTimer(id);

            if (watch != null)
            {
                watch.Stop();
                activeBenchmarks.Remove(id);

                var newWatch = new Stopwatch();
                activeBenchmarks.Add(id, new Tuple<Stopwatch, long>(newWatch, 0));
                newWatch.Start();
            }
        }

        public static void Report(string id, string extraMsg = null)
        {
            var watch = GetTimer(id);
        }

        private static Stopwatch GetTimer(string id)
        {
            return GetBenchmark(id)?.Item1;
        }

        private static Tuple<Stopwatch, long> GetBenchmark(string id)
        {
            activeBenchmarks.TryGetValue(id, out var benchmark);

            return benchmark;
        }
    }
}
