/*
 * Merges byte deltas and file completions from concurrent downloads into throttled OverallProgress
 * snapshots for one sink. The byte and file counters use Interlocked outside the lock. The current
 * name, the last emit time and the smoothed speed live under _gate, so only one snapshot is built
 * at a time. AddDelta emits at most every 150 ms and FileCompleted emits at once. ReportFinal
 * belongs last, because it shows completion.
 */
using System.Diagnostics;
using System.Threading;
using Zalsarix.Launcher.Models;

namespace Zalsarix.Launcher.Helpers;

/// <summary>
/// Agrega progresso de varios downloads em paralelo.
/// BytesTotal é a soma dos tamanhos conhecidos; sem total (&lt;= 0) o progresso é indeterminado.
/// </summary>
public sealed class ProgressAggregator
{
    private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(150);

    private readonly IProgress<OverallProgress>? _sink;
    private readonly int _filesTotal;
    private readonly long _bytesTotal;
    private readonly bool _indeterminate;
    private readonly Stopwatch _sw = Stopwatch.StartNew();
    private readonly object _gate = new();

    private long _received;
    private int _done;

    // Estado de emissão — acessado só dentro de _gate.
    private string _current = string.Empty;
    private TimeSpan _last = TimeSpan.Zero;
    private long _lastBytes;
    private double _speed;

    public ProgressAggregator(IProgress<OverallProgress>? sink, int filesTotal, long bytesTotal)
    {
        _sink = sink;
        _filesTotal = filesTotal;
        _bytesTotal = bytesTotal;
        // A zero or negative total marks every snapshot indeterminate, including the final one.
        _indeterminate = bytesTotal <= 0;
    }

    public void AddDelta(long delta, string? current)
    {
        Interlocked.Add(ref _received, delta);
        lock (_gate)
        {
            // A null or empty name keeps the previously shown file.
            if (!string.IsNullOrEmpty(current)) _current = current;
            var now = _sw.Elapsed;
            if (now - _last >= Interval) Emit(now);
        }
    }

    public void FileCompleted(string name)
    {
        Interlocked.Increment(ref _done);
        lock (_gate)
        { _current = name; Emit(_sw.Elapsed); }
    }

    /// <summary>Fecha a fila em 100% de bytes e 0 B/s (concluído).</summary>
    public void ReportFinal()
    {
        lock (_gate)
        {
            // Forces bytes to the known total so the bar ends at 100%; with no total, the raw
            // received count is reported instead.
            _sink?.Report(new OverallProgress
            {
                CurrentFile = _current,
                FilesDone = _filesTotal,
                FilesTotal = _filesTotal,
                BytesReceived = _bytesTotal > 0 ? _bytesTotal : Interlocked.Read(ref _received),
                BytesTotal = _bytesTotal,
                BytesPerSecond = 0.0,
                IsIndeterminate = _indeterminate,
            });
        }
    }

    private void Emit(TimeSpan now)
    {
        var bytes = Interlocked.Read(ref _received);
        var dt = (now - _last).TotalSeconds;
        if (dt > 0)
        {
            var inst = (bytes - _lastBytes) / dt;
            // The first sample sets the speed, and later samples blend 70% old with 30% new; e.g.
            // 1000 B/s followed by an instant 2000 B/s gives 1300 B/s.
            _speed = _speed <= 0 ? inst : _speed * 0.7 + inst * 0.3;
        }
        _last = now;
        _lastBytes = bytes;

        _sink?.Report(new OverallProgress
        {
            CurrentFile = _current,
            FilesDone = Volatile.Read(ref _done),
            FilesTotal = _filesTotal,
            BytesReceived = bytes,
            BytesTotal = _bytesTotal,
            BytesPerSecond = _speed,
            IsIndeterminate = _indeterminate,
        });
    }
}
