namespace Daldevel.Protocols.Core.Fido2;

// An authenticatorGetAssertion reply: the signature, and the counter and flags of its authenticator data.
public record AssertionResponse(byte[] Signature, int Counter, byte Flags);
