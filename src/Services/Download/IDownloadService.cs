/*
 * Contract for downloading a URL to a file, given an expected size, a progress sink and a
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Zalsarix.Launcher.Models;

namespace Zalsarix.Launcher.Services.Download;

public interface IDownloadService
{
    Task DownloadAsync(string url, string destinationPath, long expectedSize,
        System.IProgress<FileProgress>? progress, CancellationToken ct);
}
