/*
 * Contract for the game update pipeline. It checks the installation, fetches the remote file list,
 * compares it with local files to build a patch, then applies that patch.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zalsarix.Launcher.Models;

namespace Zalsarix.Launcher.Services.Update;

public interface IUpdateService
{
    bool IsInstalled();
    Task<IReadOnlyList<RemoteFile>> FetchManifestAsync(CancellationToken ct);
    Task<IReadOnlyList<PatchItem>> ComputePatchAsync(IReadOnlyList<RemoteFile> manifest,
        System.IProgress<OverallProgress>? progress, CancellationToken ct);
    Task<PatchResult> ApplyPatchAsync(IReadOnlyList<PatchItem> patch,
        System.IProgress<OverallProgress>? progress, CancellationToken ct);
}
