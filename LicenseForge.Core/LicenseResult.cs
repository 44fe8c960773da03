/*
 * Carries a licence check's status, message and optional claims, plus session lease claims;
 * feature lookup returns false when claims or features are absent.
 */
using System;

namespace LicenseForge.Core;

public sealed record LicenseResult(LicenseStatus Status, string Message, LicenseClaims? License = null)
{
    public bool IsValid => Status == LicenseStatus.Valid;

    public bool HasFeature(string name) => License?.Features is not null && License.Features.Contains(name);
}

public sealed record LeaseClaims(
    Guid LicenseId,
    Guid ProductId,
    string HardwareId,
    string SessionId,
    DateTimeOffset ExpiresUtc,
    Guid LeaseId);

public enum LicenseStatus { Valid, Invalid }
