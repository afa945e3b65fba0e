/*
 * Plain progress snapshots for one file and for a whole download set. Percentages are clamped to
 * 0–100 and read as 0 when the total is unknown.
 */
namespace Zalsarix.Launcher.Models;

/// <summary>Progresso de um único arquivo.</summary>
public sealed class FileProgress
{
    public string FileName { get; set; } = string.Empty;
    public long Received { get; set; }
    public long Total { get; set; }
    public double BytesPerSecond { get; set; }

    public double Percent
        => Total > 0 ? Math.Clamp(Received / (double)Total * 100.0, 0.0, 100.0) : 0.0;
}

/// <summary>Progresso agregado de N arquivos. Thread-safe via ProgressAggregator.</summary>
public sealed class OverallProgress
{
    public string CurrentFile { get; set; } = string.Empty;
    public int FilesDone { get; set; }
    public int FilesTotal { get; set; }
    public long BytesReceived { get; set; }
    public long BytesTotal { get; set; }
    public double BytesPerSecond { get; set; }
    public bool IsIndeterminate { get; set; }

    /// <summary>
    /// An ETA exists only when the speed is above 1 B/s and bytes are still missing; e.g. 50 MB
    /// left at 10 MB/s gives 5 seconds.
    /// </summary>
    public TimeSpan? Eta
        => BytesPerSecond > 1.0 && BytesTotal > BytesReceived
            ? TimeSpan.FromSeconds((BytesTotal - BytesReceived) / BytesPerSecond)
            : null;

    public double Percent
        => BytesTotal > 0 ? Math.Clamp(BytesReceived / (double)BytesTotal * 100.0, 0.0, 100.0) : 0.0;
}
