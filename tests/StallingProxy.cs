using System.Net;

namespace Zalsarix.Launcher.Tests;

/// <summary>
/// Test-only: passes each GET on to the stand-in server, answering the first file request
/// (anything but Update.txt) only after a delay.
/// </summary>
public sealed class StallingProxy : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly HttpClient _client = new();
    private int _fileRequests;

    public StallingProxy(string upstream, TimeSpan stall)
    {
        BaseUrl = $"http://127.0.0.1:{TestEnv.FreePort()}";
        _listener.Prefixes.Add(BaseUrl + "/");
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Answer(ctx, upstream, stall));
            }
        });
    }

    public string BaseUrl { get; }
    public int FileRequests => _fileRequests;

    private async Task Answer(HttpListenerContext ctx, string upstream, TimeSpan stall)
    {
        try
        {
            var path = ctx.Request.RawUrl!;
            // Interlocked keeps the shared count right when requests arrive together; only the one
            // that takes it to 1 waits.
            if (!path.EndsWith("Update.txt") && Interlocked.Increment(ref _fileRequests) == 1)
                await Task.Delay(stall);
            // Only the body is passed on; upstream status and headers such as Content-Range are
            // not copied.
            var body = await _client.GetByteArrayAsync(upstream + path);
            await ctx.Response.OutputStream.WriteAsync(body);
            ctx.Response.Close();
        }
        catch (Exception) { } // the launcher gave up on this request
    }

    public void Dispose()
    {
        _listener.Close();
        _client.Dispose();
    }
}
