using System.Threading;
using System.Threading.Tasks;
using Zalsarix.Launcher.Models;

namespace Zalsarix.Launcher.Services.Install;

public interface IInstallService
{
    /// <summary>
    /// Gets the install manifest that InstallAsync then installs; null when install.php gives nothing readable.
    /// </summary>
    Task<InstallManifest?> FetchInstallInfoAsync(CancellationToken ct);
    Task InstallAsync(InstallManifest manifest, System.IProgress<OverallProgress>? progress, CancellationToken ct);
}
