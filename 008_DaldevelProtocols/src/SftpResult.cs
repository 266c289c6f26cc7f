using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.Protocols.Core;

namespace Daldevel.Protocols
{
    public class SftpResult : IDaldevelProtocolsResult
    {
        internal SftpResult(Transfer transfer)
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
                        List = new SftpResult.ListItem[count];
                      
                        for (var i = 0; i < count; i++)                                
                        {
                            var item = transferList.listItems[i];
                            List[i] = new SftpResult.ListItem(item);
                        }
                        break;
                    }
                    case TransferNewDir transferNewDir:
                    {                          
                        Details = new TransferItem[]
                        {
                            new()
                            {
                                Name = transferNewDir.destPath,
                                Result = transfer.result,
                                IsDirectory = true
                            }
                        };
                        break;
                    }
                    case TransferRename or TransferDelete or TransferGet or TransferMove or TransferCopy or TransferPut:
                    {
                        var transferResumable = (TransferResumable)transfer;
                        var count = transferResumable.sourceItems.Count;
                        Details = new TransferItem[count];

                        for (var i = 0; i < count; i++)
                        {
                            var item = transferResumable.sourceItems[i];
                            Details[i] = new TransferItem()
                            {
                                Name = item.path,
                                Result = item.result,
                                IsDirectory = item.isDirectory
                            };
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

        internal IntPtr Buffer { get; }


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

        public class TransferItem : BaseTransferItem;
    }
}
