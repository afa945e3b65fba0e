using System.Text.RegularExpressions;

namespace Zalsarix.Launcher.Core;

/// <summary>Turns a Google Drive share link into its direct-download link.</summary>
public static class GoogleDrive
{
    // ".../file/d/<id>/view..." or "...?id=<id>" (open?id=, uc?id=).
    private static readonly Regex FileId = new(@"/file/d/([\w-]+)|[?&]id=([\w-]+)", RegexOptions.Compiled);

    /// <summary>
    /// Any other URL comes back unchanged, and so does a link already resolved.
    /// </summary>
    public static string Resolve(string url)
    {
        if (!UrlHelper.IsHttp(url)) return url;
        var uri = new Uri(url);
        if (!uri.Host.Equals("drive.google.com", StringComparison.OrdinalIgnoreCase)) return url;
        if (uri.AbsolutePath.Equals("/uc", StringComparison.OrdinalIgnoreCase) && url.Contains("export=download")) return url;

        var m = FileId.Match(url);
        if (!m.Success) return url;
        var id = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
        return $"https://drive.google.com/uc?export=download&id={id}";
    }
}
