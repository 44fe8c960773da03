/*
 * A caller of both parts: product settings, a licence check, device identity, a signed release
 * policy and the update messages.
 */
using System.Text;
using System.Text.Json;
using Confuser.Commerce;
using LicenseForge.Core;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using SignedDocument = Confuser.Commerce.SignedDocument;

var project = new ProductProject
{
    Name = "Demo", Protection = new() { RequireActivationCodeForLicenced = true, SignActivationCodes = true }
};
var client = project.Client();
Console.WriteLine($"Client: product {client.ProductId}, code key {client.RequireCodeKey}, signed code {client.RequireSignedCode}, trial {client.TrialPolicy.TrialDays} days");

var claims = new LicenseClaims
{
    ProductId = project.ProductId, Customer = "Acme Ltd", Hardware = new HardwareIdentity(), Features = ["export", "reports"]
};
claims.Validate();
var result = new LicenseResult(LicenseStatus.Valid, "Licence accepted.", claims);
Console.WriteLine($"Licence valid: {result.IsValid}; export: {result.HasFeature("export")}; print: {result.HasFeature("print")}");
try { (claims with { Customer = " " }).Validate(); }
catch (Exception error) { Console.WriteLine($"Refused: {error.Message}"); }

var device = args.Length > 0 ? args[0] : "example-device";
Console.WriteLine($"Device {device}: hash {Protocol.Hash(device)}, tag {Protocol.DeviceTag(device)}");

var key = new Ed25519PrivateKeyParameters(new SecureRandom());
var policy = new ReleasePolicy("release-policy", "Demo", 1,
    [new Release("2.0.0", DateTimeOffset.UtcNow, "https://localhost/Setup.zip", Protocol.Hash("Setup.zip"), false)]);
var payload = JsonSerializer.Serialize(policy, Protocol.Json);
var signer = new Ed25519Signer();
signer.Init(true, key);
var bytes = Encoding.UTF8.GetBytes(payload);
signer.BlockUpdate(bytes, 0, bytes.Length);
var document = new SignedDocument(payload, Convert.ToBase64String(signer.GenerateSignature()));
var publicKey = Convert.ToBase64String(key.GeneratePublicKey().GetEncoded());
foreach (var release in Protocol.Verify<ReleasePolicy>(document, publicKey).Releases)
    Console.WriteLine($"Release {release.Version} from {release.Download}, mandatory {release.Mandatory}");
try { Protocol.Verify<ReleasePolicy>(document with { Payload = payload.Replace("Demo", "Demx") }, publicKey); }
catch (InvalidDataException error) { Console.WriteLine($"Changed payload: {error.Message}"); }

Console.WriteLine(Messages.UpdateResult(null, policy.Releases[0], true, "1.0.0"));
Console.WriteLine(Messages.UpdateResult(null, null, true, "2.0.0"));
