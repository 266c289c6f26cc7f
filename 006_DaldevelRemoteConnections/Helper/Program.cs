// The helper process that RDPProcess starts: runs one RDP session and serves it to the application over
// Daldevel.Rpc on a named pipe; frames go through shared memory named after the id.
// Usage: Daldevel.RemoteConnections.Helper --pipe <name> --id <id>
using System;
using Daldevel.RemoteConnections;
using Daldevel.RemoteConnections.IPC;
using Daldevel.Rpc.Rpc;
using Foundation;

string pipe = null, id = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--pipe": pipe = args[i + 1]; break;
        case "--id": id = args[i + 1]; break;
    }
}

if (pipe == null || id == null)
{
    Console.Error.WriteLine("usage: Daldevel.RemoteConnections.Helper --pipe <name> --id <id>");
    return 2;
}

var client = new Client(new PipeClientSettings(pipe));
client.OnError += (_, message) => Console.Error.WriteLine(message);
client.OnDisconnection += _ => NSRunLoop.Main.Stop();

var rdm = client.InstanciateProxy<IRDMProxy>();
using var host = new RDPSessionHost(id, rdm);
client.RegisterCallee(host);
rdm.OnClientConnected();

NSRunLoop.Main.Run();
return 0;
