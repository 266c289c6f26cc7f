using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.Protocols.Core;

namespace Daldevel.Protocols
{
    // What SftpResult, FtpResult, TftpResult and WebDavResult share: a transfer's outcome, its items and its listing.
    public abstract class TransferResult : IDaldevelProtocolsResult
    {
        internal TransferResult(Transfer transfer, Func<BaseTransferItem> newItem)
        {
            if (transfer == null)
            {
                Result = CompletionCode.FAIL_INVALID_ARG;
                CommandType = ResultType.Empty;
                IsResumable = false;
                Id = IntPtr.Zero;
            }
            else
            {
                Result = transfer.result;
                CommandType = Transfer.GetResultType(transfer);
                IsResumable = (transfer as TransferResumable)?.isDetectingConflict == true;
                Id = transfer.id;

                switch (transfer)
                {
                    case TransferList transferList:
                    {
                        var count = transferList.listItems.Count;                            
                        List = new ListItem[count];
                      
                        for (var i = 0; i < count; i++)                                
                        {
                            var item = transferList.listItems[i];
                            List[i] = new ListItem(item);
                        }
                        break;
                    }
                    case TransferNewDir transferNewDir:
                    {                          
                        BaseTransferItem detail = newItem();
                        detail.Name = transferNewDir.destPath;
                        detail.Result = transfer.result;
                        detail.IsDirectory = true;
                        Details = [detail];
                        break;
                    }
                    case TransferRename or TransferDelete or TransferGet or TransferMove or TransferCopy or TransferPut:
                    {
                        var transferResumable = (TransferResumable)transfer;
                        var count = transferResumable.sourceItems.Count;
                        Details = new BaseTransferItem[count];

                        for (var i = 0; i < count; i++)
                        {
                            var item = transferResumable.sourceItems[i];
                            Details[i] = newItem();
                            Details[i].Name = item.path;
                            Details[i].Result = item.result;
                            Details[i].IsDirectory = item.isDirectory;
                        }
                        break;
                    }
                    case TransferCommand transferCommand:
                    {
                        Reply = transferCommand.reply;
                        break;
                    }
                    default:
                    {
                        CommandType = ResultType.Empty;
                        break;
                    }
                }
            }
        }

        public ResultType CommandType { get; }

        public BaseTransferItem[] Details { get; }

        public ResultType DaldevelProtocolsCommandType => CommandType;

        public IntPtr Id { get; }

        public bool IsResumable { get; }

        public ListItem[] List { get; }

        public CompletionCode Result { get; }

        public string Reply { get; }

        public IDaldevelProtocolsResultListItem[] GetList()
        {
            return List is { } list
                ? [.. list.OfType<IDaldevelProtocolsResultListItem>()]
                : [];                                               
        }

        public struct ListItem : IDaldevelProtocolsResultListItem
        {
            internal ListItem(Core.ListItem raw)
            {
                Name = raw.FileName;
                Size = raw.Size;
                LastModified = raw.Modify;
                IsDirectory = raw.IsDirectory;
            }

            public bool IsDirectory { get; private set; }

            public DateTime LastModified { get; private set; }

            public string Name { get; private set; }

            public long Size { get; private set; }
        }
    }
}
