namespace Daldevel.RemoteDesktopManager.Managers
{
    public class ResourceName
    {
        public ResourceName(Resource resource, string name)
        {
            Resource = resource;
            Name = name;
        }

        public Resource Resource { get; }

        public string Name { get; }
    }
}
