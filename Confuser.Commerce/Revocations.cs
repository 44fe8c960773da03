namespace Confuser.Commerce;

/// <summary>Signed lists of compromised licenses, grants, and devices.</summary>
public sealed record Revocations(string[] Licenses, string[] Grants, string[] Devices);
