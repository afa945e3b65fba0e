/*
 * Contract for the launcher's HTTP access. It exposes a shared HttpClient plus GET helpers that
 * return the raw response, text, bytes, deserialized JSON or just a content length.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsarix.Launcher.Services.Net;

public interface IHttpService
{
    HttpClient Client { get; }
    /// <summary>
    /// The configure callback receives the request before it is sent, so a caller can add headers
    /// there.
    /// </summary>
    Task<HttpResponseMessage> GetAsync(
        string url,
        HttpCompletionOption completion,
        Action<HttpRequestMessage>? configure,
        CancellationToken ct);

    Task<string> GetStringAsync(string url, CancellationToken ct);
    Task<byte[]> GetBytesAsync(string url, CancellationToken ct);

    /// <summary>Usa <c>If-Modified-Since</c> quando fornecido.</summary>
    Task<byte[]?> GetBytesIfModifiedAsync(string url, DateTimeOffset? ifModifiedSince, CancellationToken ct);
    Task<T?> GetJsonAsync<T>(string url, CancellationToken ct);

    Task<long?> GetContentLengthAsync(string url, CancellationToken ct);
}
