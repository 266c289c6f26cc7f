namespace Daldevel.Protocols;

// A question for the user: the client shows the prompt and fills in Response (a string or a SecretString),
// or sets IsCancel.
public class Interactive
{
    [Flags]
    public enum Type
    {
        ECHO_OFF = 0,
        ECHO_ON = 1,
        OPTIONAL = 2
    }

    public string? Host { get; set; }
    public string? Name { get; set; }
    public string? Banner { get; set; }
    public string? Instruction { get; set; }
    public string? Prompt { get; set; }
    public string? localizedPrompt;
    public int StringId { get; set; }
    public bool IsHideResponse { get; set; }
    public bool IsOptional { get; set; }
    public bool IsAuthOnTerminal { get; set; }
    public bool IsCancel { get; set; }
    public object? Response { get; set; }

    public int ResponseLength => Response switch
    {
        string text => text.Length,
        SecretString secret => secret.Length,
        _ => 0
    };
}

public delegate void InteractiveHandler(object sender, Interactive interactive);
