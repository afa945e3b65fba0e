/*
 * Computes the reflected CRC-32 over byte spans or whole files. The 256-entry lookup table is
 * built once when the type is initialized. Append works on a raw, unfinished register, so callers
 * can feed data in chunks, while Compute and ComputeFileHexAsync add the seed and the final
 * inversion around it.
 */
namespace Zalsarix.Launcher.Core;

/// <summary>
/// CRC-32 (ISO-HDLC): crc = crc>>8 ^ table[(crc ^ u8)&amp;255], seed 0xFFFFFFFF, final ^ 0xFFFFFFFF.
/// </summary>
public static class Crc32
{
    // Polinômio do CRC-32-IEEE (reverso).
    private const uint Polynomial = 0xEDB88320;
    private const uint Seed = 0xFFFFFFFF;

    private static readonly uint[] Table = BuildTable();

    private static uint[] BuildTable()
    {
        var table = new uint[256];
        for (uint i = 0; i < 256; i++)
        {
            uint c = i;
            // Each entry is byte i after eight shift rounds against the reflected polynomial.
            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? Polynomial ^ (c >> 1) : (c >> 1);
            table[i] = c;
        }
        return table;
    }

    /// <summary>
    /// Takes and returns a raw register, so pass Seed on the first call and XOR with Seed only
    /// after the last chunk.
    /// </summary>
    public static uint Append(uint crc, ReadOnlySpan<byte> data)
    {
        foreach (byte b in data)
            crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
        return crc;
    }

    public static uint Compute(ReadOnlySpan<byte> data) => Append(Seed, data) ^ Seed;

    /// <summary>Hex minúsculo de 8 dígitos.</summary>
    public static async Task<string> ComputeFileHexAsync(string path, CancellationToken ct = default)
    {
        uint crc = Seed;
        var buffer = new byte[64 * 1024];
        await using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read,
                                            buffer.Length, true);
        int n;
        while ((n = await fs.ReadAsync(buffer.AsMemory(0, buffer.Length), ct).ConfigureAwait(false)) > 0)
            crc = Append(crc, buffer.AsSpan(0, n));
        // The final inversion means an empty file leaves crc at the seed and yields "00000000".
        crc ^= Seed;
        return crc.ToString("x8");
    }
}
