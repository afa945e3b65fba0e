using System.Diagnostics;
using Zalsarix.Launcher.Core;
using Zalsarix.Launcher.Helpers;
using Zalsarix.Launcher.Models;
using Zalsarix.Launcher.Services.Api;
using Zalsarix.Launcher.Services.Config;
using Zalsarix.Launcher.Services.Game;
using Zalsarix.Launcher.Services.Install;
using Zalsarix.Launcher.Services.SelfUpdate;
using Zalsarix.Launcher.Services.Update;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace Zalsarix.Launcher.ViewModels;

/// <summary>The launcher's main flow: self-update, check, patch, install and play.</summary>
public sealed partial class MainViewModel : ObservableObject
{
    private const int LatestNewsCount = 3;

    private readonly IConfigService _config;
    private readonly IApiService _api;
    private readonly IUpdateService _update;
    private readonly IInstallService _install;
    private readonly ISelfUpdateService _selfUpdate;
    private readonly IGameLauncher _game;
    private readonly ILogger<MainViewModel> _log;

    // Texts are kept as how to build them, so a language switch rebuilds them.
    private Func<string> _status = () => Loc.T("StStarting");
    private string _buttonKey = "BtnChecking";
    private CancellationTokenSource? _cts;
    private IProgress<OverallProgress>? _progress;

    public MainViewModel(IConfigService config, IApiService api, IUpdateService update,
        IInstallService install, ISelfUpdateService selfUpdate, IGameLauncher game, ILogger<MainViewModel> log)
    {
        _config = config;
        _api = api;
        _update = update;
        _install = install;
        _selfUpdate = selfUpdate;
        _game = game;
        _log = log;
        _statusText = _status();
        _mainButtonText = Loc.T(_buttonKey);
        Loc.LanguageChanged += OnLanguageChanged;
    }

    /// <summary>Asks the window to close (launcher updated, or game launched).</summary>
    public event Action? CloseRequested;

    /// <summary>For {Binding Loc[Key]} in the window.</summary>
    public Loc Loc => Loc.Instance;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanCancel))]
    [NotifyCanExecuteChangedFor(nameof(MainActionCommand), nameof(CancelCommand))]
    private LauncherState _state = LauncherState.Initializing;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(MainActionCommand), nameof(VerifyFilesCommand), nameof(ReinstallCommand))]
    private bool _isBusy;

    [ObservableProperty] private string _statusText;
    [ObservableProperty] private string _mainButtonText;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LatestNews), nameof(IsNewsLoading))]
    private ServerInfo? _serverInfo;

    [ObservableProperty] private LauncherView _currentView = LauncherView.Home;
    [ObservableProperty] private bool _isSettingsOpen;
    [ObservableProperty] private bool _isReinstallConfirmVisible;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsProgressVisible))]
    private OverallProgress? _progressInfo;
    [ObservableProperty] private double _progressPercent;
    [ObservableProperty] private bool _isProgressIndeterminate;
    [ObservableProperty] private string _progressBytesText = string.Empty;
    [ObservableProperty] private string _progressSpeedText = string.Empty;
    [ObservableProperty] private string _progressEtaText = string.Empty;

    public bool IsProgressVisible => ProgressInfo is not null;
    public bool CanCancel => State is LauncherState.Updating or LauncherState.Installing;
    public IReadOnlyList<NewsItem> LatestNews => ServerInfo?.News.Take(LatestNewsCount).ToList() ?? [];
    public bool IsNewsLoading => ServerInfo is null && _config.Settings.IsConfigured;
    public string ServerText => _config.Settings.IsConfigured ? _config.Settings.BaseUrl : Loc.T("ConfigureTxt");
    public string ExecutableText => _config.Settings.GameExe;

    /// <summary>The window calls this once loaded.</summary>
    public Task InitializeAsync() => RunAsync(async ct =>
    {
        SetStatus("StStarting");
        SetStatus("StUpdatingLauncher");
        if (await _selfUpdate.CheckAndApplyAsync(ct))
        {
            CloseRequested?.Invoke();
            return;
        }
        if (!_config.Settings.IsConfigured)
        {
            SetStatus("StConfigure");
            SetButton("BtnUnavailable");
            return;
        }
        ServerInfo = await _api.GetServerInfoAsync(ct);
        await CheckAsync(ct);
    });

    private bool CanMainAction()
        => !IsBusy && _buttonKey != "BtnUnavailable"
           && State is LauncherState.NotInstalled or LauncherState.Ready or LauncherState.Error;

    [RelayCommand(CanExecute = nameof(CanMainAction))]
    private Task MainAction() => State switch
    {
        LauncherState.NotInstalled => RunAsync(ct => InstallAsync("BtnInstalling", ct)),
        LauncherState.Ready => RunAsync(_ => Play()),
        _ => RunAsync(CheckAsync),
    };

    [RelayCommand(CanExecute = nameof(CanCancel))]
    private void Cancel() => _cts?.Cancel();

    private bool CanStartOperation() => !IsBusy && _config.Settings.IsConfigured;

    [RelayCommand(CanExecute = nameof(CanStartOperation))]
    private Task VerifyFiles() => RunAsync(CheckAsync);

    [RelayCommand(CanExecute = nameof(CanStartOperation))]
    private void Reinstall() => IsReinstallConfirmVisible = true;

    [RelayCommand]
    private void CancelReinstall() => IsReinstallConfirmVisible = false;

    [RelayCommand]
    private Task ConfirmReinstall()
    {
        IsReinstallConfirmVisible = false;
        return RunAsync(async ct =>
        {
            State = LauncherState.Installing;
            SetButton("BtnReinstalling");
            SetStatus("StRemovingInstall");
            var dir = _config.GameDirectory;
            await Task.Run(() =>
            {
                try { if (Directory.Exists(dir)) Directory.Delete(dir, recursive: true); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    _log.LogError(ex, "Could not delete {Dir}", dir);
                    throw LauncherException.Loc("ErrDeleteGameDir");
                }
            }, ct);
            await InstallAsync("BtnReinstalling", ct);
        });
    }

    [RelayCommand] private void ShowHome() => CurrentView = LauncherView.Home;
    [RelayCommand] private void ShowNews() => CurrentView = LauncherView.News;
    [RelayCommand] private void ToggleSettings() => IsSettingsOpen = !IsSettingsOpen;
    [RelayCommand] private void SetLanguage(AppLanguage language) => Loc.Instance.SetLanguage(language);
    [RelayCommand] private void OpenGameFolder() => Open(_config.GameDirectory);
    [RelayCommand] private void OpenLogs() => Open(AppPaths.LogsDir);

    [RelayCommand]
    private void OpenLink(string? url)
    {
        if (url is not null && UrlHelper.IsHttp(url)) Open(url);
    }

    private async Task CheckAsync(CancellationToken ct)
    {
        if (!_update.IsInstalled())
        {
            State = LauncherState.NotInstalled;
            SetStatus("StClientNotFound");
            SetButton("BtnInstall");
            return;
        }

        State = LauncherState.CheckingUpdates;
        SetStatus("StCheckingUpdates");
        SetButton("BtnChecking");
        IReadOnlyList<RemoteFile> manifest;
        try { manifest = await _update.FetchManifestAsync(ct); }
        catch (LauncherException ex)
        {
            _log.LogWarning(ex, "Update check failed; offline");
            SetStatus("StOffline");
            if (_game.CanLaunch()) { State = LauncherState.Ready; SetButton("BtnPlay"); }
            else { State = LauncherState.Error; SetButton("BtnRetry"); }
            return;
        }

        State = LauncherState.Verifying;
        SetStatus("StCheckingFiles");
        var patch = await _update.ComputePatchAsync(manifest, _progress, ct);
        var skipped = 0;
        if (patch.Count > 0)
        {
            State = LauncherState.UpdateAvailable;
            SetStatus("StFilesToUpdate", patch.Count);
            State = LauncherState.Updating;
            SetStatus("StDownloadingUpdate");
            SetButton("BtnUpdating");
            skipped = (await _update.ApplyPatchAsync(patch, _progress, ct)).SkippedCount;
        }

        State = LauncherState.Ready;
        SetButton("BtnPlay");
        if (skipped == 1) SetStatus("StReadySkippedOne");
        else if (skipped > 1) SetStatus("StReadySkippedMany", skipped);
        else SetStatus("StReady");
    }

    private async Task InstallAsync(string buttonKey, CancellationToken ct)
    {
        State = LauncherState.Installing;
        SetButton(buttonKey);
        SetStatus("StGettingInstallInfo");
        var manifest = await _install.FetchInstallInfoAsync(ct);
        if (manifest is null || !manifest.IsValid)
        {
            State = LauncherState.NotInstalled;
            SetStatus("StInstallUnavailable");
            SetButton("BtnUnavailable");
            return;
        }
        SetStatus("StInstallingClient", manifest.Version, manifest.Size ?? Format.Bytes(manifest.SizeBytes));
        await _install.InstallAsync(manifest, _progress, ct);
        await CheckAsync(ct);
    }

    private Task Play()
    {
        State = LauncherState.Launching;
        SetStatus("StLaunching");
        _game.Launch();
        if (_config.Settings.CloseOnLaunch) CloseRequested?.Invoke();
        else
        {
            State = LauncherState.Ready;
            SetStatus("StReady");
        }
        return Task.CompletedTask;
    }

    /// <summary>Runs one operation: busy while it runs, cancellable, its errors shown.</summary>
    private async Task RunAsync(Func<CancellationToken, Task> work)
    {
        using var cts = _cts = new CancellationTokenSource();
        // Created here, on the caller's (UI) thread, so reports come back to it.
        _progress = new Progress<OverallProgress>(ShowProgress);
        IsBusy = true;
        try
        {
            await work(cts.Token);
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            _log.LogInformation("Operation cancelled");
            SetStatus("StCancelled");
            var installed = _update.IsInstalled();
            State = installed ? LauncherState.Ready : LauncherState.NotInstalled;
            SetButton(installed ? "BtnPlay" : "BtnInstall");
        }
        catch (LauncherException ex)
        {
            _log.LogError(ex, "Operation failed");
            Fail(() => ex.LocalizedMessage);
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Unexpected error");
            Fail(() => Loc.T("StUnexpectedError", ex.Message));
        }
        finally
        {
            _cts = null;
            _progress = null;
            IsBusy = false;
            ProgressInfo = null;
        }
    }

    private void Fail(Func<string> message)
    {
        State = LauncherState.Error;
        _status = message;
        StatusText = message();
        SetButton("BtnRetry");
    }

    private void ShowProgress(OverallProgress p)
    {
        // A report posted before the operation ended may arrive after it.
        if (!IsBusy) return;
        ProgressInfo = p;
        ProgressPercent = p.Percent;
        IsProgressIndeterminate = p.IsIndeterminate;
        ProgressBytesText = $"{Format.Bytes(p.BytesReceived)} / {Format.Bytes(p.BytesTotal)}";
        ProgressSpeedText = Format.Speed(p.BytesPerSecond);
        ProgressEtaText = Format.Duration(p.Eta);
    }

    private void SetStatus(string key, params object[] args)
    {
        _status = () => Loc.T(key, args);
        StatusText = _status();
    }

    private void SetButton(string key)
    {
        _buttonKey = key;
        MainButtonText = Loc.T(key);
        MainActionCommand.NotifyCanExecuteChanged();
    }

    private void OnLanguageChanged()
    {
        StatusText = _status();
        MainButtonText = Loc.T(_buttonKey);
        OnPropertyChanged(nameof(ServerText));
    }

    private void Open(string target)
    {
        try { Process.Start(new ProcessStartInfo(target) { UseShellExecute = true }); }
        catch (Exception ex) { _log.LogWarning(ex, "Could not open {Target}", target); }
    }
}
