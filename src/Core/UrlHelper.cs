/*
 * Joins a base URL and path segments with single slashes, and checks whether a string is an
 * absolute http or https URL.
 */
using System;

namespace Zalsarix.Launcher.Core;

public static class UrlHelper
{
    public static string Combine(string baseUrl, params string[] segments)
    {
        var url = (baseUrl ?? string.Empty).TrimEnd('/', '\\');
        foreach (var raw in segments)
        {
            if (string.IsNullOrWhiteSpace(raw))
                continue;
            var seg = raw.Replace('\\', '/').Trim('/');
            if (seg.Length == 0)
                continue;
            url = $"{url}/{seg}";
        }
        return url;
    }

    public static bool IsHttp(string url)
        => Uri.TryCreate(url, UriKind.Absolute, out var u)
           && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps);
}
