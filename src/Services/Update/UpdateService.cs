using Zalsarix.Launcher.Core;
using Zalsarix.Launcher.Helpers;
using Zalsarix.Launcher.Models;
using Zalsarix.Launcher.Services.Config;
using Zalsarix.Launcher.Services.Download;
using Zalsarix.Launcher.Services.Hashing;
using Zalsarix.Launcher.Services.Net;
using Microsoft.Extensions.Logging;

namespace Zalsarix.Launcher.Services.Update;

public sealed class UpdateService : IUpdateService
{
    private readonly IConfigService _config;
    private readonly IHttpService _http;
    private readonly IHashService _hash;
    private readonly IDownloadService _download;
    private readonly ILogger<UpdateService> _log;

    public UpdateService(IConfigService config, IHttpService http, IHashService hash,
        IDownloadService download, ILogger<UpdateService> log)
    {
        _config = config;
        _http = http;
        _hash = hash;
        _download = download;
        _log = log;
    }

    public bool IsInstalled() => File.Exists(_config.GameExecutablePath);

    public async Task<IReadOnlyList<RemoteFile>> FetchManifestAsync(CancellationToken ct)
    {
        var text = await _http.GetStringAsync(_config.Settings.UpdateListUrl, ct).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(text))
            throw LauncherException.Loc("ErrUpdateList");

        // "path|size|hash"; size and hash may be blank or left out.
        var files = new List<RemoteFile>();
        foreach (var raw in text.Split('\n'))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#') || line.StartsWith("//")) continue;
            var parts = line.Split('|');
            var hash = parts.Length > 2 ? parts[2].Trim() : string.Empty;
            files.Add(new RemoteFile
            {
                RelativePath = parts[0].Trim(),
                Size = parts.Length > 1 ? Format.ParseSize(parts[1]) : -1,
                Hash = hash,
                HashKind = _hash.Detect(hash),
            });
        }
        _log.LogInformation("Manifest lists {Count} files", files.Count);
        return files;
    }

    public async Task<IReadOnlyList<PatchItem>> ComputePatchAsync(IReadOnlyList<RemoteFile> manifest,
        IProgress<OverallProgress>? progress, CancellationToken ct)
    {
        var patch = new List<PatchItem>();
        long bytesTotal = manifest.Sum(f => Math.Max(f.Size, 0)), bytesDone = 0;
        for (int i = 0; i < manifest.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            var file = manifest[i];
            progress?.Report(new OverallProgress
            {
                CurrentFile = file.RelativePath, FilesDone = i, FilesTotal = manifest.Count,
                BytesReceived = bytesDone, BytesTotal = bytesTotal, IsIndeterminate = bytesTotal <= 0,
            });
            bytesDone += Math.Max(file.Size, 0);

            var path = LocalPath(file);
            PatchReason? reason = null;
            if (!File.Exists(path)) reason = PatchReason.Missing;
            else if (file.Size >= 0 && new FileInfo(path).Length != file.Size) reason = PatchReason.SizeMismatch;
            else if (file.Hash.Length > 0 && !await _hash.VerifyAsync(path, file.Hash, file.HashKind, ct).ConfigureAwait(false))
                reason = PatchReason.HashMismatch;

            if (reason is { } r) patch.Add(new PatchItem { File = file, Reason = r });
        }
        _log.LogInformation("{Count} of {Total} files need patching", patch.Count, manifest.Count);
        return patch;
    }

    public async Task<PatchResult> ApplyPatchAsync(IReadOnlyList<PatchItem> patch,
        IProgress<OverallProgress>? progress, CancellationToken ct)
    {
        var aggregator = new ProgressAggregator(progress, patch.Count, patch.Sum(p => Math.Max(p.File.Size, 0)));
        var skipped = new List<string>();
        var gate = new SemaphoreSlim(Math.Max(1, _config.Settings.MaxParallelDownloads));

        async Task PatchOne(RemoteFile file)
        {
            await gate.WaitAsync(ct).ConfigureAwait(false);
            try { await DownloadVerifiedAsync(file, aggregator, ct).ConfigureAwait(false); }
            catch (FileInUseException ex)
            {
                // Only this file is left behind; the others go on.
                _log.LogWarning(ex, "Skipped {File}: in use", file.RelativePath);
                lock (skipped) skipped.Add(file.RelativePath);
            }
            finally { gate.Release(); }
        }

        await Task.WhenAll(patch.Select(p => PatchOne(p.File))).ConfigureAwait(false);
        aggregator.ReportFinal();
        return skipped.Count == 0 ? PatchResult.Empty : new PatchResult(skipped);
    }

    private async Task DownloadVerifiedAsync(RemoteFile file, ProgressAggregator aggregator, CancellationToken ct)
    {
        var path = LocalPath(file);
        var url = _config.Settings.FileUrl(file.RelativePath);
        int retries = _config.Settings.MaxRetries;
        for (int attempt = 0; ; attempt++)
        {
            long last = 0;
            var fileProgress = new ActionProgress<FileProgress>(fp =>
            {
                // FileProgress is cumulative; the aggregator wants deltas.
                var delta = fp.Received - Interlocked.Exchange(ref last, fp.Received);
                aggregator.AddDelta(delta, file.RelativePath);
            });
            try
            {
                await _download.DownloadAsync(url, path, file.Size, fileProgress, ct).ConfigureAwait(false);
                if (file.Hash.Length == 0 || await _hash.VerifyAsync(path, file.Hash, file.HashKind, ct).ConfigureAwait(false))
                {
                    aggregator.FileCompleted(file.RelativePath);
                    return;
                }
                _log.LogWarning("Hash mismatch after download of {File} (attempt {Attempt})", file.RelativePath, attempt + 1);
            }
            catch (Exception ex) when (ex is not FileInUseException && !(ex is OperationCanceledException && ct.IsCancellationRequested) && attempt < retries)
            {
                _log.LogWarning(ex, "Download of {File} failed (attempt {Attempt})", file.RelativePath, attempt + 1);
            }
            aggregator.AddDelta(-Interlocked.Read(ref last), file.RelativePath);
            if (attempt >= retries)
                throw LauncherException.Loc("ErrCorrupted", file.RelativePath);
        }
    }

    private string LocalPath(RemoteFile file)
        => Path.GetFullPath(Path.Combine(_config.GameDirectory, file.RelativePath.Replace('\\', '/')));
}
