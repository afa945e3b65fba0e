/*
 * Describes an installer download. It is valid only with an HTTP download URL, and SizeBytes
 * starts at -1.
 */
using Zalsarix.Launcher.Core;

namespace Zalsarix.Launcher.Models;

public sealed class InstallManifest
{
    public string Version { get; set; } = string.Empty;
    public string DownloadUrl { get; set; } = string.Empty;
    public long SizeBytes { get; set; } = -1;
    public string? Size { get; set; }

    public bool IsValid => UrlHelper.IsHttp(DownloadUrl);
}
