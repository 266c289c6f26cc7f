using System;
using Daldevel.Protocols.Core;

namespace Daldevel.Protocols
{
    public class FtpResult : TransferResult
    {
        internal FtpResult(Transfer transfer)
            : base(transfer, () => new TransferItem())
        {
        }

        public class TransferItem : BaseTransferItem;
    }
}
