// Placeholder for step 1: the members of the terminal that Upper calls (nothing in step 1 creates a terminal).
// The terminal core is written by issue 8 [Terminal and SSH sessions], which replaces this file.
namespace Daldevel.Protocols.Core;

internal abstract class Terminal
{
    public abstract void ParseData(ReadOnlySpan<byte> data);

    public abstract Task<string?> DoPromptAsync(string prompt, bool isEcho);
}
