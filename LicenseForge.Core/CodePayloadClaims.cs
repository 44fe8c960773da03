/*
 * Links a product module to a resource name and content hash.
 */
using System;

namespace LicenseForge.Core
{
    public sealed record CodePayloadClaims( Guid ProductId, Guid ModuleId, string ResourceName, string ContentSha256 );
}
