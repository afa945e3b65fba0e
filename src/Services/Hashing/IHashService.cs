/*
 * Contract for detecting which algorithm a hash string uses, then computing or verifying a file's
 * hash with that HashKind.
 */
using System.Threading;
using System.Threading.Tasks;
using Zalsarix.Launcher.Models;

namespace Zalsarix.Launcher.Services.Hashing;

public interface IHashService
{
    HashKind Detect(string hash);

    Task<string> ComputeAsync(string filePath, HashKind kind, CancellationToken ct = default);

    Task<bool> VerifyAsync(string filePath, string expectedHash, HashKind kind, CancellationToken ct = default);
}
