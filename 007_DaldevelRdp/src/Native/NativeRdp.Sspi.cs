using System;
using System.Collections.Generic;

namespace Daldevel.Rdp.Native;

/// <summary>
/// Provides utilities for managing supported RDP authentication packages.
/// </summary>
public static class SspiSettings
{
	/// <summary>
	/// Represents supported RDP authentication packages.
	/// These values can be combined using bitwise operations to specify multiple packages.
	/// </summary>
	[Flags]
	public enum AuthPackage
	{
		None = 0,
		NTLM = 1 << 0,
		Kerberos = 1 << 1,
		U2U = 1 << 2,
		AllKnown = NTLM | Kerberos | U2U
	}

	public enum Module
	{
		System = 0,
		Portable = 1
	}

	/// <summary>
	/// Map of supported authentication package names and their corresponding flags.
	/// </summary>
	private static readonly Dictionary<string, AuthPackage> Map = new Dictionary<string, AuthPackage>(StringComparer.OrdinalIgnoreCase)
	{
		["ntlm"] = AuthPackage.NTLM,
		["kerberos"] = AuthPackage.Kerberos,
		["u2u"] = AuthPackage.U2U
	};

	/// <summary>
	///  Parses a comma-separated list of authentication packages into an <see cref="AuthPackage"/> value.
	/// </summary>
	/// <param name="value">
	/// A comma-separated string of authentication packages.
	/// Supported packages: NTLM, Kerberos, U2U.
	/// Prefix a package name with '!' to exclude it from the result.
	/// If the value starts with 'none', no packages are included by default.
	/// </param>
	/// <param name="unknown">
	/// A list that will be populated with any unrecognized package names.
	/// </param>
	/// <returns>
	/// An <see cref="AuthPackage"/> value representing the combined authentication packages.
	/// </returns>
	internal static AuthPackage FromAuthPackageList(this string value, out List<string> unknown)
	{
		unknown = [];

		AuthPackage result = AuthPackage.AllKnown;

		if (string.IsNullOrWhiteSpace(value)) {
			return result;
		}

		string[] tokens = value.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
		if (tokens.Length == 0) {
			return result;
		}

		int startIndex = 0;
		if (tokens[0].Equals("none", StringComparison.OrdinalIgnoreCase)) {
			result = AuthPackage.None;
			startIndex = 1;
		}

		for (int i = startIndex; i < tokens.Length; i++) {
			string token = tokens[i];
			bool invert = token.StartsWith('!');
			if (invert) {
				token = token[1..];
			}

			if (!Map.TryGetValue(token, out AuthPackage pkg)) {
				unknown.Add(token);
				continue;
			}

			result = invert ? result & ~pkg : result | pkg;
		}

		return result;
	}

	/// <summary>
	/// Converts an <see cref="AuthPackage"/> value into a comma-separated string representation.
	/// </summary>
	/// <param name="value">The <see cref="AuthPackage"/> value to convert.</param>
	/// <returns>
	/// A comma-separated string of authentication packages.
	/// Packages that are not included in the value are prefixed with '!'.
	/// If no packages are included, returns "none".
	/// </returns>
	internal static string ToAuthPackageList(this AuthPackage value)
	{
		var packages = new List<string>();

		if (value == AuthPackage.None) {
			return "none";
		}

		foreach (var pkg in new[] {
			         AuthPackage.NTLM, AuthPackage.Kerberos, AuthPackage.U2U
		         }) {
			var name = pkg.ToString().ToLowerInvariant();
			packages.Add(value.HasFlag(pkg) ? name : $"!{name}");
		}

		return string.Join(",", packages);
	}
}
