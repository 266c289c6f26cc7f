namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class VPNConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public VPNConnectionTypeDescriptor()
            : base(ConnectionType.VPN, "VPN")
        {
            SupportExternal = true;
            SupportCredentials = true;
        }
    }

    public class VPNConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    /// <summary>
    /// One VPN application (the type of a VPN entry).
    /// </summary>
    public class VPNTypeDescriptor : BaseConnectionTypeDescriptor
    {
        public VPNTypeDescriptor(VPNApplication application, string name, bool existing = false)
            : base(name)
        {
            Application = application;
            Existing = existing;
        }

        public VPNApplication Application { get; }

        public string ApplicationSubType => ConnectionSubType;

        public override ImagePaletteType PaletteType => ImagePaletteType.VPN;

        /// <summary>
        /// Reuses a VPN that the system already has rather than starting one.
        /// </summary>
        public bool Existing { get; }
    }
}
