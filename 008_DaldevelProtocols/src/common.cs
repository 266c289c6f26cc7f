/*
 * Declares the value types, enums, callback delegates and client interface that the protocol code
 * shares; it holds no logic of its own. CompletionCode is the common result type, with 0 for
 * success and negative values grouped by protocol. Failures such as those from the WebAuthn
 * signing path carry it inside a FailException. IBaseDaldevelProtocolsClient reports connection
 * state, the disconnection reason and completed transfers with the types declared here.
 */
namespace Daldevel.Protocols
{
    /// <summary>
    /// A pair of ints, W and H. As a mutable struct it is copied on assignment, so changing a copy
    /// leaves the original unchanged.
    /// </summary>
    public struct CellCount
    {
        public CellCount(int w, int h)
        {
            W = w;
            H = h;
        }

        public int W;

        public int H;
    }

    /// <summary>
    /// Plain X and Y ints with no range checks; default(CellCoord) is (0, 0).
    /// </summary>
    public struct CellCoord
    {
        public int X;

        public int Y;
    }

    /// <summary>
    /// Same shape as CellCoord, but the second field is Line, so one cannot be assigned to the
    /// other without copying fields by hand.
    /// </summary>
    public struct CellPos
    {
        public int X;

        public int Line;
    }

    /// <summary>
    /// NOT_FOUND is a member, so a type lookup can answer for a missing path with a value instead
    /// of a null; the default value is FILE.
    /// </summary>
    public enum FileType
    {
        FILE,
        DIR,
        LINK,
        NOT_FOUND
    }

    /// <summary>
    /// SUCCESS is the only non-negative code. Blocks start at -1, -1000, -2000, -3000 and -4000 for
    /// common, FTP, WebDAV, SSH and SFTP codes, so a value's thousands range tells its group. For
    /// example, -1017 is FTP_FAIL_TIMEOUT while -21 is the common FAIL_TIMEOUT. END_OF_FILE is
    /// negative too, so a plain code &lt; 0 test counts end of file as a failure.
    /// </summary>
    public enum CompletionCode
    {
        SUCCESS = 0,

        // Common
        FAIL = -1,
        FAIL_OUT_OF_MEMORY = -2,
        FAIL_PERMISSION_DENIED = -3,
        FAIL_OUT_OF_STORAGE_SPACE = -4,
        FAIL_FILE_DOES_EXIST = -5,
        FAIL_INTERRUPTED = -6,
        FAIL_INVALID_ARG = -7,
        FAIL_REACHED_LIMIT = -8,
        FAIL_NAME_TOO_LONG = -9,
        FAIL_PATH_DOES_NOT_EXIST = -10,
        FAIL_READ_ONLY = -11,
        FAIL_OVERFLOW = -12,
        END_OF_FILE = -13,
        FAIL_TEMPORARY = -14,
        FAIL_HOST_NOT_FOUND = -15,
        FAIL_ADDRESS_USED = -16,
        FAIL_ADDRESS_NOT_AVAILABLE = -17,
        FAIL_CONNECTION_REFUSED = -18,
        FAIL_HOST_UNREACHABLE = -19,
        FAIL_NETWORK_DOWN = -20,
        FAIL_TIMEOUT = -21,
        FAIL_CONNECTION_RESET = -22,
        FAIL_NOT_CONNECTED = -23,
        FAIL_LISTEN_DENIED = -24,
        FAIL_ABORTED = -25,
        FAIL_NOT_IMPLEMENTED = -26,
        FAIL_ALREADY_CONNECTED = -27,
        FAIL_NEED_MORE_DATA = -28,
        FAIL_FILE_CORRUPTED = -29,
        FAIL_FILE_TYPE_UNKNOWN = -30,
        FAIL_CERTIFICATE_UNTRUSTED = -31,
        FAIL_NEED_PASSWORD = -32,
        FAIL_BUFFER_TOO_SMALL = -33,
        FAIL_PROTOCOL_ERROR = -34,
        FAIL_KEX = -35,

        // FTP
        FTP_FAIL_BAD_REPLY = -1000,
        FTP_FAIL_LOGGIN_DENIED = -1001,
        FTP_FAIL_UNEXPECTED_REPLY = -1002,
        FTP_FAIL_FILE_UNAVAILABLE = -1003,
        FTP_FAIL_SHUTTING_DOWN = -1004,
        FTP_FAIL_DATA_CONNECTION = -1005,
        FTP_FAIL_ABORTED = -1006,
        FTP_FAIL_SERVER_ERROR = -1007,
        FTP_FAIL_SERVER_FULL = -1008,
        FTP_FAIL_SYNTAX_ERROR = -1009,
        FTP_FAIL_INVALID_ARG = -1010,
        FTP_FAIL_NOT_IMPLEMENTED = -1011,
        FTP_FAIL_BAD_SEQUENCE = -1012,
        FTP_FAIL_NOT_LOGGED_IN = -1013,
        FTP_FAIL_NO_ACCOUNT = -1014,
        FTP_FAIL_PERMISSION_DENIED = -1015,
        FTP_FAIL = -1016,
        FTP_FAIL_TIMEOUT = -1017,
        FTP_FAIL_SOME_FILE_NOT_TRANSFERED = -1018,
        FTP_FAIL_ACTIVE_MODE_CONFLICT = -1019,
        FTP_FAIL_ACTIVE_MODE_DENIED = -1020,

        // WebDAV
        WEBDAV_FAIL_NOT_SUPPORTED = -2000,
        WEBDAV_FAIL_MOVED = -2001,
        WEBDAV_FAIL_LOCKED = -2002,

        // SSH
        SSH_FAIL_CONNECTION = -3000,
        SSH_FAIL_LOST_CONNECTION = -3001,
        SSH_FAIL_OPERATION_NOT_SUPPORTED_BY_SERVER = -3002,
        SSH_FAIL_NO_MEDIA = -3003,
        SSH_FAIL_KEY_DUPLICATE = -3004,
        SSH_FAIL_NO_ALGO = -3005,
        SSH_FAIL_NO_MATCH = -3006,

        // SFTP
        SFTP_FAIL_NOT_SUPPORTED = -4000,

        // The key agent's names in the program
        Success = SUCCESS,
        ErrorBadPassword = FAIL_NEED_PASSWORD,
        ErrorInvalidPassword = FAIL_PERMISSION_DENIED,
        ErrorKeyAlreadyAdded = SSH_FAIL_KEY_DUPLICATE,
        ErrorUnsupportedKeyType = FAIL_FILE_TYPE_UNKNOWN
    }

    /// <summary>
    /// Disconnected is the first member and therefore the default, so a fresh field of this type
    /// reads as Disconnected.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }

    // Abort | Resume(filesToOverwrite) | ResumeOverWriteAll | ResumeSkipAll
    public enum FileExistsResponse
    {
        /// <summary>
        /// The resume methods of IBaseDaldevelProtocolsClient accept only transfers paused with
        /// this response; it is also the default value.
        /// </summary>
        FILE_EXISTS_ABORT,
        FILE_EXISTS_SKIP,
        FILE_EXISTS_SKIP_ALL,
        FILE_EXISTS_OVERWRITE,
        FILE_EXISTS_OVERWRITE_ALL,
        REFUSE = FILE_EXISTS_ABORT
    }

    public enum HttpAuthorization
    {
        /// <summary>
        /// NONE is 0 and therefore the default, so an unset field means no authorization scheme.
        /// </summary>
        NONE,
        BASIC,
        NTLM,
        DIGEST
    }

    public enum CertificateVerify
    {
        /// <summary>
        /// KNOWN is the zero value, so default(CertificateVerify) reads as KNOWN rather than
        /// NOT_KNOWN.
        /// </summary>
        KNOWN,
        KNOWN_HOST_CHANGED,
        NOT_KNOWN
    }

    /// <summary>
    /// Connect reports its result as a CompletionCode, the same enum as DisconnectionReason.
    /// Transfers are addressed by nint IDs, which the resume methods replace with new ones.
    /// </summary>
    public interface IBaseDaldevelProtocolsClient
    {
        public CompletionCode DisconnectionReason { get; }

        public string HomeDir { get; }

        public ConnectionState State { get; }

        public int CurrentTransfers { get; }

        public string User { get; }

        public void Abort(nint transfer);

        public void AbortAll();

        public IDaldevelProtocolsResult[] GetCompletedTransfers();

        public IDaldevelProtocolsResult GetCompletedTransfer(nint transferId);

        public CompletionCode Connect();
    
        public void Disconnect();

        /// <summary>
        /// <para>Resume a paused transfer with a policy to skip all files that already exists.
        /// The paused transfer ID will be invalided after this call.
        /// (A new transfer ID will be returned and must be kept to resume or abort the of the transfer.)</para>
        /// <para>This transfer can only be resumed if the transfer is paused with a <see cref="FileExistsResponse.FILE_EXISTS_ABORT"/> response and
        /// there were some files skipped</para>
        /// </summary>
        /// <param name="transferId"> Transfer ID of the paused transfer. </param>
        /// <returns>Resumed transfer ID</returns>
        /// <exception cref="DaldevelException"> transferId is not the identifier of a paused transfer. </exception>
        public nint ResumeSkipAll(nint transferId);
        
        /// <summary>
        /// <para>Resume a paused transfer with a policy to overwrite all files that already exist.
        /// The paused transfer ID will be invalided after this call.
        /// (A new transfer ID will be returned and must be kept to resume or abort the transfer.)</para>
        /// <para>This transfer can only be resumed if the transfer is paused with a <see cref="FileExistsResponse.FILE_EXISTS_ABORT"/> response.</para>
        /// </summary>
        /// <param name="transferId"> Transfer ID of the paused transfer. </param>
        /// <returns>Resumed transfer ID</returns>
        /// <exception cref="DaldevelException"> transferId is not the identifier of a paused transfer. </exception>
        public nint ResumeOverwriteAll(nint transferId);
    
        /// <summary>
        /// <para>Resume a paused transfer with a policy to overwrite a selection of file paths.
        /// The paused transfer ID will be invalided after this call.
        /// (A new transfer ID will be returned and must be kept to resume or abort the transfer.)</para>
        /// <para>This transfer can only be resumed if the transfer is paused with a <see cref="FileExistsResponse.FILE_EXISTS_ABORT"/> response.</para>
        /// </summary>
        /// <param name="transferId"> Transfer ID of the paused transfer. </param>
        /// <returns>Resumed transfer ID</returns>
        /// <exception cref="DaldevelException"> transferId is not the identifier of a paused transfer. </exception>
        public nint Resume(nint transferId, string[] overwritePaths);

        public ITransferProgress PeekTransferProgress(nint transferId);
    }

    // User callbacks types
    public delegate void CompletedHandler(object sender, CompletionCode code);

    /// <summary>
    /// Unlike CompletedHandler, this delegate returns a value, so the handler's answer for the
    /// named file comes back as a FileExistsResponse.
    /// </summary>
    public delegate FileExistsResponse FileExistsEventHandler(object sender, string fileName);

    public delegate string GetLocalizedStringDelegate(string stringId);

    public delegate void SessionTimeEventHandler(object sender, long time);
    public delegate void PlaySizeChangeHandler(object sender, int width, int height);

    /// <summary>
    /// How a terminal view records its session (Xterm.RecordFormat): not at all, in the binary chunk format that
    /// the player reads, or as an asciicast (v2).
    /// </summary>
    public enum RecordFormat
    {
        NONE,
        STANDARD,
        ASCIINEMA
    }

    public enum BoldText
    {
        /// <summary>
        /// ChangeFont is the zero value and so the default for an unset BoldText.
        /// </summary>
        ChangeFont,

        ChangeColor,

        ChangeFontAndColor
    }

    public enum CursorType
    {
        /// <summary>
        /// Block is the zero value and so the default for an unset CursorType.
        /// </summary>
        Block,

        Underline,

        VerticalLine
    }
}
