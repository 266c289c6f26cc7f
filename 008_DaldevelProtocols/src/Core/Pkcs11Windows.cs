using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Daldevel.Protocols.Core;

[SupportedOSPlatform("windows")]
class Pkcs11Windows : Pkcs11
{
    private const byte CK_TRUE = 1;
    private const uint CKA_CLASS = 0x00000000;
    private const uint CKA_KEY_TYPE= 0x00000100;
    private const uint CKA_ID= 0x00000102;
    private const uint CKA_MODULUS= 0x00000120;
    private const uint CKA_PUBLIC_EXPONENT = 0x00000122;
    private const uint CKA_EC_PARAMS = 0x00000180;
    private const uint CKA_EC_POINT = 0x00000181;
    private const uint CKA_VALUE = 0x00000011;
    private const uint CKF_RW_SESSION = (1 << 1);
    private const uint CKF_SERIAL_SESSION = (1 << 2);
    private const uint CKK_ECDSA = 0x00000003;
    private const uint CKK_RSA = 0x00000000;
    private const uint CKM_ECDSA =  0x00001041;
    private const uint CKM_RSA_PKCS = 0x00000001;
    private const uint CKO_CERTIFICATE = 0x00000001;
    private const uint CKO_PRIVATE_KEY = 0x00000003;
    private const uint CKO_PUBLIC_KEY = 0x00000002;
    private const uint CKR_OK = 0x00000000;
    private const uint CKR_PIN_INCORRECT = 0x000000a0;
    private const uint CKU_USER = 1;

    // the order of these fields must not be changed
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    internal struct CK_ATTRIBUTE
    {
        // A type is an unsigned 32 bit integer.
        public uint type;
        // The value's address.
        public unsafe void* pValue;

        // A value len is an unsigned 32 bit integer.
        public uint valueLen;
    }
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    internal struct CK_FUNCTION_LIST
    {
        // Provides version information for the Cryptoki interface
        public CK_VERSION version;

        // These comments were copied directly from the Pkcs#11 specification.
        public C_InitializeDelegate? C_Initialize; // Initializes the Cryptoki library.
        public C_FinalizeDelegate? C_Finalize; // Indicates that an application is done with the Cryptoki library.
        public C_GetInfoDelegate? C_GetInfo; // Returns general information about Cryptoki.
        public nint C_GetFunctionList; // Returns the CK_FUNCTION_LIST structure of the Cryptoki in-use.
        public C_GetSlotListDelegate? C_GetSlotList; // Obtains a list of slots in the system.
        public nint C_GetSlotInfo; // Obtains information about a particular slot in the system.
        public nint C_GetTokenInfo; // Obtains information about a particular token in the system.
        public nint C_GetMechanismList; // Obtains a list of mechanisms supported by a token.
        public nint C_GetMechanismInfo; // Obtains information about a particular mechanism possibly supported by a token.
        public nint C_InitToken; // Initializes a token.
        public nint C_InitPIN; // Initializes the normal user's PIN.
        public nint C_SetPIN; // Modifies the PIN of the user who is logged in.
        public C_OpenSessionDelegate? C_OpenSession; // Opens a connection between an application and a particular token or sets up an application callback for token insertion.
        public C_CloseSessionDelegate? C_CloseSession; // Closes a session between an application and a token.
        public nint C_CloseAllSessions; // Closes all sessions with a token.
        public nint C_GetSessionInfo; // Obtains information about the session.
        public nint C_GetOperationState; // Obtains a copy of the cryptographic operations state of a session.
        public nint C_SetOperationState; // Restores the cryptographic operations state of a session.
        public C_LoginDelegate? C_Login; // Logs a user into a token.
        public C_LogoutDelegate? C_Logout; // Logs a user out from a token.
        public nint C_CreateObject; // Creates a new object.
        public nint C_CopyObject; // Creates a copy of an object.
        public nint C_DestroyObject; // Destroys an object.
        public nint C_GetObjectSize; // Obtains the size of an object in bytes.
        public C_GetAttributeValueDelegate? C_GetAttributeValue; // Obtains the value of one or more attributes of an object.
        public nint C_SetAttributeValue; // Modifies the value of one or more attributes of an object.
        public C_FindObjectsInit? C_FindObjectsInit; // Initializes a search for token and session objects that match a template.
        public C_FindObjectsDelegate? C_FindObjects; // Continues a search for token and session objects that match a template, obtaining additional object handles.
        public C_FindObjectsFinalDelegate? C_FindObjectsFinal; // Finishes a search for token and session objects.
        public nint C_EncryptInit; // Initializes an encryption operation.
        public nint C_Encrypt; // Encrypts single-part data.
        public nint C_EncryptUpdate; // Continues a multiple-part encryption operation.
        public nint C_EncryptFinal; // Finishes a multiple-part encryption operation.
        public nint C_DecryptInit; // Initializes a decryption operation.
        public nint C_Decrypt; // Decrypts single-part encrypted data.
        public nint C_DecryptUpdate; // Continues a multiple-part decryption operation.
        public nint C_DecryptFinal; // Finishes a multiple-part decryption operation.
        public nint C_DigestInit; // Initializes a message-digesting operation.
        public nint C_Digest; // Digests single-part data.
        public nint C_DigestUpdate; // Continues a multiple-part digesting operation
        public nint C_DigestKey; // Digests a key.
        public nint C_DigestFinal; // Finishes a multiple-part digesting operation.
        public C_SignInitDelegate? C_SignInit; // Initializes a signature (private key encryption) operation
        public C_SignDelegate? C_Sign; // Signs (encrypts with private key) single-part data.
        public nint C_SignUpdate; // Continues a multiple-part signature operation.
        public nint C_SignFinal; // Finishes a multiple-part signature operation.
        public nint C_SignRecoverInit; // Initializes a signature operation, where the data can be recovered from the signature.
        public nint C_SignRecover; // Signs single-part data, where the data can be recovered from the signature.
        public nint C_VerifyInit; // Initializes a verification operation.
        public nint C_Verify; // Verifies a signature on single-part data.
        public nint C_VerifyUpdate; // Continues a multiple-part verification operation.
        public nint C_VerifyFinal; // Finishes a multiple-part verification operation.
        public nint C_VerifyRecoverInit; // Initializes a signature verification operation, where the data is recovered from the signature.
        public nint C_VerifyRecover; // Verifies a signature on single-part data, where the data is recovered from the signature.
        public nint C_DigestEncryptUpdate; // Continues multiple-part digesting and encryption operations.
        public nint C_DecryptDigestUpdate; // Continues multiple-part decryption and digesting operations.
        public nint C_SignEncryptUpdate; // Continues multiple-part signing and encryption operations.
        public nint C_DecryptVerifyUpdate; // Continues multiple-part decryption and verify operations.
        public nint C_GenerateKey; // Generates a secret key, creating a new key object.
        public nint C_GenerateKeyPair; // Generates a public-key and private-key pair creating new key objects.
        public nint C_WrapKey; // Wraps (encrypts) a key.
        public nint C_UnwrapKey; // Unwraps (decrypts) a wrapped key, creating a new key object.
        public nint C_DeriveKey; // Derives a key from a base key, creating a new key object.
        public nint C_SeedRandom; // Mixes additional seed material into the token's random number generator.
        public nint C_GenerateRandom; // Generates random or pseudo-random data.
        public nint C_GetFunctionStatus; // Legacy function which should simply return the value CKR_FUNCTION_NOT_PARALLEL.
        public nint C_CancelFunction; // Legacy function which should simply return the value CKR_FUNCTION_NOT_PARALLEL.
        public nint C_WaitForSlotEvent; // Waits for a slot event (token insertion, removal, etc.) to occur.
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct CK_INFO
    {
        // ID for the Cryptoki library and implementation version, currently 2.40
        public CK_VERSION cryptokiVersion;

        // manufacturerID and libraryDescription have been changed from
        // CK_CHAR to CK_UTF8CHAR for v3.0
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public readonly byte[] manufacturerID;

        // must be zero
        public uint flags;

        // libraryDescription and libraryVersion are new for v3.0
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public readonly byte[] libraryDescription;

        // Information about the Cryptoki library implementation (as opposed to version)
        public CK_VERSION libraryVersion;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct CK_MECHANISM
    {
        // The type of encipherment behaviour the token should perform using the key.
        public uint mechanism;

        // The algorithm-specific parameters, if any, the token should use.
        public unsafe void* pParameter;

        // The size of pParameter, must fit within 32 bits.
        public uint parameterLen;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct CK_VERSION
    {
        public byte major, minor;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint C_CloseSessionDelegate(
        uint hSession);    /* the session's handle */
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint C_FinalizeDelegate(
        nint reserved);             /* reserved.  Should be NULLPTR */
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint C_FindObjectsDelegate(
        uint hSession,           /* session's handle */
        out uint phObject,             /* receives object handle array */
        uint ulMaxObjectCount,   /* max handles to be returned */
        out uint pulObjectCount);        /* actual number returned */
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint C_FindObjectsFinalDelegate(
        uint hSession);       /* the session's handle */
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint C_FindObjectsInit(
        uint hSession,    /* session's handle */
        CK_ATTRIBUTE[] pTemplate, /* attribute values to match */
        uint ulCount);    /* attrs in search template */
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint C_GetAttributeValueDelegate(
        uint hSession,        /* the session's handle */
        uint hObject,         /* the object's handle */
        [In, Out] CK_ATTRIBUTE[] pTemplate,      /* specifies attrs; gets vals */
        uint ulCount);        /* attributes in template */
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint C_GetFunctionListDelegate(out nint functionList);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint C_GetInfoDelegate(out CK_INFO info); /* location that receives information */
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate uint C_GetSlotListDelegate(
        byte tokenPresent,
        uint* slotIds, /* receives array of slot IDs */
        ref uint count);        /* receives number of slots */
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint C_InitializeDelegate(nint initArgs); /* reserved.  Should be NULLPTR */
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint C_LoginDelegate(
        uint hSession,    /* the session's handle */
        uint userType,    /* the user type */
        byte[] pin, /* the user's PIN */
        uint pinLenght);  /* the length of the PIN */
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint C_LogoutDelegate(
        uint hSession);       /* the session's handle */
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint C_OpenSessionDelegate(
        uint slotId,  /* the slot's ID */
        uint flags,   /* defined in CK_SESSION_INFO */
        /* pApplication, Notify may be NULLPTR */
        nint pApplication, /* pointer passed to callback */
        nint notify,    /* notification callback function */
        out uint phSession);  /* receives new session handle */
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint C_SignDelegate(
        uint session,         /* the session's handle */
        byte[] data,            /* the data to sign */
        uint dataLen,         /* count of bytes to sign */
        [Out] byte[] signature,            /* gets the signature */
        out uint signatureLen);/* gets signature length */
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint C_SignInitDelegate(
        uint session,                /* the session's handle */
        ref CK_MECHANISM mechanism,  /* the signing mechanism */
        uint keyHandle);     /* handle of signature key */

    private CK_FUNCTION_LIST call;
    private nint libHandle;

    private readonly Upper upper;
    private readonly object mutex = new();
    
    public Pkcs11Windows(Upper upper)
    {
        this.upper = upper;
    }

    ~Pkcs11Windows()
    {
        if (libHandle != 0)
        {
            call.C_Finalize?.Invoke(0);
            NativeLibrary.Free(libHandle);
            libHandle = 0;
        }
    }

    private unsafe void CheckSlot(uint slotId, List<PublicKey> keys)
    {
        var rc = call.C_OpenSession!.Invoke(slotId, (CKF_RW_SESSION | CKF_SERIAL_SESSION), 0, 0, out var session);
        if (rc != CKR_OK)
        {
            return;
        }
        try {
            uint objClass = CKO_PUBLIC_KEY;
            var templates = new CK_ATTRIBUTE[] {
                new() { type = CKA_CLASS, pValue = &objClass, valueLen = 4 },
            };
            rc = call.C_FindObjectsInit!.Invoke(session, templates, 1);
            if (rc != CKR_OK)
            {
                return;
            }
            try
            {
                uint keyType;
                templates = new CK_ATTRIBUTE[] {
                    new() { type = CKA_KEY_TYPE, pValue = &keyType, valueLen = 4 },
                };
                while (true)
                {
                    rc = call.C_FindObjects!.Invoke(session, out var objectHandle, 1, out var objectCount);
                    if (rc != CKR_OK)
                    {
                        break;
                    }
                    if (objectCount == 0)
                    {
                        return;
                    }
                    rc = call.C_GetAttributeValue!.Invoke(session, objectHandle, templates, 1);
                    if (rc != CKR_OK)
                    {
                        continue;
                    }
                    if (keyType == CKK_RSA) {
                        var template = new CK_ATTRIBUTE[] {
                            new() { type = CKA_ID, pValue = null, valueLen = 0 },
                            new() { type = CKA_MODULUS, pValue = null, valueLen = 0 },
                            new() { type = CKA_PUBLIC_EXPONENT, pValue = null, valueLen = 0 },
                        };
                        rc = call.C_GetAttributeValue!.Invoke(session, objectHandle, template, 3);
                        if (rc != CKR_OK)
                        {
                            continue;
                        }
                        var keyId = new byte[template[0].valueLen];
                        var modulus = new byte[template[1].valueLen];
                        var exponent = new byte[template[2].valueLen];
                        fixed (byte* keyIdPtr = keyId, modulusPtr = modulus, exponentPtr = exponent)
                        {
                            template[0].pValue = keyIdPtr;
                            template[1].pValue = modulusPtr;
                            template[2].pValue = exponentPtr;
                            rc = call.C_GetAttributeValue!.Invoke(session, objectHandle, template, 3);
                            if (rc != CKR_OK)
                            {
                                continue;
                            }
                            var key = new Pkcs11Key(RsaKey.From(modulus, exponent), this, slotId, keyId);
                            keys.Add(key);
                        }
                    } else if (keyType == CKK_ECDSA) {
                        var template = new CK_ATTRIBUTE[] {
                            new() { type = CKA_ID, pValue = null, valueLen = 0 },
                            new() { type = CKA_EC_PARAMS, pValue = null, valueLen = 0 },
                            new() { type = CKA_EC_POINT, pValue = null, valueLen = 0 },
                        };
                        rc = call.C_GetAttributeValue!.Invoke(session, objectHandle, template, 3);
                        if (rc != CKR_OK)
                        {
                            continue;
                        }
                        var keyId = new byte[template[0].valueLen];
                        var ecParams = new byte[template[1].valueLen];
                        var ecPoint = new byte[template[2].valueLen];
                        fixed (byte* keyIdPtr = keyId, ecParamsPtr = ecParams, ecPointPtr = ecPoint)
                        {
                            template[0].pValue = keyIdPtr;
                            template[1].pValue = ecParamsPtr;
                            template[2].pValue = ecPointPtr;
                            rc = call.C_GetAttributeValue!.Invoke(session, objectHandle, template, 3);
                            if (rc != CKR_OK)
                            {
                                continue;
                            }
                            var key = new Pkcs11Key(EcdsaKey.From(ecParams, ecPoint), this, slotId, keyId);
                            keys.Add(key);
                        }
                    } else {
                        upper.LogMessage($"Unsupported PKCS11 key type: {keyType}");
                    }
                }
                return;
            }
            finally 
            {
                call.C_FindObjectsFinal!.Invoke(session);
            }
        }
        finally {
            call.C_CloseSession!.Invoke(session);
        }
    }
    private unsafe CompletionCode FindKey(uint session, byte[] keyId, out uint keyHandle)
    {
        uint objClass = CKO_PRIVATE_KEY;
        fixed (byte* keyIdPtr = keyId)
        {
            var templates = new CK_ATTRIBUTE[] {
                new() { type = CKA_CLASS, pValue = &objClass, valueLen = 4 },
                new() { type = CKA_ID, pValue = keyIdPtr, valueLen = (uint)keyId.Length },
            };
            var rc = call.C_FindObjectsInit!.Invoke(session, templates, 2);
            if (rc != CKR_OK)
            {
                keyHandle = 0;
                return CompletionCode.FAIL;
            }
            rc = call.C_FindObjects!.Invoke(session, out keyHandle, 1, out var objectCount);
            call.C_FindObjectsFinal!.Invoke(session);
            if (rc != CKR_OK || objectCount == 0)
            {
                return CompletionCode.FAIL;
            }
        }
        return CompletionCode.SUCCESS;
    }

    public override unsafe void GetCertificates(List<X509Certificate2> certificates)
    {
        lock (mutex)
        {
            uint count = 0;
            call.C_GetSlotList!.Invoke(CK_TRUE, null, ref count);
            if (count == 0)
            {
                return;
            }
            var slots = new uint[count];
            fixed (uint* slotsPtr = slots)
            {
                call.C_GetSlotList!.Invoke(CK_TRUE, slotsPtr, ref count);
            }
            for (uint i = 0; i < count; i++)
            {
                GetCertificates(slots[i], certificates);
            }
        }
    }

    public unsafe void GetCertificates(uint slotId, List<X509Certificate2> certificates)
    {

        var rc = call.C_OpenSession!.Invoke(slotId, CKF_RW_SESSION | CKF_SERIAL_SESSION, 0, 0, out var session);
        if (rc != CKR_OK)
        {
            throw new FailException(CompletionCode.FAIL, null);
        }
        try
        {
            uint objClass = CKO_CERTIFICATE;
            var templates = new CK_ATTRIBUTE[] {
                new() { type = CKA_CLASS, pValue = &objClass, valueLen = 4 },
            };
            rc = call.C_FindObjectsInit!.Invoke(session, templates, 1);
            if (rc != CKR_OK)
            {
                throw new FailException(CompletionCode.FAIL, null);
            }
            try
            {
                while (true)
                {
                    rc = call.C_FindObjects!.Invoke(session, out var objectHandle, 1, out var objectCount);
                    if (rc != CKR_OK)
                    {
                        break;
                    }
                    if (objectCount == 0)
                    {
                        return;
                    }
                    templates = new CK_ATTRIBUTE[] {
                        new() { type = CKA_VALUE, pValue = null, valueLen = 0 },
                    };
                    rc = call.C_GetAttributeValue!.Invoke(session, objectHandle, templates, 1);
                    if (rc != CKR_OK)
                    {
                        continue;
                    }
                    var value = new byte[templates[0].valueLen];
                    fixed (byte* valuePtr = value)
                    {
                        templates[0].pValue = valuePtr;
                        rc = call.C_GetAttributeValue!.Invoke(session, objectHandle, templates, 1);
                        if (rc != CKR_OK)
                        {
                            continue;
                        }
                    }
                    var cert = X509CertificateLoader.LoadCertificate(value);
                    certificates.Add(cert);
                }
                return;
            }
            finally
            {
                call.C_FindObjectsFinal!.Invoke(session);
            }
        }
        finally
        {
            call.C_CloseSession!.Invoke(session);
        }
    }

    public override unsafe void GetKeys(List<PublicKey> keys)
    {
        lock (mutex)
        {
            uint count = 0;
            call.C_GetSlotList!.Invoke(CK_TRUE, null, ref count);
            if (count == 0)
            {
                return;
            }
            var slots = new uint[count];
            fixed (uint* slotsPtr = slots)
            {
                call.C_GetSlotList!.Invoke(CK_TRUE, slotsPtr, ref count);
            }
            for (uint i = 0; i < count; i++)
            {
                CheckSlot(slots[i], keys);
            }
        }
    }

    private async Task<CompletionCode> Login(uint session)
    {
        try
        {
            while (true)
            {
                var pin = await upper.InteractiveStringAsync(55, "PIN:", Interactive.Type.ECHO_OFF, "Smartcard");
                if (pin == null)
                {
                    return CompletionCode.FAIL_ABORTED;
                }
                var pinBytes = Encoding.UTF8.GetBytes(pin);
                lock (mutex)
                {
                    var rc = call.C_Login!.Invoke(session, CKU_USER, pinBytes, (uint)pinBytes.Length);
                    if (rc == CKR_OK)
                    {
                        break;
                    }
                    if (rc != CKR_PIN_INCORRECT)
                    {
                        upper.LogMessage("Failed PKCS11 session login for signing");
                        return CompletionCode.FAIL_PERMISSION_DENIED;
                    }
                    upper.ResetString(55);
                }
            }
            return CompletionCode.SUCCESS;
        }
        catch
        {
            upper.LogMessage("Failed to get required PIN for PKCS11 session login for signing");
            throw;
        }
    }

    public override void Open(string providerPath)
    {
        if (libHandle != 0)
        {
            return;
        }
        libHandle = NativeLibrary.Load(providerPath);

        var getFunctionListPtr = NativeLibrary.GetExport(libHandle, "C_GetFunctionList");
        var getFunctionList = Marshal.GetDelegateForFunctionPointer<C_GetFunctionListDelegate>(getFunctionListPtr);
        var rc = getFunctionList(out var callPtr);
        if (rc != CKR_OK)
        {
            upper.LogMessage($"Unable to get PKCS11 function list: {rc}");
            throw new FailException(CompletionCode.FAIL, null);
        }
        call = Marshal.PtrToStructure<CK_FUNCTION_LIST>(callPtr);
        rc = call.C_Initialize!.Invoke(0);
        if (rc != CKR_OK)
        {
            upper.LogMessage($"Error initializing PKCS11 module: {rc}");
            throw new FailException(CompletionCode.FAIL, null);
        }
        Path = providerPath;

        if (upper.VerboseLevel > 1)
        {
            rc = call.C_GetInfo!.Invoke(out var info);
            if (rc == CKR_OK)
            {
                var manufacturerID = Encoding.UTF8.GetString(info.manufacturerID);
                var libraryDescription = Encoding.UTF8.GetString(info.libraryDescription);
                upper.LogVerbose($"manufacturerID[{manufacturerID}] cryptokiVersion[{info.cryptokiVersion.major}.{info.cryptokiVersion.minor}]");
                upper.LogVerbose($"libraryDescription[{libraryDescription}] libraryVersion[{info.libraryVersion.major}.{info.libraryVersion.minor}]");
            }
            else
            {
                upper.LogVerbose($"Unable to get PKCS11 module information: {rc}");
            }
        }
    }

    public override async Task<byte[]> SignAsync(ulong slotId, byte[] keyId, SshKeyType keyType, byte[] data)
    {
        System.Threading.Monitor.Enter(mutex);
        try
        {
            var rc = call.C_OpenSession!.Invoke((uint)slotId, CKF_RW_SESSION | CKF_SERIAL_SESSION, 0, 0, out var session);
            if (rc != CKR_OK)
            {
                upper.LogMessage("Failed to open PKCS11 session for signing");
                throw new FailException(CompletionCode.FAIL, null);
            }
            var loggedIn = false;
            try
            {
                var findResult = FindKey(session, keyId, out var keyHandle);
                if (findResult < 0)
                {
                    CompletionCode loginResult;
                    System.Threading.Monitor.Exit(mutex);
                    try
                    {
                        loginResult = await Login(session);
                    }
                    finally
                    {
                        System.Threading.Monitor.Enter(mutex);
                    }
                    if (loginResult < 0)
                    {
                        throw new FailException(loginResult, null);
                    }
                    loggedIn = true;
                    findResult = FindKey(session, keyId, out keyHandle);
                    if (findResult < 0)
                    {
                        upper.LogMessage("Failed to find the PKCS11 private key object for signing");
                        throw new FailException(findResult, null);
                    }
                }
                var mechanism = new CK_MECHANISM
                {
                    mechanism = keyType == SshKeyType.RSA ? CKM_RSA_PKCS : CKM_ECDSA,
                    parameterLen = 0
                };
                rc = call.C_SignInit!.Invoke(session, ref mechanism, keyHandle);
                if (rc != CKR_OK)
                {
                    upper.LogMessage("Failed to initiate PKCS11 ECDSA signing");
                    throw new FailException(findResult, null);
                }
                call.C_Sign!.Invoke(session, data, (uint)data.Length, null, out var signatureLen);
                var signature = new byte[signatureLen];
                rc = call.C_Sign!.Invoke(session, data, (uint)data.Length, signature, out signatureLen);
                if (rc != CKR_OK)
                {
                    upper.LogMessage("Failed to execute PKCS11 signing");
                    throw new FailException(findResult, null);
                }
                return signature;
            }
            finally
            {
                if (loggedIn)
                {
                    call.C_Logout!.Invoke(session);
                }
                call.C_CloseSession!.Invoke(session);
            }
        }
        finally
        {
            System.Threading.Monitor.Exit(mutex);
        }
    }

}
