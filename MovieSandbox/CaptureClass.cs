using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices.ComTypes;
using DirectShowLib;
using System.Runtime.InteropServices;

namespace MovieSandbox
{
    public class CaptureClass : ISampleGrabberCB, IDisposable
    {
        /// <summary>
        /// 0x8000 is WM_APP, so this is a private message. The graph posts it to myVidWin whenever
        /// graph events are waiting.
        /// </summary>
        public const int WM_GRAPHNOTIFY = 0x8000 + 1;

        public IVideoWindow videoWindow = null;
        public IMediaControl mediaControl = null;
        private IMediaEventEx mediaEventEx = null;
        private IFilterGraph2 graphBuilder = null;
        public DsDevice device=null;
        private ICaptureGraphBuilder2 captureGraphBuilder = null;
        public enum PlayState : int { Stopped, Paused, Running, Init };
        public PlayState currentState = PlayState.Stopped;
        private DsROTEntry rot = null;
        public Guid vidRecordingCategory;
        public string vidRecordingName;

        private VideoWindow myVidWin = null;

        private int videoWidth = 0;
        private int videoHeight = 0;
        private int stride = 0;

        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(
        IntPtr Destination,
        IntPtr Source,
        [MarshalAs(UnmanagedType.U4)] UInt32 Length);

        public CaptureClass(VideoWindow VidWin)
        {
            myVidWin = VidWin;
        }

        /// <summary>
        /// SetCallback(this, 1) selects BufferCB, so this path is not used here. The sample is
        /// still released.
        /// </summary>
        int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
        {
            Marshal.ReleaseComObject(pSample);
            return 0;
        }

        int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            try
            {
                // Row length is the stride from SaveSizeInfo. Any failure is swallowed, so the
                // grabber always gets 0 back and streaming continues. The buffer is the grabber's
                // only during this call: cloning into another pixel format copies the pixels.
                using (Bitmap frame = new Bitmap(this.videoWidth, this.videoHeight, this.stride, PixelFormat.Format24bppRgb, pBuffer))
                {
                    Bitmap source = frame.Clone(new Rectangle(0, 0, this.videoWidth, this.videoHeight), PixelFormat.Format32bppRgb);
                    // The picture box is the UI thread's: the frame is shown there, and the one it
                    // replaces disposed, unless CloseInterfaces has run meanwhile.
                    myVidWin.BeginInvoke((MethodInvoker)delegate
                    {
                        if (graphBuilder == null) return;
                        Image shown = myVidWin.Image;
                        myVidWin.Image = source;
                        if (shown != null) shown.Dispose();
                    });
                }
            }
            catch
            {
            }

            return 0;
        }

        public void Dispose()
        {
            // Interfaces are closed here while a graph is held, running or stopped by
            // ChangePreviewState(false). After CloseInterfaces there is nothing left to release.
            if (graphBuilder != null)
            {
                CloseInterfaces();
            }
        }

        public void startCaptureVideoWindow(int num, string fileName, bool previewOnly, bool playBack)
        {
            CaptureVideo(num, fileName, previewOnly,playBack);
        }

        /// <summary>
        /// Captures video from the selected video capture card to a avi file (fileName)
        /// </summary>
        /// <param name="num">the integer number of the video card to capture from</param>
        /// <param name="fileName">The filename for saving the output avi</param>
        public void CaptureVideo( int num , string fileName, bool previewOnly, bool playBack)
        {
            int hr = 0;
            IBaseFilter capFilter = null;
            IBaseFilter baseGrabFlt = null;
            IBaseFilter muxFilter = null;
            ISampleGrabber sampGrabber = null;

            try
            {
                // This must come first. It creates the graph and the capture builder and ties them
                // together, and every later call uses them.
                GetInterfaces();

                // There are two modes: a live device (preview, optionally writing an AVI), or
                // playback of fileName through the sample grabber.
                if (!playBack)
                {

                    // Bind Device Filter.  We know the device b/c it was giving to us
                    capFilter = FindCaptureDevice(num);

                    // Add Capture filter to our graph.
                    hr = graphBuilder.AddFilter(capFilter, "Video Device");
                    DsError.ThrowExceptionForHR(hr);

                    // vidRecordingCategory and vidRecordingName must be set before recording.
                    // CreateFilter returns null when no device name matches, and RenderStream then
                    // connects the capture pin straight to the AVI mux.
                    if (!previewOnly)
                    {
                        // Create the file mux to the movie writer.
                        muxFilter = CreateFilter(vidRecordingCategory, vidRecordingName);

                        IBaseFilter mux;
                        IFileSinkFilter sink;
                        hr = this.captureGraphBuilder.SetOutputFileName(
                            MediaSubType.Avi,
                            fileName,
                            out mux,
                            out sink);
                        DsError.ThrowExceptionForHR(hr);

                        // Connect the Video output pin to the file and the movie writer.
                        hr = this.captureGraphBuilder.RenderStream(
                            PinCategory.Capture,
                            MediaType.Video,
                            capFilter,
                            muxFilter,
                            mux);
                        DsError.ThrowExceptionForHR(hr);
                    }
                    // Connect the visible monitor with the Preview function
                    hr = this.captureGraphBuilder.RenderStream(
                        PinCategory.Preview,
                        MediaType.Video,
                        capFilter,
                        null,
                        null);
                    // With no intermediate or sink given, the builder adds a default renderer. Its
                    // window is what videoWindow controls.
                    DsError.ThrowExceptionForHR(hr);
                }
                else {
                    //open up the file
                    hr = graphBuilder.AddSourceFilter(fileName, fileName, out capFilter);
                    // fileName is used as both the source path and the filter's name in the graph.
                    DsError.ThrowExceptionForHR(hr);

                    // Configure the sample grabber
                    sampGrabber = (ISampleGrabber)new SampleGrabber();
                    // The grabber must be given RGB24 before it is connected, so the graph inserts
                    // whatever conversion delivers 24-bit frames to BufferCB.
                    ConfigureSampleGrabber(capFilter, sampGrabber);
                    baseGrabFlt = (IBaseFilter)sampGrabber;
                    hr = graphBuilder.AddFilter(baseGrabFlt, "Grab Video");
                    DsError.ThrowExceptionForHR(hr);
                    // Connect all our stuff.
                    hr = this.captureGraphBuilder.RenderStream(
                        null,
                        null,
                        capFilter,
                        baseGrabFlt,
                        null);
                    DsError.ThrowExceptionForHR(hr);
                    // This is valid only after RenderStream, because the grabber has a connected
                    // media type only once it is connected.
                    SaveSizeInfo(sampGrabber);
                    }
                mediaControl = graphBuilder as IMediaControl;

                // Release COM objects
                if (capFilter != null) { if (Marshal.IsComObject(capFilter)) Marshal.ReleaseComObject(capFilter); capFilter = null; }
                
                // The graph holds its own references to filters added with AddFilter, so releasing
                // the local ones leaves them in the graph.
                if (muxFilter != null) { if (Marshal.IsComObject(muxFilter)) Marshal.ReleaseComObject(muxFilter); muxFilter = null; }
                

                // Release COM objects
                if (sampGrabber != null) { if (Marshal.IsComObject(sampGrabber)) Marshal.ReleaseComObject(sampGrabber); sampGrabber = null; }
               

                // Release COM objects
                if (baseGrabFlt != null) { if (Marshal.IsComObject(baseGrabFlt)) Marshal.ReleaseComObject(baseGrabFlt); baseGrabFlt = null; }
               

                // IVideoWindow calls need a video renderer in the graph, so this must follow
                // rendering.
                SetupVideoWindow(playBack);

                // Registers the graph in the Running Object Table so external graph viewers can
                // inspect it. CloseInterfaces removes it.
                rot = new DsROTEntry(graphBuilder);

                // When previewOnly is false (recording, and playback unless previewOnly is passed
                // true) the graph is only paused, and play() starts it. Preview runs at once.
                if (!previewOnly)
                {
                    hr = mediaControl.Pause();
                    DsError.ThrowExceptionForHR(hr);
                }
                else {
                    hr = mediaControl.Run();
                    DsError.ThrowExceptionForHR(hr);
                }

                // Set to Running even when the graph was only paused.
                currentState = PlayState.Running;

            }
            catch
            {
                // Any failure ends here with a message and no rethrow. Fields created so far stay
                // set for CloseInterfaces, which checks each for null.
                MessageBox.Show("An unrecoverable error has occurred.");
            }
        }

        /// <summary>
        /// Configs the Sample Grabber
        /// </summary>
        /// <param name="capFilter">the source filter (usually a capture card)</param>
        /// <param name="sampGrabber">the sample grabber to be configured</param>
        private void ConfigureSampleGrabber(IBaseFilter capFilter, ISampleGrabber sampGrabber)
        {
            int hr;
            // Only major type, subtype and format type are fixed, so any RGB24 frame size is
            // accepted. The real size is read later by SaveSizeInfo.
            AMMediaType media = new AMMediaType();

            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB24;
            media.formatType = FormatType.VideoInfo;

            hr = sampGrabber.SetMediaType(media);
            DsError.ThrowExceptionForHR(hr);

            DsUtils.FreeAMMediaType(media);
            media = null;

            // Configure the samplegrabber callback
            hr = sampGrabber.SetCallback(this, 1);
            // The second argument 1 selects BufferCB. 0 would select SampleCB.
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Saves current video card's width and height
        /// </summary>
        /// <param name="sampGrabber">The sample grabber object</param>
        private void SaveSizeInfo(ISampleGrabber sampGrabber)
        {
            int hr;

            // Get the media type from the SampleGrabber
            AMMediaType media = new AMMediaType();
            hr = sampGrabber.GetConnectedMediaType(media);
            DsError.ThrowExceptionForHR(hr);

            // Only a VIDEOINFOHEADER format is read. Any other format throws, and CaptureVideo
            // catches it.
            if ((media.formatType != FormatType.VideoInfo) || (media.formatPtr == IntPtr.Zero))
            {
                throw new NotSupportedException("Unknown Grabber Media Format");
            }

            // Grab the size info
            VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
            this.videoWidth = videoInfoHeader.BmiHeader.Width;
            this.videoHeight = videoInfoHeader.BmiHeader.Height;
            // Bytes per row from width and bit depth, padded to whole 4-byte words as DIB rows
            // are. Example: width 640 at 24 bits gives 640 × 3 = 1920, width 18 gives 56.
            this.stride = (this.videoWidth * (videoInfoHeader.BmiHeader.BitCount / 8) + 3) / 4 * 4;

            // GetConnectedMediaType allocates the format block, so it is freed here once width,
            // height and stride are copied.
            DsUtils.FreeAMMediaType(media);
            media = null;
        }

        /// <summary>
        /// Returns the first device in the category whose name equals friendlyname exactly
        /// (culture-aware, case-sensitive), or null if none does.
        /// </summary>
        private IBaseFilter CreateFilter( Guid category, string friendlyname)
        {
            object filter = null;
            Guid gbf = typeof(IBaseFilter).GUID;

            foreach (DsDevice device in DsDevice.GetDevicesOfCat(category))
            {
                if (device.Name.CompareTo(friendlyname) == 0)
                {
                    device.Mon.BindToObject(null, null, ref gbf, out filter);
                    break;
                }
            }

            return (IBaseFilter)filter;
        }

        /// <summary>
        /// This function finds the capture device to use to capture the video
        /// </summary>
        /// <param name="num">The integer number coresponding to the capture device that will be used</param>
        public IBaseFilter FindCaptureDevice( int num )
        {
            // Create the system device enumerator
            DsDevice[] devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);

            // num indexes the current enumeration of video input devices. An out-of-range value
            // throws. The chosen device is kept in the public field.
            device = devices[num];
            object capObj;

            // Bind Moniker to a filter object
            Guid gbf = typeof(IBaseFilter).GUID;
            device.Mon.BindToObject(null, null, ref gbf, out capObj);

            return (IBaseFilter)capObj;
        }

        /// <summary>
        /// Gets the basic interfaces for the file sink filter, capture graph builder, media control, video window and media event
        /// </summary>
        public void GetInterfaces()
        {
            // Control, window and event interfaces are all casts of the one graph object, not
            // separate objects.
            int hr = 0;

            // Make a new filter graph
            this.graphBuilder = (IFilterGraph2)new FilterGraph();

            // Make a new capture graph builder
            this.captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();

            // Get the Media Control object
            mediaControl = (IMediaControl)graphBuilder;
            // Set Window Handle , must be done early
            videoWindow = (IVideoWindow)this.graphBuilder;

            // Set up event notification
            mediaEventEx = (IMediaEventEx)graphBuilder;
            // Graph events are posted as WM_GRAPHNOTIFY to myVidWin's handle. Reading Handle
            // creates the window handle if it does not exist yet.
            hr = mediaEventEx.SetNotifyWindow(this.myVidWin.Handle, WM_GRAPHNOTIFY, IntPtr.Zero);
            DsError.ThrowExceptionForHR(hr);

            // The builder must know the graph before any RenderStream call.
            hr = this.captureGraphBuilder.SetFiltergraph(this.graphBuilder);
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Used to shutting down recording, release all the active com object to make sure the file
        /// capture object can be released. 
        /// </summary>
        public void CloseInterfaces()
        {
            // Order matters: stop the graph, stop notifications, then hide and detach the renderer
            // window before releasing, so it does not stay a child of myVidWin.
            int hr;

            // Stop the Media Control interface
            if (mediaControl != null)
            {
                hr = this.mediaControl.StopWhenReady();
            }
            currentState = PlayState.Stopped;

            // Stop receiving events
            if (mediaEventEx != null)
                hr = this.mediaEventEx.SetNotifyWindow(IntPtr.Zero, WM_GRAPHNOTIFY, IntPtr.Zero);

            // Relinquish ownership (IMPORTANT!) after hiding video window
            if (videoWindow != null)
            {
                hr = this.videoWindow.put_Visible(OABool.False);
                hr = this.videoWindow.put_Owner(IntPtr.Zero);
            }

            // Remove filter graph from the running object table
            if (rot != null)
            {
                rot.Dispose();
                rot = null;
            }

            // Release COM objects

            if (mediaControl != null)
            {
                if (Marshal.IsComObject(mediaControl)) Marshal.ReleaseComObject(mediaControl); mediaControl = null;
            }

            if (mediaEventEx != null)
            {
                if (Marshal.IsComObject(mediaEventEx)) Marshal.ReleaseComObject(mediaEventEx); mediaEventEx = null;
            }


            if (videoWindow != null)
            {
                if (Marshal.IsComObject(videoWindow)) Marshal.ReleaseComObject(videoWindow); videoWindow = null;
            }

            if (graphBuilder != null)
            {
                if (Marshal.IsComObject(graphBuilder)) Marshal.ReleaseComObject(graphBuilder); graphBuilder = null;
            }

            if (captureGraphBuilder != null)
            {
                if (Marshal.IsComObject(captureGraphBuilder)) Marshal.ReleaseComObject(captureGraphBuilder); captureGraphBuilder = null;
            }
            // Drops the last frame bitmap that BufferCB put into the picture box.
            this.myVidWin.Image = null;

            // Collects unreachable COM wrappers now rather than at some later collection.
            GC.Collect();
        }

        /// <summary>
        /// Used to display the video on the panel
        /// </summary>
        public void SetupVideoWindow(bool playBack)
        {
            int hr = 0;
            // Owner first, then Child style, so the renderer draws inside myVidWin and clips to
            // it.
            hr = this.videoWindow.put_Owner(this.myVidWin.Handle);
            DsError.ThrowExceptionForHR(hr);

            hr = this.videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipChildren);
            DsError.ThrowExceptionForHR(hr);

            ResizeVideoWindow();
        }

        /// <summary>
        /// Resizes the video window for when the window is resized
        /// </summary>
        public void ResizeVideoWindow()
        {
            // Position video window in client rect of owner window
            if (videoWindow != null)
            {
                // Fills the whole client area of myVidWin. Call again after it is resized.
                videoWindow.SetWindowPosition(0, 0, this.myVidWin.ClientSize.Width,this.myVidWin.ClientSize.Height);
            }
        }

        public void ChangePreviewState(bool showVideo)
        {
            // If the media control interface isn't ready, don't call it
            if (this.mediaControl == null)
                return;

                if (showVideo)
                {
                    if (currentState != PlayState.Running)
                    {
                        mediaControl.Run();
                        currentState = PlayState.Running;
                    }
                }
                else
                {
                    // Stop the graph
                    mediaControl.StopWhenReady();
                    currentState = PlayState.Stopped;
                }
        }
        public void HandleGraphEvent()
        {
            int hr = 0;
            EventCode evCode;
            int evParam1, evParam2;

            if (mediaEventEx == null)
                return;

            // Drains every pending event with a zero timeout. Each event's parameters must be
            // freed, and the events themselves are not acted on.
            while (0 == mediaEventEx.GetEvent(out evCode, out evParam1, out evParam2, 0))
            {

                hr = mediaEventEx.FreeEventParams(evCode, evParam1, evParam2);
                DsError.ThrowExceptionForHR(hr);
            }
        }

        /// <summary>
        /// Needed to determine how the function is to react
        /// </summary>
        /// <param name="m">message information</param>
        protected void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_GRAPHNOTIFY:
                {
                    HandleGraphEvent();
                    break;
                }
            }

            if (this.videoWindow != null)
            {
                // Pass this message to the video window for notification of system changes
                this.videoWindow.NotifyOwnerMessage(m.HWnd, m.Msg, m.WParam, m.LParam);
            }
        }

        public void jumpToPosition(double pos)
        {
            // Positions and duration are in seconds. graphBuilder is null before CaptureVideo and
            // after CloseInterfaces, so call only in between.
            IMediaPosition posFilter = graphBuilder as IMediaPosition;
            posFilter.put_CurrentPosition(pos);
        }

        public double getTotalTime()
        {
            double dur;
            IMediaPosition posFilter = graphBuilder as IMediaPosition;
            posFilter.get_Duration(out dur);
            return dur;
        }

        public double getCurrentTime()
        {
            double pos;
            IMediaPosition posFilter = graphBuilder as IMediaPosition;
            posFilter.get_CurrentPosition(out pos);
            return pos;
        }

        public void pause()
        {
            // No null check. This is valid only between a successful CaptureVideo and
            // CloseInterfaces, and the same holds for play and stop.
            mediaControl.Pause();
        }

        public void play()
        {
            mediaControl.Run();
        }

        public void stop()
        {
            mediaControl.StopWhenReady();
        }
    }
}
