using System.Net;
using System.Net.Http;
using Zalsarix.Launcher.Services.Config;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Zalsarix.Launcher.Services.Net;

public sealed class HttpService : IHttpService
{
    private readonly ILogger<HttpService> _log;

    public HttpService(IConfigService config, ILogger<HttpService> log)
    {
        _log = log;
        Client = new HttpClient { Timeout = TimeSpan.FromSeconds(config.Settings.TimeoutSeconds) };
    }

    public HttpClient Client { get; }

    public Task<HttpResponseMessage> GetAsync(string url, HttpCompletionOption completion,
        Action<HttpRequestMessage>? configure, CancellationToken ct)
    {
        var req = new HttpRequestMessage(HttpMethod.Get, url);
        configure?.Invoke(req);
        // Any status comes back: callers read 200/206/416 themselves.
        return Client.SendAsync(req, completion, ct);
    }

    /// <summary>Empty on an HTTP error, a timeout or a network failure.</summary>
    public async Task<string> GetStringAsync(string url, CancellationToken ct)
    {
        try
        {
            using var resp = await Client.GetAsync(url, ct).ConfigureAwait(false);
            if (resp.IsSuccessStatusCode)
                return await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            _log.LogWarning("GET {Url} returned HTTP {Status}", url, (int)resp.StatusCode);
        }
        catch (Exception ex) when (!ct.IsCancellationRequested && ex is HttpRequestException or TaskCanceledException)
        {
            _log.LogWarning(ex, "GET {Url} failed", url);
        }
        return string.Empty;
    }

    public Task<byte[]> GetBytesAsync(string url, CancellationToken ct) => Client.GetByteArrayAsync(url, ct);

    /// <summary>Null when the server answers 304 Not Modified.</summary>
    public async Task<byte[]?> GetBytesIfModifiedAsync(string url, DateTimeOffset? ifModifiedSince, CancellationToken ct)
    {
        using var resp = await GetAsync(url, HttpCompletionOption.ResponseContentRead,
            req => req.Headers.IfModifiedSince = ifModifiedSince, ct).ConfigureAwait(false);
        if (resp.StatusCode == HttpStatusCode.NotModified) return null;
        resp.EnsureSuccessStatusCode();
        return await resp.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
    }

    public async Task<T?> GetJsonAsync<T>(string url, CancellationToken ct)
    {
        var body = await GetStringAsync(url, ct).ConfigureAwait(false);
        try { return JsonConvert.DeserializeObject<T>(body); }
        catch (JsonException ex)
        {
            _log.LogWarning(ex, "Body of {Url} is not a {Type}", url, typeof(T).Name);
            return default;
        }
    }

    public async Task<long?> GetContentLengthAsync(string url, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(HttpMethod.Head, url);
        using var resp = await Client.SendAsync(req, ct).ConfigureAwait(false);
        return resp.Content.Headers.ContentLength;
    }
}
