using Zalsarix.Launcher.Models;

namespace Zalsarix.Launcher.Services.Config;

public interface IConfigService
{
    /// <summary>
    /// Current settings. Load() replaces them with a fresh read.
    /// </summary>
    LauncherSettings Settings { get; }

    /// <summary>Pasta onde o jogo está instalado.</summary>
    string GameDirectory { get; }

    /// <summary>Caminho do executável do jogo.</summary>
    string GameExecutablePath { get; }

    /// <summary>Recarrega as configurações.</summary>
    LauncherSettings Load();
}
