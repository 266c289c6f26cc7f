namespace Daldevel.Protocols;

public enum LogType
{
    LOG_TYPE_MESSAGE,
    LOG_TYPE_VERBOSE,
    LOG_TYPE_COMMAND,
    LOG_TYPE_REPLY,
    KeyUsed
}

public delegate void LogEventHandler(object sender, LogType type, string text);
