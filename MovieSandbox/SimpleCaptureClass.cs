using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices.ComTypes;
using DirectShowLib;
using System.Runtime.InteropServices;

namespace MovieSandbox
{
    /// <summary>
    /// Live capture with the sample grabber on the preview path. In each frame, pixels whose R+G+B
    /// sum is below or above threshhold are painted previewColor, and CopyToTarget later moves
    /// those marks to another bitmap.
    /// </summary>
    public class SimpleCaptureClass : ISampleGrabberCB, IDisposable
    {
        public const int WM_GRAPHNOTIFY = 0x8000 + 1;

        public IVideoWindow videoWindow = null;
        public IMediaControl mediaControl = null;
        private IMediaEventEx mediaEventEx = null;
        private IFilterGraph2 graphBuilder = null;
        public DsDevice device = null;
        private ICaptureGraphBuilder2 captureGraphBuilder = null;
        public enum PlayState : int { Stopped, Paused, Running, Init };
        public PlayState currentState = PlayState.Stopped;
        private DsROTEntry rot = null;
        private VideoWindow myVidWin = null;
        public int videoWidth = 0;
        public int videoHeight = 0;
        public int stride = 0;
        public int count =0;
        /// <summary>
        /// This is compared with the sum of the three channels, range 0 to 765. A value of 0 or
        /// less turns marking off.
        /// </summary>
        public int threshhold;
        public Bitmap source;
        /// <summary>
        /// 0 marks pixels darker than the threshold and 1 marks brighter ones. Any other value
        /// marks nothing.
        /// </summary>
        public int fluidSelect;

        /// <summary>
        /// myColor is the color written to the target for the marked pixels
        /// previewColor is the color in the preview marking the pixels that pass the threshold.
        /// </summary>
        public Color myColor;
        public Color previewColor;


        public SimpleCaptureClass(VideoWindow VidWin)
        {
            myVidWin = VidWin;
            myColor =Color.FromArgb ( 128,128,128);
            // CopyToTarget finds marks by exact equality with previewColor, so a frame pixel
            // already at (200,0,0) is copied too. Keep it built with FromArgb: Color == also
            // compares known-color state, so a named color such as Color.Red never equals a
            // GetPixel result.
            previewColor = Color.FromArgb(200, 0, 0);
        }

        /// <summary>
        /// A function needed for the SampleGrabber Callback, no practical use.
        /// </summary>
        /// <param name="SampleTime"></param>
        /// <param name="pSample"></param>
        /// <returns></returns>
        int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
        {
            Marshal.ReleaseComObject(pSample);
            return 0;
        }

        /// <summary>
        /// Creates a copy of the frame in Bitmap from for image processing and manipulation
        /// </summary>
        /// <param name="SampleTime"></param>
        /// <param name="pBuffer"></param>
        /// <param name="BufferLen"></param>
        /// <returns></returns>
        int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            // Runs on the graph's streaming thread. The lock holds this instance for the whole
            // frame.
            lock (this)
            {
                // source is replaced by each new frame, so CopyToTarget always sees the latest
                // one. The marks are painted into the buffer, which then goes on to the preview.
                if (source != null) source.Dispose();
                source = new Bitmap(this.videoWidth, this.videoHeight, this.stride, PixelFormat.Format24bppRgb, pBuffer);
                
                // Every frame visits width × height pixels. Example: 640 × 480 gives 307,200
                // GetPixel calls.
                for(int x=0; x < videoWidth;x++)
                {
                    for(int y =0; y< videoHeight; y++)
                    {
                        Color pixel = source.GetPixel(x,y);
                        if (fluidSelect == 0)
                        {
                            // Channels are bytes but their sum is an int, so it cannot wrap.
                            // Example: (100,50,30) sums to 180, which is marked when threshhold is
                            // 200.
                            if ((pixel.B + pixel.G + pixel.R) < threshhold && threshhold > 0)
                            {
                                source.SetPixel(x, y, previewColor);
                            }
                        }
                        if (fluidSelect == 1)
                        {
                            if ((pixel.B + pixel.G + pixel.R) > threshhold && threshhold > 0)
                            {
                                source.SetPixel(x, y, previewColor);
                            }
                        }

                    }
                }
                // The buffer is the grabber's only during this call, so source keeps a copy:
                // cloning into another pixel format copies the pixels.
                Bitmap frame = source;
                source = frame.Clone(new Rectangle(0, 0, videoWidth, videoHeight), PixelFormat.Format32bppRgb);
                frame.Dispose();
            }
            return 0;
        }

        /// <summary>
        /// Call only after at least one frame has arrived. target must be at least videoWidth by
        /// videoHeight, or SetPixel throws.
        /// </summary>
        public void CopyToTarget(Bitmap target)
        {
            // BufferCB replaces source under the same lock.
            lock (this)
            {
                for (int x = 0; x < videoWidth; x++)
                {
                    for (int y = 0; y < videoHeight; y++)
                    {
                        Color pixel = source.GetPixel(x, y);
                        // Only pixels exactly equal to previewColor count as marked.
                        if (pixel == previewColor)
                        {
                            target.SetPixel(x, y, myColor);
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            // Closes a graph held, running or not, as after a stopped preview or a failed capture.
            if (graphBuilder != null)
            {
                CloseInterfaces();
            }
        }

        public void startCaptureVideoWindow(int num)
        {
            CaptureVideo(num);
        }

        /// <summary>
        /// Captures video from the selected video capture card
        /// </summary>
        /// <param name="num">the integer number of the video card to capture from</param>
        public void CaptureVideo(int num)
        {
            int hr = 0;
            IBaseFilter capFilter = null;
            IBaseFilter baseGrabFlt = null;
            ISampleGrabber sampGrabber = null;

            try
            {
                // This must come first. It creates the graph and builder and ties them together.
                GetInterfaces();



                // Bind Device Filter.  We know the device b/c it was giving to us
                capFilter = FindCaptureDevice(num);

                // Add Capture filter to our graph.
                hr = graphBuilder.AddFilter(capFilter, "Video Device");
                DsError.ThrowExceptionForHR(hr);



                // Configure the sample grabber
                sampGrabber = (ISampleGrabber)new SampleGrabber();
                ConfigureSampleGrabber(capFilter, sampGrabber);
                baseGrabFlt = (IBaseFilter)sampGrabber;
                // The grabber must already have RGB24 set when it is added, so the preview
                // connection goes through it with 24-bit frames.
                hr = graphBuilder.AddFilter(baseGrabFlt, "Grab Video");
                DsError.ThrowExceptionForHR(hr);

                // Connect the visible monitor with the Preview function
                hr = this.captureGraphBuilder.RenderStream(
                    PinCategory.Preview,
                    MediaType.Video,
                    capFilter,
                    baseGrabFlt,
                    null);
                // The grabber sits between the preview pin and the default renderer, so every
                // previewed frame passes through BufferCB.
                DsError.ThrowExceptionForHR(hr);
               
                // The connected size is available only after RenderStream.
                SaveSizeInfo(sampGrabber);

                // A renderer now exists, so the video window can be attached.
                SetupVideoWindow();
                
                mediaControl = graphBuilder as IMediaControl;

                // Release COM objects
                if (capFilter != null) { if (Marshal.IsComObject(capFilter)) Marshal.ReleaseComObject(capFilter); capFilter = null; }

                // Release COM objects
                if (sampGrabber != null) { if (Marshal.IsComObject(sampGrabber)) Marshal.ReleaseComObject(sampGrabber); sampGrabber = null; }
                // Release COM objects
                if (baseGrabFlt != null) { if (Marshal.IsComObject(baseGrabFlt)) Marshal.ReleaseComObject(baseGrabFlt); baseGrabFlt = null; }

              

                rot = new DsROTEntry(graphBuilder);

                
                    // There is no file output here, so the graph runs at once.
                    hr = mediaControl.Run();
                    DsError.ThrowExceptionForHR(hr);
                
                currentState = PlayState.Running;

            }
            catch
            {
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
            // The second argument 1 selects BufferCB.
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
            // Rows are padded to whole 4-byte words, as DIB rows are. Example: width 640 at 24 bits
            // gives a stride of 1920 bytes, width 18 gives 56.
            this.stride = (this.videoWidth * (videoInfoHeader.BmiHeader.BitCount / 8) + 3) / 4 * 4;

            // GetConnectedMediaType allocated the format block, so it is freed here.
            DsUtils.FreeAMMediaType(media);
            media = null;
        }

       /// <summary>
        /// This function finds the capture device to use to capture the video
        /// </summary>
        /// <param name="num">The integer number coresponding to the capture device that will be used</param>
        public IBaseFilter FindCaptureDevice(int num)
        {
            // Create the system device enumerator
            DsDevice[] devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);

            // num indexes the current list of video input devices. An out-of-range value throws.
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
            // Graph events arrive as WM_GRAPHNOTIFY on myVidWin's handle.
            hr = mediaEventEx.SetNotifyWindow(this.myVidWin.Handle, WM_GRAPHNOTIFY, IntPtr.Zero);
            DsError.ThrowExceptionForHR(hr);

            hr = this.captureGraphBuilder.SetFiltergraph(this.graphBuilder);
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Used to shutting down recording, release all the active com object to make sure the file
        /// capture object can be released. 
        /// </summary>
        public void CloseInterfaces()
        {
            // Stop first, then detach the renderer window from myVidWin, then release.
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
            // Drops the last frame shown in the picture box.
            this.myVidWin.Image = null;

            GC.Collect();
        }

        /// <summary>
        /// Used to display the video on the panel
        /// </summary>
        public void SetupVideoWindow()
        {
            int hr = 0;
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
                videoWindow.SetWindowPosition(0, 0, this.myVidWin.ClientSize.Width, this.myVidWin.ClientSize.Height);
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

            // Drains all pending events without waiting, freeing each event's parameters.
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

        public void pause()
        {
            // No null check. This is valid only between a successful CaptureVideo and
            // CloseInterfaces.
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
