using System.Net;
using System.Net.Sockets;
using SkiaSharp;
using Xunit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using IntegrationStandIns;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Tests;

public class ImageTests
{
    // A site on 127.0.0.1 with a favicon and no other page.
    private sealed class Site : StandInServer
    {
        private readonly byte[] favicon;

        public Site(byte[] favicon)
        {
            this.favicon = favicon;
            Start();
        }

        public int Requests { get; private set; }

        protected override void Handle(HttpListenerRequest request, string body, HttpListenerResponse response)
        {
            Requests++;
            response.StatusCode = request.Url!.AbsolutePath == "/favicon.ico" ? 200 : 404;
            if (response.StatusCode == 200)
            {
                response.OutputStream.Write(favicon);
            }
        }
    }

    private static byte[] Png(int size, SKColor color)
    {
        using var bitmap = new SKBitmap(size, size);
        bitmap.Erase(color);
        using SKData data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static SKColor Pixel(Image image, int x, int y)
    {
        using SKBitmap bitmap = image.ToBitmap();
        return bitmap.GetPixel(x, y);
    }

    [Fact]
    public void EntryImagesComeFromTheirTypeTheirColourTheirBytesAndTheirSite()
    {
        using var settings = new Settings();
        ConnectionEngine engine = EventTests.Open(settings);
        var rdp = new Connection { Name = "dc1", ConnectionType = ConnectionType.RDP };
        ConnectionManager.SaveConnection(engine, rdp);

        ImageManager.LoadConnectionImages(engine);
        int index = ImageManager.GetImageIndex(rdp);
        Assert.True(index > ImageManager.SelectedGroupRootImageIndex);
        Assert.Equal(16, ImageManager.SmallImageList.Images[index].Width);
        Assert.Same(ImageManager.GetSmallImage(engine, rdp), ImageManager.GetSmallImage(engine, rdp));
        Assert.Equal(32, ImageManager.GetLargeImage(engine, rdp).Width);
        string svgName = ImageManager.GetSvgName(engine, rdp);
        Assert.False(string.IsNullOrEmpty(svgName));

        // The default image in the entry's own colour.
        rdp.ImageName = "[Red]";
        Image red = ImageManager.GetSmallImage(engine, rdp);
        Assert.Equal(SKColors.Red, Pixel(red, 7, 2));
        Assert.Equal(svgName, ImageManager.GetSvgName(engine, rdp));

        // A custom image of the library, saved from one entry and shown for another.
        var logo = new Connection { Name = "web", ConnectionType = ConnectionType.RDP, ImageName = "logo", Image = Png(64, SKColors.Orange) };
        new Services.CustomImageService().SaveImage(engine, logo);
        var other = new Connection { Name = "web2", ConnectionType = ConnectionType.RDP, ImageName = "logo" };
        Image custom = ImageManager.GetLargeImage(engine, other);
        Assert.Equal(32, custom.Width);
        Assert.Equal(SKColors.Orange, Pixel(custom, 5, 5));

        // Bytes of an image, made to fit the size asked.
        Image fitted = ImageManager.GetImageFromImageBytes(Png(64, SKColors.Blue), 16);
        Assert.Equal(16, fitted.Width);
        Assert.Equal(SKColors.Blue, Pixel(fitted, 3, 3));
        Assert.Equal(32, ImageManager.GetImage(System.Text.Encoding.UTF8.GetBytes("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"8\" height=\"8\"><rect width=\"8\" height=\"8\" fill=\"#00FF00\"/></svg>")).Width);

        // The favicon of a site, asked for once.
        using var site = new Site(Png(48, SKColors.Green));
        var fallback = new Image(16, 16);
        Image icon = ImageManager.GetFavicon($"{site.Uri}/portal/login", fallback);
        Assert.Equal(48, icon.Width);
        Assert.Equal(SKColors.Green, Pixel(icon, 10, 10));
        Assert.Same(icon, ImageManager.GetFavicon($"{site.Uri}/other", fallback));
        Assert.Equal(1, site.Requests);
        Assert.Same(fallback, ImageManager.GetFavicon($"http://127.0.0.1:{FreePort()}/", fallback, 1000));
    }
}
