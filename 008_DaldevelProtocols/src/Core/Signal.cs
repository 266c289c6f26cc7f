namespace Daldevel.Protocols.Core;

// The signals that a session channel can send to the remote process.
internal enum Signal
{
    SIGABRT,
    SIGALRM,
    SIGFPE,
    SIGHUP,
    SIGILL,
    SIGINT,
    SIGKILL,
    SIGPIPE,
    SIGQUIT,
    SIGSEGV,
    SIGTERM,
    SIGUSR1,
    SIGUSR2
}
