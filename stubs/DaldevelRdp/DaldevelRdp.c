/*
 * Stand-in for the native RDP library that 007_DaldevelRdp imports (DllImport "DaldevelRdp"): the csharp_*
 * exports that the managed code calls, handing the work to FreeRDP 3. The instance handle is the freerdp*.
 * The freerdp_* and Clipboard* functions that the managed code imports directly resolve through this library's
 * dependencies (libfreerdp3, libfreerdp-client3, libwinpr3).
 */
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <fcntl.h>
#include <sys/mman.h>
#include <unistd.h>

#include <winpr/crt.h>
#include <winpr/synch.h>
#include <winpr/sspi.h>
#include <winpr/input.h>
#include <winpr/wlog.h>
#include <freerdp/freerdp.h>
#include <freerdp/client.h>
#include <freerdp/client/cmdline.h>
#include <freerdp/client/channels.h>
#include <freerdp/client/cliprdr.h>
#include <freerdp/client/disp.h>
#include <freerdp/channels/channels.h>
#include <freerdp/gdi/gdi.h>
#include <freerdp/gdi/gfx.h>
#include <freerdp/input.h>
#include <freerdp/settings.h>
#include <freerdp/svc.h>
#include <freerdp/locale/keyboard.h>

#define EXPORT __attribute__((visibility("default")))
#define CRED_MAX 512
#define MAX_VCS 8

typedef UINT (*cs_authenticate)(rdpContext*, char*, int, char*, int, char*, int, int);
typedef void (*cs_clipboard_update)(rdpContext*, const char*, int);
typedef UINT (*cs_channel)(rdpContext*, const char*, void*);
typedef void (*cs_channel_data)(rdpContext*, const char*, const BYTE*, UINT32);
typedef void (*cs_new_cursor)(rdpContext*, void*, const BYTE*, UINT32, UINT32, UINT32, UINT32, UINT32, UINT32);
typedef void* (*cs_free_cursor)(rdpContext*, void*);
typedef void (*cs_set_cursor)(rdpContext*, void*);
typedef void (*cs_default_cursor)(rdpContext*);
typedef void (*cs_error)(rdpContext*, int);
typedef void (*cs_region)(rdpContext*, int, int, int, int);
typedef BYTE* (*cs_desktop_size)(rdpContext*, int, int);
typedef BOOLEAN (*cs_verify)(rdpContext*, const char*, UINT16, const char*, const char*, const char*, const char*,
                             DWORD);
typedef BOOLEAN (*cs_verify_x509)(rdpContext*, const BYTE*, size_t, const char*, UINT16, DWORD);
typedef int (*cs_logon_error)(rdpContext*, UINT32, UINT32);
typedef BOOLEAN (*cs_gateway_message)(rdpContext*, UINT32, BOOLEAN, BOOLEAN, size_t, const WCHAR*);
typedef UINT (*cs_pre_connect_fn)(rdpContext*);
typedef void (*cs_log)(int, const char*, const char*);

typedef struct
{
	char name[CHANNEL_NAME_LEN + 1];
	rdpContext* context;
	void* initHandle;
	DWORD openHandle;
	CHANNEL_ENTRY_POINTS_FREERDP_EX entryPoints;
	wStream* data;
} csVirtualChannel;

typedef struct
{
	rdpClientContext common;

	cs_authenticate onAuthenticate, onGatewayAuthenticate;
	cs_clipboard_update onClipboardUpdate;
	cs_channel onChannelConnected, onChannelDisconnected;
	cs_channel_data onChannelData;
	cs_new_cursor onNewCursor;
	cs_free_cursor onFreeCursor;
	cs_set_cursor onSetCursor;
	cs_default_cursor onDefaultCursor;
	cs_error onError;
	cs_region onRegion;
	cs_desktop_size onDesktopSize;
	cs_verify onVerify;
	cs_verify_x509 onVerifyX509;
	cs_logon_error onLogonErrorInfo;
	cs_gateway_message onGatewayMessage;
	cs_pre_connect_fn onPreConnect;

	BYTE* buffer;
	DispClientContext* disp;
	CliprdrClientContext* cliprdr;
	WCHAR* clipboardText;
	pcCliprdrServerFormatDataRequest dataRequest;
	pcCliprdrClientFormatList formatList;
	char* virtualChannelNames;
	csVirtualChannel* vcs[MAX_VCS];
	size_t vcCount;
} csContext;

typedef struct
{
	rdpPointer pointer;
	void* id;
} csPointer;

#define CS(instance) ((csContext*)(instance)->context)
#define SETTINGS(instance) ((instance)->context->settings)

/* ---------------------------------------------------------------- callbacks from FreeRDP */

static BOOL cs_begin_paint(rdpContext* context)
{
	rdpGdi* gdi = context->gdi;
	gdi->primary->hdc->hwnd->invalid->null = TRUE;
	gdi->primary->hdc->hwnd->ninvalid = 0;
	return TRUE;
}

static BOOL cs_end_paint(rdpContext* context)
{
	csContext* cs = (csContext*)context;
	HGDI_RGN invalid = context->gdi->primary->hdc->hwnd->invalid;

	if (!invalid->null && cs->onRegion)
		cs->onRegion(context, invalid->x, invalid->y, invalid->w, invalid->h);

	return TRUE;
}

static BOOL cs_desktop_resize(rdpContext* context)
{
	csContext* cs = (csContext*)context;
	const UINT32 w = freerdp_settings_get_uint32(context->settings, FreeRDP_DesktopWidth);
	const UINT32 h = freerdp_settings_get_uint32(context->settings, FreeRDP_DesktopHeight);
	BYTE* buffer = cs->onDesktopSize ? cs->onDesktopSize(context, (int)w, (int)h) : NULL;

	cs->buffer = buffer;
	return gdi_resize_ex(context->gdi, w, h, w * 4, PIXEL_FORMAT_BGRA32, buffer, NULL);
}

static BOOL cs_pointer_new(rdpContext* context, rdpPointer* pointer)
{
	csContext* cs = (csContext*)context;
	csPointer* p = (csPointer*)pointer;
	const size_t size = 4ull * pointer->width * pointer->height;
	BYTE* data = calloc(1, size ? size : 1);

	if (!data)
		return FALSE;

	if (!freerdp_image_copy_from_pointer_data(data, PIXEL_FORMAT_BGRA32, 0, 0, 0, pointer->width,
	                                          pointer->height, pointer->xorMaskData, pointer->lengthXorMask,
	                                          pointer->andMaskData, pointer->lengthAndMask, pointer->xorBpp,
	                                          &context->gdi->palette))
	{
		free(data);
		return FALSE;
	}

	p->id = p;
	if (cs->onNewCursor)
		cs->onNewCursor(context, p->id, data, pointer->xPos, pointer->yPos, pointer->width, pointer->height,
		                pointer->xPos, pointer->yPos);
	free(data);
	return TRUE;
}

static void cs_pointer_free(rdpContext* context, rdpPointer* pointer)
{
	csContext* cs = (csContext*)context;
	if (cs->onFreeCursor)
		cs->onFreeCursor(context, ((csPointer*)pointer)->id);
}

static BOOL cs_pointer_set(rdpContext* context, rdpPointer* pointer)
{
	csContext* cs = (csContext*)context;
	if (cs->onSetCursor)
		cs->onSetCursor(context, ((csPointer*)pointer)->id);
	return TRUE;
}

static BOOL cs_pointer_default(rdpContext* context)
{
	csContext* cs = (csContext*)context;
	if (cs->onDefaultCursor)
		cs->onDefaultCursor(context);
	return TRUE;
}

static BOOL cs_pointer_null(rdpContext* context)
{
	return TRUE;
}

static BOOL cs_pointer_position(rdpContext* context, UINT32 x, UINT32 y)
{
	return TRUE;
}

static void cs_channel_connected(void* ctx, const ChannelConnectedEventArgs* e)
{
	csContext* cs = (csContext*)ctx;

	freerdp_client_OnChannelConnectedEventHandler(ctx, e);

	if (strcmp(e->name, DISP_DVC_CHANNEL_NAME) == 0)
		cs->disp = (DispClientContext*)e->pInterface;
	else if (strcmp(e->name, CLIPRDR_SVC_CHANNEL_NAME) == 0)
		cs->cliprdr = (CliprdrClientContext*)e->pInterface;

	if (cs->onChannelConnected)
		cs->onChannelConnected(ctx, e->name, e->pInterface);
}

static void cs_channel_disconnected(void* ctx, const ChannelDisconnectedEventArgs* e)
{
	csContext* cs = (csContext*)ctx;

	if (cs->onChannelDisconnected)
		cs->onChannelDisconnected(ctx, e->name, e->pInterface);

	if (strcmp(e->name, DISP_DVC_CHANNEL_NAME) == 0)
		cs->disp = NULL;
	else if (strcmp(e->name, CLIPRDR_SVC_CHANNEL_NAME) == 0)
		cs->cliprdr = NULL;

	freerdp_client_OnChannelDisconnectedEventHandler(ctx, e);
}

/* custom static virtual channels (csharp_freerdp_create_virtual_channels) */

static VOID VCAPITYPE cs_vc_open_event(LPVOID userParam, DWORD openHandle, UINT event, LPVOID pData,
                                       UINT32 dataLength, UINT32 totalLength, UINT32 dataFlags)
{
	csVirtualChannel* vc = (csVirtualChannel*)userParam;
	csContext* cs = (csContext*)vc->context;

	if (event != CHANNEL_EVENT_DATA_RECEIVED)
		return;

	if (dataFlags & CHANNEL_FLAG_FIRST)
	{
		Stream_Free(vc->data, TRUE);
		vc->data = Stream_New(NULL, totalLength ? totalLength : 1);
	}

	if (!vc->data || !Stream_EnsureRemainingCapacity(vc->data, dataLength))
		return;

	Stream_Write(vc->data, pData, dataLength);

	if ((dataFlags & CHANNEL_FLAG_LAST) && cs->onChannelData)
		cs->onChannelData(vc->context, vc->name, Stream_Buffer(vc->data), (UINT32)Stream_GetPosition(vc->data));
}

static VOID VCAPITYPE cs_vc_init_event(LPVOID userParam, LPVOID initHandle, UINT event, LPVOID pData,
                                       UINT dataLength)
{
	csVirtualChannel* vc = (csVirtualChannel*)userParam;

	switch (event)
	{
		case CHANNEL_EVENT_CONNECTED:
			vc->entryPoints.pVirtualChannelOpenEx(vc->initHandle, &vc->openHandle, vc->name, cs_vc_open_event);
			break;
		case CHANNEL_EVENT_DISCONNECTED:
			vc->entryPoints.pVirtualChannelCloseEx(vc->initHandle, vc->openHandle);
			vc->openHandle = 0;
			break;
		case CHANNEL_EVENT_TERMINATED:
			Stream_Free(vc->data, TRUE);
			vc->data = NULL;
			break;
		default:
			break;
	}
}

static BOOL VCAPITYPE cs_vc_entry(PCHANNEL_ENTRY_POINTS_EX pEntryPoints, PVOID pInitHandle)
{
	CHANNEL_ENTRY_POINTS_FREERDP_EX* ep = (CHANNEL_ENTRY_POINTS_FREERDP_EX*)pEntryPoints;
	csVirtualChannel* vc = (csVirtualChannel*)ep->pExtendedData;
	CHANNEL_DEF def = { 0 };

	vc->entryPoints = *ep;
	vc->initHandle = pInitHandle;
	strncpy(def.name, vc->name, CHANNEL_NAME_LEN);
	def.options = CHANNEL_OPTION_INITIALIZED | CHANNEL_OPTION_ENCRYPT_RDP;

	return ep->pVirtualChannelInitEx(vc, NULL, pInitHandle, &def, 1, VIRTUAL_CHANNEL_VERSION_WIN2000,
	                                 cs_vc_init_event) == CHANNEL_RC_OK;
}

/* FreeRDP loads an entry function once: one entry per channel */
#define VC_ENTRY(n)                                                                   \
	static BOOL VCAPITYPE cs_vc_entry_##n(PCHANNEL_ENTRY_POINTS_EX ep, PVOID handle) \
	{                                                                                 \
		return cs_vc_entry(ep, handle);                                               \
	}
VC_ENTRY(0) VC_ENTRY(1) VC_ENTRY(2) VC_ENTRY(3) VC_ENTRY(4) VC_ENTRY(5) VC_ENTRY(6) VC_ENTRY(7)
static const PVIRTUALCHANNELENTRYEX cs_vc_entries[MAX_VCS] = { cs_vc_entry_0, cs_vc_entry_1, cs_vc_entry_2,
	                                                           cs_vc_entry_3, cs_vc_entry_4, cs_vc_entry_5,
	                                                           cs_vc_entry_6, cs_vc_entry_7 };

static BOOL cs_load_channels(freerdp* instance)
{
	csContext* cs = CS(instance);

	if (!freerdp_client_load_channels(instance))
		return FALSE;

	if (cs->virtualChannelNames)
	{
		char* names = _strdup(cs->virtualChannelNames);
		char* save = NULL;

		for (char* name = strtok_r(names, ",", &save); name && cs->vcCount < MAX_VCS;
		     name = strtok_r(NULL, ",", &save))
		{
			csVirtualChannel* vc = calloc(1, sizeof(csVirtualChannel));
			if (!vc)
				break;
			strncpy(vc->name, name, CHANNEL_NAME_LEN);
			vc->context = instance->context;

			if (freerdp_channels_client_load_ex(instance->context->channels, instance->context->settings,
			                                    cs_vc_entries[cs->vcCount], vc) != 0)
				WLog_WARN("Daldevel.Rdp", "failed to load channel %s", name);
			cs->vcs[cs->vcCount++] = vc;
		}

		free(names);
	}

	return TRUE;
}

static BOOL cs_pre_connect(freerdp* instance)
{
	csContext* cs = CS(instance);

	PubSub_SubscribeChannelConnected(instance->context->pubSub, cs_channel_connected);
	PubSub_SubscribeChannelDisconnected(instance->context->pubSub, cs_channel_disconnected);

	if (cs->onPreConnect && !cs->onPreConnect(instance->context))
		return FALSE;

	return TRUE;
}

static BOOL cs_post_connect(freerdp* instance)
{
	csContext* cs = CS(instance);
	rdpSettings* settings = SETTINGS(instance);
	const UINT32 w = freerdp_settings_get_uint32(settings, FreeRDP_DesktopWidth);
	rdpPointer pointer = { 0 };

	if (!gdi_init_ex(instance, PIXEL_FORMAT_BGRA32, w * 4, cs->buffer, NULL))
		return FALSE;

	pointer.size = sizeof(csPointer);
	pointer.New = cs_pointer_new;
	pointer.Free = cs_pointer_free;
	pointer.Set = cs_pointer_set;
	pointer.SetNull = cs_pointer_null;
	pointer.SetDefault = cs_pointer_default;
	pointer.SetPosition = cs_pointer_position;
	graphics_register_pointer(instance->context->graphics, &pointer);

	instance->context->update->BeginPaint = cs_begin_paint;
	instance->context->update->EndPaint = cs_end_paint;
	instance->context->update->DesktopResize = cs_desktop_resize;
	return TRUE;
}

static void cs_post_disconnect(freerdp* instance)
{
	PubSub_UnsubscribeChannelConnected(instance->context->pubSub, cs_channel_connected);
	PubSub_UnsubscribeChannelDisconnected(instance->context->pubSub, cs_channel_disconnected);
	gdi_free(instance);
}

static BOOL cs_authenticate_with(freerdp* instance, cs_authenticate fn, char** username, char** password,
                                 char** domain, rdp_auth_reason reason)
{
	char user[CRED_MAX] = { 0 }, pass[CRED_MAX] = { 0 }, dom[CRED_MAX] = { 0 };
	UINT rc;

	if (!fn)
		return FALSE;

	if (*username)
		strncpy(user, *username, CRED_MAX - 1);
	if (*password)
		strncpy(pass, *password, CRED_MAX - 1);
	if (*domain)
		strncpy(dom, *domain, CRED_MAX - 1);

	rc = fn(instance->context, user, CRED_MAX, pass, CRED_MAX, dom, CRED_MAX, (int)reason);

	free(*username);
	free(*password);
	free(*domain);
	*username = _strdup(user);
	*password = _strdup(pass);
	*domain = dom[0] ? _strdup(dom) : NULL;
	memset(pass, 0, sizeof(pass));
	return rc != 0;
}

static BOOL cs_authenticate_ex(freerdp* instance, char** username, char** password, char** domain,
                               rdp_auth_reason reason)
{
	csContext* cs = CS(instance);
	cs_authenticate fn = (reason == GW_AUTH_HTTP || reason == GW_AUTH_RDG || reason == GW_AUTH_RPC)
	                         ? cs->onGatewayAuthenticate
	                         : cs->onAuthenticate;
	return cs_authenticate_with(instance, fn, username, password, domain, reason);
}

static DWORD cs_verify_certificate_ex(freerdp* instance, const char* host, UINT16 port, const char* common_name,
                                      const char* subject, const char* issuer, const char* fingerprint,
                                      DWORD flags)
{
	csContext* cs = CS(instance);
	if (!cs->onVerify)
		return 0;
	return cs->onVerify(instance->context, host, port, common_name, subject, issuer, fingerprint, flags) ? 2 : 0;
}

static DWORD cs_verify_changed_certificate_ex(freerdp* instance, const char* host, UINT16 port,
                                              const char* common_name, const char* subject, const char* issuer,
                                              const char* new_fingerprint, const char* old_subject,
                                              const char* old_issuer, const char* old_fingerprint, DWORD flags)
{
	return cs_verify_certificate_ex(instance, host, port, common_name, subject, issuer, new_fingerprint, flags);
}

static int cs_verify_x509_certificate(freerdp* instance, const BYTE* data, size_t length, const char* hostname,
                                      UINT16 port, DWORD flags)
{
	csContext* cs = CS(instance);
	if (!cs->onVerifyX509)
		return 0;
	return cs->onVerifyX509(instance->context, data, length, hostname, port, flags) ? 2 : 0;
}

static int cs_logon_error_info(freerdp* instance, UINT32 data, UINT32 type)
{
	csContext* cs = CS(instance);
	return cs->onLogonErrorInfo ? cs->onLogonErrorInfo(instance->context, data, type) : 1;
}

static BOOL cs_present_gateway_message(freerdp* instance, UINT32 type, BOOL isDisplayMandatory,
                                       BOOL isConsentMandatory, size_t length, const WCHAR* message)
{
	csContext* cs = CS(instance);
	if (!cs->onGatewayMessage)
		return TRUE;
	return cs->onGatewayMessage(instance->context, type, isDisplayMandatory != 0, isConsentMandatory != 0,
	                            length * sizeof(WCHAR), message);
}

static BOOL cs_client_new(freerdp* instance, rdpContext* context)
{
	instance->PreConnect = cs_pre_connect;
	instance->PostConnect = cs_post_connect;
	instance->PostDisconnect = cs_post_disconnect;
	instance->LoadChannels = cs_load_channels;
	instance->AuthenticateEx = cs_authenticate_ex;
	instance->VerifyCertificateEx = cs_verify_certificate_ex;
	instance->VerifyChangedCertificateEx = cs_verify_changed_certificate_ex;
	instance->LogonErrorInfo = cs_logon_error_info;
	instance->PresentGatewayMessage = cs_present_gateway_message;
	return TRUE;
}

static void cs_client_free(freerdp* instance, rdpContext* context)
{
	csContext* cs = (csContext*)context;

	for (size_t i = 0; i < cs->vcCount; i++)
	{
		Stream_Free(cs->vcs[i]->data, TRUE);
		free(cs->vcs[i]);
	}

	free(cs->virtualChannelNames);
	free(cs->clipboardText);
}

/* ---------------------------------------------------------------- instance */

EXPORT freerdp* csharp_freerdp_new(void)
{
	RDP_CLIENT_ENTRY_POINTS ep = { 0 };
	rdpContext* context;

	ep.Version = RDP_CLIENT_INTERFACE_VERSION;
	ep.Size = sizeof(RDP_CLIENT_ENTRY_POINTS_V1);
	ep.ContextSize = sizeof(csContext);
	ep.ClientNew = cs_client_new;
	ep.ClientFree = cs_client_free;

	context = freerdp_client_context_new(&ep);
	/* static channels handle their data on the session's thread: FreeRDP 3.10's rdpsnd frees its audio device on
	 * disconnect before it stops its own queue thread, which may then still read a queued PDU with no device */
	if (context)
		freerdp_settings_set_bool(context->settings, FreeRDP_SynchronousStaticChannels, TRUE);
	return context ? context->instance : NULL;
}

EXPORT void csharp_freerdp_free(freerdp* instance)
{
	if (instance)
		freerdp_client_context_free(instance->context);
}

EXPORT rdpSettings* csharp_freerdp_get_settings(freerdp* instance)
{
	return SETTINGS(instance);
}

EXPORT BOOLEAN csharp_freerdp_connect(freerdp* instance)
{
	return freerdp_connect(instance) ? 1 : 0;
}

EXPORT BOOLEAN csharp_freerdp_disconnect(freerdp* instance)
{
	return freerdp_disconnect(instance) ? 1 : 0;
}

EXPORT BOOLEAN csharp_freerdp_abort_connect(freerdp* instance)
{
	return freerdp_abort_connect_context(instance->context) ? 1 : 0;
}

EXPORT BOOLEAN csharp_shall_disconnect(freerdp* instance)
{
	return freerdp_shall_disconnect_context(instance->context) ? 1 : 0;
}

EXPORT int csharp_waitforsingleobject(freerdp* instance)
{
	HANDLE handles[MAXIMUM_WAIT_OBJECTS] = { 0 };
	const DWORD count = freerdp_get_event_handles(instance->context, handles, ARRAYSIZE(handles));

	if (count == 0)
		return -1;

	return (int)WaitForMultipleObjects(count, handles, FALSE, 100);
}

EXPORT BOOLEAN csharp_check_event_handles(freerdp* instance, BYTE* buffer)
{
	if (!freerdp_check_event_handles(instance->context))
	{
		csContext* cs = CS(instance);
		if (cs->onError)
			cs->onError(instance->context, (int)freerdp_get_last_error(instance->context));
		return 0;
	}

	return freerdp_shall_disconnect_context(instance->context) ? 0 : 1;
}

EXPORT UINT32 csharp_get_last_error(freerdp* instance)
{
	return freerdp_get_last_error(instance->context);
}

EXPORT UINT32 csharp_get_nla_sspi_error(freerdp* instance)
{
	return (UINT32)freerdp_get_nla_sspi_error(instance->context);
}

EXPORT void csharp_deallocate(void* ptr)
{
	free(ptr);
}

/* ---------------------------------------------------------------- settings */

static BOOL set_string(freerdp* instance, FreeRDP_Settings_Keys_String key, const char* value)
{
	return freerdp_settings_set_string(SETTINGS(instance), key, value);
}

static BOOL set_bool(freerdp* instance, FreeRDP_Settings_Keys_Bool key, BOOLEAN value)
{
	return freerdp_settings_set_bool(SETTINGS(instance), key, value != 0);
}

EXPORT BOOLEAN csharp_freerdp_set_connection_info_ex(freerdp* instance, const char* hostname, const char* username,
                                                     const char* password, const char* domain, UINT32 depth,
                                                     UINT32 port, int codecLevel)
{
	rdpSettings* settings = SETTINGS(instance);
	BOOL rc = set_string(instance, FreeRDP_ServerHostname, hostname) &&
	          set_string(instance, FreeRDP_Username, username && *username ? username : NULL) &&
	          set_string(instance, FreeRDP_Password, password && *password ? password : NULL) &&
	          set_string(instance, FreeRDP_Domain, domain && *domain ? domain : NULL) &&
	          freerdp_settings_set_uint32(settings, FreeRDP_ColorDepth, depth) &&
	          freerdp_settings_set_uint32(settings, FreeRDP_ServerPort, port);

	if (codecLevel > 0)
		rc = rc && freerdp_settings_set_bool(settings, FreeRDP_SupportGraphicsPipeline, TRUE);

	return rc ? 1 : 0;
}

EXPORT BOOLEAN csharp_freerdp_set_connection_info(freerdp* instance, const char* hostname, const char* username,
                                                  const char* password, const char* domain, UINT32 width,
                                                  UINT32 height, UINT32 depth, UINT32 port, int codecLevel)
{
	return csharp_freerdp_set_connection_info_ex(instance, hostname, username, password, domain, depth, port,
	                                             codecLevel) &&
	       freerdp_settings_set_uint32(SETTINGS(instance), FreeRDP_DesktopWidth, width) &&
	       freerdp_settings_set_uint32(SETTINGS(instance), FreeRDP_DesktopHeight, height);
}

EXPORT UINT32 csharp_freerdp_set_desktop_width(freerdp* instance, UINT32 width)
{
	freerdp_settings_set_uint32(SETTINGS(instance), FreeRDP_DesktopWidth, width);
	return freerdp_settings_get_uint32(SETTINGS(instance), FreeRDP_DesktopWidth);
}

EXPORT UINT32 csharp_freerdp_set_desktop_height(freerdp* instance, UINT32 height)
{
	freerdp_settings_set_uint32(SETTINGS(instance), FreeRDP_DesktopHeight, height);
	return freerdp_settings_get_uint32(SETTINGS(instance), FreeRDP_DesktopHeight);
}

EXPORT void csharp_freerdp_set_initial_buffer(freerdp* instance, BYTE* buffer)
{
	CS(instance)->buffer = buffer;
}

EXPORT void csharp_freerdp_set_security_info(freerdp* instance, BOOLEAN tls, BOOLEAN nla, BOOLEAN rdp)
{
	set_bool(instance, FreeRDP_TlsSecurity, tls);
	set_bool(instance, FreeRDP_NlaSecurity, nla);
	set_bool(instance, FreeRDP_RdpSecurity, rdp);
	set_bool(instance, FreeRDP_ExtSecurity, FALSE);
	set_bool(instance, FreeRDP_UseRdpSecurityLayer, rdp && !tls && !nla);
}

EXPORT BOOLEAN csharp_freerdp_set_client_hostname(freerdp* instance, const char* name)
{
	return set_string(instance, FreeRDP_ClientHostname, name) ? 1 : 0;
}

EXPORT void csharp_freerdp_set_console_mode(freerdp* instance, BOOLEAN console, BOOLEAN restrictedAdmin)
{
	set_bool(instance, FreeRDP_ConsoleSession, console);
	set_bool(instance, FreeRDP_RestrictedAdminModeRequired, restrictedAdmin);
}

EXPORT BOOLEAN csharp_freerdp_set_gateway_settings(freerdp* instance, const char* hostname, UINT32 port,
                                                   const char* username, const char* password, const char* domain,
                                                   BOOLEAN bypassLocal, BOOLEAN httpTransport, BOOLEAN rpcTransport)
{
	rdpSettings* settings = SETTINGS(instance);
	return set_string(instance, FreeRDP_GatewayHostname, hostname) &&
	               freerdp_settings_set_uint32(settings, FreeRDP_GatewayPort, port) &&
	               set_string(instance, FreeRDP_GatewayUsername, username) &&
	               set_string(instance, FreeRDP_GatewayPassword, password) &&
	               set_string(instance, FreeRDP_GatewayDomain, domain) &&
	               set_bool(instance, FreeRDP_GatewayEnabled, TRUE) &&
	               set_bool(instance, FreeRDP_GatewayUseSameCredentials, FALSE) &&
	               set_bool(instance, FreeRDP_GatewayBypassLocal, bypassLocal) &&
	               set_bool(instance, FreeRDP_GatewayHttpTransport, httpTransport) &&
	               set_bool(instance, FreeRDP_GatewayRpcTransport, rpcTransport) &&
	               freerdp_set_gateway_usage_method(settings, TSC_PROXY_MODE_DIRECT)
	           ? 1
	           : 0;
}

EXPORT void csharp_freerdp_set_hyperv_info(freerdp* instance, const char* pcb)
{
	set_string(instance, FreeRDP_PreconnectionBlob, pcb);
	set_bool(instance, FreeRDP_SendPreconnectionPdu, pcb != NULL);
	set_bool(instance, FreeRDP_VmConnectMode, pcb != NULL);
}

EXPORT void csharp_freerdp_set_keyboard_layout(freerdp* instance, int layout)
{
	freerdp_settings_set_uint32(SETTINGS(instance), FreeRDP_KeyboardLayout, (UINT32)layout);
}

EXPORT void csharp_freerdp_set_load_balance_info(freerdp* instance, const char* info)
{
	freerdp_settings_set_pointer_len(SETTINGS(instance), FreeRDP_LoadBalanceInfo, info, info ? strlen(info) : 0);
}

EXPORT void csharp_freerdp_set_redirect_audio(freerdp* instance, int redirectSound, BOOLEAN redirectCapture)
{
	set_bool(instance, FreeRDP_AudioPlayback, redirectSound == 0);
	set_bool(instance, FreeRDP_RemoteConsoleAudio, redirectSound == 1);
	set_bool(instance, FreeRDP_AudioCapture, redirectCapture);
}

EXPORT void csharp_freerdp_set_audio_quality_mode(freerdp* instance, UINT16 mode)
{
	char arg[32];
	const char* params[] = { "rdpsnd", arg };
	snprintf(arg, sizeof(arg), "quality:%s", mode == 2 ? "high" : mode == 1 ? "medium" : "dynamic");
	freerdp_client_add_static_channel(SETTINGS(instance), 2, params);
}

EXPORT void csharp_freerdp_set_audio_format(freerdp* instance, UINT16 formatTag)
{
	char arg[32];
	const char* params[] = { "rdpsnd", arg };
	snprintf(arg, sizeof(arg), "format:%u", formatTag);
	freerdp_client_add_static_channel(SETTINGS(instance), 2, params);
}

EXPORT void csharp_freerdp_set_audio_subsystem(freerdp* instance, const char* subsystem)
{
	char arg[64];
	const char* params[] = { "rdpsnd", arg };
	snprintf(arg, sizeof(arg), "sys:%s", subsystem ? subsystem : "");
	freerdp_client_add_static_channel(SETTINGS(instance), 2, params);
}

EXPORT BOOLEAN csharp_freerdp_set_data_directory(freerdp* instance, const char* home)
{
	return set_string(instance, FreeRDP_HomePath, home) ? 1 : 0;
}

EXPORT void csharp_freerdp_set_support_display_control(freerdp* instance, BOOLEAN value)
{
	set_bool(instance, FreeRDP_SupportDisplayControl, value);
}

EXPORT BOOLEAN csharp_freerdp_set_dynamic_resolution_update(freerdp* instance, BOOLEAN value)
{
	return set_bool(instance, FreeRDP_DynamicResolutionUpdate, value) ? 1 : 0;
}

EXPORT void csharp_freerdp_set_network_connection_type(freerdp* instance, UINT32 type)
{
	freerdp_set_connection_type(SETTINGS(instance), type);
}

EXPORT void csharp_freerdp_set_performance_flags(freerdp* instance, BOOLEAN disableWallpaper,
                                                 BOOLEAN allowFontSmoothing, BOOLEAN allowDesktopComposition,
                                                 BOOLEAN bitmapCacheEnabled, BOOLEAN disableFullWindowDrag,
                                                 BOOLEAN disableMenuAnims, BOOLEAN disableThemes)
{
	set_bool(instance, FreeRDP_DisableWallpaper, disableWallpaper);
	set_bool(instance, FreeRDP_AllowFontSmoothing, allowFontSmoothing);
	set_bool(instance, FreeRDP_AllowDesktopComposition, allowDesktopComposition);
	set_bool(instance, FreeRDP_BitmapCacheEnabled, bitmapCacheEnabled);
	set_bool(instance, FreeRDP_DisableFullWindowDrag, disableFullWindowDrag);
	set_bool(instance, FreeRDP_DisableMenuAnims, disableMenuAnims);
	set_bool(instance, FreeRDP_DisableThemes, disableThemes);
	freerdp_performance_flags_make(SETTINGS(instance));
}

EXPORT void csharp_freerdp_performance_flags_split(freerdp* instance)
{
	freerdp_performance_flags_split(SETTINGS(instance));
}

EXPORT void csharp_freerdp_set_redirect_all_drives(freerdp* instance, BOOLEAN value)
{
	if (value)
	{
		const char* params[] = { "drive", "*", "*" };
		freerdp_client_add_device_channel(SETTINGS(instance), 3, params);
	}
	set_bool(instance, FreeRDP_RedirectDrives, value);
	set_bool(instance, FreeRDP_DeviceRedirection, value || freerdp_settings_get_bool(SETTINGS(instance), FreeRDP_DeviceRedirection));
}

EXPORT void csharp_freerdp_set_redirect_home_drive(freerdp* instance, BOOLEAN value)
{
	set_bool(instance, FreeRDP_RedirectHomeDrive, value);
	if (value)
		set_bool(instance, FreeRDP_DeviceRedirection, TRUE);
}

EXPORT void csharp_freerdp_set_redirect_clipboard(freerdp* instance, BOOLEAN value)
{
	set_bool(instance, FreeRDP_RedirectClipboard, value);
}

EXPORT void csharp_freerdp_set_redirect_smartcards(freerdp* instance, BOOLEAN value)
{
	set_bool(instance, FreeRDP_RedirectSmartCards, value);
	if (value)
		set_bool(instance, FreeRDP_DeviceRedirection, TRUE);
}

EXPORT void csharp_freerdp_set_redirect_printers(freerdp* instance, BOOLEAN value)
{
	set_bool(instance, FreeRDP_RedirectPrinters, value);
	if (value)
		set_bool(instance, FreeRDP_DeviceRedirection, TRUE);
}

EXPORT void csharp_freerdp_redirect_drive(freerdp* instance, const char* name, const char* path)
{
	const char* params[] = { "drive", name, path };
	if (freerdp_client_add_device_channel(SETTINGS(instance), 3, params))
		set_bool(instance, FreeRDP_DeviceRedirection, TRUE);
}

EXPORT void csharp_freerdp_set_scale_factor(freerdp* instance, UINT32 desktopScale, UINT32 deviceScale)
{
	freerdp_settings_set_uint32(SETTINGS(instance), FreeRDP_DesktopScaleFactor, desktopScale);
	freerdp_settings_set_uint32(SETTINGS(instance), FreeRDP_DeviceScaleFactor, deviceScale);
}

EXPORT void csharp_freerdp_set_smart_sizing(freerdp* instance, BOOLEAN value)
{
	set_bool(instance, FreeRDP_SmartSizing, value);
}

EXPORT void csharp_freerdp_set_tcpacktimeout(freerdp* instance, UINT32 value)
{
	freerdp_settings_set_uint32(SETTINGS(instance), FreeRDP_TcpAckTimeout, value);
}

EXPORT BOOLEAN csharp_freerdp_set_value_for_name(freerdp* instance, const char* name, const char* value)
{
	return freerdp_settings_set_value_for_name(SETTINGS(instance), name, value) ? 1 : 0;
}

EXPORT void csharp_freerdp_set_alternate_shell(freerdp* instance, const char* shell)
{
	set_string(instance, FreeRDP_AlternateShell, shell);
}

EXPORT void csharp_freerdp_set_shell_working_directory(freerdp* instance, const char* directory)
{
	set_string(instance, FreeRDP_ShellWorkingDirectory, directory);
}

/* ---------------------------------------------------------------- callback registration */

#define CALLBACK_SETTER(exportName, field, type) \
	EXPORT void exportName(freerdp* instance, type fn) \
	{                                                  \
		CS(instance)->field = fn;                      \
	}

CALLBACK_SETTER(csharp_set_on_authenticate, onAuthenticate, cs_authenticate)
CALLBACK_SETTER(csharp_set_on_gateway_authenticate, onGatewayAuthenticate, cs_authenticate)
CALLBACK_SETTER(csharp_set_on_clipboard_update, onClipboardUpdate, cs_clipboard_update)
CALLBACK_SETTER(csharp_freerdp_set_on_channel_connected, onChannelConnected, cs_channel)
CALLBACK_SETTER(csharp_freerdp_set_on_channel_disconnected, onChannelDisconnected, cs_channel)
CALLBACK_SETTER(csharp_set_on_error, onError, cs_error)
CALLBACK_SETTER(csharp_freerdp_set_on_region_updated, onRegion, cs_region)
CALLBACK_SETTER(csharp_freerdp_set_on_desktop_size_changed, onDesktopSize, cs_desktop_size)
CALLBACK_SETTER(csharp_set_on_verify_certificate, onVerify, cs_verify)
CALLBACK_SETTER(csharp_set_on_logon_error_info, onLogonErrorInfo, cs_logon_error)
CALLBACK_SETTER(csharp_set_on_gateway_message, onGatewayMessage, cs_gateway_message)
CALLBACK_SETTER(csharp_freerdp_set_on_pre_connect, onPreConnect, cs_pre_connect_fn)

EXPORT void csharp_set_on_verify_x509_certificate(freerdp* instance, cs_verify_x509 fn)
{
	CS(instance)->onVerifyX509 = fn;
	instance->VerifyX509Certificate = fn ? cs_verify_x509_certificate : NULL;
}

EXPORT void csharp_set_on_cursor_notifications(freerdp* instance, cs_new_cursor newCursor, cs_free_cursor freeCursor,
                                               cs_set_cursor setCursor, cs_default_cursor defaultCursor)
{
	csContext* cs = CS(instance);
	cs->onNewCursor = newCursor;
	cs->onFreeCursor = freeCursor;
	cs->onSetCursor = setCursor;
	cs->onDefaultCursor = defaultCursor;
}

EXPORT UINT32 csharp_freerdp_channel_set_on_received_data(freerdp* instance, cs_channel_data fn)
{
	CS(instance)->onChannelData = fn;
	return CHANNEL_RC_OK;
}

/* ---------------------------------------------------------------- input */

EXPORT void csharp_freerdp_send_cursor_event(freerdp* instance, int x, int y, int flags)
{
	freerdp_input_send_mouse_event(instance->context->input, (UINT16)flags, (UINT16)x, (UINT16)y);
}

EXPORT void csharp_freerdp_send_cursor_event_ex(freerdp* instance, int x, int y, int flags)
{
	freerdp_input_send_extended_mouse_event(instance->context->input, (UINT16)flags, (UINT16)x, (UINT16)y);
}

EXPORT BOOLEAN csharp_freerdp_input_send_focus_in_event(freerdp* instance, INT16 toggleStates)
{
	return freerdp_input_send_focus_in_event(instance->context->input, (UINT16)toggleStates) ? 1 : 0;
}

EXPORT BOOLEAN csharp_freerdp_input_send_synchronize_event(freerdp* instance, UINT32 flags)
{
	return freerdp_input_send_synchronize_event(instance->context->input, flags) ? 1 : 0;
}

EXPORT void csharp_freerdp_send_scancode(freerdp* instance, int flags, UINT32 scancode)
{
	freerdp_input_send_keyboard_event(instance->context->input, (UINT16)flags, (UINT8)scancode);
}

EXPORT void csharp_freerdp_send_unicode_ex(freerdp* instance, UINT16 character, BOOLEAN down)
{
	freerdp_input_send_unicode_keyboard_event(instance->context->input, down ? 0 : KBD_FLAGS_RELEASE, character);
}

EXPORT void csharp_freerdp_send_unicode(freerdp* instance, int unicode)
{
	csharp_freerdp_send_unicode_ex(instance, (UINT16)unicode, TRUE);
	csharp_freerdp_send_unicode_ex(instance, (UINT16)unicode, FALSE);
}

EXPORT UINT32 csharp_get_scancode_from_vk(UINT32 vk, UINT32 keyboardType)
{
	return GetVirtualScanCodeFromVirtualKeyCode(vk, keyboardType);
}

EXPORT UINT32 csharp_get_vk_from_keycode(UINT32 keycode, UINT32 flags)
{
	return GetVirtualKeyCodeFromKeycode(keycode, (WINPR_KEYCODE_TYPE)flags);
}

EXPORT void csharp_freerdp_send_vkcode(freerdp* instance, int vk, BOOLEAN down)
{
	const UINT32 type = freerdp_settings_get_uint32(SETTINGS(instance), FreeRDP_KeyboardType);
	const UINT32 rdpScancode = GetVirtualScanCodeFromVirtualKeyCode((UINT32)vk, type ? type : 4);
	freerdp_input_send_keyboard_event_ex(instance->context->input, down, FALSE, rdpScancode);
}

/* keycode is a macOS virtual key code, as the program's key events carry them */
EXPORT void csharp_freerdp_send_input(freerdp* instance, int keycode, BOOLEAN down)
{
	const UINT32 vk = GetVirtualKeyCodeFromKeycode((UINT32)keycode, WINPR_KEYCODE_TYPE_APPLE);
	csharp_freerdp_send_vkcode(instance, (int)vk, down);
}

EXPORT void csharp_freerdp_sync_toggle_keys(freerdp* instance)
{
	freerdp_input_send_synchronize_event(instance->context->input, 0);
}

/* ---------------------------------------------------------------- touch and pen */

/* the managed side gives pressure as 0x10 (its FREERDP_TOUCH_HAS_PRESSURE) */
#define CS_TOUCH_HAS_PRESSURE 0x10

EXPORT BOOLEAN csharp_freerdp_client_handle_touch(freerdp* instance, UINT32 flags, UINT32 finger, UINT32 pressure,
                                                  INT32 x, INT32 y)
{
	if (flags & CS_TOUCH_HAS_PRESSURE)
		flags = (flags & ~(UINT32)CS_TOUCH_HAS_PRESSURE) | FREERDP_TOUCH_HAS_PRESSURE;

	return freerdp_client_handle_touch((rdpClientContext*)instance->context, flags, (INT32)finger, pressure, x, y)
	           ? 1
	           : 0;
}

EXPORT BOOLEAN csharp_freerdp_register_pen(freerdp* instance, UINT32 flags, INT32 deviceId, double maxPressure)
{
	return freerdp_client_handle_pen((rdpClientContext*)instance->context, flags | FREERDP_PEN_REGISTER, deviceId,
	                                 maxPressure)
	           ? 1
	           : 0;
}

EXPORT BOOLEAN csharp_freerdp_is_pen(freerdp* instance, INT32 deviceId)
{
	return freerdp_client_is_pen((rdpClientContext*)instance->context, deviceId) ? 1 : 0;
}

EXPORT BOOLEAN csharp_freerdp_pen_cancel_all(freerdp* instance)
{
	return freerdp_client_pen_cancel_all((rdpClientContext*)instance->context) ? 1 : 0;
}

#define PEN(instance, flags, id, x, y, ...) \
	(freerdp_client_handle_pen((rdpClientContext*)(instance)->context, (flags), (id), (x), (y), ##__VA_ARGS__) ? 1 : 0)

EXPORT BOOLEAN csharp_freerdp_handle_pen(freerdp* i, UINT32 f, INT32 d, INT32 x, INT32 y)
{
	return PEN(i, f, d, x, y);
}
EXPORT BOOLEAN csharp_freerdp_handle_pen_pressure(freerdp* i, UINT32 f, INT32 d, INT32 x, INT32 y, double p)
{
	return PEN(i, f, d, x, y, p);
}
EXPORT BOOLEAN csharp_freerdp_handle_pen_rotation(freerdp* i, UINT32 f, INT32 d, INT32 x, INT32 y, UINT32 r)
{
	return PEN(i, f, d, x, y, r);
}
EXPORT BOOLEAN csharp_freerdp_handle_pen_tiltx(freerdp* i, UINT32 f, INT32 d, INT32 x, INT32 y, INT32 tx)
{
	return PEN(i, f, d, x, y, tx);
}
EXPORT BOOLEAN csharp_freerdp_handle_pen_tilty(freerdp* i, UINT32 f, INT32 d, INT32 x, INT32 y, INT32 ty)
{
	return PEN(i, f, d, x, y, ty);
}
EXPORT BOOLEAN csharp_freerdp_handle_pen_pressure_rotation(freerdp* i, UINT32 f, INT32 d, INT32 x, INT32 y, double p,
                                                           UINT32 r)
{
	return PEN(i, f, d, x, y, p, r);
}
EXPORT BOOLEAN csharp_freerdp_handle_pen_pressure_tiltx(freerdp* i, UINT32 f, INT32 d, INT32 x, INT32 y, double p,
                                                        INT32 tx)
{
	return PEN(i, f, d, x, y, p, tx);
}
EXPORT BOOLEAN csharp_freerdp_handle_pen_pressure_tilty(freerdp* i, UINT32 f, INT32 d, INT32 x, INT32 y, double p,
                                                        INT32 ty)
{
	return PEN(i, f, d, x, y, p, ty);
}
EXPORT BOOLEAN csharp_freerdp_handle_pen_rotation_tiltx(freerdp* i, UINT32 f, INT32 d, INT32 x, INT32 y, UINT32 r,
                                                        INT32 tx)
{
	return PEN(i, f, d, x, y, r, tx);
}
EXPORT BOOLEAN csharp_freerdp_handle_pen_rotation_tilty(freerdp* i, UINT32 f, INT32 d, INT32 x, INT32 y, UINT32 r,
                                                        INT32 ty)
{
	return PEN(i, f, d, x, y, r, ty);
}
EXPORT BOOLEAN csharp_freerdp_handle_pen_tiltx_tilty(freerdp* i, UINT32 f, INT32 d, INT32 x, INT32 y, INT32 tx,
                                                     INT32 ty)
{
	return PEN(i, f, d, x, y, tx, ty);
}
EXPORT BOOLEAN csharp_freerdp_handle_pen_pressure_rotation_tiltx(freerdp* i, UINT32 f, INT32 d, INT32 x, INT32 y,
                                                                 double p, UINT32 r, INT32 tx)
{
	return PEN(i, f, d, x, y, p, r, tx);
}
EXPORT BOOLEAN csharp_freerdp_handle_pen_pressure_rotation_tilty(freerdp* i, UINT32 f, INT32 d, INT32 x, INT32 y,
                                                                 double p, UINT32 r, INT32 ty)
{
	return PEN(i, f, d, x, y, p, r, ty);
}
EXPORT BOOLEAN csharp_freerdp_handle_pen_pressure_tiltx_tilty(freerdp* i, UINT32 f, INT32 d, INT32 x, INT32 y,
                                                              double p, INT32 tx, INT32 ty)
{
	return PEN(i, f, d, x, y, p, tx, ty);
}
EXPORT BOOLEAN csharp_freerdp_handle_pen_rotation_tiltx_tilty(freerdp* i, UINT32 f, INT32 d, INT32 x, INT32 y,
                                                              UINT32 r, INT32 tx, INT32 ty)
{
	return PEN(i, f, d, x, y, r, tx, ty);
}
EXPORT BOOLEAN csharp_freerdp_handle_pen_pressure_rotation_tiltx_tilty(freerdp* i, UINT32 f, INT32 d, INT32 x,
                                                                       INT32 y, double p, UINT32 r, INT32 tx,
                                                                       INT32 ty)
{
	return PEN(i, f, d, x, y, p, r, tx, ty);
}

/* ---------------------------------------------------------------- channels */

EXPORT BOOLEAN csharp_freerdp_send_monitor_layout(freerdp* instance, UINT32 width, UINT32 height)
{
	csContext* cs = CS(instance);
	rdpSettings* settings = SETTINGS(instance);
	DISPLAY_CONTROL_MONITOR_LAYOUT layout = { 0 };

	if (!cs->disp || !cs->disp->SendMonitorLayout)
		return 0;

	layout.Flags = DISPLAY_CONTROL_MONITOR_PRIMARY;
	layout.Width = width & ~1u;
	layout.Height = height;
	layout.DesktopScaleFactor = freerdp_settings_get_uint32(settings, FreeRDP_DesktopScaleFactor);
	layout.DeviceScaleFactor = freerdp_settings_get_uint32(settings, FreeRDP_DeviceScaleFactor);
	layout.PhysicalWidth = layout.Width;
	layout.PhysicalHeight = layout.Height;
	return cs->disp->SendMonitorLayout(cs->disp, 1, &layout) == CHANNEL_RC_OK ? 1 : 0;
}

EXPORT BOOLEAN csharp_freerdp_add_dynamic_channel(freerdp* instance, size_t count, const char** params)
{
	return freerdp_client_add_dynamic_channel(SETTINGS(instance), count, params) ? 1 : 0;
}

EXPORT int csharp_freerdp_create_virtual_channels(freerdp* instance, const char* names)
{
	csContext* cs = CS(instance);
	free(cs->virtualChannelNames);
	cs->virtualChannelNames = names ? _strdup(names) : NULL;
	return cs->virtualChannelNames ? 1 : 0;
}

/* message is a BSTR (UTF-16); size is its length in bytes, as RDPSession gives it; the channel carries the UTF-16 text,
 * the form in which RDPSession reads what arrives */
EXPORT UINT32 csharp_freerdp_channel_write(freerdp* instance, const char* name, const WCHAR* message, int size)
{
	csContext* cs = CS(instance);
	csVirtualChannel* vc = NULL;
	BYTE* data;
	UINT rc;

	for (size_t i = 0; i < cs->vcCount; i++)
		if (strcmp(cs->vcs[i]->name, name) == 0)
			vc = cs->vcs[i];

	if (!vc)
		return CHANNEL_RC_UNKNOWN_CHANNEL_NAME;
	if (!vc->openHandle)
		return CHANNEL_RC_NOT_OPEN;

	data = malloc(size > 0 ? (size_t)size : 1);
	if (!data)
		return CHANNEL_RC_NO_MEMORY;
	memcpy(data, message, size > 0 ? (size_t)size : 0);

	rc = vc->entryPoints.pVirtualChannelWriteEx(vc->initHandle, vc->openHandle, data, (ULONG)size, data);
	if (rc != CHANNEL_RC_OK)
		free(data);
	return rc;
}

/* the native clipboard path: text offered as CF_UNICODETEXT, answered here until the managed Cliprdr (whose
 * handlers these two stand before) sends a format list of its own */
static UINT cs_cliprdr_format_data_request(CliprdrClientContext* cliprdr, const CLIPRDR_FORMAT_DATA_REQUEST* request)
{
	csContext* cs = (csContext*)cliprdr->custom;
	CLIPRDR_FORMAT_DATA_RESPONSE response = { 0 };

	if (!cs->clipboardText && cs->dataRequest)
		return cs->dataRequest(cliprdr, request);

	response.common.msgType = CB_FORMAT_DATA_RESPONSE;
	response.common.msgFlags = CB_RESPONSE_FAIL;

	if (request->requestedFormatId == CF_UNICODETEXT && cs->clipboardText)
	{
		response.common.msgFlags = CB_RESPONSE_OK;
		response.common.dataLen = (UINT32)((_wcslen(cs->clipboardText) + 1) * sizeof(WCHAR));
		response.requestedFormatData = (const BYTE*)cs->clipboardText;
	}

	return cliprdr->ClientFormatDataResponse(cliprdr, &response);
}

static UINT cs_cliprdr_format_list(CliprdrClientContext* cliprdr, const CLIPRDR_FORMAT_LIST* list)
{
	csContext* cs = (csContext*)cliprdr->custom;

	free(cs->clipboardText);
	cs->clipboardText = NULL;
	return cs->formatList(cliprdr, list);
}

EXPORT void csharp_freerdp_send_clipboard_data(freerdp* instance, const char* text, int length)
{
	csContext* cs = CS(instance);
	CLIPRDR_FORMAT format = { CF_UNICODETEXT, NULL };
	CLIPRDR_FORMAT_LIST list = { 0 };

	free(cs->clipboardText);
	cs->clipboardText = text ? ConvertUtf8NToWCharAlloc(text, (size_t)length, NULL) : NULL;

	if (!cs->cliprdr || !cs->cliprdr->ClientFormatList)
		return;

	if (cs->cliprdr->ServerFormatDataRequest != cs_cliprdr_format_data_request)
	{
		cs->cliprdr->custom = cs;
		cs->dataRequest = cs->cliprdr->ServerFormatDataRequest;
		cs->formatList = cs->cliprdr->ClientFormatList;
		cs->cliprdr->ServerFormatDataRequest = cs_cliprdr_format_data_request;
		cs->cliprdr->ClientFormatList = cs_cliprdr_format_list;
	}

	list.common.msgType = CB_FORMAT_LIST;
	list.numFormats = 1;
	list.formats = &format;
	cs->formatList(cs->cliprdr, &list);
}

EXPORT void csharp_freerdp_send_clipboard_text(freerdp* instance, const char* text)
{
	csharp_freerdp_send_clipboard_data(instance, text, text ? (int)strlen(text) : 0);
}

/* ---------------------------------------------------------------- logging and misc */

static cs_log logCallback;

static BOOL cs_log_message(const wLogMessage* msg)
{
	if (logCallback)
		logCallback((int)msg->Level, msg->PrefixString, msg->TextString);
	return TRUE;
}

EXPORT BOOLEAN csharp_configure_log_callback(int level, cs_log fn)
{
	wLog* root = WLog_GetRoot();
	wLogCallbacks callbacks = { 0 };

	logCallback = fn;
	callbacks.message = cs_log_message;
	return WLog_SetLogAppenderType(root, WLOG_APPENDER_CALLBACK) &&
	               WLog_ConfigureAppender(WLog_GetLogAppender(root), "callbacks", &callbacks) &&
	               WLog_SetLogLevel(root, (DWORD)level)
	           ? 1
	           : 0;
}

EXPORT BOOLEAN csharp_configure_log_file(int level, const char* path, const char* name)
{
	wLog* root = WLog_GetRoot();
	wLogAppender* appender;

	if (!WLog_SetLogAppenderType(root, WLOG_APPENDER_FILE))
		return 0;

	appender = WLog_GetLogAppender(root);
	return WLog_ConfigureAppender(appender, "outputfilepath", (void*)path) &&
	               WLog_ConfigureAppender(appender, "outputfilename", (void*)name) &&
	               WLog_OpenAppender(root) && WLog_SetLogLevel(root, (DWORD)level)
	           ? 1
	           : 0;
}

EXPORT void csharp_print_message(const char* tag, int level, UINT32 line, const char* file, const char* function,
                                 const char* message)
{
	wLog* log = WLog_Get(tag);

	if (WLog_IsLevelActive(log, (DWORD)level))
		WLog_PrintMessage(log, WLOG_MESSAGE_TEXT, (DWORD)level, line, file, function, "%s", message);
}

EXPORT const char* csharp_get_security_status_string(INT64 status)
{
	return GetSecurityStatusString((SECURITY_STATUS)status);
}

EXPORT BOOLEAN csharp_create_shared_buffer(const char* name, int size)
{
	const int fd = shm_open(name, O_CREAT | O_RDWR, 0600);
	BOOL rc;

	if (fd < 0)
		return 0;

	rc = ftruncate(fd, size) == 0;
	close(fd);
	return rc ? 1 : 0;
}

EXPORT void csharp_destroy_shared_buffer(const char* name)
{
	shm_unlink(name);
}
