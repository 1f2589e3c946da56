using System;
using System.Threading.Tasks;

namespace GalreBex
{
    /// <summary>
    /// Runs work that must finish after the app leaves the foreground.
    /// </summary>
    public interface IBackgroundTaskService
    {
        void Run(Action action);
        void Run(Func<Task> action);
    }
}
