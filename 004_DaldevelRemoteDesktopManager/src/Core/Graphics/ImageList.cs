using System;
using System.Collections.Generic;
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Core.Graphics
{
    /// <summary>
    /// A list of images by index, each with an optional key and an effect applied when the image is first drawn.
    /// </summary>
    public class ImageList
    {
        public ImageCollection Images { get; } = new ImageCollection();
    }

    public class ImageCollection
    {
        private readonly List<(Image Image, Func<Image, Image> Effect)> images = new List<(Image, Func<Image, Image>)>();
        private Image[] drawn = Array.Empty<Image>();

        public int Count => images.Count;

        public Image this[int index]
        {
            get
            {
                lock (images)
                {
                    if (drawn.Length != images.Count)
                    {
                        Array.Resize(ref drawn, images.Count);
                    }
                    return drawn[index] ??= images[index].Effect is null ? images[index].Image : images[index].Effect(images[index].Image);
                }
            }
        }

        public Image this[string key]
        {
            get
            {
                int index = IndexOfKey(key);
                return index < 0 ? null : this[index];
            }
        }

        public int IndexOf(Image image)
        {
            lock (images)
            {
                int index = images.FindIndex(x => x.Image == image);
                return index >= 0 ? index : Array.IndexOf(drawn, image);
            }
        }

        public void Add(Image image, Func<Image, Image> effect = null)
        {
            lock (images)
            {
                images.Add((image, effect));
            }
        }

        public void AddRange(Image[] newImages, Func<Image, Image>[] effects)
        {
            for (int i = 0; i < newImages.Length; i++)
            {
                Add(newImages[i], effects is null || i >= effects.Length ? null : effects[i]);
            }
        }

        public void Clear()
        {
            lock (images)
            {
                images.Clear();
                drawn = Array.Empty<Image>();
            }
        }

        public bool ContainsKey(string key) => IndexOfKey(key) >= 0;

        public int IndexOfKey(string key)
        {
            lock (images)
            {
                return images.FindIndex(x => string.Equals(x.Image?.ImageName, key, StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
