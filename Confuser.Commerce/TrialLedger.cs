/*
 * Holds a device-bound trial start and last-seen pair, plus user, machine, registry and optional
 * earlier locations. Merge folds stamps read from several copies into one, and TrySave runs a save
 * step, turning storage or cryptography failures into false.
 */
using System.Text;
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace Confuser.Commerce;

/// <summary>The device-bound trial start record and its three storage paths.</summary>
[SupportedOSPlatform("windows")]
internal sealed partial class TrialLedger {
	internal sealed record TrialStamp(DateTimeOffset StartUtc, DateTimeOffset LastUtc);

	internal sealed record Locations(string UserFolder, string MachineFolder, string RegistryKey);

	private string UserPath;

	private string MachinePath;

	private string RegistryPath;

	private Locations Previous;

	private static readonly string KeyFile;

	private static readonly string RecordFile;

	private readonly string entropy;

	private readonly byte[] bytes;

	public TrialLedger(string device, string userFolder, string machineFolder, string registryKey, Locations previous = null) {
		UserPath = userFolder;
		MachinePath = machineFolder;
		RegistryPath = registryKey;
		Previous = previous;
		// Both values come from the same prefix plus the device string, so an equal device string
		// always yields equal values.
		entropy = Protocol.Hash("confuser.trial|" + device) + "|v2";
		bytes = Encoding.UTF8.GetBytes("confuser.trial|" + device);
		Write(device, userFolder, machineFolder, registryKey, previous);
	}

	/// <summary>
	/// Returns true once save completes, or false for an exception Swallow accepts; any other
	/// exception is rethrown with its stack trace kept.
	/// </summary>
	private static bool TrySave(Action save) {
		try {
			save();
			return true;
		} catch (Exception error) {
			if (!Swallow(error)) {
				throw;
			}
			return false;
		}
	}

	/// <summary>
	/// Start is the earliest StartUtc, or now when there are no stamps; a given previousStart
	/// replaces it and joins the stamps, so last is the latest LastUtc, else start. Starts 3 and 5
	/// with lasts 9 and 7 give (3, 9); previousStart 4 gives (4, 9).
	/// </summary>
	internal static TrialStamp Merge(DateTimeOffset now, TrialStamp[] stamps, DateTimeOffset? previousStart) {
		DateTimeOffset? dateTimeOffset = (stamps.Length == 0) ? null : (from s in stamps
			select s.StartUtc).Min();
		var startUtc = dateTimeOffset.GetValueOrDefault(now);
		if (previousStart.HasValue) {
			startUtc = previousStart.Value;
			stamps = stamps.Append(new TrialStamp(previousStart.Value, previousStart.Value)).ToArray();
		}
		DateTimeOffset? dateTimeOffset2 = (stamps.Length == 0) ? null : (from s in stamps
			select s.LastUtc).Max();
		return new TrialStamp(startUtc, dateTimeOffset2.GetValueOrDefault(startUtc));
	}

	private static bool Swallow(Exception error) {
		return error is CryptographicException || error is IOException || error is UnauthorizedAccessException;
	}
}
