using Zalsarix.Launcher.Core;
using Zalsarix.Launcher.Services.Api;
using Zalsarix.Launcher.Services.Config;
using Zalsarix.Launcher.Services.Download;
using Zalsarix.Launcher.Services.Game;
using Zalsarix.Launcher.Services.Hashing;
using Zalsarix.Launcher.Services.Install;
using Zalsarix.Launcher.Services.Net;
using Zalsarix.Launcher.Services.SelfUpdate;
using Zalsarix.Launcher.Services.Update;
using Zalsarix.Launcher.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;

namespace Zalsarix.Launcher;

/// <summary>Logging and services, as App builds them; free of WPF so tests build the same.</summary>
public static class Composition
{
    public static ServiceProvider BuildServices()
    {
        var fileLogger = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.File(AppPaths.LogFile, shared: true)
            .CreateLogger();

        var services = new ServiceCollection();
        services.AddLogging(b => b.SetMinimumLevel(LogLevel.Debug).AddSerilog(fileLogger, dispose: true));

        services.AddSingleton<IConfigService, ConfigService>();
        services.AddSingleton<IHttpService, HttpService>();
        services.AddSingleton<IHashService, HashService>();
        services.AddSingleton<IDownloadService, DownloadService>();
        services.AddSingleton<IApiService, ApiService>();
        services.AddSingleton<IUpdateService, UpdateService>();
        services.AddSingleton<IInstallService, InstallService>();
        services.AddSingleton<ISelfUpdateService, SelfUpdateService>();
        services.AddSingleton<IGameLauncher, GameLauncher>();
        services.AddSingleton<MainViewModel>();
        return services.BuildServiceProvider();
    }
}
