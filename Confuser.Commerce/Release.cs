using System.Runtime.CompilerServices;

namespace Confuser.Commerce;

/// <summary>
/// An available build in a channel.
/// Immutable release entry; positional properties give value equality across all fields.
/// </summary>
/// <param name="Version">The release version.</param>
/// <param name="ReleasedUtc">The release timestamp in UTC.</param>
/// <param name="Download">The download URL.</param>
/// <param name="Sha256">The SHA-256 hash of the download.</param>
/// <param name="Mandatory">Whether the release is mandatory.</param>
public sealed record Release(string Version, DateTimeOffset ReleasedUtc, string Download, string Sha256, bool Mandatory);
