using System.Diagnostics;
using Zalsarix.Launcher.Core;
using Zalsarix.Launcher.Services.Config;
using Zalsarix.Launcher.Services.Download;
using Zalsarix.Launcher.Services.Net;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Zalsarix.Launcher.Services.SelfUpdate;

public sealed class SelfUpdateService : ISelfUpdateService
{
    private readonly IConfigService _config;
    private readonly IHttpService _http;
    private readonly IDownloadService _download;
    private readonly ILogger<SelfUpdateService> _log;

    public SelfUpdateService(IConfigService config, IHttpService http, IDownloadService download,
        ILogger<SelfUpdateService> log)
    {
        _config = config;
        _http = http;
        _download = download;
        _log = log;
    }

    /// <summary>This launcher's own version, from the build file.</summary>
    public static Version CurrentVersion { get; } =
        typeof(SelfUpdateService).Assembly.GetName().Version ?? new Version(1, 0, 0);

    public async Task<bool> CheckAndApplyAsync(CancellationToken ct)
    {
        DeleteLeftover();
        if (!_config.Settings.IsConfigured) return false;

        string url;
        try
        {
            var json = await _http.GetStringAsync(_config.Settings.SelfUpdateUrl, ct).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(json)) return false;
            var o = JObject.Parse(json);
            url = (string?)(o["url"] ?? o["download"] ?? o["link"]) ?? string.Empty;
            if (!UrlHelper.IsHttp(url) || !IsNewer((string?)o["version"], CurrentVersion)) return false;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.LogWarning(ex, "Launcher update check failed");
            return false;
        }

        var current = Environment.ProcessPath ?? throw LauncherException.Loc("ErrCurrentExe");
        var fresh = current + ".new";
        var old = current + ".old";
        _log.LogInformation("Updating the launcher from {Url}", url);
        try
        {
            await _download.DownloadAsync(url, fresh, -1, null, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (!(ex is OperationCanceledException && ct.IsCancellationRequested))
        {
            _log.LogWarning(ex, "Launcher update download failed");
            return false;
        }

        // A running file can be renamed on Windows, not overwritten.
        File.Delete(old);
        File.Move(current, old);
        File.Move(fresh, current);
        Process.Start(new ProcessStartInfo(current, Environment.GetCommandLineArgs().Skip(1)) { UseShellExecute = false });
        return true;
    }

    /// <summary>Whether the version text names a newer version than current (1.0.10 &gt; 1.0.9).</summary>
    public static bool IsNewer(string? version, Version current)
        => Version.TryParse(version?.Trim().TrimStart('v', 'V'), out var v) && v > current;

    private void DeleteLeftover()
    {
        try
        {
            if (Environment.ProcessPath is { } p && File.Exists(p + ".old")) File.Delete(p + ".old");
        }
        catch (Exception ex) { _log.LogDebug(ex, "Could not delete the old launcher"); }
    }
}
