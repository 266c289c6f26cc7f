/*
 * Holds an authenticator's key agreement map, keyed by integer labels.
 */
using System.Collections.Generic;

namespace Daldevel.Protocols.Core.Fido2;
public record KeyAgreementResponse(Dictionary<int, object> KeyAgreement);
