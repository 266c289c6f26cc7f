namespace Daldevel.Drawing
{
    public class Image
    {
        public Image(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public string ImageName { get; set; }
    }
}
