namespace Daldevel.Protocols.Core;

// What a session engine sees of the terminal it feeds: the size to open the session with, the data the server
// sends (ParseData returns the bytes used; the rest comes again with the next data), and the server the keys and
// sizes go to (SetServer(null, null) when the session ends). IsParser is false for a link that reads no data.
internal interface ITerminalLink
{
    CellCount InitialSize { get; }

    bool IsParser { get; }

    void Init();

    int ParseData(ReadOnlySpan<byte> data);

    void SetServer(Stream? server, Action<int, int>? resize);
}
