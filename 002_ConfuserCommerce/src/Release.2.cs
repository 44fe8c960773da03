using System;

namespace Confuser.Commerce;

/// <summary>
/// Immutable release entry; positional properties give value equality across all fields.
/// </summary>
public sealed record Release(string Version, DateTimeOffset ReleasedUtc, string Download, string Sha256, bool Mandatory);

/// <summary>
/// Releases is an array, so equality compares references, not contents.
/// </summary>
public sealed record ReleasePolicy(string Type, string Product, long Revision, Release[] Releases);
