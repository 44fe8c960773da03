namespace Confuser.Commerce;

/// <summary>Canonical payload and Ed25519 signature over the exact UTF-8 payload bytes.</summary>
public sealed record SignedDocument(string Payload, string Signature);
