/*
 * Describes a user by id bytes, account name and display name.
 */
namespace Daldevel.Protocols.Core.Fido2;

public record UserEntity(byte[] Id, string Name, string DisplayName);
