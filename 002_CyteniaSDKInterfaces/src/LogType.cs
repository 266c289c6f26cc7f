namespace Cytenia.SDK.Interfaces;


/// <summary>
/// Kind of a log message that the SDK hands to <see cref="ILogger.SaveLog"/>; the SDK defines the values it passes.
/// </summary>
public enum LogType
{
}
