/*
 * Holds launcher configuration defaults and derives every server endpoint from BaseUrl, so
 * changing BaseUrl moves all the URLs together. IsConfigured is true only when BaseUrl is an HTTP
 * URL.
 */
using Zalsarix.Launcher.Core;

namespace Zalsarix.Launcher.Models;

public sealed class LauncherSettings
{
    public string BaseUrl { get; set; } = string.Empty;
    public string GameExe { get; set; } = "Game.exe";
    public string GameArguments { get; set; } = string.Empty;
    public string GameDir { get; set; } = "game";
    public int TimeoutSeconds { get; set; } = 30;
    public int MaxParallelDownloads { get; set; } = 3;
    public int MaxRetries { get; set; } = 4;
    public bool CloseOnLaunch { get; set; } = true;

    /// <summary>Derivados do BaseUrl.</summary>
    public string UpdatesRoot => UrlHelper.Combine(BaseUrl, "Updates");
    // Update.txt fica na raiz de Updates/.
    public string UpdateListUrl => UrlHelper.Combine(UpdatesRoot, "Update.txt");
    public string BannerPageUrl => UrlHelper.Combine(UpdatesRoot, "banner", "index.php");
    public string BannerJsonUrl => BannerPageUrl + "?json";
    /// <summary>
    /// Site info sits at the BaseUrl root, unlike the other derived endpoints, which are all under
    /// Updates.
    /// </summary>
    public string SiteInfoUrl => UrlHelper.Combine(BaseUrl, "index.php") + "?json";
    // install.php vive em Updates/banner/.
    public string InstallInfoUrl => UrlHelper.Combine(UpdatesRoot, "banner", "install.php");
    public string SelfUpdateUrl => UrlHelper.Combine(UpdatesRoot, "launcher.json");

    /// <summary>URL de um arquivo sob o mesmo prefixo Updates/ (ex.: "patch_notes.json").</summary>
    public string FileUrl(string relativePath) => UrlHelper.Combine(UpdatesRoot, relativePath);

    public bool IsConfigured => UrlHelper.IsHttp(BaseUrl);
}
