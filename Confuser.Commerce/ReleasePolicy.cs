using System.Runtime.CompilerServices;

namespace Confuser.Commerce;

/// <summary>
/// A release policy: the releases of one product, with a revision number.
/// Releases is an array, so equality compares references, not contents.
/// </summary>
/// <param name="Type">The policy type.</param>
/// <param name="Product">The product name.</param>
/// <param name="Revision">The policy revision.</param>
/// <param name="Releases">The listed releases.</param>
public sealed record ReleasePolicy(string Type, string Product, long Revision, Release[] Releases);
