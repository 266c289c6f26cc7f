/*
 * Splits a login string into a user name and a domain, and masks both for logging. Both Parse
 * overloads run DoParse and then log the masked input and result. Each call returns a new
 * Credentials whose values only this class can set. Mask also works on its own, and it is turned
 * off when DALDEVELRDP_UNMASK_SENSITIVES holds any non-blank value.
 */
using System;
using System.Text.RegularExpressions;
using Daldevel.Rdp.Native;

namespace Daldevel.Rdp
{
    public class Credentials
    {
        private const string AzureAD = "AzureAD";
        private const string Tag = nameof(Daldevel) + "." + nameof(Rdp) + "." + nameof(Credentials);
        
        public string Username { get; private set; } = string.Empty;
        public string Domain { get; private set; } = string.Empty;

        public Credentials()
        {
        }

        public override string ToString() => $"Username: \"{Mask(Username)}\" Domain: \"{Mask(Domain)}\"";

        public static string Mask(string toMask)
        {
            if (string.IsNullOrWhiteSpace(toMask))
            {
                return string.Empty;
            }

            var unmask = System.Environment.GetEnvironmentVariable("DALDEVELRDP_UNMASK_SENSITIVES");
            if (!string.IsNullOrWhiteSpace(unmask))
            {
                return toMask;
            }
            
            return Regex.Replace(toMask, @"[^@.\\]+", m => m.Captures[0].Value.Length == 1
                ? "*"
                : m.Captures[0].Value[0] + new string('*', m.Captures[0].Value.Length - 1));
        }

        public static Credentials Parse(string username, CredentialParsingBehaviour parsingBehaviour = CredentialParsingBehaviour.None)
        {
            // This passes an empty domain to the three-argument overload, which also logs, so one
            // call writes two log lines.
            var ret = Parse(username, string.Empty, parsingBehaviour);
            NativeRdp.WLog_INFO(Tag, $"parsing \"{Mask(username)}\" ({parsingBehaviour}) => \"{ret}\"");
            return ret;
        }

        public static Credentials Parse(string username, string domain = "", CredentialParsingBehaviour parsingBehaviour = CredentialParsingBehaviour.None)
        {
            Credentials ret = DoParse(username, domain, parsingBehaviour);
            NativeRdp.WLog_INFO(Tag, $"parsing \"{Mask(username)}\", \"{Mask(domain)}\" ({parsingBehaviour}) => \"{ret}\"");
            return ret;
        }

        private static Credentials DoParse(string username, string domain, CredentialParsingBehaviour parsingBehaviour)
        {
            // A non-empty domain takes priority, and the user name is kept as given even if it
            // contains a backslash.
            if (domain != string.Empty)
                return new Credentials {Domain = domain, Username = username};

            switch (parsingBehaviour)
            {
                case CredentialParsingBehaviour.None:
                    return new Credentials {Domain = domain, Username = username};
                case CredentialParsingBehaviour.Mstsc:
                default:
                    // The string is split at the last backslash. "corp\alice" gives domain "CORP"
                    // and user "alice". ".\bob" replaces the dot with this machine's name,
                    // upper-cased. "AzureAD\carol" gives user "carol" with no domain.
                    int pos = username.LastIndexOf(@"\", StringComparison.Ordinal);
                    if (pos > -1)
                    {
                        string[] tokens = username.Split('\\');

                        if (tokens.Length == 3 && tokens[0] == ".")
                            if (tokens[1] == AzureAD)
                                return new Credentials {Domain = string.Empty, Username = username};

                        string d = username.Substring(0, pos);
                        string u = username.Substring(pos + 1, username.Length - pos - 1);

                        if (d == ".")
                            d = System.Environment.MachineName;
                        else if (d == AzureAD)
                            return new Credentials {Domain = string.Empty, Username = u};

                        return new Credentials {Domain = d.ToUpper(), Username = u};
                    }

                    pos = username.LastIndexOf(@"@", StringComparison.Ordinal);
                    if (pos > -1)
                        return new Credentials {Domain = string.Empty, Username = username};

                    return new Credentials {Domain = string.Empty, Username = username};
            }
        }
    }
}
