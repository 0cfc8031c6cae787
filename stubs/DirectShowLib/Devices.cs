// Stand-in for DirectShow's video input devices, which can't be had here: each image file in the
// folder named by the environment variable DSHOW_VIDEO_DEVICES is a device, sorted by name, whose
// source filter delivers that image as 24-bit frames at 25 frames a second.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public class DsDevice
    {
        private static readonly string[] ImageExtensions = { ".bmp", ".gif", ".jpeg", ".jpg", ".png", ".tif", ".tiff" };

        private DsDevice(string file)
        {
            Name = Path.GetFileNameWithoutExtension(file);
            Mon = new DsMoniker(file);
        }

        public string Name { get; }

        public DsMoniker Mon { get; }

        /// <summary>Only the video input category holds devices here.</summary>
        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            string folder = Environment.GetEnvironmentVariable("DSHOW_VIDEO_DEVICES");
            if (category != FilterCategory.VideoInputDevice || folder == null || !Directory.Exists(folder))
            {
                return new DsDevice[0];
            }
            return Directory.GetFiles(folder)
                .Where(file => ImageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                .OrderBy(file => Path.GetFileName(file), StringComparer.Ordinal)
                .Select(file => new DsDevice(file))
                .ToArray();
        }
    }

    /// <summary>Names a device; binding it gives the device's source filter.</summary>
    public class DsMoniker
    {
        private readonly string file;

        internal DsMoniker(string file)
        {
            this.file = file;
        }

        public void BindToObject(object pbc, object pmkToLeft, ref Guid riidResult, out object ppvResult)
        {
            ppvResult = new ImageSource(file);
        }
    }

    /// <summary>A filter that delivers frames: its format, and the frame at a stream time.</summary>
    internal abstract class SourceFilter : IBaseFilter
    {
        public int Width;
        public int Height;

        /// <summary>Seconds a frame.</summary>
        public double FrameTime = 0.04;

        /// <summary>Seconds in all; 0 for a live device.</summary>
        public double Duration;

        /// <summary>Bytes a row: 24-bit rows are padded to whole 4-byte words, as in a DIB.</summary>
        public int Stride => (Width * 3 + 3) / 4 * 4;

        public int FrameLength => Stride * Height;

        /// <summary>Writes the frame shown at the time into the buffer, as bottom-up 24-bit rows.</summary>
        public abstract void ReadFrame(double time, IntPtr buffer);
    }

    internal class ImageSource : SourceFilter
    {
        private readonly byte[] frame;

        public ImageSource(string file)
        {
            using (Bitmap image = new Bitmap(file))
            {
                Width = image.Width;
                Height = image.Height;
                frame = new byte[FrameLength];
                for (int y = 0; y < Height; y++)
                {
                    for (int x = 0; x < Width; x++)
                    {
                        Color pixel = image.GetPixel(x, y);
                        int i = (Height - 1 - y) * Stride + x * 3;
                        frame[i] = pixel.B;
                        frame[i + 1] = pixel.G;
                        frame[i + 2] = pixel.R;
                    }
                }
            }
        }

        public override void ReadFrame(double time, IntPtr buffer)
        {
            Marshal.Copy(frame, 0, buffer, frame.Length);
        }
    }
}
