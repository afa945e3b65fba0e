/*
 * Covers the launcher's self-update check only through outcomes where CheckAndApplyAsync returns
 * false. These are: a version that is not newer, a newer version with only a relative path, a
 * reply that is not JSON, a missing launcher.json, a download that times out, and an unconfigured
 * launcher. IsNewer is also checked on its own as a numeric version comparison.
 */
using Microsoft.Extensions.DependencyInjection;
using Zalsarix.Launcher.Services.SelfUpdate;

namespace Zalsarix.Launcher.Tests;

/// <summary>Never applies an update over the test host: only the paths that return false.</summary>
public class SelfUpdateServiceTests
{
    /// <summary>
    /// The first two versions are not newer than CurrentVersion, given the bounds checked in the
    /// last test. The third is newer but gives only a relative path under a different key. The last
    /// two cases are an HTML page and a deleted file.
    /// </summary>
    [Theory]
    [InlineData("{ \"version\": \"1.0.0\", \"url\": \"{base}/Updates/launcher/new.exe\" }")]
    [InlineData("{ \"version\": \"0.9.5\", \"download\": \"{base}/Updates/launcher/new.exe\" }")]
    [InlineData("{ \"version\": \"9.0.0\", \"link\": \"launcher/new.exe\" }")]
    [InlineData("<html>not found</html>")]
    [InlineData(null)]
    public async Task No_update_is_applied(string? launcherJson)
    {
        using var env = new TestEnv();
        var file = Path.Combine(env.Root, "launcher.json");
        if (launcherJson is null) File.Delete(file);
        else File.WriteAllText(file, launcherJson);
        using var services = TestEnv.Services();
        Assert.False(await services.GetRequiredService<ISelfUpdateService>().CheckAndApplyAsync(default));
    }

    [Fact]
    public async Task A_launcher_download_that_times_out_is_no_update()
    {
        // A one-second timeout against a four-second stall makes the request give up long before
        // the proxy would answer.
        using var env = new TestEnv("timeout=1");
        using var proxy = new StallingProxy(env.Server.BaseUrl, TimeSpan.FromSeconds(4));
        // The proxy never answers this path: the download can only time out.
        File.WriteAllText(Path.Combine(env.Root, "launcher.json"),
            $"{{ \"version\": \"9.0.0\", \"url\": \"{proxy.BaseUrl}/Updates/launcher/none.exe\" }}");
        using var services = TestEnv.Services();
        Assert.False(await services.GetRequiredService<ISelfUpdateService>().CheckAndApplyAsync(default));
    }

    [Fact]
    public async Task An_unconfigured_launcher_does_not_look()
    {
        TestEnv.WriteLauncherTxt("# no url yet");
        using var services = TestEnv.Services();
        Assert.False(await services.GetRequiredService<ISelfUpdateService>().CheckAndApplyAsync(default));
    }

    [Fact]
    public void Versions_compare_by_number()
    {
        // Compares part by part as numbers, so 10 beats 9 in the third part, whereas ordering
        // "1.0.10" and "1.0.9" as text would put them the other way round.
        Assert.True(SelfUpdateService.IsNewer("1.0.10", new Version(1, 0, 9)));
        Assert.False(SelfUpdateService.IsNewer("1.0.9", new Version(1, 0, 10)));
        // Taken together, these two lines place CurrentVersion at 1.0.0 or above but below 1.0.1.
        Assert.False(SelfUpdateService.IsNewer("1.0.0", SelfUpdateService.CurrentVersion));
        Assert.True(SelfUpdateService.IsNewer("1.0.1", SelfUpdateService.CurrentVersion));
    }
}
