/*
 * Starts the game executable whose path and folder come from IConfigService, throwing a localised
 * LauncherException when the file is missing. CanLaunch performs the same existence check without
 * throwing.
 */
using System.Diagnostics;
using System.IO;
using Zalsarix.Launcher.Core;
using Zalsarix.Launcher.Services.Config;
using Microsoft.Extensions.Logging;

namespace Zalsarix.Launcher.Services.Game;

public sealed class GameLauncher : IGameLauncher
{
    private readonly IConfigService _config;
    private readonly ILogger<GameLauncher> _log;

    public GameLauncher(IConfigService config, ILogger<GameLauncher> log)
    {
        _config = config;
        _log = log;
    }

    public bool CanLaunch() => File.Exists(_config.GameExecutablePath);

    public void Launch()
    {
        string exe = _config.GameExecutablePath;
        if (!File.Exists(exe))
            throw LauncherException.Loc("ErrGameExeNotFound", exe);

        // The game's own folder is the working directory, so relative paths it uses resolve there;
        // arguments are passed unchanged from the settings.
        var psi = new ProcessStartInfo
        {
            FileName = exe,
            Arguments = _config.Settings.GameArguments,
            WorkingDirectory = _config.GameDirectory,
            UseShellExecute = true
        };
        Process.Start(psi);
        _log.LogInformation("Launched game: {Exe} {Args}", exe, _config.Settings.GameArguments);
    }
}
