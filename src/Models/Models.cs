/*
 * Enums for the launcher's states, hash algorithms and the reasons a file needs patching.
 */
namespace Zalsarix.Launcher.Models;

public enum LauncherState
{
    Initializing,
    CheckingUpdates,
    Verifying,
    UpdateAvailable,
    Updating,
    NotInstalled,
    Installing,
    Ready,
    Launching,
    Error
}

public enum HashKind { Unknown, Crc32, Sha256 }

public enum PatchReason { Missing, HashMismatch, SizeMismatch }
