/*
 * Contract for checking for a launcher self-update and applying it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Zalsarix.Launcher.Services.SelfUpdate;

public interface ISelfUpdateService
{
    Task<bool> CheckAndApplyAsync(CancellationToken ct);
}
