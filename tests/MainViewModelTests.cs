/*
 * Drives MainViewModel end to end against a TestEnv server. Each test builds a fresh service
 * provider, resolves the view model, and awaits InitializeAsync through Started before anything
 * else. It then checks State, the localized status and button texts, and which commands can run
 * after a user action. Expected texts are built with Loc.T from resource keys, so they follow
 * whatever language the shared Loc instance currently has.
 */
using Microsoft.Extensions.DependencyInjection;
using Zalsarix.Launcher.Core;
using Zalsarix.Launcher.Models;
using Zalsarix.Launcher.ViewModels;

namespace Zalsarix.Launcher.Tests;

public class MainViewModelTests
{
    private static async Task<MainViewModel> Started(ServiceProvider services)
    {
        var vm = services.GetRequiredService<MainViewModel>();
        await vm.InitializeAsync();
        return vm;
    }

    /// <summary>
    /// Compares against Loc.T of the keys rather than literal strings, so the check holds in any
    /// current language.
    /// </summary>
    private static void AssertShows(MainViewModel vm, LauncherState state, string status, string button)
    {
        Assert.Equal(state, vm.State);
        Assert.Equal(Loc.T(status), vm.StatusText);
        Assert.Equal(Loc.T(button), vm.MainButtonText);
    }

    [Fact]
    public async Task A_first_start_installs_the_client_then_is_ready()
    {
        using var env = new TestEnv();
        using var services = TestEnv.Services();
        var vm = await Started(services);
        AssertShows(vm, LauncherState.NotInstalled, "StClientNotFound", "BtnInstall");
        // The server sends four news items but LatestNews holds three, so the view model shows
        // only part of the full list.
        Assert.Equal(4, vm.ServerInfo!.News.Count);
        Assert.Equal(3, vm.LatestNews.Count);

        // While the state is NotInstalled the main action installs the client; afterwards the same
        // button reads as play.
        await vm.MainActionCommand.ExecuteAsync(null);
        AssertShows(vm, LauncherState.Ready, "StReady", "BtnPlay");
        Assert.True(File.Exists(Path.Combine(TestEnv.GameDir, "Game.exe")));
    }

    [Fact]
    public async Task A_changed_file_is_updated_at_start()
    {
        using var env = new TestEnv();
        env.InstallClient();
        // Appending a line makes the local file differ from the server's copy, and startup alone
        // must restore it.
        File.AppendAllText(Path.Combine(TestEnv.GameDir, "data/items.dat"), "1004|Cheat|attack=999\n");
        using var services = TestEnv.Services();
        var vm = await Started(services);

        AssertShows(vm, LauncherState.Ready, "StReady", "BtnPlay");
        Assert.Equal(File.ReadAllText(Path.Combine(env.Server.ClientDir, "data/items.dat")),
            File.ReadAllText(Path.Combine(TestEnv.GameDir, "data/items.dat")));
    }

    [Fact]
    public async Task An_unreachable_server_leaves_the_installed_game_playable()
    {
        using var env = new TestEnv();
        env.InstallClient();
        // Disposing the server before startup makes every request fail. The installed client must
        // still be offered for play, with the offline status.
        env.Server.Dispose();
        using var services = TestEnv.Services();
        var vm = await Started(services);

        AssertShows(vm, LauncherState.Ready, "StOffline", "BtnPlay");
        Assert.True(vm.MainActionCommand.CanExecute(null));
    }

    [Fact]
    public async Task An_unconfigured_launcher_asks_for_launcher_txt()
    {
        // An empty launcher.txt leaves no server configured, and no TestEnv is created here. The
        // view model must disable every action and must not stay in a news-loading state.
        TestEnv.WriteLauncherTxt("");
        using var services = TestEnv.Services();
        var vm = await Started(services);

        Assert.Equal(Loc.T("StConfigure"), vm.StatusText);
        Assert.Equal(Loc.T("BtnUnavailable"), vm.MainButtonText);
        Assert.False(vm.MainActionCommand.CanExecute(null));
        Assert.False(vm.VerifyFilesCommand.CanExecute(null));
        Assert.False(vm.ReinstallCommand.CanExecute(null));
        Assert.False(vm.IsNewsLoading);
        Assert.Equal(Loc.T("ConfigureTxt"), vm.ServerText);
    }

    [Fact]
    public async Task Cancelling_an_install_leaves_it_not_installed()
    {
        using var env = new TestEnv();
        using var services = TestEnv.Services();
        var vm = await Started(services);

        // The install is started but not awaited, so Cancel runs while it is still in progress;
        // awaiting it afterwards lets the cancellation finish before the state is checked.
        var install = vm.MainActionCommand.ExecuteAsync(null);
        Assert.True(vm.CancelCommand.CanExecute(null));
        vm.CancelCommand.Execute(null);
        await install;

        AssertShows(vm, LauncherState.NotInstalled, "StCancelled", "BtnInstall");
    }

    [Fact]
    public async Task Reinstall_after_confirmation_replaces_the_game_folder()
    {
        using var env = new TestEnv();
        env.InstallClient();
        var junk = Path.Combine(TestEnv.GameDir, "junk.txt");
        File.WriteAllText(junk, "left over");
        using var services = TestEnv.Services();
        var vm = await Started(services);

        // Reinstall only shows the confirmation; the folder is replaced by ConfirmReinstall. The
        // leftover junk file proves the old folder was removed rather than patched.
        vm.ReinstallCommand.Execute(null);
        Assert.True(vm.IsReinstallConfirmVisible);
        await vm.ConfirmReinstallCommand.ExecuteAsync(null);

        Assert.False(vm.IsReinstallConfirmVisible);
        Assert.False(File.Exists(junk));
        AssertShows(vm, LauncherState.Ready, "StReady", "BtnPlay");
    }

    [Fact]
    public async Task Play_starts_the_game_and_asks_to_close()
    {
        // These options turn on close-on-launch and pass arguments; off Windows the game writes
        // those arguments to ran.txt.
        using var env = new TestEnv("closeonlaunch=true\nargs=-connect stand-in");
        env.InstallClient();
        using var services = TestEnv.Services();
        var vm = await Started(services);
        var closeRequested = false;
        vm.CloseRequested += () => closeRequested = true;

        await vm.MainActionCommand.ExecuteAsync(null);

        Assert.True(closeRequested);
        Assert.Equal(LauncherState.Launching, vm.State);
        if (!OperatingSystem.IsWindows())
        {
            // The stand-in game is a shell script: it runs where sh does.
            var ran = Path.Combine(TestEnv.GameDir, "ran.txt");
            // Polls up to 50 times at 100 ms, about five seconds, because the game runs as a
            // separate process and may write its file after the command returns.
            for (int i = 0; i < 50 && !File.Exists(ran); i++) await Task.Delay(100);
            Assert.Equal("ran: -connect stand-in", File.ReadAllText(ran).Trim());
        }
    }

    [Fact]
    public async Task Switching_language_rebuilds_the_texts()
    {
        using var env = new TestEnv();
        env.InstallClient();
        using var services = TestEnv.Services();
        var vm = await Started(services);
        // The finally block puts the shared Loc.Instance back to Pt, so tests that run later start
        // from the same language.
        try
        {
            // Both the status and the button text must be rebuilt on the switch itself, without
            // calling InitializeAsync again.
            vm.SetLanguageCommand.Execute(AppLanguage.En);
            Assert.Equal(("Ready to play.", "PLAY"), (vm.StatusText, vm.MainButtonText));
            vm.SetLanguageCommand.Execute(AppLanguage.Pt);
            Assert.Equal(("Pronto para jogar.", "JOGAR"), (vm.StatusText, vm.MainButtonText));
        }
        finally { Loc.Instance.SetLanguage(AppLanguage.Pt); }
    }
}
