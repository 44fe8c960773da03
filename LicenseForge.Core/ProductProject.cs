/*
 * Holds a product's identity, verification keys, encrypted signing key, protection and trial
 * settings and optional server details as an immutable record, and derives the client-side subset
 * through Client(). Client() copies values field by field and leaves out EncryptedPrivateKeyPem,
 * Name and SchemaVersion, so the resulting ClientConfiguration carries no signing key. Properties
 * are init-only, so changes are made with with-expressions.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LicenseForge.Core;

public sealed record ProductProject
{
    public int SchemaVersion { get; init; } = 1;
    /// <summary>
    /// Each new project gets a fresh random id unless one is supplied, for example when a saved
    /// project is deserialized.
    /// </summary>
    public Guid ProductId { get; init; } = Guid.NewGuid();
    public string Name { get; init; } = ProtectedStrings.Read(System.Reflection.Assembly.GetExecutingAssembly(), 557);

    public string PublicKeyPem { get; init; } = ProtectedStrings.Read(System.Reflection.Assembly.GetExecutingAssembly(), 355);
    public string EncryptedPrivateKeyPem { get; init; } = ProtectedStrings.Read(System.Reflection.Assembly.GetExecutingAssembly(), 355);

    public ProtectionPreferences Protection { get; init; } = new();
    public bool AllowTrial { get; init; } = true;
    public string TrialId { get; init; } = ProtectedStrings.Read(System.Reflection.Assembly.GetExecutingAssembly(), 236);
    /// <summary>
    /// A project's trial defaults to 30 days, whereas ClientConfiguration's default policy leaves
    /// TrialDays at LicensePolicy's own default, so clients depend on this value being passed
    /// through Client().
    /// </summary>
    public LicensePolicy TrialPolicy { get; init; } = new() { TrialDays = 30 };

    public string ServerUrl { get; init; } = ProtectedStrings.Read(System.Reflection.Assembly.GetExecutingAssembly(), 355);
    public string ServerPublicKeyPem { get; init; } = ProtectedStrings.Read(System.Reflection.Assembly.GetExecutingAssembly(), 355);

    /// <summary>
    /// The two protection flags are renamed on the way: RequireActivationCodeForLicenced becomes
    /// RequireCodeKey and SignActivationCodes becomes RequireSignedCode.
    /// </summary>
    public ClientConfiguration Client() => new()
    {
        RequireCodeKey = Protection.RequireActivationCodeForLicenced,
        RequireSignedCode = Protection.SignActivationCodes,
        ProductId = ProductId,
        PublicKeyPem = PublicKeyPem,
        AllowTrial = AllowTrial,
        TrialId = TrialId,
        TrialPolicy = TrialPolicy,
        ServerUrl = ServerUrl,
        ServerPublicKeyPem = ServerPublicKeyPem
    };
}

public sealed record ClientConfiguration
{
    /// <summary>
    /// Without Client(), a configuration requires an activation code but has RequireSignedCode and
    /// AllowTrial false.
    /// </summary>
    public bool RequireCodeKey { get; init; } = true;
    public bool RequireSignedCode { get; init; }
    public Guid ProductId { get; init; }
    public string PublicKeyPem { get; init; } = ProtectedStrings.Read(System.Reflection.Assembly.GetExecutingAssembly(), 355);
    public bool AllowTrial { get; init; }
    public string TrialId { get; init; } = ProtectedStrings.Read(System.Reflection.Assembly.GetExecutingAssembly(), 236);
    public LicensePolicy TrialPolicy { get; init; } = new();
    public string ServerPublicKeyPem { get; init; } = ProtectedStrings.Read(System.Reflection.Assembly.GetExecutingAssembly(), 355);
    public string ServerUrl { get; init; } = ProtectedStrings.Read(System.Reflection.Assembly.GetExecutingAssembly(), 355);
}

public sealed record ProtectionPreferences
{
    public bool RequireActivationCodeForLicenced { get; init; }
    public bool SignActivationCodes { get; init; }
}
