namespace Daldevel.Protocols.Core;

// A keyboard-interactive request of the server: its prompts (text, echo) and the responses gathered for them.
internal class SshInteractive
{
    public string name = string.Empty;
    public string instruction = string.Empty;
    public string banner = string.Empty;
    public readonly List<(string, bool)> prompts = new List<(string, bool)>();
    public readonly List<object> responses = new List<object>();

    public void Reset()
    {
        prompts.Clear();
        responses.Clear();
    }
}
