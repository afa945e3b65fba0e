/*
 * Checks two things: that Google Drive share links are rewritten to direct downloads, and that
 * launcher.txt is parsed into settings. The config test writes launcher.txt itself instead of
 * using TestEnv, so a finally block deletes the file and later tests don't read it.
 */
using Zalsarix.Launcher.Core;
using Zalsarix.Launcher.Services.Config;
using Microsoft.Extensions.DependencyInjection;

namespace Zalsarix.Launcher.Tests;

public class CoreTests
{
    [Theory]
    [InlineData("https://drive.google.com/file/d/AbC-12_x/view?usp=sharing")]
    [InlineData("https://drive.google.com/open?id=AbC-12_x")]
    [InlineData("https://drive.google.com/uc?id=AbC-12_x")]
    public void GoogleDrive_share_links_become_direct_downloads(string link)
    {
        var direct = GoogleDrive.Resolve(link);
        Assert.Equal("https://drive.google.com/uc?export=download&id=AbC-12_x", direct);
        // Resolving the direct form again returns it unchanged, so the rewrite can safely be
        // applied twice.
        Assert.Equal(direct, GoogleDrive.Resolve(direct));
    }

    [Fact]
    public void GoogleDrive_leaves_other_urls_alone()
    {
        // A query parameter named id is not enough to make a URL count as a Drive link.
        Assert.Equal("http://127.0.0.1:1/Updates/client.zip?id=5", GoogleDrive.Resolve("http://127.0.0.1:1/Updates/client.zip?id=5"));
    }

    [Fact]
    public void Config_reads_launcher_txt()
    {
        TestEnv.WriteLauncherTxt("# comment\n// comment\n\nhttp://game.test/root/\nexe=Play.exe\ndir=client\nargs=-w 1\n" +
                                 "timeout=abc\nparallel=99\nretries=2\ncloseonlaunch=false\nunknown=1\nurl=ftp://other\n");
        try
        {
            using var services = TestEnv.Services();
            var config = services.GetRequiredService<IConfigService>();
            var s = config.Settings;
            Assert.Equal("http://game.test/root", s.BaseUrl);
            Assert.Equal("Play.exe", s.GameExe);
            Assert.Equal("-w 1", s.GameArguments);
            // "abc" is not a number, so the timeout stays at 30; parallel=99 likewise ends up as
            // 3.
            Assert.Equal(30, s.TimeoutSeconds);
            Assert.Equal(3, s.MaxParallelDownloads);
            Assert.Equal(2, s.MaxRetries);
            Assert.False(s.CloseOnLaunch);
            Assert.Equal(Path.Combine(AppPaths.BaseDir, "client", "Play.exe"), config.GameExecutablePath);
            // The update list URL is built from the base URL after its trailing slash has been
            // removed.
            Assert.Equal("http://game.test/root/Updates/Update.txt", s.UpdateListUrl);
        }
        finally { File.Delete(AppPaths.LauncherTxt); }
    }
}
