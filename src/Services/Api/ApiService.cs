/*
 * Fetches the banner JSON endpoint and maps its loosely named fields onto a ServerInfo.
 * GetServerInfoAsync starts from defaults and merges the response through TryMergeAsync. It then
 * moves an Instagram link found in the Facebook field and turns a relative background path into an
 * absolute URL. Each field accepts several alternative keys, and a missing or blank value keeps
 * the previous value.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Zalsarix.Launcher.Core;
using Zalsarix.Launcher.Models;
using Zalsarix.Launcher.Services.Config;
using Zalsarix.Launcher.Services.Net;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Zalsarix.Launcher.Services.Api;

public sealed class ApiService : IApiService
{
    private readonly IConfigService _config;
    private readonly IHttpService _http;
    private readonly ILogger<ApiService> _log;

    public ApiService(IConfigService config, IHttpService http, ILogger<ApiService> log)
    {
        _config = config;
        _http = http;
        _log = log;
    }

    public string BannerPageUrl => _config.Settings.BannerPageUrl;

    public async Task<ServerInfo> GetServerInfoAsync(CancellationToken ct)
    {
        var info = new ServerInfo();
        var s = _config.Settings;

        // A blank or non-JSON response leaves info at its defaults instead of throwing.
        await TryMergeAsync(s.BannerJsonUrl, info, ct).ConfigureAwait(false);

        // Link do instagram vindo no campo facebook e sem instagram específico
        if (string.IsNullOrWhiteSpace(info.Instagram))
        {
            // Runs after the merge, so it applies only when the payload had no usable instagram
            // key.
            if (info.Facebook?.Contains("instagram.com", StringComparison.OrdinalIgnoreCase) == true)
            {
                info.Instagram = info.Facebook;
                info.Facebook = null;
            }
        }

        // Relative paths are joined to BaseUrl, not to the banner URL.
        info.BackgroundImageUrl = ResolveUrl(info.BackgroundImageUrl);
        return info;
    }

    private async Task TryMergeAsync(string url, ServerInfo info, CancellationToken ct)
    {
        var raw = await _http.GetStringAsync(url, ct).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(raw)) return;

        JObject o;
        try { o = JObject.Parse(raw); }
        catch (Exception ex) { _log.LogWarning(ex, "Non-JSON response from {Url}", url); return; }

        // The ?? fallbacks keep earlier values, so a missing key never erases a default such as
        // the server name.
        info.ServerName = Str(o, "server_name", "nome_servidor", "servername", "name") ?? info.ServerName;
        info.Status = Str(o, "status", "server_status") ?? info.Status;
        info.OnlinePlayers = Int(o, "online_players", "players", "online", "jogadores_online") ?? info.OnlinePlayers;

        info.Discord = Str(o, "discord", "discord_url") ?? info.Discord;
        info.Site = Str(o, "site", "website", "site_url") ?? info.Site;
        info.Support = Str(o, "support", "suporte", "support_url") ?? info.Support;
        info.Facebook = Str(o, "facebook") ?? info.Facebook;
        info.Instagram = Str(o, "instagram") ?? info.Instagram;
        info.YouTube = Str(o, "youtube", "yt") ?? info.YouTube;
        info.WhatsApp = Str(o, "whatsapp", "whats") ?? info.WhatsApp;

        info.BackgroundImageUrl = Str(o, "fundo_url", "background", "image", "banner", "fundo") ?? info.BackgroundImageUrl;

        info.LastUpdate = Str(o, "last_update", "ultima_atualizacao", "updated_at") ?? info.LastUpdate;

        // Aceita array em "news" | "noticias" | "updates"
        if ((o["news"] ?? o["noticias"] ?? o["updates"]) is JArray arr)
        {
            // Only the first present key among news, noticias and updates is used, and only when
            // it is an array. Entries that are not objects are skipped, and tags are uppercased.
            foreach (var t in arr.OfType<JObject>())
            {
                info.News.Add(new NewsItem
                {
                    Tag = (Str(t, "tag", "type", "categoria") ?? "NEWS").ToUpperInvariant(),
                    Title = Str(t, "title", "titulo") ?? string.Empty,
                    Description = CleanExcerpt(Str(t, "description", "subtitle", "desc", "texto", "subtitulo")),
                    ImageUrl = ResolveUrl(Str(t, "image", "img", "thumb", "imagem")),
                    Date = Str(t, "date", "data"),
                    Url = Str(t, "url", "link"),
                });
            }
            _log.LogInformation("Loaded {Count} news items from {Url}", info.News.Count, url);
        }
    }

    /// <summary>
    /// Blank values become null, HTTP URLs pass through unchanged, and anything else is treated as
    /// a path under BaseUrl.
    /// </summary>
    private string? ResolveUrl(string? value)
        => string.IsNullOrWhiteSpace(value) ? null
         : UrlHelper.IsHttp(value) ? value
         : UrlHelper.Combine(_config.Settings.BaseUrl, value);

    private static string CleanExcerpt(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return string.Empty;
        // Replaces Markdown-like symbols with spaces and collapses whitespace; e.g. "**New** map_"
        // becomes "New map".
        s = Regex.Replace(s, @"[#*_>`~]+", " ");
        s = Regex.Replace(s, @"\s+", " ");
        return s.Trim();
    }

    // Lookup case-insensitive por múltiplas chaves.
    private static string? Str(JObject o, params string[] keys)
    {
        // Keys are tried in order and the first non-null, non-blank value wins. Non-string tokens
        // come back through ToString, so a number is returned as its text.
        foreach (var k in keys)
            if (o.TryGetValue(k, StringComparison.OrdinalIgnoreCase, out var v) &&
                v.Type != JTokenType.Null &&
                v.ToString() is var s &&
                !string.IsNullOrWhiteSpace(s))
                return s;
        return null;
    }

    private static int? Int(JObject o, params string[] keys)
    {
        foreach (var k in keys)
            if (o.TryGetValue(k, StringComparison.OrdinalIgnoreCase, out var v))
            {
                // Accepts JSON integers or numeric strings such as "12". A key whose value cannot
                // be parsed falls through to the next key.
                if (v.Type == JTokenType.Integer) return v.Value<int>();
                if (int.TryParse(v.ToString(), out var p)) return p;
            }
        return null;
    }
}
