// Stand-in for DirectShowLib, the managed interface to DirectShow, which is part of Windows and
// can't be had here. It holds only the types and members the MovieSandbox capture classes call,
// in the forms they call them. The interfaces are plain .NET interfaces: nothing here is COM.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public interface IBaseFilter
    {
    }

    public interface IFileSinkFilter
    {
    }

    public interface IMediaSample
    {
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double SampleTime, IMediaSample pSample);

        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    public interface ISampleGrabber
    {
        int SetMediaType(AMMediaType pmt);

        int GetConnectedMediaType(AMMediaType pmt);

        /// <summary>
        /// The grabber here ignores WhichMethodToCallback and calls only BufferCB, never SampleCB;
        /// in DirectShow, 0 selects SampleCB and 1 selects BufferCB.
        /// </summary>
        int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    public interface IFilterGraph2
    {
        int AddFilter(IBaseFilter pFilter, string pName);

        int AddSourceFilter(string lpcwstrFileName, string lpcwstrFilterName, out IBaseFilter ppFilter);
    }

    public interface ICaptureGraphBuilder2
    {
        int SetFiltergraph(IFilterGraph2 pfg);

        int SetOutputFileName(Guid pType, string lpstrFile, out IBaseFilter ppbf, out IFileSinkFilter ppSink);

        int RenderStream(Guid? PinCategory, Guid? MediaType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer);
    }

    public interface IMediaControl
    {
        int Run();

        int Pause();

        int StopWhenReady();
    }

    public interface IMediaEventEx
    {
        int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData);

        /// <summary>
        /// The graph here ignores msTimeout and returns E_ABORT at once when no event is queued,
        /// where DirectShow first waits up to msTimeout for one.
        /// </summary>
        int GetEvent(out EventCode lEventCode, out int lParam1, out int lParam2, int msTimeout);

        int FreeEventParams(EventCode lEvCode, int lParam1, int lParam2);
    }

    public interface IMediaPosition
    {
        int get_Duration(out double pLength);

        int put_CurrentPosition(double llTime);

        int get_CurrentPosition(out double pllTime);
    }

    public interface IVideoWindow
    {
        int put_Owner(IntPtr Owner);

        int put_WindowStyle(WindowStyle windowStyle);

        int put_Visible(OABool Visible);

        int SetWindowPosition(int Left, int Top, int Width, int Height);

        int NotifyOwnerMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);
    }

    public enum OABool
    {
        False = 0,
        True = -1
    }

    [Flags]
    public enum WindowStyle
    {
        Child = 0x40000000,
        ClipChildren = 0x02000000
    }

    public enum EventCode
    {
        Complete = 0x01
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid Avi = new Guid("e436eb88-524f-11ce-9f53-0020af0ba770");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
        public static readonly Guid Preview = new Guid("fb6c4282-0353-11d1-905f-0000c0cc16ba");
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860bb310-5d01-11d0-bd3b-00a0c911ce86");
    }

    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public int formatSize;
        public IntPtr formatPtr;
    }

    /// <summary>
    /// Holds only three of BITMAPINFOHEADER's fields, so its marshaled layout differs from the
    /// Windows structure, which begins with its own size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Width;
        public int Height;
        public short BitCount;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public BitmapInfoHeader BmiHeader;
    }

    public static class DsError
    {
        /// <summary>
        /// The message here gives only the HRESULT in hex, where DirectShowLib uses DirectShow's
        /// error text when it has one.
        /// </summary>
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                throw new COMException("DirectShow failed with HRESULT 0x" + hr.ToString("X8"), hr);
            }
        }
    }

    public static class DsUtils
    {
        /// <summary>Frees the format block that GetConnectedMediaType allocated.</summary>
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
            }
            mediaType.formatPtr = IntPtr.Zero;
            mediaType.formatSize = 0;
        }
    }

    /// <summary>
    /// The Running Object Table is Windows-only: the entry only holds the graph until it is
    /// disposed.
    /// </summary>
    public class DsROTEntry : IDisposable
    {
        private object graph;

        public DsROTEntry(IFilterGraph2 graph)
        {
            this.graph = graph;
        }

        public void Dispose()
        {
            graph = null;
        }
    }

    internal static class HResult
    {
        public const int S_OK = 0;
        public const int E_POINTER = unchecked((int)0x80004003);
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        public const int E_ABORT = unchecked((int)0x80004004);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
        public const int VFW_E_INVALID_FILE_FORMAT = unchecked((int)0x8004022f);
    }
}
