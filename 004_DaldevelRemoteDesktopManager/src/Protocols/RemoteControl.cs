// The remote-control protocols of Daldevel.Protocols that the program's images name; none of their types is used.
namespace Daldevel.Protocols.RemoteControl
{
}
