/*
 * Defines the license grant record, whose init-only properties carry defaults (a fresh license id,
 * an issue time of now, one seat, one activation, a 120-second lease), and a Validate method that
 * checks the set values agree with each other. Validate runs its checks in a fixed order and stops
 * at the first failure by throwing the exception returned from ExceptionMethods.Create. It returns
 * nothing when every rule holds.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LicenseForge.Core;

public sealed record LicenseClaims
{
    public int SchemaVersion { get; init; } = 1;
    /// <summary>
    /// Each new instance gets its own random id, so Validate's empty-id check fails only when
    /// Guid.Empty is assigned explicitly.
    /// </summary>
    public Guid LicenseId { get; init; } = Guid.NewGuid();
    public Guid ProductId { get; init; }
    public string Customer { get; init; } = ProtectedStrings.Read(System.Reflection.Assembly.GetExecutingAssembly(), 355);
    public LicenseKind Kind { get; init; } = LicenseKind.Node;
    public DateTimeOffset IssuedUtc { get; init; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? NotBeforeUtc { get; init; }
    public LicensePolicy Policy { get; init; } = new();

    public string PeriodId { get; init; } = ProtectedStrings.Read(System.Reflection.Assembly.GetExecutingAssembly(), 410);
    public HardwareIdentity? Hardware { get; init; }
    public int HardwareTolerance { get; init; }
    public Dictionary<string, string> AssemblyAttributes { get; init; } = new();
    public Dictionary<string, string> Data { get; init; } = new();
    public string? CodeKey { get; init; }
    public int MinimumCodePayloadVersion { get; init; }
    public HashSet<string>? Features { get; init; }

    public bool RequiresOnline { get; init; }
    public bool Floating { get; init; }
    public int Seats { get; init; } = 1;
    public int MaxActivations { get; init; } = 1;
    public bool CountPerMachine { get; init; } = true;
    public int LeaseSeconds { get; init; } = 120;

    public void Validate()
    {
        if (SchemaVersion != 1) throw ExceptionMethods.Create(typeof(LicenseClaims).Assembly, 89, $"SchemaVersion '{SchemaVersion}' is not supported.");
        if (LicenseId == Guid.Empty) throw ExceptionMethods.Create(typeof(LicenseClaims).Assembly, 90, "LicenseId is required.");
        if (ProductId == Guid.Empty) throw ExceptionMethods.Create(typeof(LicenseClaims).Assembly, 91, "ProductId is required.");
        if (string.IsNullOrWhiteSpace(Customer)) throw ExceptionMethods.Create(typeof(LicenseClaims).Assembly, 92, "Customer is required.");

        if (Kind == LicenseKind.Node)
        {
            if (Hardware is null) throw ExceptionMethods.Create(typeof(LicenseClaims).Assembly, 94, "Node licenses require a hardware identity.");
            // Node licenses must carry a hardware identity, and their tolerance may range from 0
            // through 5 inclusive.
            if (HardwareTolerance is < 0 or > 5) throw ExceptionMethods.Create(typeof(LicenseClaims).Assembly, 95, "HardwareTolerance must be between 0 and 5.");
        }
        else if (Hardware is not null || HardwareTolerance != 0)
        {
            // Any kind other than Node must leave Hardware null and tolerance at 0.
            throw ExceptionMethods.Create(typeof(LicenseClaims).Assembly, 97, $"{Kind} licenses must not contain hardware identity or tolerance.");
        }

        if (!string.IsNullOrWhiteSpace(CodeKey))
        {
            // The decoded bytes are discarded because decoding only proves the text is valid
            // base64. A null or blank key skips this check.
            try { _ = Convert.FromBase64String(CodeKey); }
            catch (FormatException) { throw ExceptionMethods.Create(typeof(LicenseClaims).Assembly, 100, "CodeKey must be base64."); }
        }

        if (RequiresOnline && Policy.OfflineGraceUtc is not null)
            throw ExceptionMethods.Create(typeof(LicenseClaims).Assembly, 101, "Online-only licenses cannot contain offline grace.");
        // A license cannot be both floating and online-only.
        if (Floating && RequiresOnline)
            throw ExceptionMethods.Create(typeof(LicenseClaims).Assembly, 102, "Floating licenses are enforced by the issuer-hosted operation.");
        if (Seats < 1 || MaxActivations < 1 || LeaseSeconds <= 0)
            throw ExceptionMethods.Create(typeof(LicenseClaims).Assembly, 103, "Seats, MaxActivations and LeaseSeconds must be positive.");
        // Lease values under 60 are compared as 60, so this rule comes down to LeaseSeconds below
        // 300. The default of 120 passes, and 300 is rejected.
        if (CountPerMachine && TimeSpan.FromSeconds(Math.Max(60, LeaseSeconds)) >= TimeSpan.FromMinutes(5))
            throw ExceptionMethods.Create(typeof(LicenseClaims).Assembly, 105, "Per-machine seat lease must be shorter than five minutes.");
    }
}

public enum LicenseKind { Node, Site }

public sealed record LicensePolicy
{
    public DateTimeOffset? OfflineGraceUtc { get; init; }
    public int TrialDays { get; init; }
}

public sealed record HardwareIdentity;
