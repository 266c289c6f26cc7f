namespace Daldevel.Protocols.Core;

internal class TransferCommand : Transfer
{
    public string reply = string.Empty; // reply from server, empty for no reply expected
    public WorkBuffer command; // FTP command and parameter
    public WorkBuffer input; // FTP user input for an interactive command
    public bool isSensitive; // Add "\r" to end of user input if true

    public TransferCommand(string command, string input, bool isSensitive)
    {
        this.command = new WorkBuffer(100);
        this.command.AppendUtf8(command);

        if (input != null)
        {
            this.input = new WorkBuffer(100);
            this.input.AppendUtf8(input);

            if (isSensitive)
            {
                this.input.Append("\r"u8);
            }
        }

        this.isSensitive = isSensitive;
    }
}
