using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using LicenseForge.Core;

namespace Confuser.Commerce;

/// <summary>Fixed Commerce product catalog, identity derivation, and verification.</summary>
public static class Protocol
{
    /// <summary>
    /// Lowercases every character except indexes 6 and 7, which are uppercased.
    /// </summary>
    public static readonly string Product = string.Concat(Source.Exe.Select((c, i) => i is 6 or 7 ? char.ToUpperInvariant(c) : char.ToLowerInvariant(c)));
    public static readonly string Store = string.Concat(Source.Sr.Take(20));
    /// <summary>
    /// Order() sorts the characters by ordinal value before the scheme is prefixed.
    /// </summary>
    public static readonly string Api = "https://" + string.Concat(Source.Ru.Order());
    /// <summary>
    /// Yields 64 uppercase hex characters, which is the form IsDigest accepts.
    /// </summary>
    public static string Hash(string text) => Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(text)));
    /// <summary>
    /// Keeps the first 16 hex characters, which is 8 derived bytes.
    /// </summary>
    public static string DeviceTag(string device) => Convert.ToHexString(DataProtection.Derive(device, "device-display"))[..16];
    public static bool IsDigest(string value) => value.Length == 64 && value.All(Uri.IsHexDigit);
    /// <summary>
    /// The payload is deserialized only after the signature over its exact text verifies. A failed
    /// check throws and returns nothing.
    /// </summary>
    public static T Verify<T>(SignedDocument envelope, string key) => Ed25519.Verify(envelope.Payload, Convert.FromBase64String(envelope.Signature), Convert.FromBase64String(key))
        ? JsonSerializer.Deserialize<T>(envelope.Payload, Json)! : throw new InvalidDataException("Signature is invalid.");
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) {
        TypeInfoResolver = new DefaultJsonTypeInfoResolver(), Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
    };
}

/// <summary>Deterministic key derivation: HKDF with SHA-256, the purpose as its info.</summary>
public static class DataProtection
{
    public static byte[] Derive(string value, string purpose)
        => HKDF.DeriveKey(HashAlgorithmName.SHA256, System.Text.Encoding.UTF8.GetBytes(value), 32, [], System.Text.Encoding.UTF8.GetBytes(purpose));
}

/// <summary>Ed25519 signature check over the exact UTF-8 payload bytes.</summary>
public static class Ed25519
{
    public static bool Verify(string payload, byte[] signature, byte[] publicKey)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(payload);
        var verifier = new Org.BouncyCastle.Crypto.Signers.Ed25519Signer();
        verifier.Init(false, new Org.BouncyCastle.Crypto.Parameters.Ed25519PublicKeyParameters(publicKey));
        verifier.BlockUpdate(bytes, 0, bytes.Length);
        return verifier.VerifySignature(signature);
    }
}
