using System.Threading.Tasks;

namespace Daldevel.Rdp.Native
{
    internal interface IDvcRxChannel
    {
        delegate Task<ChannelError> ReadEventHandler(object sender, nint data, nuint size);

        event ReadEventHandler OnRead;

        void Write(nint data, int size);
    }
}
