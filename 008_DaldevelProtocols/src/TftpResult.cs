using System;
using Daldevel.Protocols.Core;

namespace Daldevel.Protocols
{
    public class TftpResult : TransferResult
    {
        internal TftpResult(Transfer transfer)
            : base(transfer, () => new TransferItem())
        {
        }

        public class TransferItem : BaseTransferItem;
    }
}
