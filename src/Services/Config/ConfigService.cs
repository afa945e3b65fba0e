/*
 * Reads the launcher's key=value text configuration once, caches it, and derives the game folder
 * and executable path from it. Settings calls Load lazily on first access, and Load stores its
 * result in _settings on every path, so later reads all see the same object. ResolveConfigPath
 * picks the file, and each line that is not a comment is either split into a key and value for
 * ApplyKeyValue or taken as a bare base URL. Unrecognised keys and invalid values leave the
 * defaults of a fresh LauncherSettings in place.
 */
using System;
using System.IO;
using Zalsarix.Launcher.Core;
using Zalsarix.Launcher.Models;
using Microsoft.Extensions.Logging;

namespace Zalsarix.Launcher.Services.Config;

public sealed class ConfigService : IConfigService
{
    private readonly ILogger<ConfigService> _log;
    /// <summary>
    /// Null until Load runs; Load assigns it even when the file is missing or cannot be read.
    /// </summary>
    private LauncherSettings? _settings;

    public ConfigService(ILogger<ConfigService> log) => _log = log;

    public LauncherSettings Settings => _settings ??= Load();

    public string GameDirectory
    {
        get
        {
            var specified = Settings.GameDir;
            // An empty or whitespace GameDir means the base folder itself. A relative one such as
            // "game" is combined with AppPaths.BaseDir and normalised, while a rooted one is used
            // unchanged.
            if (string.IsNullOrWhiteSpace(specified))
                return AppPaths.BaseDir;
            return Path.IsPathRooted(specified) ? specified : Path.GetFullPath(Path.Combine(AppPaths.BaseDir, specified));
        }
    }

    public string GameExecutablePath => Path.Combine(GameDirectory, Settings.GameExe);

    public LauncherSettings Load()
    {
        var settings = new LauncherSettings();
        var path = ResolveConfigPath();
        if (path is null)
        {
            _log.LogWarning("launcher.txt not found. The launcher will start unconfigured.");
            _settings = settings;
            return settings;
        }

        try
        {
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#') || line.StartsWith("//")) continue;

                int eq = line.IndexOf('=');
                if (eq > 0 && !line[..eq].Contains("://"))
                {
                    var key = line[..eq].Trim();
                    var value = line[(eq + 1)..].Trim();
                    ApplyKeyValue(settings, key, value);
                }
                else if (UrlHelper.IsHttp(line) && string.IsNullOrEmpty(settings.BaseUrl))
                {
                    // Legacy format: a bare base URL line.
                    settings.BaseUrl = line.TrimEnd('/');
                }
            }

            _log.LogInformation("Loaded config from {Path}. BaseUrl='{BaseUrl}', GameExe='{Exe}'",
                path, settings.BaseUrl, settings.GameExe);
        }
        catch (Exception ex)
        {
            // On a read failure, whatever was parsed before the exception is kept.
            _log.LogError(ex, "Failed reading launcher.txt at {Path}", path);
        }

        // _settings must be set before GameDirectory is read below, because GameDirectory goes
        // through Settings, which would otherwise call Load again.
        _settings = settings;
        _log.LogInformation("Game directory: {Dir}", GameDirectory);
        return settings;
    }

    // Prefers AppPaths.LauncherTxt, falling back to launcher.txt in the current directory.
    private static string? ResolveConfigPath()
    {
        if (File.Exists(AppPaths.LauncherTxt))
            return AppPaths.LauncherTxt;

        var devPath = Path.Combine(Directory.GetCurrentDirectory(), "launcher.txt");
        return File.Exists(devPath) ? devPath : null;
    }

    private void ApplyKeyValue(LauncherSettings s, string key, string value)
    {
        // Keys match case-insensitively and each has a short alias. Values that fail the checks
        // below are dropped silently, so parallel=32 or timeout=0 keep the previous value.
        switch (key.ToLowerInvariant())
        {
            case "baseurl":
            case "url":
                if (UrlHelper.IsHttp(value)) s.BaseUrl = value.TrimEnd('/');
                break;
            case "gameexe":
            case "exe":
                if (value.Length > 0) s.GameExe = value;
                break;
            case "gamedir":
            case "dir":
                s.GameDir = value;
                break;
            case "gameargs":
            case "args":
                s.GameArguments = value;
                break;
            case "timeout":
                if (int.TryParse(value, out var t) && t > 0) s.TimeoutSeconds = t;
                break;
            case "parallel":
            case "maxparallel":
                if (int.TryParse(value, out var p) && p is > 0 and <= 16) s.MaxParallelDownloads = p;
                break;
            case "retries":
            case "maxretries":
                if (int.TryParse(value, out var r) && r >= 0) s.MaxRetries = r;
                break;
            case "closeonlaunch":
                if (bool.TryParse(value, out var c)) s.CloseOnLaunch = c;
                break;
            default:
                _log.LogDebug("Ignoring unknown launcher.txt key '{Key}'", key);
                break;
        }
    }
}
