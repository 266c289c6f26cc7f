namespace Daldevel.Protocols.Core;

// The ids of the strings and values that Upper holds for a session (two tables: a string and a value may share a
// number). The files spell them in several ways; each spelling below points at this one table.
internal static partial class CommonProperty
{
    // Strings.
    public const int USER = 1;
    public const int HOST_NAME = 2;
    public const int PASSWORD = 3;
    public const int FTP_ACCOUNT = 4;
    public const int PROXY_HOST = 5;
    public const int PROXY_USER = 6;
    public const int PROXY_PASSWORD = 7;
    public const int SSH_KEY_INLINED_DATA = 8;
    public const int SSH_KEY_FILE_PATH = 9;
    public const int SSH_KEY_FILE_PASSWORD = 10;
    public const int LOCAL_HOST = 11;
    public const int PROXY_CONNECT_COMMAND = 26;
    public const int PROXY_EXCLUDE = 70;
    public const int JUMP_0_HOST = 28;
    public const int JUMP_0_KEY_INLINED_DATA = 29;
    public const int JUMP_0_KEY_FILE_PATH = 30;
    public const int JUMP_0_KEY_FILE_PASSWORD = 31;
    public const int JUMP_0_USER = 32;
    public const int JUMP_0_HOST_PASSWORD = 33;
    public const int SERVER_COMMAND = 41;
    public const int GSSAPI_SERVER_NAME = 43;
    public const int RECORD_PATH = 48;
    public const int SERIAL_PORT_NAME = 50;
    public const int TERMINAL_SHELL = 53;
    public const int SMARTCARD_METHOD = 54;
    public const int PIN = 55;
    public const int SSH_KEY_CERT_DATA = 58;
    public const int JUMP_0_KEY_CERT_DATA = 60;
    public const int PRE_CONNECTION_BLOB = 61;
    public const int ENVIRONMENT = 62;
    public const int TERMINAL_DIRECTORY = 65;
    public const int HOST_ADDRESS = 68;
    public const int SFTP_SHELL = 71;

    // Values.
    public const int PORT = 1;
    public const int PROXY_PORT = 2;
    public const int PROXY_TYPE = 3;
    public const int PROXY_RESOLVE_HINT = 4;
    public const int FTP_USE_SSL = 5;
    public const int FTP_IMPLICIT_SSL = 6;
    public const int FTP_SECURE_CONTROL = 7;
    public const int FTP_SECURE_DATA = 8;
    public const int NO_COMMAND_REPLY_LOG = 12;
    public const int USE_AGENT = 13;
    public const int TIMEOUT = 14;
    public const int LOCAL_PORT = 15;
    public const int INTERNET_PROTOCOL = 23;
    public const int JUMP_0_PORT = 24;
    public const int PING_INTERVAL = 26;
    public const int SERIAL_FLOW_CONTROL = 29;
    public const int RECORD_FORMAT = 31;
    public const int SERIAL_PARITY = 43;
    public const int GSSAPI_AUTH = 44;
    public const int GSSAPI_DELEGATE_CREDS = 45;
    public const int SERIAL_BAUD_RATE = 51;
    public const int SERIAL_DATA_BITS = 52;
    public const int SERIAL_STOP_BITS = 53;
    public const int TRY_SMART_CARD_CERT_AUTH = 57;
    public const int COMPRESSION = 65;
    public const int PROXY_EXCLUDE_SIMPLE_HOSTNAMES = 70;
    public const int SERVER_TYPE = 71;
    public const int PING_HI_LEVEL = 72;
    public const int PRESERVE_TIME = 73;
}

internal partial class Upper
{
    public const int CONFIG_PROXY_HOST = CommonProperty.PROXY_HOST;
    public const int CONFIG_PROXY_USER = CommonProperty.PROXY_USER;
    public const int CONFIG_PROXY_PASSWORD = CommonProperty.PROXY_PASSWORD;
    public const int CONFIG_PROXY_COMMAND_LINE = CommonProperty.PROXY_CONNECT_COMMAND;
    public const int CONFIG_PROXY_JUMP_HOST = CommonProperty.JUMP_0_HOST;
    public const int CONFIG_PROXY_PORT = CommonProperty.PROXY_PORT;
    public const int CONFIG_PROXY_IP_DETERMINATION = CommonProperty.PROXY_RESOLVE_HINT;
    public const int CONFIG_PROXY_JUMP_PORT = CommonProperty.JUMP_0_PORT;
    public const int PROXY_HOST = CommonProperty.PROXY_HOST;
    public const int PROXY_EXCLUDE = CommonProperty.PROXY_EXCLUDE;
    public const int PROXY_TYPE = CommonProperty.PROXY_TYPE;
    public const int PROXY_EXCLUDE_SIMPLE_HOSTNAMES = CommonProperty.PROXY_EXCLUDE_SIMPLE_HOSTNAMES;
}

internal static partial class Keys
{
    public const int SESSION_VALUE_HOST = CommonProperty.HOST_NAME;
    public const int SESSION_VALUE_HOST_CONNECT = CommonProperty.HOST_ADDRESS;
    public const int SESSION_VALUE_SSH_PORT = CommonProperty.PORT;
    public const int SESSION_VALUE_PROXY_NETWORK_FAMILY_HINT = CommonProperty.INTERNET_PROTOCOL;
    public const int SFTP_VALUE_COMMAND = CommonProperty.SERVER_COMMAND;
    public const int SFTP_VALUE_SHELL = CommonProperty.SFTP_SHELL;
    public const int SERVER_VALUE_TYPE = CommonProperty.SERVER_TYPE;
}

internal static partial class Argument
{
    public const int HOST = CommonProperty.HOST_NAME;
    public const int PORT = CommonProperty.PORT;
    public const int PROXY_HOST = CommonProperty.HOST_ADDRESS;
    public const int NETWORK_FAMILY_HINT = CommonProperty.INTERNET_PROTOCOL;
    public const int REMOTE_CLIENT_SHELL = CommonProperty.SFTP_SHELL;
}

internal static class PropertyId
{
    public const int SERIAL_PORT_NAME = CommonProperty.SERIAL_PORT_NAME;
    public const int SERIAL_BAUD_RATE = CommonProperty.SERIAL_BAUD_RATE;
    public const int SERIAL_DATA_BITS = CommonProperty.SERIAL_DATA_BITS;
    public const int SERIAL_STOP_BITS = CommonProperty.SERIAL_STOP_BITS;
    public const int SERIAL_PARITY = CommonProperty.SERIAL_PARITY;
    public const int SERIAL_FLOW_CONTROL = CommonProperty.SERIAL_FLOW_CONTROL;
}

internal static class CoreString
{
    public const int TerminalShell = CommonProperty.TERMINAL_SHELL;
    public const int EnvVar = CommonProperty.ENVIRONMENT;
    public const int TerminalDirectory = CommonProperty.TERMINAL_DIRECTORY;
}

internal static partial class PX
{
    public const int GATEWAY_HOST = CommonProperty.HOST_NAME;
    public const int SERVER_PORT = CommonProperty.PORT;
    public const int OPENSSH_TIMEOUT = CommonProperty.TIMEOUT;
}
