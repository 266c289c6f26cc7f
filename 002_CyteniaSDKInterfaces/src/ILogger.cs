namespace Cytenia.SDK.Interfaces;


/// <summary>
/// Custom interface for saving logs
/// </summary>
public interface ILogger
{
    /// <summary>
    /// This method is called internally by SDK when an log message is supposed to be stored.
    /// </summary>
    void SaveLog(string message, LogType type);
}
