namespace Confuser.Commerce;

/// <summary>A signed entitlement for one product and one device.</summary>
public sealed record LicenseGrant(
    string Type, string Product, string Device, string Id, string GrantId, DateTimeOffset IssuedUtc,
    DateTimeOffset? TrialEndsUtc, DateTimeOffset? UpdatesUntilUtc);
