using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using Zalsarix.Launcher.Core;
using Zalsarix.Stubs;

// Tests share AppPaths' folders (launcher.txt, game/ next to the test assembly): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalsarix.Launcher.Tests;

/// <summary>
/// The stand-in server on a copy of its sample data, launcher.txt pointing at it, an empty game folder.
/// </summary>
public sealed class TestEnv : IDisposable
{
    public TestEnv(string settings = "retries=1\ncloseonlaunch=false")
    {
        Root = Directory.CreateTempSubdirectory("zalsarix-").FullName;
        CopyDir(Path.Combine(AppContext.BaseDirectory, "sample"), Root);
        Server = new GameServer(Root, FreePort());
        Server.Start();
        DeleteDir(GameDir);
        WriteLauncherTxt($"url={Server.BaseUrl}\n{settings}");
    }

    public GameServer Server { get; }
    public string Root { get; }
    public static string GameDir => Path.Combine(AppPaths.BaseDir, "game");

    public static void WriteLauncherTxt(string text) => File.WriteAllText(AppPaths.LauncherTxt, text);

    /// <summary>The services exactly as the program composes them.</summary>
    public static ServiceProvider Services() => Composition.BuildServices();

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public void InstallClient() => CopyDir(Server.ClientDir, GameDir);

    public void Dispose()
    {
        Server.Dispose();
        DeleteDir(Root);
        DeleteDir(GameDir);
        File.Delete(AppPaths.LauncherTxt);
    }

    private static void CopyDir(string from, string to)
    {
        foreach (var file in Directory.EnumerateFiles(from, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target, overwrite: true);
        }
    }

    private static void DeleteDir(string dir)
    {
        if (Directory.Exists(dir)) Directory.Delete(dir, recursive: true);
    }
}
