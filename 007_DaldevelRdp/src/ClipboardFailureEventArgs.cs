/*
 * Event data that pairs a clipboard operation with the reason it failed. Both values are fixed at
 * construction and exposed read-only.
 */
using System;

namespace Daldevel.Rdp
{
    public class ClipboardFailureEventArgs : EventArgs
    {
        private ClipboardOperation operation;
        private FailureReason reason;

        public ClipboardOperation Operation => operation;

        public FailureReason Reason => reason;

        /// <summary>
        /// The reason codes are nested in the event args, so callers write them as
        /// ClipboardFailureEventArgs.FailureReason.
        /// </summary>
        public enum FailureReason
        {
            ChannelError,
            NoData,
            NoConversion,
            ConversionFailed,
            ResponseFailed,
            Timeout,
            Unknown,
        }
        
        public ClipboardFailureEventArgs(ClipboardOperation operation, FailureReason reason)
        {
            this.operation = operation;
            this.reason = reason;
        }
    }
}
