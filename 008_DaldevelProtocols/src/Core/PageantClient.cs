using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;

using static Daldevel.Protocols.Core.Ssh;

namespace Daldevel.Protocols.Core
{
    [SupportedOSPlatform("windows")]
    internal class PageantClient : AgentClient, IDisposable
    {
        /// <summary>
        /// This is the constant value that needs to be passed as the dwData member of the
        /// COPYDATASTRUCT to Pageant. It's magic and means Pageant will accept the
        /// message. This is the same for all Pageant clients and servers.
        /// </summary>
        private const uint AGENT_COPYDATA_ID = 0x804e50ba;

        /// <summary>
        /// This is the maximum size of a message we will send to Pageant.
        /// </summary>
        private const int AGENT_MAX_MSGLEN = 262144;

        /// <summary>
        /// Sets the desired access rights to a file mapping object.
        /// </summary>
        private const uint FILE_MAP_WRITE = 0x0002;


        /// <summary>
        /// The definition of an invalid handle
        /// </summary>
        private static readonly nint INVALID_HANDLE_VALUE = new(-1);

        /// <summary>
        /// Specifies the read/write page protection of a file mapping object.
        /// </summary>
        private const uint PAGE_READWRITE = 0x04;

        /// <summary>
        /// The minimum length of a security descriptor
        /// </summary>
        private const int SECURITY_DESCRIPTOR_MIN_LENGTH = 40;

        /// <summary>
        /// The revision level of a security descriptor
        /// </summary>
        private const uint SECURITY_DESCRIPTOR_REVISION = 1;

        /// <summary>
        /// This is the Windows constant for an inter-application message.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;

        private nint fileMap = IntPtr.Zero;

        /// <summary>
        /// This is a pointer to the shared file mapping
        /// </summary>
        private nint map = IntPtr.Zero;

        /// <summary>
        /// The name of the file handle
        /// </summary>
        private readonly string mapName;
        private readonly byte[] mapNameBytes;
        private readonly Upper upper;
        private bool disposed;

        public override bool IsConnected => map != IntPtr.Zero;

        public PageantClient(Upper upper)
        {
            this.upper = upper;
            mapName = string.Format("PageantRequest{0}", Guid.NewGuid());
            this.mapNameBytes = new byte[Encoding.UTF8.GetByteCount(mapName) + 1];
            Encoding.UTF8.GetBytes(mapName.AsSpan(), mapNameBytes);
            mapNameBytes[mapNameBytes.Length - 1] = 0;
        }

        ~PageantClient()
        {
            Dispose(false);
        }

        /// <summary>
        /// Creates the shared file mapping used to exchange messages with Pageant,
        /// unless it already exists.
        /// </summary>
        public override unsafe Task ConnectAsync()
        {
            if (map != IntPtr.Zero)
            {
                return Task.CompletedTask;
            }

            // ---------------------------------------------------------------------------
            // Check if the pageant window is available
            // ---------------------------------------------------------------------------
            if (FindWindow("Pageant", "Pageant") == IntPtr.Zero)
            {
                upper.LogMessage("Pageant not found");
                throw new FailException(CompletionCode.FAIL);
            }

            SECURITY_ATTRIBUTES? sa = null;
            IntPtr secDescrPtr = IntPtr.Zero;
            try
            {
                // ---------------------------------------------------------------------------
                // Create a file mapping
                // ---------------------------------------------------------------------------

                // get up the security stuff
                byte[]? usersidBytes = Win32.GetUserSid();

                if (usersidBytes != null)
                {
                    // Allocate memory for a security descriptor and check the result
                    secDescrPtr = Marshal.AllocHGlobal(SECURITY_DESCRIPTOR_MIN_LENGTH);

                    if (InitializeSecurityDescriptor(secDescrPtr, SECURITY_DESCRIPTOR_REVISION))
                    {
                        fixed (byte* fixedUsersidBytes = usersidBytes)
                        {
                            if (SetSecurityDescriptorOwner(secDescrPtr, (nint)fixedUsersidBytes, false))
                            {
                                // Initialize the security attributes
                                sa = new SECURITY_ATTRIBUTES();
                                sa.lpSecurityDescriptor = secDescrPtr;
                                sa.bInheritHandle = true;
                            }
                        }
                    }
                }

                // Make a file mapping to share with Pageant

                fileMap = CreateFileMapping(INVALID_HANDLE_VALUE, sa, PAGE_READWRITE, 0, AGENT_MAX_MSGLEN, mapName);
                if (fileMap == IntPtr.Zero)
                {
                    upper.LogMessage("Unable to open channel with Pageant " + Win32.GetLastError());
                    throw new FailException(CompletionCode.FAIL);
                }
            }
            finally
            {
                if (secDescrPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(secDescrPtr);
                }
            }


            // ---------------------------------------------------------------------------
            // Map the shared file into the process's memory space
            // -------------------------------------------------------------------------

            // Get a pointer to the file map in shared memory
            map = MapViewOfFile(fileMap, FILE_MAP_WRITE, 0, 0, 0);

            if (map == IntPtr.Zero)
            {
                throw new FailException(CompletionCode.FAIL_OUT_OF_MEMORY);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Closes the connection to Pageant
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the connection to Pageant
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            disposed = true;

            if (map != IntPtr.Zero)
            {
                // ---------------------------------------------------------------------------
                // Windows gubbins - clean up
                // ---------------------------------------------------------------------------

                // Release the file mapping
                UnmapViewOfFile(map);
                map = IntPtr.Zero;
            }

            if (fileMap != IntPtr.Zero)
            {
                // Release the shared file
                CloseHandle(fileMap);
                fileMap = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Get the Pageant key list
        /// </summary>
        ///
        /// <returns>
        /// The keys held by Pageant, empty if it has none
        /// </returns>
        public override Task<PublicKey[]> GetKeysAsync()
        {
            // ---------------------------------------------------------------------------
            // Ask Pageant for keys
            // ---------------------------------------------------------------------------
            ConnectAsync();

            var data = new WorkBuffer(100);
            int patch = data.StartString();
            data.WriteSshInt8(SSH_AGENTC_REQUEST_IDENTITIES);
            data.CompleteString(patch);

            WriteRequest(data.Span);

            // This is the response - create new WorkBuffer and write response
            var reply = ReadReply();
            if (reply.Size == 0)
            {
                throw new FailException(CompletionCode.FAIL);
            }


            // ---------------------------------------------------------------------
            // Check the answer
            // ---------------------------------------------------------------------


            // Convert the raw data into a "Span" that we can read from
            var span = reply.AsSpan(4);
            
            // Seek to the start of the span
            int offset = 0;
            byte replyType = span.ReadSshInt8(ref offset);
            if (replyType != SSH_AGENT_IDENTITIES_ANSWER)
            {
                upper.LogMessage("Received unexpected reply from agent: " + replyType);
                throw new FailException(CompletionCode.FAIL);
            }

            // Find out how many keys there are
            int count = span.ReadSshInt32(ref offset);
            if (count == 0)
            {
                upper.LogMessage("Agent has no keys");
                return Task.FromResult(Array.Empty<PublicKey>());
            }

            if (upper.VerboseLevel > 0)
            {
                upper.LogVerbose($"Agent has {count} keys");
            }

            return Task.FromResult(ParseKeys(span.Slice(offset), count));
        }

        /// <summary>
        /// Reads the given number of identities (key blob and comment) from the data.
        /// </summary>
        /// <returns>
        /// The keys read from the data
        /// </returns>
        private PublicKey[] ParseKeys(Span<byte> data, int keyCount)
        {
            var keys = new PublicKey[keyCount];
            int offset = 0;
            for (int i = 0; i < keyCount; i++)
            {
                var keyBlob = data.ReadSshString(ref offset);
                string comment = data.ReadSshUtf8String(ref offset);
                var key = PublicKey.PublicFromBlob(keyBlob, upper);
                key.Comment = comment;
                keys[i] = new OpenSshAgentKey(key, keyBlob, this);
            }

            return keys;
        }

        private unsafe WorkBuffer ReadReply()
        {
            var span = new Span<byte>(map.ToPointer(), AGENT_MAX_MSGLEN);
            int length = span.Unpack32(0);

            if (length < 0 || length > AGENT_MAX_MSGLEN - 4)
            {
                upper.LogMessage("Agent reply is too big");
                throw new FailException(CompletionCode.FAIL_REACHED_LIMIT);
            }

            var buffer = new WorkBuffer(100);
            buffer.Append(span.Slice(0, length + 4));

            return buffer;
        }


        public override Task SignAsync(WorkBuffer output, ReadOnlyMemory<byte> blob, ReadOnlyMemory<byte> data, int flags)
        {
            var req = new WorkBuffer(100);
            int patch = req.StartString();
            req.WriteSshInt8(SSH_AGENTC_SIGN_REQUEST);
            req.WriteSshString(blob.Span);
            req.WriteSshString(data.Span);
            req.WriteSshInt32(flags);
            req.CompleteString(patch);

            WriteRequest(req.Span);

            // This is the response - create new wb and write response
            var reply = ReadReply();
            var span = reply.AsSpan(4);
            int offset = 0;

            byte replyType = span.ReadSshInt8(ref offset);
            if (replyType != SSH_AGENT_SIGN_RESPONSE)
            {
                upper.LogMessage($"Received unexpected reply from agent: {replyType}");
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
            }

            output.WriteSshString(span.ReadSshString(ref offset));
            return Task.CompletedTask;
        }

         private unsafe void WriteRequest(ReadOnlySpan<byte> data)
         {
            if (data.Length > AGENT_MAX_MSGLEN)
            {
                throw new FailException(CompletionCode.FAIL_REACHED_LIMIT);
            }

            // ---------------------------------------------------------------------------
            // Send message to pageant
            // ---------------------------------------------------------------------------

            IntPtr pageantWindow = FindWindow("Pageant", "Pageant");
            if (pageantWindow == IntPtr.Zero)
            {
                upper.LogMessage("Pageant not found");
                throw new FailException(CompletionCode.FAIL);
            }

            var span = new Span<byte>(map.ToPointer(), AGENT_MAX_MSGLEN);
            data.CopyTo(span);

            fixed (byte* mapNameBytesPtr = mapNameBytes)
            {
                var cds = new COPYDATASTRUCT();
                cds.dwData = AGENT_COPYDATA_ID;
                cds.cbData = mapNameBytes.Length;
                cds.lpData = (nint)mapNameBytesPtr;

                SendMessageA(pageantWindow, WM_COPYDATA, IntPtr.Zero, ref cds);
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(
                           nint hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern nint CreateFileMapping(
            nint hFile,
            [In] SECURITY_ATTRIBUTES lpFileMappingAttributes,
            uint flProtect,
            uint dwMaximumSizeHigh,
            uint dwMaximumSizeLow,
            string lpName
            );

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern nint FindWindow(string lpClassName, string lpWindowName);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool InitializeSecurityDescriptor(
            nint pSecurityDescriptor,
            uint dwRevision
            );

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern nint MapViewOfFile(
            nint hFileMappingObject,
            uint dwDesiredAccess,
            uint dwFileOffsetHigh,
            uint dwFileOffsetLow,
            nuint dwNumberOfBytesToMap
            );

        [DllImport("user32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern nint SendMessageA(
            nint hWnd,
            uint Msg,
            nint wParam,
            ref COPYDATASTRUCT cds);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetSecurityDescriptorOwner(
            nint pSecurityDescriptor,
            nint pOwner,
            bool bOwnerDefaulted
            );

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool UnmapViewOfFile(
            nint lpBaseAddress);

        [StructLayout(LayoutKind.Sequential)]
        public class SECURITY_ATTRIBUTES
        {
            public int nLength;
            public nint lpSecurityDescriptor;
            public bool bInheritHandle;

            public SECURITY_ATTRIBUTES()
            {
                nLength = Marshal.SizeOf(this);
                lpSecurityDescriptor = IntPtr.Zero;
                bInheritHandle = false;
            }
        }

        public struct COPYDATASTRUCT
        {
            public nuint dwData; // Identifies the message to Pageant
            public int cbData; // Length of lpData in bytes
            public nint lpData; // Pointer to the null-terminated map name
        }
    }
}
