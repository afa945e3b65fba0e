// STAND-IN: the game's web server. The real one is PHP on the game's host and can't be had here.
// This small HttpListener server serves the same layout from a folder:
//   <root>/client/...          the game client; Updates/Update.txt is computed from it
//   <root>/Update.txt          served instead of the computed list, when present
//   <root>/banner.json         Updates/banner/index.php
//   <root>/install.json        Updates/banner/install.php (else made up, pointing at Updates/client.zip)
//   <root>/launcher.json       Updates/launcher.json
//   <root>/client.zip          Updates/client.zip (else zipped from client/ under one top-level folder)
//   any other Updates/<path>   <root>/client/<path>, else <root>/<path>, with Range support
// "{base}" in a served JSON or list file stands for this server's address.
using System.IO.Compression;
using System.IO.Hashing;
using System.Net;
using System.Text;

namespace Zalsarix.Stubs;

public sealed class GameServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _root;

    public GameServer(string root, int port)
    {
        _root = Path.GetFullPath(root);
        BaseUrl = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(BaseUrl + "/");
    }

    public string BaseUrl { get; }
    public string ClientDir => Path.Combine(_root, "client");

    /// <summary>Answers a ranged request with the whole file, as some servers do.</summary>
    public bool IgnoreRange { get; set; }

    public static void Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out var port))
        {
            Console.WriteLine("usage: GameServer <port> [root folder]   (root defaults to the sample folder)");
            return;
        }
        var root = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "sample");
        using var server = new GameServer(root, port);
        server.Start();
        Console.WriteLine($"Serving {root} at {server.BaseUrl}/ (launcher.txt: url={server.BaseUrl}); Ctrl+C stops.");
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        stop.Wait();
    }

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(LoopAsync);
    }

    public void Dispose() => _listener.Close();

    private async Task LoopAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Handle(ctx));
        }
    }

    private void Handle(HttpListenerContext ctx)
    {
        try { Route(ctx); }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex);
            try { ctx.Response.StatusCode = 500; } catch (Exception) { /* headers already sent */ }
        }
        finally
        {
            try { ctx.Response.Close(); } catch (Exception) { /* client went away */ }
        }
    }

    private void Route(HttpListenerContext ctx)
    {
        var path = Uri.UnescapeDataString(ctx.Request.Url!.AbsolutePath).TrimStart('/');
        const string prefix = "Updates/";
        if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || path.Contains(".."))
        {
            ctx.Response.StatusCode = 404;
            return;
        }
        switch (path[prefix.Length..])
        {
            case "Update.txt": WriteDataFile(ctx, "Update.txt", UpdateList); break;
            case "banner/index.php": WriteDataFile(ctx, "banner.json"); break;
            case "banner/install.php": WriteDataFile(ctx, "install.json", InstallInfo); break;
            case "launcher.json": WriteDataFile(ctx, "launcher.json"); break;
            case "client.zip": WriteFile(ctx, ClientZip()); break;
            case var rel:
                var file = Path.Combine(ClientDir, rel);
                WriteFile(ctx, File.Exists(file) ? file : Path.Combine(_root, rel));
                break;
        }
    }

    /// <summary>One line a client file: path|size|CRC-32.</summary>
    private string UpdateList()
    {
        var sb = new StringBuilder("# path|size|crc32\n");
        foreach (var file in Directory.EnumerateFiles(ClientDir, "*", SearchOption.AllDirectories).Order())
        {
            var rel = Path.GetRelativePath(ClientDir, file).Replace('\\', '/');
            sb.Append($"{rel}|{new FileInfo(file).Length}|{Crc32.HashToUInt32(File.ReadAllBytes(file)):x8}\n");
        }
        return sb.ToString();
    }

    private string InstallInfo()
    {
        var size = new FileInfo(ClientZip()).Length;
        return $"{{\"version\":\"1.0\",\"url\":\"{BaseUrl}/Updates/client.zip\",\"size\":\"{size} B\",\"size_bytes\":{size}}}";
    }

    private string ClientZip()
    {
        var packed = Path.Combine(_root, "client.zip");
        if (File.Exists(packed)) return packed;
        var zip = Path.Combine(Path.GetTempPath(), $"zalsarix-client-{Environment.ProcessId}-{_listener.GetHashCode()}.zip");
        lock (_listener)
        {
            File.Delete(zip);
            ZipFile.CreateFromDirectory(ClientDir, zip, CompressionLevel.Fastest, includeBaseDirectory: true);
        }
        return zip;
    }

    /// <summary>The data folder's file when present, else what <paramref name="made"/> makes, else 404.</summary>
    private void WriteDataFile(HttpListenerContext ctx, string name, Func<string>? made = null)
    {
        var file = Path.Combine(_root, name);
        if (File.Exists(file)) WriteText(ctx, File.ReadAllText(file).Replace("{base}", BaseUrl));
        else if (made is not null) WriteText(ctx, made());
        else ctx.Response.StatusCode = 404;
    }

    private static void WriteText(HttpListenerContext ctx, string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes);
    }

    /// <summary>The whole file (200), or from "Range: bytes=N-" on (206); 416 past its end.</summary>
    private void WriteFile(HttpListenerContext ctx, string file)
    {
        if (!File.Exists(file)) { ctx.Response.StatusCode = 404; return; }
        using var fs = File.OpenRead(file);
        long from = 0;
        var range = ctx.Request.Headers["Range"];
        if (!IgnoreRange && range is not null && range.StartsWith("bytes=") && long.TryParse(range[6..].TrimEnd('-'), out from))
        {
            if (from >= fs.Length)
            {
                ctx.Response.StatusCode = 416;
                ctx.Response.AddHeader("Content-Range", $"bytes */{fs.Length}");
                return;
            }
            ctx.Response.StatusCode = 206;
            ctx.Response.AddHeader("Content-Range", $"bytes {from}-{fs.Length - 1}/{fs.Length}");
            fs.Seek(from, SeekOrigin.Begin);
        }
        ctx.Response.ContentLength64 = fs.Length - from;
        fs.CopyTo(ctx.Response.OutputStream);
    }
}
