/*
 * Downloads one URL to a destination file with resume support: bytes go into a sibling ".part"
 * file, and only a complete transfer is moved over the destination. DownloadAsync measures any
 * existing part file and asks for the rest through OpenAsync. It then uses the status code to
 * decide whether to append, restart from zero or treat the part as already finished.
 * CopyToPartAsync streams the body and reports throttled, smoothed progress, and Finalize performs
 * the move. Access problems on the destination are rethrown as FileInUseException carrying the
 * file name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Zalsarix.Launcher.Core;
using Zalsarix.Launcher.Helpers;
using Zalsarix.Launcher.Models;
using Zalsarix.Launcher.Services.Net;
using Microsoft.Extensions.Logging;

namespace Zalsarix.Launcher.Services.Download;

public sealed class DownloadService : IDownloadService
{
    private const int BufferSize = 64 * 1024;
    private static readonly TimeSpan ReportInterval = TimeSpan.FromMilliseconds(150);

    private readonly IHttpService _http;
    private readonly ILogger<DownloadService> _log;

    public DownloadService(IHttpService http, ILogger<DownloadService> log)
    {
        _http = http;
        _log = log;
    }

    public async Task DownloadAsync(string url, string destinationPath, long expectedSize,
        IProgress<FileProgress>? progress, CancellationToken ct)
    {
        string resolved = GoogleDrive.Resolve(url);
        string name = Path.GetFileName(destinationPath);

        try
        {
            // Assumes destinationPath has a directory component; a directory that cannot be
            // created is reported as the file being in use.
            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            throw new FileInUseException(name, ex);
        }

        string partPath = destinationPath + ".part";

        // SafeLength yields 0 when no part file exists or it cannot be read, which makes OpenAsync
        // send no Range header.
        long existing = SafeLength(partPath);
        HttpResponseMessage resp = await OpenAsync(resolved, existing, ct).ConfigureAwait(false);
        try
        {
            // A plain 200 to a ranged request carries the whole file. existing is therefore reset,
            // and CopyToPartAsync opens the part with FileMode.Create, truncating the old bytes
            // instead of appending.
            if (existing > 0 && resp.StatusCode == HttpStatusCode.OK)
            {
                // Server ignored Range → restart from zero.
                existing = 0;
            }
            else if (existing > 0 && resp.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                // Partial file is already complete or invalid.
                resp.Dispose();
                // With a known size, the part counts as complete when it already holds at least
                // that many bytes. Otherwise it is discarded and the whole file is requested again
                // without a Range.
                if (expectedSize > 0 && existing >= expectedSize)
                {
                    Finalize(partPath, destinationPath);
                    progress?.Report(new FileProgress { FileName = name, Received = existing, Total = existing });
                    return;
                }
                SafeDelete(partPath);
                existing = 0;
                resp = await OpenAsync(resolved, 0, ct).ConfigureAwait(false);
            }

            if (!resp.IsSuccessStatusCode && resp.StatusCode != HttpStatusCode.PartialContent)
            {
                throw LauncherException.Loc("ErrDownloadFailed", (int)resp.StatusCode, name);
            }

            long contentLength = resp.Content.Headers.ContentLength ?? -1L;
            // The Content-Length of a 206 response counts only the remaining bytes, so the resumed
            // prefix is added: 4 MB on disk plus a 6 MB body gives a total of 10 MB. Without the
            // header the caller's expectedSize is used, where 0 or less means unknown.
            long total = contentLength >= 0 ? existing + contentLength : expectedSize;
            await CopyToPartAsync(resp, partPath, name, existing, total, progress, ct).ConfigureAwait(false);
            Finalize(partPath, destinationPath);

            // A final report is always sent, because the throttled loop may have skipped the last
            // chunks.
            progress?.Report(new FileProgress { FileName = name, Received = total > 0 ? total : existing, Total = total > 0 ? total : existing });
            _log.LogInformation("Downloaded {File} ({Size})", name, Format.Bytes(SafeLength(destinationPath)));
        }
        catch (UnauthorizedAccessException ex)
        {
            throw new FileInUseException(name, ex);
        }
        finally
        {
            resp.Dispose();
        }
    }

    private async Task CopyToPartAsync(HttpResponseMessage resp, string partPath, string name,
        long existing, long total, IProgress<FileProgress>? progress, CancellationToken ct)
    {
        var mode = existing > 0 ? FileMode.Append : FileMode.Create;
        // FileShare.None keeps other writers off the part file while the body is copied.
        await using var file = new FileStream(partPath, mode, FileAccess.Write, FileShare.None, BufferSize, useAsync: true);
        await using var net = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);

        var buffer = new byte[BufferSize];
        long received = existing;
        var sw = Stopwatch.StartNew();
        TimeSpan lastReport = TimeSpan.Zero;
        long lastBytes = received;
        double speed = 0;

        int read;
        while ((read = await net.ReadAsync(buffer.AsMemory(0, BufferSize), ct).ConfigureAwait(false)) > 0)
        {
            await file.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
            received += read;

            TimeSpan t = sw.Elapsed;
            // Progress is reported at most once per ReportInterval. Speed is an exponential
            // average weighting the previous value 0.7 and the latest interval 0.3, so 1000 B/s
            // followed by 2000 B/s gives 1300 B/s.
            if (t - lastReport >= ReportInterval)
            {
                double dt = (t - lastReport).TotalSeconds;
                double inst = dt > 0 ? (received - lastBytes) / dt : 0;
                speed = speed <= 0 ? inst : speed * 0.7 + inst * 0.3; // smoothed
                progress?.Report(new FileProgress
                {
                    FileName = name,
                    Received = received,
                    Total = total,
                    BytesPerSecond = speed
                });
                lastReport = t;
                lastBytes = received;
            }
        }

        await file.FlushAsync(ct).ConfigureAwait(false);
    }

    private Task<HttpResponseMessage> OpenAsync(string url, long from, CancellationToken ct)
        => _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, req =>
        {
            // A Range of "bytes=from-" asks for everything from that offset to the end; a fresh
            // download sends no header.
            if (from > 0)
                req.Headers.Range = new RangeHeaderValue(from, null);
        }, ct);

    private static void Finalize(string partPath, string destinationPath)
    {
        // A read-only flag on an existing destination would make the overwrite fail, so it is
        // cleared first. If the move still fails, the part file is deleted and the next attempt
        // downloads from the start.
        ClearReadOnly(destinationPath);
        try
        {
            File.Move(partPath, destinationPath, overwrite: true);
        }
        catch (IOException ex)
        {
            SafeDelete(partPath);
            throw new FileInUseException(Path.GetFileName(destinationPath), ex);
        }
        catch (UnauthorizedAccessException ex)
        {
            SafeDelete(partPath);
            throw new FileInUseException(Path.GetFileName(destinationPath), ex);
        }
    }

    private static long SafeLength(string path)
    {
        try { return File.Exists(path) ? new FileInfo(path).Length : 0; }
        catch { return 0; }
    }

    private static void SafeDelete(string path)
    {
        try { if (File.Exists(path)) File.Delete(path); } catch { /* cleanup best-effort */ }
    }

    private static void ClearReadOnly(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                var attrs = File.GetAttributes(path);
                if (attrs.HasFlag(FileAttributes.ReadOnly))
                    File.SetAttributes(path, attrs & ~FileAttributes.ReadOnly);
            }
        }
        catch { /* ignore */ }
    }
}
