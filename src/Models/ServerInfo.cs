/*
 * Data shapes for server status, social links, background image and news, filled by ApiService
 * from a JSON response.
 */
namespace Zalsarix.Launcher.Models;

public sealed class ServerInfo
{
    public string ServerName { get; set; } = "Zalsarix";
    public string? Status { get; set; }
    public int? OnlinePlayers { get; set; }

    // Links sociais
    public string? Discord { get; set; }
    public string? Site { get; set; }
    public string? Support { get; set; }
    public string? Facebook { get; set; }
    public string? Instagram { get; set; }
    public string? YouTube { get; set; }
    public string? WhatsApp { get; set; }

    public string? BackgroundImageUrl { get; set; }
    public string? LastUpdate { get; set; }
    public List<NewsItem> News { get; set; } = new();

    /// <summary>
    /// Four status spellings count as online, compared case-insensitively; e.g. "on" and "TRUE"
    /// match, while "offline", "0" or null do not.
    /// </summary>
    public bool IsOnline => string.Equals(Status, "ONLINE", StringComparison.OrdinalIgnoreCase)
                         || string.Equals(Status, "ON", StringComparison.OrdinalIgnoreCase)
                         || string.Equals(Status, "1", StringComparison.OrdinalIgnoreCase)
                         || string.Equals(Status, "true", StringComparison.OrdinalIgnoreCase);
}

public sealed class NewsItem
{
    /// <summary>
    /// Defaults to NEWS, the same tag ApiService uses when an item has none.
    /// </summary>
    public string Tag { get; set; } = "NEWS";
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? ImageUrl { get; set; }
    public string? Date { get; set; }
    public string? Url { get; set; }
}
