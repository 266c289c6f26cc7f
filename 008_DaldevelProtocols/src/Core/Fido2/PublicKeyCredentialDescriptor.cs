/*
 * Describes a credential by type string, id bytes and optional transports.
 */
namespace Daldevel.Protocols.Core.Fido2;


public record PublicKeyCredentialDescriptor(string Type, byte[] Id, string[]? Transports = null);
