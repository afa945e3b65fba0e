/*
 * Tests the update and install services against the TestEnv server. The areas covered are parsing
 * the Update.txt list, finding local files that are missing or differ, applying the patch with
 * retries, and unpacking client.zip. FetchManifestAsync feeds ComputePatchAsync, whose result
 * ApplyPatchAsync consumes, and a fully successful apply returns the shared PatchResult.Empty
 * instance. Failures surface as a LauncherException carrying a resource key.
 */
using System.IO.Compression;
using Microsoft.Extensions.DependencyInjection;
using Zalsarix.Launcher.Core;
using Zalsarix.Launcher.Models;
using Zalsarix.Launcher.Services.Install;
using Zalsarix.Launcher.Services.Update;

namespace Zalsarix.Launcher.Tests;

public class UpdateServiceTests
{
    /// <summary>
    /// A Progress with no handler, passed wherever the update methods take a reporter.
    /// </summary>
    private static readonly IProgress<OverallProgress> NoProgress = new Progress<OverallProgress>();

    private static string GamePath(string relative) => Path.Combine(TestEnv.GameDir, relative);

    [Fact]
    public async Task Missing_and_changed_files_are_patched()
    {
        using var env = new TestEnv();
        env.InstallClient();
        File.Delete(GamePath("data/map01.dat"));
        var config = File.ReadAllText(GamePath("config.ini"));
        File.WriteAllText(GamePath("config.ini"), config.Replace("1280", "1920"));
        using var services = TestEnv.Services();
        var update = services.GetRequiredService<IUpdateService>();

        var manifest = await update.FetchManifestAsync(default);
        var patch = await update.ComputePatchAsync(manifest, NoProgress, default);
        // Sorted by path so that the patch order does not matter to the check; the deleted file is
        // reported as Missing and the edited one as HashMismatch.
        Assert.Equal([("config.ini", PatchReason.HashMismatch), ("data/map01.dat", PatchReason.Missing)],
            patch.Select(p => (p.File.RelativePath, p.Reason)).OrderBy(p => p.RelativePath));

        var result = await update.ApplyPatchAsync(patch, NoProgress, default);
        Assert.Same(PatchResult.Empty, result);
        // A second compute over the same manifest must find nothing left to patch.
        Assert.Empty(await update.ComputePatchAsync(manifest, NoProgress, default));
    }

    [Fact]
    public async Task Install_unpacks_the_client_and_validates_it()
    {
        using var env = new TestEnv();
        // Packed under one top-level folder, with an entry that would land outside the game folder.
        using (var zip = ZipFile.Open(Path.Combine(env.Root, "client.zip"), ZipArchiveMode.Create))
        {
            zip.CreateEntryFromFile(Path.Combine(env.Server.ClientDir, "Game.exe"), "pack/Game.exe");
            zip.CreateEntryFromFile(Path.Combine(env.Server.ClientDir, "data/items.dat"), "pack/data/items.dat");
            // This empty entry climbs out of the pack folder; installing must not create it beside
            // the game folder.
            zip.CreateEntry("pack/../outside.txt");
        }
        using var services = TestEnv.Services();
        var install = services.GetRequiredService<IInstallService>();

        var manifest = await install.FetchInstallInfoAsync(default);
        Assert.NotNull(manifest);
        await install.InstallAsync(manifest, null, default); // no progress reporter is allowed

        Assert.True(services.GetRequiredService<IUpdateService>().IsInstalled());
        Assert.True(File.Exists(GamePath("data/items.dat")));
        // No pack folder remaining means the single top-level folder was flattened into the game
        // folder.
        Assert.False(Directory.Exists(GamePath("pack")));
        Assert.False(File.Exists(Path.Combine(AppPaths.BaseDir, "outside.txt")));
        // Post-install validation fetched what the zip lacked.
        Assert.True(File.Exists(GamePath("config.ini")));
    }

    [Fact]
    public async Task An_unreachable_update_list_gives_ErrUpdateList()
    {
        using var env = new TestEnv();
        env.Server.Dispose();
        using var services = TestEnv.Services();
        var ex = await Assert.ThrowsAsync<LauncherException>(
            () => services.GetRequiredService<IUpdateService>().FetchManifestAsync(default));
        Assert.Equal("ErrUpdateList", ex.Key);
    }

    [Fact]
    public async Task The_update_list_skips_comments_and_reads_sizes()
    {
        using var env = new TestEnv();
        // Lines starting with # or //, and blank lines, are skipped, and fields split on | are
        // trimmed. Sizes may carry units, with 1 KB counted as 1024, so 1.5 KB gives 1536. The hex
        // hash is classed as Crc32, an empty hash as Unknown, and a line with no size gets -1.
        File.WriteAllText(Path.Combine(env.Root, "Update.txt"),
            "# comment\r\n// comment\r\n\r\nconfig.ini|58| A6E18899 \r\ndata/items.dat|1.5 KB|\r\nGame.exe\r\n");
        using var services = TestEnv.Services();
        var files = await services.GetRequiredService<IUpdateService>().FetchManifestAsync(default);

        Assert.Equal(3, files.Count);
        Assert.Equal(("config.ini", 58L, "A6E18899", HashKind.Crc32), (files[0].RelativePath, files[0].Size, files[0].Hash, files[0].HashKind));
        Assert.Equal((1536L, HashKind.Unknown), (files[1].Size, files[1].HashKind));
        Assert.Equal(("Game.exe", -1L), (files[2].RelativePath, files[2].Size));
    }

    [Fact]
    public async Task A_file_that_cannot_be_replaced_is_skipped_and_the_rest_patched()
    {
        using var env = new TestEnv();
        env.InstallClient();
        File.Delete(GamePath("config.ini"));
        // A directory standing at the file's path makes replacing it fail. The result must list
        // that file as skipped while the other missing file is still written.
        Directory.CreateDirectory(GamePath("config.ini/locked"));
        File.Delete(GamePath("data/map01.dat"));
        using var services = TestEnv.Services();
        var update = services.GetRequiredService<IUpdateService>();

        var patch = await update.ComputePatchAsync(await update.FetchManifestAsync(default), NoProgress, default);
        var result = await update.ApplyPatchAsync(patch, NoProgress, default);

        Assert.Equal(["config.ini"], result.SkippedFiles);
        Assert.True(File.Exists(GamePath("data/map01.dat")));
    }

    [Fact]
    public async Task A_download_that_times_out_is_retried()
    {
        using var env = new TestEnv();
        using var proxy = new StallingProxy(env.Server.BaseUrl, TimeSpan.FromSeconds(4));
        // Routes requests through a proxy that stalls for four seconds while the timeout is one
        // second. Exactly two file requests with the file in place show one timed-out try followed
        // by a successful retry.
        TestEnv.WriteLauncherTxt($"url={proxy.BaseUrl}\ntimeout=1\nretries=2");
        env.InstallClient();
        File.Delete(GamePath("data/map01.dat"));
        using var services = TestEnv.Services();
        var update = services.GetRequiredService<IUpdateService>();

        var patch = await update.ComputePatchAsync(await update.FetchManifestAsync(default), NoProgress, default);
        Assert.Same(PatchResult.Empty, await update.ApplyPatchAsync(patch, NoProgress, default));
        Assert.Equal(2, proxy.FileRequests);
        Assert.True(File.Exists(GamePath("data/map01.dat")));
    }

    [Fact]
    public async Task A_file_still_corrupt_after_the_retries_gives_ErrCorrupted()
    {
        using var env = new TestEnv();
        // With this single entry the downloaded file never passes verification, so after the
        // retries ApplyPatchAsync throws ErrCorrupted instead of listing the file as skipped.
        File.WriteAllText(Path.Combine(env.Root, "Update.txt"), "config.ini|58|00000000\n");
        using var services = TestEnv.Services();
        var update = services.GetRequiredService<IUpdateService>();

        var patch = await update.ComputePatchAsync(await update.FetchManifestAsync(default), NoProgress, default);
        var ex = await Assert.ThrowsAsync<LauncherException>(() => update.ApplyPatchAsync(patch, NoProgress, default));
        Assert.Equal("ErrCorrupted", ex.Key);
    }
}
