/*
 * Holds a payload string together with its algorithm, purpose and signature strings.
 */
namespace LicenseForge.Core;

public sealed record SignedDocument(
    string Algorithm,
    string Purpose,
    string Payload,
    string Signature);
