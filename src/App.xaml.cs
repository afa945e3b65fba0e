using System.Windows;
using System.Windows.Threading;
using Zalsarix.Launcher.Core;
using Zalsarix.Launcher.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalsarix.Launcher;

public partial class App : Application
{
    private ServiceProvider? _services;
    private ILogger<App>? _log;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        AppPaths.EnsureCreated();
        _services = Composition.BuildServices();
        _log = _services.GetRequiredService<ILogger<App>>();
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += (_, args) => ShowUnexpected(args.ExceptionObject as Exception);
        _log.LogInformation("Launcher {Version} starting", typeof(App).Assembly.GetName().Version);

        var vm = _services.GetRequiredService<MainViewModel>();
        var window = new MainWindow { DataContext = vm };
        vm.CloseRequested += window.Close;
        window.Loaded += async (_, _) => await vm.InitializeAsync();
        MainWindow = window;
        window.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _services?.Dispose();
        base.OnExit(e);
    }

    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        ShowUnexpected(e.Exception);
        e.Handled = true;
    }

    private void ShowUnexpected(Exception? ex)
    {
        _log?.LogCritical(ex, "Unhandled exception");
        MessageBox.Show($"{Loc.T("ErrUnexpectedTitle")}\n\n{ex?.Message}", "Zalsarix",
            MessageBoxButton.OK, MessageBoxImage.Error);
    }
}
