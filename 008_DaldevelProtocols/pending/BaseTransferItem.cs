// Placeholder for step 3: BaseTransferItem (src/BaseTransferItem.cs) names the result types of FTP, TFTP and WebDAV
// in its XmlInclude attributes, which issue 10 [FTP, TFTP and WebDAV] brings in. SftpResult.TransferItem derives from
// it; issue 10 deletes this file when it brings BaseTransferItem.cs into the build.
using Daldevel.Protocols.Core;

namespace Daldevel.Protocols;

public class BaseTransferItem
{
    public bool IsDirectory { get; set; }
    public string Name { get; set; }
    public CompletionCode Result { get; set; }
}
