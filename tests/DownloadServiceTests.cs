/*
 * Checks that an interrupted download resumes correctly. Each test leaves a config.ini.part file
 * in the game folder, runs the registered IDownloadService against the test server's copy, and
 * compares the finished file with the server's source bytes. The helper also asserts that the
 * .part file is gone, so every case must end with the part moved into place or removed.
 */
using Microsoft.Extensions.DependencyInjection;
using Zalsarix.Launcher.Services.Download;

namespace Zalsarix.Launcher.Tests;

public class DownloadServiceTests
{
    /// <summary>
    /// Writes part as the leftover partial file, then downloads into dest with the full expected
    /// size and no progress reporter, and returns the final bytes. The server URL comes from env,
    /// while GameDir and Services are static members of TestEnv.
    /// </summary>
    private static async Task<byte[]> Download(TestEnv env, byte[] part, long expectedSize)
    {
        var dest = Path.Combine(TestEnv.GameDir, "config.ini");
        Directory.CreateDirectory(TestEnv.GameDir);
        File.WriteAllBytes(dest + ".part", part);
        using var services = TestEnv.Services();
        await services.GetRequiredService<IDownloadService>()
            .DownloadAsync(env.Server.BaseUrl + "/Updates/config.ini", dest, expectedSize, null, default);
        Assert.False(File.Exists(dest + ".part"));
        return File.ReadAllBytes(dest);
    }

    private static byte[] Source(TestEnv env) => File.ReadAllBytes(Path.Combine(env.Server.ClientDir, "config.ini"));

    [Fact]
    public async Task A_part_file_is_resumed_from_its_length()
    {
        using var env = new TestEnv();
        var source = Source(env);
        // The marker bytes survive only if the download appends after them (206).
        var result = await Download(env, "XXXXXXXXXX"u8.ToArray(), source.Length);
        Assert.Equal("XXXXXXXXXX"u8.ToArray().Concat(source[10..]), result);
    }

    [Fact]
    public async Task A_server_that_ignores_range_restarts_the_file()
    {
        using var env = new TestEnv();
        env.Server.IgnoreRange = true;
        var source = Source(env);
        // With Range ignored the server sends the whole file, so the ten marker bytes must be
        // discarded rather than kept in front of it.
        Assert.Equal(source, await Download(env, "XXXXXXXXXX"u8.ToArray(), source.Length));
    }

    [Fact]
    public async Task A_complete_part_file_is_finished_on_416()
    {
        using var env = new TestEnv();
        var source = Source(env);
        // The part already holds every byte, so a range starting at its length asks past the end
        // of the file; the download must still finish with the complete file.
        Assert.Equal(source, await Download(env, source, source.Length));
    }
}
