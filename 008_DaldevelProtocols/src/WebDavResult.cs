using System;
using Daldevel.Protocols.Core;

namespace Daldevel.Protocols
{
    public class WebDavResult : TransferResult
    {
        internal WebDavResult(Transfer transfer)
            : base(transfer, () => new TransferItem())
        {
        }

        public class TransferItem : BaseTransferItem;
    }
}
