using System.Threading;
using System.Threading.Tasks;
using Zalsarix.Launcher.Models;

namespace Zalsarix.Launcher.Services.Api;

public interface IApiService
{
    /// <summary>
    /// The token cancels the status request.
    /// </summary>
    Task<ServerInfo> GetServerInfoAsync(CancellationToken ct);

    /// <summary>URL da página de banner do servidor.</summary>
    string BannerPageUrl { get; }
}
