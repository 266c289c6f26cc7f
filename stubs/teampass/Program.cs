/*
 * Stand-in for a TeamPass server (the real one can't be had here): serves TeamPassServer on
 * 127.0.0.1 until the process is stopped.
 * Usage: TeamPassStandIn <port> <apikey>
 */
using TeamPassStandIn;

if (args.Length != 2 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: TeamPassStandIn <port> <apikey>");
    return 2;
}

using var server = new TeamPassServer(args[1], port);
server.Start();
Console.WriteLine($"TeamPass stand-in listening on {server.Uri}");
var stop = new ManualResetEventSlim();
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
stop.Wait();
return 0;
