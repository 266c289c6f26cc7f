namespace Daldevel.Rdp.Native.EventArgs
{
}
