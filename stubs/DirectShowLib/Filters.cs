// Stand-in for DirectShow's sample grabber and default video renderer, which are part of Windows
// and can't be had here.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DirectShowLib
{
    /// <summary>
    /// A filter downstream of a source: it learns the frame format when connected, is handed each
    /// frame's buffer in turn, and hears when the graph stops.
    /// </summary>
    internal interface IFrameFilter
    {
        void Connect(SourceFilter source);

        void Receive(IntPtr buffer, int length, double time);

        void Stop();
    }

    /// <summary>
    /// Calls BufferCB for each frame with a pointer to the frame's buffer, then hands the same
    /// buffer on, so what the callback paints into it reaches the renderer. Its frames are always
    /// RGB24.
    /// </summary>
    public class SampleGrabber : ISampleGrabber, IBaseFilter, IFrameFilter
    {
        private ISampleGrabberCB callback;
        private SourceFilter format;

        public int SetMediaType(AMMediaType pmt)
        {
            return HResult.S_OK;
        }

        public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback)
        {
            callback = pCallback;
            return HResult.S_OK;
        }

        /// <summary>Fills a VideoInfoHeader at formatPtr, which DsUtils.FreeAMMediaType frees.</summary>
        public int GetConnectedMediaType(AMMediaType pmt)
        {
            if (format == null)
            {
                return HResult.VFW_E_NOT_CONNECTED;
            }
            pmt.majorType = MediaType.Video;
            pmt.subType = MediaSubType.RGB24;
            pmt.formatType = FormatType.VideoInfo;
            VideoInfoHeader header = new VideoInfoHeader();
            header.BmiHeader = new BitmapInfoHeader { Width = format.Width, Height = format.Height, BitCount = 24 };
            pmt.formatSize = Marshal.SizeOf(typeof(VideoInfoHeader));
            pmt.formatPtr = Marshal.AllocCoTaskMem(pmt.formatSize);
            Marshal.StructureToPtr(header, pmt.formatPtr, false);
            return HResult.S_OK;
        }

        void IFrameFilter.Connect(SourceFilter source)
        {
            format = source;
        }

        void IFrameFilter.Receive(IntPtr buffer, int length, double time)
        {
            callback?.BufferCB(time, buffer, length);
        }

        void IFrameFilter.Stop()
        {
        }
    }

    /// <summary>
    /// The default renderer: a window, made a child of its owner, that draws each frame it
    /// receives the right way up, stretched to its size.
    /// </summary>
    internal class VideoRenderer : PictureBox, IBaseFilter, IFrameFilter
    {
        private SourceFilter format;

        public VideoRenderer()
        {
            SizeMode = PictureBoxSizeMode.StretchImage;
        }

        public void Connect(SourceFilter source)
        {
            format = source;
        }

        public void Receive(IntPtr buffer, int length, double time)
        {
            byte[] frame = new byte[length];
            Marshal.Copy(buffer, frame, 0, length);
            int[] pixels = new int[format.Width * format.Height];
            for (int y = 0; y < format.Height; y++)
            {
                for (int x = 0; x < format.Width; x++)
                {
                    int i = (format.Height - 1 - y) * format.Stride + x * 3;
                    pixels[y * format.Width + x] = unchecked((int)0xff000000) | frame[i + 2] << 16 | frame[i + 1] << 8 | frame[i];
                }
            }
            Bitmap picture = new Bitmap(format.Width, format.Height, PixelFormat.Format32bppRgb);
            BitmapData data = picture.LockBits(new Rectangle(0, 0, format.Width, format.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            picture.UnlockBits(data);
            try
            {
                BeginInvoke((Action)(() =>
                {
                    Image shown = Image;
                    Image = picture;
                    shown?.Dispose();
                }));
            }
            catch (InvalidOperationException)
            {
                // The window has no handle yet, or none any more: the frame is dropped.
                picture.Dispose();
            }
        }

        public void Stop()
        {
        }
    }
}
