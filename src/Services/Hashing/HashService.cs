/*
 * Recognises the kind of an expected hash string, computes the same kind for a file, and compares
 * the two. Detect classifies by hex length, ComputeAsync hashes with CRC32 or SHA-256, and
 * VerifyAsync combines them. When the kind is unknown, VerifyAsync falls back to an existence and
 * size check.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Zalsarix.Launcher.Core;
using Zalsarix.Launcher.Models;
using Microsoft.Extensions.Logging;

namespace Zalsarix.Launcher.Services.Hashing;

public sealed class HashService : IHashService
{
    private readonly ILogger<HashService> _log;

    public HashService(ILogger<HashService> log) => _log = log;

    public HashKind Detect(string? hash)
    {
        if (string.IsNullOrWhiteSpace(hash)) return HashKind.Unknown;
        var s = hash.Trim();
        if (!IsHex(s)) return HashKind.Unknown;
        // Only two lengths are recognised: 8 hex digits as CRC32 and 64 as SHA-256. A 40-digit
        // value, or any value with a non-hex character, is Unknown.
        return s.Length switch
        {
            8 => HashKind.Crc32,
            64 => HashKind.Sha256,
            _ => HashKind.Unknown
        };
    }

    public async Task<string> ComputeAsync(string filePath, HashKind kind, CancellationToken ct = default)
    {
        switch (kind)
        {
            case HashKind.Crc32:
                return await Crc32.ComputeFileHexAsync(filePath, ct).ConfigureAwait(false);
            case HashKind.Sha256:
                await using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 64 * 1024, useAsync: true))
                {
                    var hash = await SHA256.HashDataAsync(fs, ct).ConfigureAwait(false);
                    return Convert.ToHexString(hash).ToLowerInvariant();
                }
            default:
                return string.Empty; // Unknown → existence-only check, nothing to compute
        }
    }

    public async Task<bool> VerifyAsync(string filePath, string expectedHash, HashKind kind,
        CancellationToken ct = default)
    {
        // A missing file always fails. With an Unknown kind, any non-empty file passes and a
        // zero-length one fails.
        if (!File.Exists(filePath)) return false;

        // Hash could not be decoded — verify by existence + non-empty size.
        if (kind == HashKind.Unknown)
        {
            try { return new FileInfo(filePath).Length > 0; }
            catch { return false; }
        }

        try
        {
            string actual = await ComputeAsync(filePath, kind, ct).ConfigureAwait(false);
            // The comparison ignores letter case and trims spaces around the expected value, so an
            // uppercase hash still matches the lowercase hex computed here.
            var ok = string.Equals(actual, expectedHash.Trim(), StringComparison.OrdinalIgnoreCase);
            if (!ok) _log.LogDebug("Hash mismatch for {File}: expected {Expected}, got {Actual}", filePath, expectedHash, actual);
            return ok;
        }
        catch (OperationCanceledException)
        {
            // Cancellation propagates to the caller, while any other failure reading or hashing
            // the file is logged and counts as a mismatch.
            throw;
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "Failed to hash {File}", filePath);
            return false;
        }
    }

    private static bool IsHex(string s)
    {
        foreach (var c in s)
        {
            bool ok = (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
            if (!ok) return false;
        }
        // Empty input is not hex.
        return s.Length > 0;
    }
}
