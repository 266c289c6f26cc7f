namespace Daldevel.RemoteDesktopManager.Business
{
    public interface IConnectionTypeDescriptor
    {
        string Name { get; }

        bool IsDeprecated { get; }

        string TypeName(Connection connection);
    }

    /// <summary>
    /// What all entry types share: a name and whether the type is still offered.
    /// </summary>
    public abstract class BaseConnectionTypeDescriptor : IConnectionTypeDescriptor
    {
        protected BaseConnectionTypeDescriptor(string name)
        {
            Name = name;
        }

        public string Name { get; protected set; }

        public string ConnectionSubType { get; protected set; }

        public bool IsDeprecated { get; protected set; }

        public virtual string TypeName(Connection connection)
        {
            return Name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
