/*
 * Pairs a product id with a file hash string, and a type token with a file.
 */
using System;
using System.Security.Cryptography;

namespace LicenseForge.Core;

public sealed record IntegrityClaims(Guid ProductId, string FileSha256);

public sealed record BundleTypeBinding(int TypeToken, string File);
