namespace Zalsarix.Launcher.Models;

/// <summary>Resultado de uma reparação: arquivos que não puderam ser atualizados (em uso).</summary>
public sealed class PatchResult
{
    /// <summary>
    /// One shared instance for "nothing skipped"; callers must not rely on reference identity of
    /// other results.
    /// </summary>
    public static PatchResult Empty { get; } = new(Array.Empty<string>());

    public IReadOnlyList<string> SkippedFiles { get; }
    /// <summary>
    /// Mirrors the list length.
    /// </summary>
    public int SkippedCount => SkippedFiles.Count;

    public PatchResult(IReadOnlyList<string> skippedFiles)
        => SkippedFiles = skippedFiles;
}
