/*
 * Immutable records describe a versioned product bundle whose files carry hashes and optional
 * bindings.
 */
using System;
using System.Text.Json;

namespace LicenseForge.Core
{
    public sealed record BundleFile( string Name, string Sha256 )
    {
        /// <summary>
        /// Stay null unless set through an initializer.
        /// </summary>
        public string? AssemblyName { get; init; }
        public Guid? ModuleId { get; init; }
        public BundleTypeBinding[]? Bindings { get; init; }
    }

    public sealed record BundleClaims( int Version, Guid ProductId, Guid BundleId, BundleFile[] Files );
}
