/*
 * Exception storing a completion code in HResult, defaulting its message to that code's standard
 * text.
 */
using System;

namespace Daldevel.Protocols
{
    public class FailException
        : Exception
    {
        public FailException(CompletionCode code, string? message = null) : base(message ?? DaldevelProtocolsHelper.StringFromError(code))
        {
            HResult = (int)code;
        }
    }
}
