using System.Globalization;
using System.Text;
using Confuser.Commerce;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Xunit;

namespace LicenseForge.Tests;

public class ConfuserCommerceTests
{
    [Fact]
    public void HashIsAnUpperCaseDigest()
    {
        var hash = Protocol.Hash("device");
        Assert.Matches("^[0-9A-F]{64}$", hash);
        Assert.True(Protocol.IsDigest(hash));
        Assert.False(Protocol.IsDigest(hash[..63]));
        Assert.False(Protocol.IsDigest(hash[..63] + "G"));
    }

    [Fact]
    public void DeviceTagIsStablePerDevice()
    {
        var tag = Protocol.DeviceTag("device-a");
        Assert.Matches("^[0-9A-F]{16}$", tag);
        Assert.Equal(tag, Protocol.DeviceTag("device-a"));
        Assert.NotEqual(tag, Protocol.DeviceTag("device-b"));
    }

    [Fact]
    public void VerifyReturnsSignedPayloadAndRefusesChangedOne()
    {
        var key = new Ed25519PrivateKeyParameters(new SecureRandom());
        var payload = """{"type":"policy","product":"Demo","revision":3,"releases":[]}""";
        var signer = new Ed25519Signer();
        signer.Init(true, key);
        var bytes = Encoding.UTF8.GetBytes(payload);
        signer.BlockUpdate(bytes, 0, bytes.Length);
        var document = new SignedDocument(payload, Convert.ToBase64String(signer.GenerateSignature()));
        var publicKey = Convert.ToBase64String(key.GeneratePublicKey().GetEncoded());

        var policy = Protocol.Verify<ReleasePolicy>(document, publicKey);
        Assert.Equal(("Demo", 3L), (policy.Product, policy.Revision));
        Assert.Throws<InvalidDataException>(() => Protocol.Verify<ReleasePolicy>(document with { Payload = payload.Replace('3', '4') }, publicKey));
    }

    private static string InCulture(string name, Func<string> read)
    {
        var previous = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = new CultureInfo(name);
        try { return read(); }
        finally { CultureInfo.CurrentUICulture = previous; }
    }

    [Fact]
    public void GetWalksCultureParents()
    {
        Assert.Equal("Invalid", InCulture("en-US", () => Messages.Get("Invalid")));
        Assert.Equal("無效", InCulture("zh-TW", () => Messages.Get("Invalid")));
        Assert.Equal("Invalid", InCulture("fr-FR", () => Messages.Get("Invalid")));
        Assert.Throws<ArgumentException>(() => InCulture("en-US", () => Messages.Get("Missing")));
    }

    [Fact]
    public void UpdateResultBranches()
    {
        var release = new Release("2.0", DateTimeOffset.UtcNow, "https://localhost/setup.zip", Protocol.Hash("setup"), false);
        string Result(string? error, Release? update, bool online) => InCulture("en-US", () => Messages.UpdateResult(error, update, online, "1.5"));
        Assert.Equal("Server unavailable. Try again.", Result("server and proxy down", null, true));
        Assert.Equal("Proxy", Result("proxy refused", release, true));
        Assert.Equal("Untrusted update key. Reinstall.", Result("bad public key", null, true));
        Assert.Equal("Invalid", Result("timeout", release, true));
        Assert.Equal("Update to 2.0 available online.", Result(null, release, true));
        Assert.Equal("Latest on 1.5.", Result(null, null, true));
        Assert.Equal("Offline. Using 1.5", Result(null, null, false));
    }
}
