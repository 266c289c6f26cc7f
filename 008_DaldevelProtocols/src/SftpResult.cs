using System;
using Daldevel.Protocols.Core;

namespace Daldevel.Protocols
{
    public class SftpResult : TransferResult
    {
        internal SftpResult(Transfer transfer)
            : base(transfer, () => new TransferItem())
        {
        }

        public class TransferItem : BaseTransferItem;
    }
}
