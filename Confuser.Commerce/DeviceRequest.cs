namespace Confuser.Commerce;

/// <summary>Device identity request.</summary>
public sealed record DeviceRequest(string Product, string Device, string Locale);
