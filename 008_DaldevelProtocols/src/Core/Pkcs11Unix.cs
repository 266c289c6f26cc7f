/*
 * Binds a PKCS#11 provider library on Linux and macOS and uses its token slots to list public keys
 * and certificates and to sign data with a token-held private key. Open loads the module, copies
 * its C function list into a managed struct of delegates and initializes the module once per
 * process. Every later call goes through that struct; the public entry points serialize native
 * calls on a per-instance mutex. Each operation opens its own session on a slot and closes it
 * before returning, and the finalizer releases the module when the last instance using it goes
 * away.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core;

[System.Runtime.Versioning.SupportedOSPlatform("macos")]
[System.Runtime.Versioning.SupportedOSPlatform("linux")]
internal class Pkcs11Unix : Pkcs11
{
	/// <summary>
	/// Mirrors the C CK_ATTRIBUTE. CK_ULONG is mapped to ulong because C unsigned long is 64 bits
	/// on 64-bit Linux and macOS. A null pValue asks the module to report only the value length in
	/// valueLen.
	/// </summary>
	internal struct CK_ATTRIBUTE
	{
		public ulong type;
		public unsafe void* pValue;
		public ulong valueLen;
	}
	
	/// <summary>
	/// Read from native memory by Marshal.PtrToStructure, so the field order must match the C
	/// function list entry for entry. Entries this class never calls are kept as nint so the later
	/// delegate fields still land at the right offsets.
	/// </summary>
	internal struct CK_FUNCTION_LIST
	{
		public CK_VERSION version;
		public C_InitializeDelegate C_Initialize;
		public C_FinalizeDelegate C_Finalize;
		public C_GetInfoDelegate C_GetInfo;
		public nint C_GetFunctionList;
		public C_GetSlotListDelegate C_GetSlotList;
		public nint C_GetSlotInfo;
		public nint C_GetTokenInfo;
		public nint C_GetMechanismList;
		public nint C_GetMechanismInfo;
		public nint C_InitToken;
		public nint C_InitPIN;
		public nint C_SetPIN;
		public C_OpenSessionDelegate C_OpenSession;
		public C_CloseSessionDelegate C_CloseSession;
		public nint C_CloseAllSessions;
		public nint C_GetSessionInfo;
		public nint C_GetOperationState;
		public nint C_SetOperationState;
		public C_LoginDelegate C_Login;
		public C_LogoutDelegate C_Logout;
		public nint C_CreateObject;
		public nint C_CopyObject;
		public nint C_DestroyObject;
		public nint C_GetObjectSize;
		public C_GetAttributeValueDelegate C_GetAttributeValue;
		public nint C_SetAttributeValue;
		public C_FindObjectsInit C_FindObjectsInit;
		public C_FindObjectsDelegate C_FindObjects;
		public C_FindObjectsFinalDelegate C_FindObjectsFinal;
		public nint C_EncryptInit;
		public nint C_Encrypt;
		public nint C_EncryptUpdate;
		public nint C_EncryptFinal;
		public nint C_DecryptInit;
		public nint C_Decrypt;
		public nint C_DecryptUpdate;
		public nint C_DecryptFinal;
		public nint C_DigestInit;
		public nint C_Digest;
		public nint C_DigestUpdate;
		public nint C_DigestKey;
		public nint C_DigestFinal;
		public C_SignInitDelegate C_SignInit;
		public C_SignDelegate C_Sign;
		public nint C_SignUpdate;
		public nint C_SignFinal;
		public nint C_SignRecoverInit;
		public nint C_SignRecover;
		public nint C_VerifyInit;
		public nint C_Verify;
		public nint C_VerifyUpdate;
		public nint C_VerifyFinal;
		public nint C_VerifyRecoverInit;
		public nint C_VerifyRecover;
		public nint C_DigestEncryptUpdate;
		public nint C_DecryptDigestUpdate;
		public nint C_SignEncryptUpdate;
		public nint C_DecryptVerifyUpdate;
		public nint C_GenerateKey;
		public nint C_GenerateKeyPair;
		public nint C_WrapKey;
 		public nint C_UnwrapKey;
		public nint C_DeriveKey;
		public nint C_SeedRandom;
		public nint C_GenerateRandom;
		public nint C_GetFunctionStatus;
		public nint C_CancelFunction;
		public nint C_WaitForSlotEvent;
	}

	/// <summary>
	/// Filled by C_GetInfo; the two text fields are fixed 32-byte arrays, so they are marshaled by
	/// value with SizeConst 32.
	/// </summary>
	internal struct CK_INFO
	{
		public CK_VERSION   cryptokiVersion;    /* Cryptoki interface version */
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=32)]
		public readonly byte[] manufacturerID;
		public ulong flags;
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=32)]
		public readonly byte[] libraryDescription;
		public CK_VERSION   libraryVersion;     /* version of library */
	}

	/// <summary>
	/// Passed by ref to C_SignInit; this class always sends it with no parameter block.
	/// </summary>
	internal struct CK_MECHANISM 
	{
		public ulong mechanism;
		public unsafe void* pParameter;
		public ulong parameterLen;
	}
	
	internal struct CK_VERSION
	{
		public byte major;
		public byte minor;
	}

	/// <summary>
	/// All entry points use the C calling convention and return the PKCS#11 return value, where 0
	/// (CKR_OK) means success.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate ulong C_CloseSessionDelegate(ulong hSession);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate ulong C_FinalizeDelegate(nint reserved);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate ulong C_FindObjectsDelegate(ulong hSession, out ulong phObject, ulong ulMaxObjectCount, out ulong pulObjectCount);
	
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate ulong C_FindObjectsFinalDelegate(ulong hSession);
	
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate ulong C_FindObjectsInit(ulong hSession, CK_ATTRIBUTE[] pTemplate, ulong ulCount);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate ulong C_GetAttributeValueDelegate(ulong hSession,
		ulong hObject,
		[In, Out] CK_ATTRIBUTE[] pTemplate,
		ulong ulCount);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate ulong C_GetFunctionListDelegate(out nint functionList);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate ulong C_GetInfoDelegate(out CK_INFO info);

	/// <summary>
	/// Takes a raw pointer so that passing null asks only for the slot count, which comes back
	/// through count.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate ulong C_GetSlotListDelegate(byte tokenPresent, ulong* slotIds, ref ulong count);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate ulong C_InitializeDelegate(nint initArgs);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate ulong C_LoginDelegate(ulong hSession, ulong userType, byte[] pin, ulong pinLenght);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate ulong C_LogoutDelegate(ulong hSession);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate ulong C_OpenSessionDelegate(ulong slotId, ulong flags, nint pApplication, nint notify, out ulong phSession);

	/// <summary>
	/// Passing a null signature buffer makes the module report the required length in signatureLen
	/// without signing.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate ulong C_SignDelegate(
		ulong session,
		byte[] data,
		ulong dataLen,
		[Out] byte[] signature,
		out ulong signatureLen);
	
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate ulong C_SignInitDelegate(ulong session, ref CK_MECHANISM mechanism, ulong keyHandle);

	/// <summary>
	/// Numeric values of the PKCS#11 object class, attribute, key type, mechanism, session flag,
	/// user type and return code identifiers used below.
	/// </summary>
	private const byte CK_TRUE = 1;
	private const ulong CKA_CLASS = 0;
	private const ulong CKA_EC_PARAMS = 0x180;
	private const ulong CKA_EC_POINT = 0x181;
	private const ulong CKA_ID = 0x102;
	private const ulong CKA_KEY_TYPE = 0x100;
	private const ulong CKA_MODULUS = 0x120;
	private const ulong CKA_PUBLIC_EXPONENT = 0x122;
	private const ulong CKA_VALUE = 0x11;
	private const ulong CKF_RW_SESSION = 2;
	private const ulong CKF_SERIAL_SESSION = 4;
	private const ulong CKK_ECDSA = 3;
	private const ulong CKK_RSA = 0;
	private const ulong CKM_ECDSA = 0x1041;
	private const ulong CKM_RSA_PKCS = 1;
	private const ulong CKO_CERTIFICATE = 1;
	private const ulong CKO_PRIVATE_KEY = 3;
	private const ulong CKO_PUBLIC_KEY = 2;
	private const ulong CKR_OK = 0;
	private const ulong CKR_PIN_INCORRECT = 0xA0;
	private const ulong CKU_USER = 1;

	/// <summary>
	/// Copy of the module's function table taken in Open; every native call in this class goes
	/// through it.
	/// </summary>
	private CK_FUNCTION_LIST call;
	private nint libHandle;
	/// <summary>
	/// Shared by all instances and keyed by the handle NativeLibrary.Load returns, so instances
	/// that load the same module share one count. It decides which instance calls C_Initialize and
	/// which calls C_Finalize.
	/// </summary>
	private static readonly Dictionary<nint, int> openCounts = new Dictionary<nint, int>();
	/// <summary>
	/// Serializes native calls made by this instance. Login and SignAsync release and retake it
	/// around the interactive PIN prompt.
	/// </summary>
	private readonly object mutex = new object();
	private readonly Upper upper;

	public Pkcs11Unix(Upper upper)
	{
		this.upper = upper;
	}

	/// <summary>
	/// Runs on the finalizer thread and only acts if Open got as far as loading the library.
	/// </summary>
	~Pkcs11Unix()
	{
		if (libHandle != nint.Zero)
		{
			// The library is initialized once a process: the last provider open on it finalizes it.
			lock (openCounts)
			{
				// Open assigns Path right after incrementing the count, so a non-null Path marks
				// this instance as counted. Example: two instances share one handle at count 2;
				// the first finalizer leaves 1 and the second reaches 0 and finalizes the module.
				if (Path != null && --openCounts[libHandle] == 0)
				{
					_ = call.C_Finalize?.Invoke(nint.Zero);
					openCounts.Remove(libHandle);
				}
			}
			// Frees the library even when the count was not touched, balancing the
			// NativeLibrary.Load done in Open.
			NativeLibrary.Free(libHandle);
			libHandle = nint.Zero;
		}
	}

	/// <summary>
	/// Adds each supported public key found on one slot to keys. A slot whose session or search
	/// cannot be started is skipped silently.
	/// </summary>
	private unsafe void CheckSlot(ulong slotId, List<PublicKey> keys)
	{
		ulong result = call.C_OpenSession(slotId, CKF_RW_SESSION | CKF_SERIAL_SESSION, nint.Zero, nint.Zero, out ulong session);
		if (result != CKR_OK)
			return;
		try
		{
			ulong objectClass = CKO_PUBLIC_KEY;
			CK_ATTRIBUTE[] template =
			[
				new()
				{
					type = CKA_CLASS,
					pValue = &objectClass,
					valueLen = sizeof(ulong),
				}
			];
			// The search template matches on object class only, so the search returns every public
			// key object on the token.
			result = call.C_FindObjectsInit(session, template, (ulong)template.Length);
			if (result != CKR_OK)
				return;
			try
			{
				// The template points at the stack local keyType, so each C_GetAttributeValue call
				// with it writes the key type straight into that variable.
				CK_ATTRIBUTE[] keyTypeTemplate = new CK_ATTRIBUTE[1];
				keyTypeTemplate[0].type = CKA_KEY_TYPE;
				ulong keyType;
				keyTypeTemplate[0].pValue = &keyType;
				keyTypeTemplate[0].valueLen = sizeof(ulong);
				do
				{
					// Fetches one handle per call. A count of 0 means the search is exhausted and
					// ends the method normally; an error return breaks out of the loop instead.
					result = call.C_FindObjects(session, out ulong keyHandle, 1, out ulong objCount);
					if (result != CKR_OK)
						break;
					if (objCount < 1)
						return;
					result = call.C_GetAttributeValue(session, keyHandle, keyTypeTemplate, 1);
					if (result == CKR_OK)
					{
						if (keyType == CKK_RSA)
						{
							// The first C_GetAttributeValue call has null buffers, so the module
							// only fills each valueLen. Example: a 2048-bit key reports 256 for
							// the modulus, and the second call then copies the bytes into a
							// 256-byte array.
							CK_ATTRIBUTE[] attr =
							[
								new CK_ATTRIBUTE
								{
									type = CKA_ID,
									pValue = null,
									valueLen = 0
								},
								new CK_ATTRIBUTE
								{
									type = CKA_MODULUS,
									pValue = null,
									valueLen = 0
								},
								new CK_ATTRIBUTE
								{
									type = CKA_PUBLIC_EXPONENT,
									pValue = null,
									valueLen = 0
								},
							];
							result = call.C_GetAttributeValue(session, keyHandle, attr, (ulong)attr.Length);
							if (result == CKR_OK)
							{
								byte[] id = new byte[attr[0].valueLen];
								byte[] modulus = new byte[attr[1].valueLen];
								byte[] exponent = new byte[attr[2].valueLen];
								// The arrays are pinned only while the module writes into them.
								// The id, modulus and exponent are read after the fixed blocks,
								// once the pointers are no longer used.
								fixed (byte* pId = id)
									fixed (byte* pModulus = modulus)
										fixed (byte* pExponent = exponent)
										{
											attr[0].pValue = pId;
											attr[1].pValue = pModulus;
											attr[2].pValue = pExponent;
											result = call.C_GetAttributeValue(session, keyHandle, attr, (ulong)attr.Length);
										}
								if (result == CKR_OK)
								{
									// The slot and CKA_ID stored with the key are the same kind of
									// values SignAsync takes, and FindKey uses them to search for
									// the matching private key.
									Pkcs11Key key = new Pkcs11Key(RsaKey.From(modulus, exponent), this, slotId, id);
									keys.Add(key);
								}
							}
						}
						else if (keyType == CKK_ECDSA)
						{
							CK_ATTRIBUTE[] attr =
							[
								new CK_ATTRIBUTE
								{
									type = CKA_ID,
									pValue = null,
									valueLen = 0
								},
								new CK_ATTRIBUTE
								{
									type = CKA_EC_PARAMS,
									pValue = null,
									valueLen = 0
								},
								new CK_ATTRIBUTE
								{
									type = CKA_EC_POINT,
									pValue = null,
									valueLen = 0
								},
							];
							result = call.C_GetAttributeValue(session, keyHandle, attr, (ulong)attr.Length);
							if (result == CKR_OK)
							{
								byte[] id = new byte[attr[0].valueLen];
								byte[] parameters = new byte[attr[1].valueLen];
								byte[] point = new byte[attr[2].valueLen];
								fixed (byte* pId = id)
									fixed (byte* pParameters = parameters)
										fixed (byte* pPoint = point)
										{
											attr[0].pValue = pId;
											attr[1].pValue = pParameters;
											attr[2].pValue = pPoint;
											result = call.C_GetAttributeValue(session, keyHandle, attr, (ulong)attr.Length);
										}
								if (result == CKR_OK)
								{
									// The raw CKA_EC_PARAMS and CKA_EC_POINT bytes go to
									// EcdsaKey.From unchanged.
									Pkcs11Key key = new Pkcs11Key(EcdsaKey.From(parameters, point), this, slotId, id);
									keys.Add(key);
								}
							}
						}
						else
						{
							// Any other key type is logged and skipped, and the search continues
							// with the next object.
							upper.LogMessage($"Unsupported PKCS11 key type: {keyType}");
						}
					}
				} while (true);
			}
			finally
			{
				// Ends the find operation on every path, including the early return when the
				// search is exhausted; only then is the session closed.
				_ = call.C_FindObjectsFinal(session);
			}
		}
		finally
		{
			_ = call.C_CloseSession(session);
		}
	}

	/// <summary>
	/// Looks up the private key whose CKA_ID equals keyId and uses only the first match. The search
	/// is finished at once, so the session is free for C_SignInit afterwards.
	/// </summary>
	private unsafe CompletionCode FindKey(ulong session, byte[] keyId, out ulong keyHandle)
	{
		ulong objectClass = CKO_PRIVATE_KEY;
		fixed (byte* pkeyId = keyId)
		{
			CK_ATTRIBUTE[] template =
			[
				new()
				{
					type = CKA_CLASS,
					pValue = &objectClass,
					valueLen = sizeof(ulong),
				},
				new ()
				{
					type = CKA_ID,
					pValue = pkeyId,
					valueLen = (ulong)keyId.Length,
				}
			];
			// The template points at a stack local and the pinned keyId. Both stay valid only
			// inside this fixed block, which is why the whole search happens within it.
			if (call.C_FindObjectsInit(session, template, (ulong)template.Length) != CKR_OK)
			{
				keyHandle = 0;
				return CompletionCode.FAIL;
			}
			ulong foundCount;
			ulong result = call.C_FindObjects(session, out keyHandle, 1, out foundCount);
			_ = call.C_FindObjectsFinal(session);
			if (result != CKR_OK || foundCount == 0)
				return CompletionCode.FAIL;
		}
		return CompletionCode.SUCCESS;
	}
	
	/// <summary>
	/// Collects certificates from every slot that has a token present (CK_TRUE), using the usual
	/// two-call pattern for the slot list.
	/// </summary>
	public override unsafe void GetCertificates(List<X509Certificate2> certificates)
	{
		lock (mutex)
		{
			ulong slotCount = 0;
			// The first call with a null array only reports the count; with no tokens present the
			// method returns without allocating anything.
			_ = call.C_GetSlotList(CK_TRUE, null, ref slotCount);
			if (slotCount == 0)
				return;
			// The second call rewrites slotCount with the number it actually filled, and the loop
			// uses that value.
			ulong[] slotIds = new ulong[slotCount];
			fixed (ulong* pSlotIds = slotIds)
				_ = call.C_GetSlotList(CK_TRUE, pSlotIds, ref slotCount);
			for (ulong i = 0; i < slotCount; i++)
				GetCertificates(slotIds[i], certificates);
		}
	}

	/// <summary>
	/// Unlike CheckSlot, a failure to start the certificate search throws FailException. A failure
	/// to open the session still returns quietly.
	/// </summary>
	public unsafe void GetCertificates(ulong slotId, List<X509Certificate2> certificates)
	{
		ulong result = call.C_OpenSession(slotId, CKF_RW_SESSION | CKF_SERIAL_SESSION, nint.Zero, nint.Zero, out ulong session);
		if (result != CKR_OK)
			return;
		try
		{
			ulong objectClass = CKO_CERTIFICATE;
			CK_ATTRIBUTE[] template =
			[
				new()
				{
					type = CKA_CLASS,
					pValue = &objectClass,
					valueLen = sizeof(ulong),
				}
			];
			result = call.C_FindObjectsInit(session, template, (ulong)template.Length);
			if (result != CKR_OK)
				throw new FailException(CompletionCode.FAIL);
			try
			{
				do
				{
					result = call.C_FindObjects(session, out ulong certHandle, 1, out ulong objCount);
					if (result != CKR_OK)
						break;
					if (objCount < 1)
						return;
					CK_ATTRIBUTE[] valueTemplate = new CK_ATTRIBUTE[1];
					valueTemplate[0].type = CKA_VALUE;
					// The first call leaves pValue null to learn the DER length of CKA_VALUE. The
					// continue statements skip a certificate whose value cannot be read and move
					// on to the next object.
					result = call.C_GetAttributeValue(session, certHandle, valueTemplate, 1);
					if (result != CKR_OK)
						continue;
					// The cast to int limits the buffer to int range, which the array allocation
					// requires.
					byte[] certValue = new byte[(int)valueTemplate[0].valueLen];
					fixed (byte* p = certValue)
					{
						valueTemplate[0].pValue = p;
						result = call.C_GetAttributeValue(session, certHandle, valueTemplate, 1);
						if (result != CKR_OK)
							continue;
					}
					// The bytes read from CKA_VALUE are parsed as an X.509 certificate. A parse
					// exception propagates out after the search is finished and the session is
					// closed.
					X509Certificate2 cert = X509CertificateLoader.LoadCertificate(certValue);
					certificates.Add(cert);
				} while (true);
			}
			finally
			{
				_ = call.C_FindObjectsFinal(session);
			}
		}
		finally
		{
			_ = call.C_CloseSession(session);
		}
	}

	/// <summary>
	/// Same slot enumeration as GetCertificates, with each slot's public keys gathered by
	/// CheckSlot.
	/// </summary>
	public override unsafe void GetKeys(List<PublicKey> keys)
	{
		lock (mutex)
		{
			ulong slotCount = 0;
			_ = call.C_GetSlotList(CK_TRUE, null, ref slotCount);
			if (slotCount == 0)
				return;
			ulong[] slotIds = new ulong[slotCount];
			fixed (ulong* pSlotIds = slotIds)
				_ = call.C_GetSlotList(CK_TRUE, pSlotIds, ref slotCount);
			for (ulong i = 0; i < slotCount; i++)
				CheckSlot(slotIds[i], keys);
		}
	}
	
	/// <summary>
	/// Prompts for the user PIN until C_Login accepts it. A null answer aborts with FAIL_ABORTED,
	/// and any login error other than an incorrect PIN ends with FAIL_PERMISSION_DENIED.
	/// </summary>
	private async Task<CompletionCode> Login(ulong session)
	{
		try
		{
			while (true)
			{
				// The prompt runs without holding mutex, so waiting for the user does not block
				// other native calls on this instance.
				string? pin = await upper.InteractiveStringAsync(55, "PIN:", Interactive.Type.ECHO_OFF, "Smartcard").ConfigureAwait(false);
				if (pin == null)
					return CompletionCode.FAIL_ABORTED;
				byte[] pinBytes = Encoding.UTF8.GetBytes(pin);
				lock (mutex)
				{
					// The PIN is passed as its UTF-8 bytes with an explicit length, so no
					// terminator is sent.
					ulong result = call.C_Login(session, CKU_USER, pinBytes, (ulong)pinBytes.Length);
					if (result == CKR_OK)
						break;
					if (result != CKR_PIN_INCORRECT)
					{
						upper.LogMessage("Failed PKCS11 session login for signing");
						return CompletionCode.FAIL_PERMISSION_DENIED;
					}
					// After an incorrect PIN, the value held for prompt id 55 is cleared so the
					// next loop iteration asks again.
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

	/// <summary>
	/// Does nothing if this instance has already loaded a module. Otherwise it loads providerPath
	/// and resolves C_GetFunctionList, the only export looked up by name.
	/// </summary>
	public override void Open(string providerPath)
	{
		if (libHandle != nint.Zero)
			return;
		
		libHandle = NativeLibrary.Load(providerPath);
		ulong result = Marshal.GetDelegateForFunctionPointer<C_GetFunctionListDelegate>(NativeLibrary.GetExport(libHandle, "C_GetFunctionList"))(out nint functionList);
		if (result != 0)
		{
			upper.LogMessage($"Unable to get PKCS11 function list: {result}");
			throw new FailException(CompletionCode.FAIL);
		}
		// Copies the native table; the function pointers in it are marshaled into the delegate
		// fields, and the nint fields stay raw.
		call = Marshal.PtrToStructure<CK_FUNCTION_LIST>(functionList);
		lock (openCounts)
		{
			// TryGetValue leaves count at 0 for a handle not yet seen. Only that first opener
			// calls C_Initialize; later openers just raise the count.
			openCounts.TryGetValue(libHandle, out int count);
			if (count == 0)
			{
				result = call.C_Initialize(nint.Zero);
				if (result != 0)
				{
					upper.LogMessage($"Error initializing PKCS11 module: {result}");
					throw new FailException(CompletionCode.FAIL);
				}
			}
			openCounts[libHandle] = count + 1;
			Path = providerPath;
		}
		// At verbose levels above 1 the module's identity and versions are logged; a C_GetInfo
		// failure is only logged and does not stop Open.
		if (upper.VerboseLevel > 1)
		{
			result = call.C_GetInfo(out CK_INFO info);
			if (result == 0)
			{
				string manufacturerID = Encoding.UTF8.GetString(info.manufacturerID);
				string libraryDescription = Encoding.UTF8.GetString(info.libraryDescription);
				upper.LogVerbose($"manufacturerID[{manufacturerID}] cryptokiVersion[{info.cryptokiVersion.major}.{info.cryptokiVersion.minor}]");
				upper.LogVerbose($"libraryDescription[{libraryDescription}] libraryVersion[{info.libraryVersion.major}.{info.libraryVersion.minor}]");
			}
			else
				upper.LogVerbose($"Unable to get PKCS11 module information: {result}");
		}
	}

	/// <summary>
	/// Signs data on the token with the private key identified by slotId and keyId, in a session
	/// opened only for this call. mutex is held across the whole operation except while the PIN
	/// prompt runs.
	/// </summary>
	public override async Task<byte[]> SignAsync(ulong slotId, byte[] keyId, SshKeyType keyType, byte[] data)
	{
		Monitor.Enter(mutex);
		try
		{
			ulong result = call.C_OpenSession(slotId, CKF_RW_SESSION | CKF_SERIAL_SESSION, nint.Zero, nint.Zero,
				out ulong session);
			if (result != CKR_OK)
			{
				upper.LogMessage("Failed to open PKCS11 session for signing");
				throw new FailException(CompletionCode.FAIL);
			}

			bool loggedIn = false;
			try
			{
				// A failed first lookup is taken to mean the private key can only be seen after
				// login. In that case the method logs in and searches again.
				CompletionCode res = FindKey(session, keyId, out ulong keyHandle);
				if (res < CompletionCode.SUCCESS)
				{
					// The lock is released before the await and retaken in finally, so the outer
					// finally's Monitor.Exit stays balanced even if Login throws.
					Monitor.Exit(mutex);
					try
					{
						res = await Login(session);
					}
					finally
					{
						Monitor.Enter(mutex);
					}
					if (res < CompletionCode.SUCCESS)
						throw new FailException(res);
					loggedIn = true;
					res = FindKey(session, keyId, out keyHandle);
					if (res < CompletionCode.SUCCESS)
					{
						upper.LogMessage($"Failed to find the PKCS11 private key object for signing");
						throw new FailException(res);
					}
				}
				// Uses CKM_RSA_PKCS for RSA keys and CKM_ECDSA for every other key type. No
				// hashing happens here; data goes to the token unchanged.
				CK_MECHANISM mechanism = new()
				{
					mechanism = keyType == SshKeyType.RSA ? CKM_RSA_PKCS : CKM_ECDSA,
					parameterLen = 0,
				};
				result = call.C_SignInit(session, ref mechanism, keyHandle);
				if (result != CKR_OK)
				{
					upper.LogMessage($"Failed to initiate PKCS11 ECDSA signing");
					throw new FailException(res);
				}
				ulong signatureLen;
				// The sizing call passes a null buffer to learn the signature length. Example: a
				// 2048-bit RSA key reports 256, and a 256-byte array is then filled by the second
				// call.
				call.C_Sign(session, data, (ulong)data.Length, null, out signatureLen);
				byte[] signature = new byte[signatureLen];
				result = call.C_Sign(session, data, (ulong)data.Length, signature, out signatureLen);
				if (result != CKR_OK)
				{
					upper.LogMessage($"Failed to execute PKCS11 signing");
					throw new FailException(res);
				}
				return signature;
			}
			finally
			{
				// Logs out only if this call logged in, then always closes the session.
				if (loggedIn)
					_ = call.C_Logout(session);
				_ = call.C_CloseSession(session);
			}
		}
		finally
		{
			Monitor.Exit(mutex);
		}
	}
}
