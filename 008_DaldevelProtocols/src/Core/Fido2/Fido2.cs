/*
 * Signs data with the FIDO credential named by KeyHandle under ApplicationId. On Windows with
 * WebAuthn support, the raw data goes to WebAuthn. Elsewhere it is hashed with SHA-256 and signed
 * over CTAP2 on a discovered device, after optional PIN entry. Both paths return the signature,
 * the signature counter and the flags byte, and report failure as FailException.
 */
using HidSharp;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core.Fido2;

internal class Fido2
{
	public required string ApplicationId { get; init; }
	
	public required byte[] KeyHandle { get; init; }
	
	public string? Pin { get; set; }
	
	public required Upper Upper { get; init; }
	
	public required bool UserPresence { get; init; }
	
	public required bool UserVerification { get; init; }

	public async Task<(byte[], int, byte)> SignAsync(ReadOnlyMemory<byte> data)
	{
		if (OperatingSystem.IsWindows() && WebAuthn.IsSupported())
		{
			if (Upper.VerboseLevel > 1)
			{
				Upper.LogVerbose("Using WebAuthn for signing.");
			}

			return await new WebAuthn
			{
				ApplicationId = ApplicationId,
				KeyHandle = KeyHandle,
				UserPresence = UserPresence,
				UserVerification = UserVerification,
				Upper = Upper
			}.SignAsync(data, Upper.Combined.Token).ConfigureAwait(false);
		}
		else
		{
			if (Upper.VerboseLevel > 1)
			{
				Upper.LogVerbose("Using CTAP2/FIDO2 for signing.");
			}

			// The CTAP2 path signs the SHA-256 hash of data, not the data itself.
			var sha256 = new Sha256();
			var signData = sha256.Compute(data.Span);
			var devices = Ctap2Client.DiscoverDevices();

			if (devices.Count == 0)
			{
				Upper.LogMessage("No FIDO2 device found");
				throw new FailException(CompletionCode.FAIL_PERMISSION_DENIED);
			}
			else if (devices.Count == 1)
			{
				using var client = await Ctap2Client.OpenAsync(devices[0], Upper).ConfigureAwait(false);
				return await SignAsync(client, signData, Upper.Combined.Token).ConfigureAwait(false);
			}
			else
			{
				// With several devices, each one is probed by a GetAssertion over 32 zero bytes
				// without user presence. The first device that does not answer NoCredentials signs
				// for real through the same open client.
				var cred = new PublicKeyCredentialDescriptor("public-key", KeyHandle);
				var testData = new byte[32];

				foreach (var device in devices)
				{
					using var client = await Ctap2Client.OpenAsync(device, Upper).ConfigureAwait(false);
					var options = new AuthenticatorOptions
					{
						UserPresence = false,
						UserVerification = null
					};

					var (err, _) = await client.GetAssertionAsync(ApplicationId, testData, [cred],
						options, cancellationToken: Upper.Combined.Token).ConfigureAwait(false);

					if (err != CtapErrorCode.NoCredentials)
					{
						return await SignAsync(client, signData, Upper.Combined.Token).ConfigureAwait(false);
					}
				}

				Upper.LogMessage("No FIDO2 device resognized the credential");

				if (UserVerification)
				{
					Upper.LogMessage("User verification may interfere with device selection. Unplug other FIDO2 devices and try again.");
				}

				throw new FailException(CompletionCode.FAIL_PERMISSION_DENIED);
			}
		}
	}

	/// <summary>
	/// Obtains a PIN token when a PIN is available, then requests the assertion. User verification
	/// is carried by the token's pinUvAuthParam rather than by the authenticator's own option,
	/// which stays false.
	/// </summary>
	private async Task<(byte[], int, byte)> SignAsync(Ctap2Client client, ReadOnlyMemory<byte> data, CancellationToken cancel)
	{
		if (Upper.VerboseLevel > 1 && UserVerification)
		{
			Upper.LogVerbose("FIDO2 user verification required.");
		}

		var cred = new PublicKeyCredentialDescriptor("public-key", KeyHandle);
		var options = new AuthenticatorOptions { UserPresence = UserPresence, UserVerification = false };
		byte[]? pinUvAuthParam = null;

		while (true)
		{
			// With UserVerification set, the PIN is prompted on every pass. Otherwise a preset Pin
			// is used, and a null Pin skips the token entirely.
			if (UserVerification)
			{
				Pin = await Upper.InteractiveStringAsync(55,
					"Pin: ", Interactive.Type.ECHO_OFF, "FIDO2 device");
			}

			pinUvAuthParam = null;

			if (Pin is null)
			{
				break;
			}

			var (err, token) = await client.GetPinTokenAsync(Pin, 0x02, ApplicationId, cancel).ConfigureAwait(false);

			if (err == CtapErrorCode.Ok && token is not null)
			{
				pinUvAuthParam = Ctap2Client.ComputePinUvAuthParam(token, data.ToArray());
				break;
			}
			else if (err != CtapErrorCode.PinInvalid)
			{
				Upper.LogMessage($"FIDO2 PIN validation failed: {err}");
				throw new FailException(CompletionCode.FAIL);
			}

			Upper.LogMessage("FIDO2 PIN validation failed.");
			Upper.ResetString(55);
		}

		// The banner only prompts the user; the presence requirement itself is sent in options.
		if (UserPresence)
		{
			Upper.Banner("Please touch your authenticator...", "FIDO2 device");
		}

		var (error, response) = await client.GetAssertionAsync(ApplicationId, data, [cred], options, pinUvAuthParam, 0x02, cancel).ConfigureAwait(false);

		if (error == CtapErrorCode.Ok && response is not null)
		{
			return (response.Signature, response.Counter, response.Flags);
		}

		Upper.LogMessage($"FIDO2 GetAssertion error {error}");

		throw new FailException(CompletionCode.FAIL);
	}
}
