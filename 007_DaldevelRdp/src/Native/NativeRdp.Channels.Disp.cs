/*
 * Holds the name of the display control virtual channel.
 */
namespace Daldevel.Rdp.Native;

public sealed class Disp
{
	public const string DISP_DVC_CHANNEL_NAME = "Microsoft::Windows::RDS::DisplayControl";
}
