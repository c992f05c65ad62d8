// Stand-in for UnityEngine's textures (not Unity's code): RGB pixel arrays, a blank screen to read from,
// nearest-pixel Graphics.Blit, and EncodeToJPG through StbImageWriteSharp.
using System;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24
    }

    public enum FilterMode
    {
        Point
    }

    public class Texture : Object
    {
        public int width;
        public int height;
        public FilterMode filterMode;
        internal byte[] pixels;

        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 3];
        }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Format and mipChain are ignored here; every texture keeps three bytes per pixel.
        /// </summary>
        public Texture2D(int width, int height) : base(width, height)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height)
        {
        }

        // Reads from RenderTexture.active, else from the screen, which is blank here.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            Texture from = RenderTexture.active ?? new Texture(Screen.width, Screen.height);
            for (int y = 0; y < (int) source.height; y++)
            {
                for (int x = 0; x < (int) source.width; x++)
                {
                    int sx = (int) source.x + x, sy = (int) source.y + y, dx = destX + x, dy = destY + y;
                    if (sx >= from.width || sy >= from.height || dx >= width || dy >= height) continue;
                    Array.Copy(from.pixels, (sy * from.width + sx) * 3, pixels, (dy * width + dx) * 3, 3);
                }
            }
        }

        /// <summary>
        /// This does nothing, unlike Unity, which uploads the pixels to the GPU; EncodeToJPG here
        /// reads the array itself.
        /// </summary>
        public void Apply()
        {
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            var stream = new MemoryStream();
            new ImageWriter().WriteJpg(pixels, width, height, ColorComponents.RedGreenBlue, stream, quality);
            return stream.ToArray();
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        RenderTexture(int width, int height) : base(width, height)
        {
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return new RenderTexture(width, height);
        }

        // Its pixels are left to the garbage collector.
        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public static class Graphics
    {
        // Scales the source onto dest, nearest pixel.
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.height; y++)
            {
                for (int x = 0; x < dest.width; x++)
                {
                    int sx = x * source.width / dest.width, sy = y * source.height / dest.height;
                    Array.Copy(source.pixels, (sy * source.width + sx) * 3, dest.pixels, (y * dest.width + x) * 3, 3);
                }
            }
        }
    }
}
