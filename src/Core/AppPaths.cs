/*
 * Resolves the launcher's folder and file paths from the executable's directory. The paths are
 * only computed here; EnsureCreated must run before anything writes logs, temp or cache files.
 */
namespace Zalsarix.Launcher.Core;

/// <summary>Diretórios do launcher (todos relativos ao executável).</summary>
public static class AppPaths
{
    /// <summary>
    /// BaseDirectory normally ends with a separator, and trimming it keeps BaseDir itself free of a
    /// trailing one.
    /// </summary>
    public static string BaseDir { get; } =
        AppContext.BaseDirectory.TrimEnd('\\', '/');

    public static string LogsDir { get; } = Path.Combine(BaseDir, "logs");
    public static string TempDir { get; } = Path.Combine(BaseDir, "temp");
    public static string CacheDir { get; } = Path.Combine(BaseDir, "cache");
    public static string LanguageFile { get; } = Path.Combine(CacheDir, "language.txt");
    public static string LauncherTxt { get; } = Path.Combine(BaseDir, "launcher.txt");
    public static string LogFile { get; } = Path.Combine(LogsDir, "launcher.log");

    public static void EnsureCreated()
    {
        Directory.CreateDirectory(LogsDir);
        Directory.CreateDirectory(TempDir);
        Directory.CreateDirectory(CacheDir);
    }
}
