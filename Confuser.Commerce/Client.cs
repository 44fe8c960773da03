/*
 * Offers licence, trial, update, policy and device-request operations as static members. Almost
 * every member fetches a delegate from ProtectedMethods.GetDelegate using a fixed integer index
 * and this class's assembly. It casts that delegate to the matching type declared at the bottom
 * and calls it with the member's own arguments. The static constructor runs Specification in the
 * same way, before any member of Client is used. InstallerFileName is the only member with inline
 * logic: it checks a release's version, digest and download link against strings read from the
 * executing assembly, then builds a file name.
 */
using System.IO;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text.Json;
using LicenseForge.Core;

using static LicenseForge.Core.ProtectedStrings;

namespace Confuser.Commerce;

public static class Client
{
    private static readonly Assembly assembly;
    private static readonly Lazy<string>             key;
    private static readonly Lazy<Revocations>        revocations;
    private static readonly HttpClient               http;
    private static readonly SemaphoreSlim            fileGate;

    /// <summary>
    /// An exception thrown here makes the type initializer fail, and every later use of Client then
    /// throws TypeInitializationException.
    /// </summary>
    static Client() => Specification();

    /// <summary>
    /// Each read looks up and calls the delegate again, because nothing is stored in this class;
    /// the same holds for every forwarding property below.
    /// </summary>
    private static DateTimeOffset ReleaseTime => ((ReleaseTimeCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 7))();

    [MethodImpl(MethodImplOptions.NoInlining)] private static void Specification() => ((SpecificationCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 37))();

    private static string Note(string name) => ((NoteCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 35))(name);
    private static string Folder => ((FolderCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 1))();

    /// <summary>
    /// This overload uses the caller's HttpClient and DeviceRequest. The parameterless public
    /// overload further down uses a different index and takes no arguments.
    /// </summary>
    internal static async Task<string> StoreLinkAsync(HttpClient http, DeviceRequest request, bool renew)
        => await ((DeviceStoreLinkCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 13))(http, request, renew);

    private static void Replace(string path, string text) => ((ReplaceCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 36))(path, text);

    public static bool InstallationBlocked() => ((InstallationBlockedCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 14))();

    internal static string InstallerFileName(Release release)
    {
        // Every Read call below takes its strings from this assembly, so the accepted scheme,
        // host, extensions and name parts are fixed by this code and not by the release data.
        Assembly current = Assembly.GetExecutingAssembly();
        // The checks stop at the first failure, which falls through to the throw. Version.TryParse
        // rejects a one-part value such as "3". An explicitly written port that equals the
        // scheme's default still counts as IsDefaultPort. An empty UserInfo rules out links that
        // carry credentials before the host.
        if (Version.TryParse(release.Version, out Version? version) &&
            Protocol.IsDigest(release.Sha256) &&
            Uri.TryCreate(release.Download, UriKind.Absolute, out Uri? link) &&
            link.Scheme == Read(current, 112) &&
            link.Host == Read(current, 50) &&
            link.IsDefaultPort &&
            link.UserInfo.Length == 0)
        {
            // AbsolutePath leaves out the query and fragment, so the extension comes from the path
            // alone. For example, "/a/Setup.ZIP?v=2" gives ".zip" once lowered.
            string extension = Path.GetExtension(link.AbsolutePath).ToLowerInvariant();
            // Version.ToString normalises each component, so "2.01" yields "2.1" while "2.1.0"
            // keeps three parts. Two releases that differ only in leading zeros therefore map to
            // the same file name.
            if (extension == Read(current, 36) || extension == Read(current, 16))
                return string.Concat(Read(current, 80), version.ToString(), Read(current, 9), extension);
        }

        // Every rejected release ends here, whether the cause is an unparsable version, a bad
        // digest, a foreign host or an extension other than the two allowed ones.
        throw new InvalidDataException(Messages.Get(Read(current, 51)));
    }

    public static string CurrentLicenseJson() => ((CurrentLicenseJsonCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 11))();

    private static bool OutsideClockRange(Exception error) => ((OutsideClockRangeCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 33))(error);

    private static string Setting(string key) => ((SettingCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 0))(key);

    private static SignedDocument? Authenticate(string text) => ((AuthenticateCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 34))(text);

    private static LocalAccess ReadLocalAccess(DateTimeOffset now) => ((LocalAccessCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 26))(now);

    /// <summary>
    /// The async/await wrapper puts any failure to fetch or cast the delegate into the returned
    /// task rather than throwing it to the caller.
    /// </summary>
    public static async Task<(string Version, Release Release, bool UpdateAvailable)> CheckForUpdatesAsync()
        => await ((CheckForUpdatesCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 20))();

    private static string LicensePath => ((LicensePathCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 2))();
    private static string PolicyPath => ((PolicyPathCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 3))();
    private static LicenseGrant? ValidGrant(string json) => ((ValidGrantCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 30))(json);

    public static Task<string> StoreLinkAsync() => ((StoreLinkCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 12))();

    private static ReleasePolicy? Policy(string text) => ((PolicyCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 31))(text);

    private static string Key => ((KeyCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 8))();

    public static DeviceRequest Request() => ((RequestCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 9))();

    /// <summary>
    /// This method is not async, so a failure in GetDelegate or in the cast throws directly to the
    /// caller before any Task exists. The unnamed tuple from the delegate gets its element names
    /// through an identity conversion.
    /// </summary>
    public static Task<(string Status, Release? Release)> CheckAsync()
        => ((CheckCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 18))();

    public static string RequestJson() => ((RequestJsonCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 10))();

    private static async Task<(ReleasePolicy? Policy, bool Authentic)> LoadPolicyAsync()
        => await ((LoadPolicyCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 32))();

    public static string StatusText() => ((StatusTextCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 22))();

    private static async Task<(string Status, Release? Release, bool Paid, bool Updatable)>
            CheckAccessCoreAsync() => await ((CheckAccessCoreCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 21))();

    /// <summary>
    /// The JSON is passed through unchanged, and all parsing and validation happen in the resolved
    /// method.
    /// </summary>
    public static void Import(string json) => ((ImportCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 16))(json);

    /// <summary>
    /// The out value is whatever the resolved method assigns, because the parameter is passed
    /// straight through.
    /// </summary>
    public static string StatusText(out DateTimeOffset? nextChange)
        => ((StatusTextChangeCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 24))(out nextChange);

    internal static (string Status, bool Updatable) PaidStatus(DateTimeOffset updatesUntilUtc, DateTimeOffset releaseUtc)
        => ((PaidStatusCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 25))(updatesUntilUtc, releaseUtc);

    public static DateTimeOffset? EvaluationOutputExpiry()
        => ((EvaluationOutputExpiryCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 23))();

    public static bool Enabled => ((EnabledCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 4))();

    /// <summary>
    /// A call that supplies an HttpClient binds to this overload. The public overload below uses a
    /// different delegate type and index.
    /// </summary>
    internal static async Task DownloadInstallerAsync(
        HttpClient http, Release release, string destination,
        CancellationToken cancellationToken, IProgress<int>? progress = null)
            => await ((HttpDownloadInstallerCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 29))(http, release, destination, cancellationToken, progress);

    public static async Task<string?> DownloadUpdateInstallerAsync(
        Release release, CancellationToken cancellationToken, IProgress<int>? progress = null)
            => await ((DownloadUpdateInstallerCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 27))(release, cancellationToken, progress);

    /// <summary>
    /// When no token is given it defaults to CancellationToken.None, and such a download cannot be
    /// cancelled through it.
    /// </summary>
    public static async Task DownloadInstallerAsync(
        Release release, string destination,
        CancellationToken cancellationToken = default, IProgress<int>? progress = null)
            => await ((DownloadInstallerCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 28))(release, destination, cancellationToken, progress);

    /// <summary>
    /// Like CheckAsync, this throws synchronously if the delegate cannot be fetched or cast.
    /// </summary>
    public static Task<(string, Release?, bool)> CheckAccessAsync()
        => ((CheckAccessCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 19))();

    private static Version InstalledVersion => ((InstalledVersionCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 6))();

    public static Task<bool> InstallationDeniedAsync()
        => ((InstallationDeniedCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 15))();

    public static string VersionText => ((VersionTextCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 5))();

    public static LicenseGrant? ReadGrant() => ((ReadGrantCall)ProtectedMethods.GetDelegate(typeof(Client).Assembly, 17))();

    /// <summary>
    /// Each construction assigns all three values first and then passes the instance to a resolved
    /// verifier.
    /// </summary>
    private sealed record LocalAccess
    {
        public LocalAccess(string Error, DateTimeOffset? TrialUntil, DateTimeOffset? UpdatesUntil)
        {
            this.Error = Error;
            this.TrialUntil = TrialUntil;
            this.UpdatesUntil = UpdatesUntil;
            // Verify runs after the assignments, so the verifier sees filled properties. Calling
            // it earlier would expose null and default values.
            Verify(Error, TrialUntil, UpdatesUntil);
        }

        /// <summary>
        /// With-expressions copy through the record's generated copy constructor, which does not
        /// call Verify.
        /// </summary>
        public string Error { get; init; }
        public DateTimeOffset? TrialUntil { get; init; }
        public DateTimeOffset? UpdatesUntil { get; init; }

        /// <summary>
        /// This allows positional deconstruction such as var (error, trial, updates) = access, in
        /// constructor order.
        /// </summary>
        public void Deconstruct(out string Error, out DateTimeOffset? TrialUntil, out DateTimeOffset? UpdatesUntil)
        {
            Error = this.Error;
            TrialUntil = this.TrialUntil;
            UpdatesUntil = this.UpdatesUntil;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Verify(string error, DateTimeOffset? trialUntil, DateTimeOffset? updatesUntil)
            => ((VerifyCall)ProtectedMethods.GetDelegate(typeof(LocalAccess).Assembly, 51))(this, error, trialUntil, updatesUntil);

        private delegate void VerifyCall(LocalAccess access, string error, DateTimeOffset? trialUntil, DateTimeOffset? updatesUntil);
    }

    /// <summary>
    /// Each wrapper casts GetDelegate's result to one of these types, and a delegate of any other
    /// type at that index throws InvalidCastException. A signature change must therefore update
    /// both the wrapper and its type. This one is private because an internal delegate cannot
    /// expose the private LocalAccess.
    /// </summary>
    private delegate LocalAccess LocalAccessCall(DateTimeOffset now);
    internal delegate string StatusTextCall();
    internal delegate Task<(string, Release?)> CheckCall();
    internal delegate bool EnabledCall();
    internal delegate ReleasePolicy? PolicyCall(string text);
    internal delegate LicenseGrant? ValidGrantCall(string json);
    internal delegate void ReplaceCall(string path, string text);
    internal delegate string SettingCall(string key);
    internal delegate Task<(string, Release?, bool)> CheckAccessCall();
    internal delegate DateTimeOffset? EvaluationOutputExpiryCall();
    internal delegate string StatusTextChangeCall(out DateTimeOffset? nextChange);
    internal delegate Task<string> DeviceStoreLinkCall(HttpClient http, DeviceRequest request, bool renew);
    internal delegate Task<(string, Release?, bool, bool)> CheckAccessCoreCall();
    internal delegate string CurrentLicenseJsonCall();
    internal delegate Task<bool> InstallationDeniedCall();
    internal delegate bool OutsideClockRangeCall(Exception error);
    internal delegate Task DownloadInstallerCall(Release release, string destination, CancellationToken cancellationToken, IProgress<int>? progress);
    internal delegate Task<string?> DownloadUpdateInstallerCall(Release release, CancellationToken cancellationToken, IProgress<int>? progress);
    internal delegate string FolderCall();
    internal delegate bool InstallationBlockedCall();
    internal delegate void SpecificationCall();
    internal delegate LicenseGrant? ReadGrantCall();
    internal delegate Task<(ReleasePolicy?, bool)> LoadPolicyCall();
    internal delegate DeviceRequest RequestCall();
    internal delegate string RequestJsonCall();
    internal delegate Task<string> StoreLinkCall();
    internal delegate string KeyCall();
    internal delegate string VersionTextCall();
    internal delegate Version InstalledVersionCall();
    internal delegate string PolicyPathCall();
    internal delegate void ImportCall(string json);
    internal delegate string NoteCall(string name);
    internal delegate SignedDocument? AuthenticateCall(string text);
    /// <summary>
    /// This is a separate type from DownloadInstallerCall because the overload taking an HttpClient
    /// needs the extra leading parameter.
    /// </summary>
    internal delegate Task HttpDownloadInstallerCall(HttpClient http, Release release, string destination, CancellationToken cancellationToken, IProgress<int>? progress);
    internal delegate string LicensePathCall();
    internal delegate Task<(string, Release, bool)> CheckForUpdatesCall();
    internal delegate (string, bool) PaidStatusCall(DateTimeOffset updatesUntilUtc, DateTimeOffset releaseUtc);
    internal delegate DateTimeOffset ReleaseTimeCall();
}
