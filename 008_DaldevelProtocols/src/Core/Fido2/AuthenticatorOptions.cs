namespace Daldevel.Protocols.Core.Fido2;

// The "up" and "uv" options of a request; a null option is left out.
public class AuthenticatorOptions
{
    public bool? UserPresence { get; set; }

    public bool? UserVerification { get; set; }
}
