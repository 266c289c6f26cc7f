/*
 * Forwards custom image colour queries, image loads and saves to the static custom image manager,
 * and keeps no state of its own.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.Drawing;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;
    public class CustomImageService : ICustomImageService
    {
        public string ServiceName => nameof(CustomImageService);

        public string GetCustomImageColorHex(string imageName)
        {
            return CustomImageManager.GetCustomImageColorHex(imageName);
        }

        public Image LoadCustomLargeImage(string imageName)
        {
            return CustomImageManager.LoadCustomLargeImage(imageName);
        }

        public Image LoadCustomSmallImage(string imageName)
        {
            return CustomImageManager.LoadCustomSmallImage(imageName);
        }

        /// <summary>
        /// Only the connection and the cacheOnly flag reach the manager. The engine argument is not
        /// passed on, so it has no effect on the save.
        /// </summary>
        public void SaveImage(ConnectionEngine engine, Connection connection, bool cacheOnly = false)
        {
            CustomImageManager.SaveImage(connection, cacheOnly);
        }
    }
}
