using System.Threading.Tasks;

namespace GalreBex
{
    /// <summary>
    /// A record with files to fetch; the task ends when they are downloaded.
    /// </summary>
    public interface IDownloadable
    {
        Task DownloadResources(bool realTime = false);
    }
}
