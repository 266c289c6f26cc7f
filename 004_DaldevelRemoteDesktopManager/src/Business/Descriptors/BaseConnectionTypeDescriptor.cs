using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Business
{
    public interface IConnectionTypeDescriptor
    {
        string Name { get; }

        bool IsDeprecated { get; }

        string TypeName(Connection connection);

        Image GetLargeImage(string connectionSubType = null);

        Image GetSmallImage(string connectionSubType = null);

        string GetSvgName(string connectionSubType);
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

        /// <summary>
        /// The name of the type's SVG image: its name without spaces.
        /// </summary>
        public virtual string SvgName => Name.Replace(" ", string.Empty);

        /// <summary>
        /// The colours of the type's images.
        /// </summary>
        public virtual ImagePaletteType PaletteType => ImagePaletteType.Session;

        public Image DefaultLargeImage => GetLargeImage();

        public Image DefaultSmallImage => GetSmallImage();

        public virtual string GetSvgName(string connectionSubType) => SvgName;

        public virtual Image GetLargeImage(string connectionSubType = null) => ImageResources.GetSvgLargeImage(GetSvgName(connectionSubType), PaletteType);

        public virtual Image GetSmallImage(string connectionSubType = null) => ImageResources.GetSvgSmallImage(GetSvgName(connectionSubType), PaletteType);

        public override string ToString()
        {
            return Name;
        }
    }
}
