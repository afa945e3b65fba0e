/*
 * Performs a full client install. It reads a small JSON description of the client package,
 * downloads the archive into the temp folder and extracts it into the game directory. It then runs
 * the update service's patch routine to repair anything the archive left out.
 * FetchInstallInfoAsync yields the InstallManifest that InstallAsync requires. Extraction strips a
 * single wrapping folder found by GetCommonRootFolder and skips entries that would resolve outside
 * the game directory. Progress from every stage is funnelled into one IProgress<OverallProgress>.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zalsarix.Launcher.Core;
using Zalsarix.Launcher.Helpers;
using Zalsarix.Launcher.Models;
using Zalsarix.Launcher.Services.Config;
using Zalsarix.Launcher.Services.Download;
using Zalsarix.Launcher.Services.Net;
using Zalsarix.Launcher.Services.Update;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zalsarix.Launcher.Services.Install;

public sealed class InstallService : IInstallService
{
    private readonly IConfigService _config;
    private readonly IHttpService _http;
    private readonly IDownloadService _download;
    private readonly IUpdateService _update;
    private readonly ILogger<InstallService> _log;

    public InstallService(IConfigService config, IHttpService http,
        IDownloadService download, IUpdateService update, ILogger<InstallService> log)
    {
        _config = config;
        _http = http;
        _download = download;
        _update = update;
        _log = log;
    }

    public async Task<InstallManifest?> FetchInstallInfoAsync(CancellationToken ct)
    {
        // Errors from the HTTP call itself are not caught here; only a blank body or unparsable
        // JSON yields null.
        string json = await _http.GetStringAsync(_config.Settings.InstallInfoUrl, ct).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            var obj = JObject.Parse(json);
            // The link is taken from the first present key among "download", "url" and "link", and
            // missing text fields become empty strings.
            var m = new InstallManifest
            {
                Version = (string?)obj["version"] ?? string.Empty,
                DownloadUrl = (string?)(obj["download"] ?? obj["url"] ?? obj["link"]) ?? string.Empty,
                Size = (string?)obj["size"]
            };
            // An integer size_bytes wins; otherwise the textual size is parsed, so a manifest with
            // only "size" still supplies an expected byte count for the download.
            m.SizeBytes = obj["size_bytes"]?.Type == JTokenType.Integer
                ? (long)obj["size_bytes"]!
                : Format.ParseSize(m.Size);
            return m;
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Failed to parse install.php response");
            return null;
        }
    }

    public async Task InstallAsync(InstallManifest manifest, IProgress<OverallProgress>? progress,
        CancellationToken ct)
    {
        if (!manifest.IsValid)
            throw LauncherException.Loc("ErrInvalidInstallLink");

        AppPaths.EnsureCreated();
        string gameDir = _config.GameDirectory;
        Directory.CreateDirectory(gameDir);

        string zipPath = Path.Combine(AppPaths.TempDir, "client.zip");
        string url = GoogleDrive.Resolve(manifest.DownloadUrl);
        _log.LogInformation("Installing client v{Version} from {Url}", manifest.Version, url);

        // Download progress is presented as one file out of one, and the bar stays indeterminate
        // while the total is unknown.
        var fileProgress = new ActionProgress<FileProgress>(fp => progress?.Report(new OverallProgress
        {
            CurrentFile = "Baixando cliente…",
            FilesDone = 0,
            FilesTotal = 1,
            BytesReceived = fp.Received,
            BytesTotal = fp.Total,
            BytesPerSecond = fp.BytesPerSecond,
            IsIndeterminate = fp.Total <= 0
        }));

        await _download.DownloadAsync(url, zipPath, manifest.SizeBytes, fileProgress, ct).ConfigureAwait(false);

        // Extract (CPU + I/O bound — keep off the UI thread).
        await Task.Run(() => Extract(zipPath, gameDir, progress, ct), ct).ConfigureAwait(false);
        // The archive is removed only after extraction succeeds; an exception above leaves it in
        // the temp folder.
        TryDelete(zipPath);

        // Post-install validation against the server manifest (best effort).
        try
        {
            progress?.Report(new OverallProgress { CurrentFile = "Validando arquivos…", IsIndeterminate = true });
            // Only LauncherException is swallowed here; cancellation and other errors during
            // validation still fail the install.
            var remote = await _update.FetchManifestAsync(ct).ConfigureAwait(false);
            var patch = await _update.ComputePatchAsync(remote, progress, ct).ConfigureAwait(false);
            if (patch.Count > 0)
            {
                _log.LogInformation("Post-install patch: {Count} files", patch.Count);
                await _update.ApplyPatchAsync(patch, progress, ct).ConfigureAwait(false);
            }
        }
        catch (LauncherException ex)
        {
            _log.LogWarning(ex, "Post-install validation skipped (manifest unavailable)");
        }

        _log.LogInformation("Install complete: {Dir}", gameDir);
    }

    private void Extract(string zipPath, string gameDir, IProgress<OverallProgress>? progress, CancellationToken ct)
    {
        using ZipArchive archive = ZipFile.OpenRead(zipPath);
        // The trailing separator makes the prefix check below exact: with a root of C:\game\, a
        // target in C:\game2 does not match.
        string gameRoot = Path.GetFullPath(gameDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;

        // Strip a single wrapping top-level folder if the archive has one — packers
        // sometimes zip as a whole folder, which would otherwise land everything in
        // Zalsarix-Online\Zalsarix-Online\...
        string? root = GetCommonRootFolder(archive);
        if (root is not null)
            _log.LogInformation("ZIP com pasta raiz única '{Root}' — removendo para instalar direto em game\\", root);

        // Totals use uncompressed entry sizes, with directories at length 0, so byte progress
        // tracks extracted data rather than archive size.
        long totalBytes = archive.Entries.Sum(e => e.Length);
        long doneBytes = 0;
        int doneFiles = 0;
        int total = archive.Entries.Count;

        foreach (ZipArchiveEntry entry in archive.Entries)
        {
            ct.ThrowIfCancellationRequested();

            string relative = entry.FullName.Replace('\\', '/');
            // With the root "Zalsarix-Online/", the entry "Zalsarix-Online/bin/a.dll" becomes
            // "bin/a.dll". The root's own directory entry becomes empty and is skipped.
            if (root is not null && relative.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                relative = relative[root.Length..];
            if (relative.Length == 0) continue;

            string target = Path.GetFullPath(Path.Combine(gameDir, relative));
            // Entries whose normalised path leaves the game directory, such as names containing
            // "../", are logged and not written.
            if (!target.StartsWith(gameRoot, StringComparison.OrdinalIgnoreCase))
            {
                _log.LogWarning("Skipping zip entry outside target: {Entry}", entry.FullName);
                continue;
            }

            // Directory entries end in '/' and are only created; they add nothing to doneFiles or
            // doneBytes.
            if (relative.EndsWith('/'))
            {
                Directory.CreateDirectory(target);
                continue;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            // Existing files are overwritten, so a reinstall replaces files from the archive and
            // leaves other files in place.
            entry.ExtractToFile(target, overwrite: true);
            doneBytes += entry.Length;
            doneFiles++;

            progress?.Report(new OverallProgress
            {
                CurrentFile = "Extraindo: " + entry.Name,
                FilesDone = doneFiles,
                FilesTotal = total,
                BytesReceived = doneBytes,
                BytesTotal = totalBytes,
                IsIndeterminate = totalBytes <= 0
            });
        }
    }

    /// <summary>
    /// If every entry (ignoring empty names) is nested under the same single top-level directory,
    /// returns that directory as a forward-slash prefix (e.g. "Zalsarix-Online/"). Otherwise null.
    /// </summary>
    private static string? GetCommonRootFolder(ZipArchive archive)
    {
        // Entries "A/x.dat" and "A/sub/y.dat" give "A/", while adding "readme.txt" or "B/z.dat"
        // gives null. Folder names compare case-insensitively, and an archive with no named
        // entries also gives null.
        string? common = null;
        foreach (var e in archive.Entries)
        {
            string n = e.FullName.Replace('\\', '/');
            if (n.Length == 0) continue;

            int slash = n.IndexOf('/');
            if (slash < 0) return null; // a root-level file exists → no single wrapper folder

            string folder = n[..(slash + 1)];
            if (common is null) common = folder;
            else if (!string.Equals(common, folder, StringComparison.OrdinalIgnoreCase)) return null;
        }
        return common;
    }

    private static void TryDelete(string path)
    {
        try { if (File.Exists(path)) File.Delete(path); } catch { /* ignore */ }
    }
}
