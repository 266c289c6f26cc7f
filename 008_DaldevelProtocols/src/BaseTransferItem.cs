/*
 * Base record for one transferred entry. XmlSerializer needs the XmlInclude list to accept each
 * protocol's derived item type in place of this base class.
 */
using System.Xml.Serialization;
using Daldevel.Protocols.Core;

namespace Daldevel.Protocols;

[XmlInclude(typeof(FtpResult.TransferItem))]
[XmlInclude(typeof(ScpResult.TransferItem))]
[XmlInclude(typeof(SftpResult.TransferItem))]
[XmlInclude(typeof(WebDavResult.TransferItem))]
[XmlInclude(typeof(TftpResult.TransferItem))]
public class BaseTransferItem
{
    public bool IsDirectory { get; set; }
    public string Name { get; set; }
    public CompletionCode Result { get; set; }
}
