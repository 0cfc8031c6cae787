// Stand-in for DirectShow's filter graph and capture graph builder, which are part of Windows and
// can't be had here. A graph streams on a thread of its own: while it runs, each source's frame
// goes, at the source's frame rate, through the filters that RenderStream joined to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace DirectShowLib
{
    public class FilterGraph : IFilterGraph2, IMediaControl, IMediaEventEx, IMediaPosition, IVideoWindow
    {
        private enum State { Stopped, Paused, Running }

        /// <summary>A source, the filters joined after it, and the buffer its frames pass in.</summary>
        private class Branch
        {
            public SourceFilter Source;
            public List<IFrameFilter> Filters;
            public IntPtr Buffer;
        }

        private readonly List<IBaseFilter> filters = new List<IBaseFilter>();
        private readonly List<Branch> branches = new List<Branch>();
        private readonly Queue<EventCode> events = new Queue<EventCode>();
        private volatile State state = State.Stopped;
        private Thread streaming;
        private double position;
        private bool complete;

        private SourceFilter Source => branches.Count > 0 ? branches[0].Source : null;

        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            if (pFilter == null)
            {
                return HResult.E_POINTER;
            }
            filters.Add(pFilter);
            return HResult.S_OK;
        }

        /// <summary>Opens an uncompressed 24-bit AVI file; anything else fails.</summary>
        public int AddSourceFilter(string lpcwstrFileName, string lpcwstrFilterName, out IBaseFilter ppFilter)
        {
            try
            {
                ppFilter = new AviSource(lpcwstrFileName);
            }
            catch (Exception e) when (e is System.IO.IOException || e is System.IO.InvalidDataException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                ppFilter = null;
                return HResult.VFW_E_INVALID_FILE_FORMAT;
            }
            return AddFilter(ppFilter, lpcwstrFilterName);
        }

        internal void Connect(SourceFilter source, List<IFrameFilter> chain)
        {
            foreach (IFrameFilter filter in chain)
            {
                filter.Connect(source);
            }
            branches.Add(new Branch { Source = source, Filters = chain });
        }

        public int Run()
        {
            return Start(State.Running);
        }

        public int Pause()
        {
            return Start(State.Paused);
        }

        private int Start(State next)
        {
            state = next;
            if (streaming == null)
            {
                // Frame buffers are committed when the graph starts, as an allocator's are. Room
                // for 4 bytes a pixel: Mono's libgdiplus reads a 24-bit bitmap over a caller's
                // buffer at 4 bytes a pixel.
                foreach (Branch branch in branches)
                {
                    branch.Buffer = Marshal.AllocHGlobal(branch.Source.FrameLength + branch.Source.Width * 4);
                }
                streaming = new Thread(Stream) { IsBackground = true };
                streaming.Start();
            }
            return HResult.S_OK;
        }

        public int StopWhenReady()
        {
            state = State.Stopped;
            if (streaming != null)
            {
                streaming.Join();
                streaming = null;
                foreach (IFrameFilter filter in branches.SelectMany(branch => branch.Filters))
                {
                    filter.Stop();
                }
                // And freed when it stops: a frame's buffer is valid only while its callback runs.
                foreach (Branch branch in branches)
                {
                    Marshal.FreeHGlobal(branch.Buffer);
                }
            }
            return HResult.S_OK;
        }

        private void Stream()
        {
            while (state != State.Stopped)
            {
                if (state == State.Running && Source != null)
                {
                    DeliverFrame();
                }
                Thread.Sleep(TimeSpan.FromSeconds(Source?.FrameTime ?? 0.04));
            }
        }

        /// <summary>Delivers the frame at the position and moves on; a file's end queues EC_COMPLETE.</summary>
        private void DeliverFrame()
        {
            double time;
            lock (events)
            {
                if (complete)
                {
                    return;
                }
                time = position;
                position += Source.FrameTime;
            }
            foreach (Branch branch in branches)
            {
                branch.Source.ReadFrame(time, branch.Buffer);
                foreach (IFrameFilter filter in branch.Filters)
                {
                    filter.Receive(branch.Buffer, branch.Source.FrameLength, time);
                }
            }
            lock (events)
            {
                if (Source.Duration > 0 && position > Source.Duration - Source.FrameTime / 2 && !complete)
                {
                    complete = true;
                    events.Enqueue(EventCode.Complete);
                }
            }
        }

        /// <summary>Events wait for GetEvent; no window message is posted here.</summary>
        public int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData)
        {
            return HResult.S_OK;
        }

        public int GetEvent(out EventCode lEventCode, out int lParam1, out int lParam2, int msTimeout)
        {
            lParam1 = 0;
            lParam2 = 0;
            lock (events)
            {
                lEventCode = events.Count > 0 ? events.Dequeue() : 0;
                return lEventCode == 0 ? HResult.E_ABORT : HResult.S_OK;
            }
        }

        public int FreeEventParams(EventCode lEvCode, int lParam1, int lParam2)
        {
            return HResult.S_OK;
        }

        public int get_Duration(out double pLength)
        {
            pLength = Source?.Duration ?? 0;
            return HResult.S_OK;
        }

        public int put_CurrentPosition(double llTime)
        {
            lock (events)
            {
                position = llTime;
                complete = false;
            }
            return HResult.S_OK;
        }

        public int get_CurrentPosition(out double pllTime)
        {
            lock (events)
            {
                pllTime = position;
            }
            return HResult.S_OK;
        }

        public int put_Owner(IntPtr Owner)
        {
            return OnRenderer(renderer => renderer.Parent = Owner == IntPtr.Zero ? null : Control.FromHandle(Owner));
        }

        public int put_WindowStyle(WindowStyle windowStyle)
        {
            // A renderer with an owner is always its child.
            return OnRenderer(renderer => { });
        }

        public int put_Visible(OABool Visible)
        {
            return OnRenderer(renderer => renderer.Visible = Visible != OABool.False);
        }

        public int SetWindowPosition(int Left, int Top, int Width, int Height)
        {
            return OnRenderer(renderer => renderer.SetBounds(Left, Top, Width, Height));
        }

        public int NotifyOwnerMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            return OnRenderer(renderer => { });
        }

        /// <summary>The window calls go to the graph's renderer, and fail without one.</summary>
        private int OnRenderer(Action<VideoRenderer> call)
        {
            VideoRenderer renderer = filters.OfType<VideoRenderer>().FirstOrDefault();
            if (renderer == null)
            {
                return HResult.E_NOINTERFACE;
            }
            call(renderer);
            return HResult.S_OK;
        }
    }

    public class CaptureGraphBuilder2 : ICaptureGraphBuilder2
    {
        private FilterGraph graph;

        public int SetFiltergraph(IFilterGraph2 pfg)
        {
            graph = (FilterGraph)pfg;
            return HResult.S_OK;
        }

        public int SetOutputFileName(Guid pType, string lpstrFile, out IBaseFilter ppbf, out IFileSinkFilter ppSink)
        {
            ppbf = null;
            ppSink = null;
            if (pType != MediaSubType.Avi)
            {
                return HResult.E_INVALIDARG;
            }
            AviMux mux = new AviMux(lpstrFile);
            ppbf = mux;
            ppSink = mux;
            return graph.AddFilter(mux, "AVI Mux");
        }

        /// <summary>
        /// Joins the source, the intermediate filter when there is one, and the sink, or a new
        /// default renderer when the sink is null. Every pin category gets its own copy of the
        /// source's frames.
        /// </summary>
        public int RenderStream(Guid? PinCategory, Guid? MediaType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer)
        {
            SourceFilter source = pSource as SourceFilter;
            if (source == null)
            {
                return HResult.E_POINTER;
            }
            if (pfRenderer == null)
            {
                pfRenderer = new VideoRenderer();
                graph.AddFilter(pfRenderer, "Video Renderer");
            }
            graph.Connect(source, new[] { pfCompressor, pfRenderer }.OfType<IFrameFilter>().ToList());
            return HResult.S_OK;
        }
    }
}
