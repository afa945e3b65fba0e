/*
 * Turns byte counts, speeds and durations into short display strings, and parses size text back
 * into bytes. Negative or missing values show as "--", which matches ParseSize returning -1 for
 * unknown.
 */
using System.Globalization;

namespace Zalsarix.Launcher.Helpers;

public static class Format
{
    private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

    public static string Bytes(long bytes)
    {
        if (bytes < 0) return "--";
        double v = bytes;
        int i = 0;
        // Divides by 1024 until the value is below 1024 or the unit is TB; e.g. 1536 becomes 1.5
        // at index 1, shown as "1.5 KB" with an invariant dot.
        while (v >= 1024 && i < Units.Length - 1) { v /= 1024; i++; }
        return i == 0 ? $"{v:0} {Units[i]}"
                      : v.ToString("0.##", CultureInfo.InvariantCulture) + " " + Units[i];
    }

    public static string Speed(double bytesPerSecond)
        => bytesPerSecond > 0 ? Bytes((long)bytesPerSecond) + "/s" : "--";

    public static string Duration(TimeSpan? span)
    {
        if (span is null || span.Value.TotalSeconds < 1) return "--";
        var t = span.Value;
        // Uses TotalHours so spans over a day still show in full, e.g. "26h 5m".
        if (t.TotalHours >= 1) return $"{(int)t.TotalHours}h {t.Minutes}m";
        if (t.TotalMinutes >= 1) return $"{t.Minutes}m {t.Seconds}s";
        return $"{t.Seconds}s";
    }

    /// <summary>Aceita "1.2 GB", "244.2MB", "980 KB", "1234567". -1 se inválido/desconhecido.</summary>
    public static long ParseSize(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return -1;
        var s = text.Trim().Replace(",", ".").ToUpperInvariant();
        double mult = 1;
        foreach (var (suffix, m) in new[] { ("TB", 1024.0 * 1024 * 1024 * 1024), ("GB", 1024.0 * 1024 * 1024),
                                            ("MB", 1024.0 * 1024), ("KB", 1024.0), ("B", 1.0) })
        {
            // Longer suffixes are tested first so "MB" is not matched as "B"; e.g. "1,5 mb"
            // becomes "1.5" times 1048576, which is 1572864.
            if (s.EndsWith(suffix, StringComparison.Ordinal)) { mult = m; s = s[..^suffix.Length].Trim(); break; }
        }
        return double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? (long)(v * mult) : -1;
    }
}
