namespace Zalsarix.Launcher.Models;

/// <summary>Um arquivo do manifesto de patch.</summary>
public sealed class RemoteFile
{
    /// <summary>Caminho relativo do arquivo sob a pasta do jogo.</summary>
    public required string RelativePath { get; init; }
    /// <summary>
    /// -1 means the manifest gave no size.
    /// </summary>
    public long Size { get; init; } = -1;
    /// <summary>
    /// Must be compared using HashKind's algorithm, e.g. 8 hex digits for CRC-32.
    /// </summary>
    public string Hash { get; init; } = string.Empty;   // conforme HashKind
    /// <summary>Algoritmo usado em Hash.</summary>
    public HashKind HashKind { get; init; }

    public override string ToString() => $"{RelativePath} ({HashKind}:{Hash} {Size}B)";
}

/// <summary>Resultado do diff local x remoto.</summary>
public sealed class PatchItem
{
    /// <summary>
    /// Both members are required, so every item names its file and why it is patched.
    /// </summary>
    public required RemoteFile File { get; init; }
    public required PatchReason Reason { get; init; }
}
