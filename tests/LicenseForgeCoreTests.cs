using LicenseForge.Core;
using Xunit;

namespace LicenseForge.Tests;

public class LicenseForgeCoreTests
{
    private static readonly LicenseClaims Good = new()
    {
        ProductId = Guid.NewGuid(), Customer = "Acme", Hardware = new HardwareIdentity(), Features = ["export"]
    };

    [Fact]
    public void GoodNodeLicensePasses() => Good.Validate();

    public static TheoryData<LicenseClaims, string> Broken => new()
    {
        { Good with { SchemaVersion = 2 }, "SchemaVersion '2' is not supported." },
        { Good with { LicenseId = Guid.Empty }, "LicenseId is required." },
        { Good with { ProductId = Guid.Empty }, "ProductId is required." },
        { Good with { Customer = " " }, "Customer is required." },
        { Good with { Hardware = null }, "Node licenses require a hardware identity." },
        { Good with { HardwareTolerance = 6 }, "HardwareTolerance must be between 0 and 5." },
        { Good with { Kind = LicenseKind.Site }, "Site licenses must not contain hardware identity or tolerance." },
        { Good with { CodeKey = "not base64!" }, "CodeKey must be base64." },
        { Good with { RequiresOnline = true, Policy = new() { OfflineGraceUtc = DateTimeOffset.UtcNow } }, "Online-only licenses cannot contain offline grace." },
        { Good with { RequiresOnline = true, Floating = true }, "Floating licenses are enforced by the issuer-hosted operation." },
        { Good with { Seats = 0 }, "Seats, MaxActivations and LeaseSeconds must be positive." },
        { Good with { MaxActivations = 0 }, "Seats, MaxActivations and LeaseSeconds must be positive." },
        { Good with { LeaseSeconds = 0 }, "Seats, MaxActivations and LeaseSeconds must be positive." },
        { Good with { LeaseSeconds = 300 }, "Per-machine seat lease must be shorter than five minutes." },
    };

    [Theory, MemberData(nameof(Broken))]
    public void EachRuleThrowsItsMessage(LicenseClaims claims, string message)
        => Assert.Equal(message, Assert.ThrowsAny<Exception>(claims.Validate).Message);

    [Fact]
    public void ResultValidityAndFeatures()
    {
        var valid = new LicenseResult(LicenseStatus.Valid, "ok", Good);
        Assert.True(valid.IsValid);
        Assert.True(valid.HasFeature("export"));
        Assert.False(valid.HasFeature("print"));
        Assert.False(new LicenseResult(LicenseStatus.Invalid, "no").IsValid);
        Assert.False(new LicenseResult(LicenseStatus.Valid, "ok").HasFeature("export"));
        Assert.False(new LicenseResult(LicenseStatus.Valid, "ok", Good with { Features = null }).HasFeature("export"));
    }

    [Fact]
    public void ClientRenamesFlagsAndCopiesFields()
    {
        var project = new ProductProject
        {
            Protection = new() { RequireActivationCodeForLicenced = false, SignActivationCodes = true },
            PublicKeyPem = "public", AllowTrial = false, TrialId = "trial", ServerUrl = "https://localhost", ServerPublicKeyPem = "server"
        };
        var client = project.Client();
        Assert.False(client.RequireCodeKey);
        Assert.True(client.RequireSignedCode);
        Assert.Equal((project.ProductId, "public", false, "trial", "https://localhost", "server"),
            (client.ProductId, client.PublicKeyPem, client.AllowTrial, client.TrialId, client.ServerUrl, client.ServerPublicKeyPem));
        Assert.Equal(30, client.TrialPolicy.TrialDays);
    }
}
