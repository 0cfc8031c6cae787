using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace MovieSandbox
{
    /// <summary>
    /// A picture box that hosts the renderer window and receives graph messages for whichever
    /// capture object is created for it.
    /// </summary>
    public class VideoWindow : PictureBox
    {
        private System.ComponentModel.IContainer components;
        public CaptureClass capLink;
        public SimpleCaptureClass simpleCapLink;


        public VideoWindow()
        {
            InitializeComponent();
        }
        private void InitializeComponent()
        {
            ((ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // VideoWindow
            // 
            this.LoadCompleted += new System.ComponentModel.AsyncCompletedEventHandler(this.VideoWindow_LoadCompleted);
            ((ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        public void CloseInterfaces()
        {
            if (capLink != null)
            {
                capLink.CloseInterfaces();
            }
            if (simpleCapLink != null)
            {
                simpleCapLink.CloseInterfaces();

            }
        }

        /// <summary>
        /// Both capture objects close the graphs they still hold here, running or stopped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (capLink != null)
            {
                capLink.Dispose();
            }
            if (simpleCapLink != null)
            {
                simpleCapLink.Dispose();
            }
            base.Dispose(disposing);
        }
        public void SetSimple()
        {
            // Creates the simple capture object. capLink is created separately when LoadCompleted
            // fires.
            simpleCapLink = new SimpleCaptureClass(this);
        }

        /// <summary>
        /// Primarily used to set the capture link up after the videwindow loads and has been consturcted
        /// </summary>
        /// <param name="sender">the parent of this object, not really used since we can call on this object</param>
        /// <param name="e">some type of event argument stuff from .NET</param>
        private void VideoWindow_LoadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // LoadCompleted fires only after an asynchronous image load finishes, so capLink stays
            // null until then.
            capLink = new CaptureClass(this);
        }
    }
}
