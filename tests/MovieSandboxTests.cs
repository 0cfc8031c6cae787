using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MovieSandbox;
using Xunit;

public class MovieSandboxTests
{
    private static readonly Color Orange = Color.FromArgb(200, 100, 50);
    private static readonly Color Navy = Color.FromArgb(10, 20, 30);

    /// <summary>One video input device a colour, each a single-colour image 18 by 8: rows of 54 bytes, padded.</summary>
    private static void Devices(params Color[] colours)
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        for (int i = 0; i < colours.Length; i++)
        {
            using (Bitmap image = new Bitmap(18, 8))
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(colours[i]);
                image.Save(Path.Combine(folder, "device" + i + ".png"), ImageFormat.Png);
            }
        }
        Environment.SetEnvironmentVariable("DSHOW_VIDEO_DEVICES", folder);
    }

    /// <summary>A form holding a VideoWindow, started as a host does: an image load, then capLink.</summary>
    private static Form Host(out VideoWindow window)
    {
        Form form = new Form();
        window = new VideoWindow { Size = new Size(64, 32) };
        form.Controls.Add(window);
        form.Show();
        string poster = Path.GetTempFileName() + ".png";
        new Bitmap(4, 4).Save(poster, ImageFormat.Png);
        window.LoadAsync(poster);
        VideoWindow loading = window;
        Ui.Pump(() => loading.capLink != null);
        Assert.NotNull(window.capLink);
        return form;
    }

    [Fact]
    public void PreviewShowsTheDeviceInTheVideoWindow()
    {
        Devices(Orange, Navy);
        using (Form form = Host(out VideoWindow window))
        {
            window.capLink.CaptureVideo(1, null, true, false);
            PictureBox renderer = (PictureBox)window.Controls[0];
            Ui.Pump(() => renderer.Image != null);
            Assert.Equal(Navy.ToArgb(), ((Bitmap)renderer.Image).GetPixel(17, 7).ToArgb());
            Assert.Equal(window.ClientSize, renderer.Size);

            window.CloseInterfaces();
            Assert.Empty(window.Controls);
        }
    }

    [Fact]
    public void RecordingPlaysBackFrameForFrame()
    {
        Devices(Orange, Navy);
        string movie = Path.GetTempFileName() + ".avi";
        using (Form form = Host(out VideoWindow window))
        {
            window.capLink.CaptureVideo(0, movie, false, false);
            window.capLink.play();
            Ui.Pump(() => false, 0.5);
            window.capLink.stop();
            window.CloseInterfaces();
        }
        int frames = BitConverter.ToInt32(File.ReadAllBytes(movie), 48);
        Assert.InRange(frames, 5, 13);

        using (Form form = Host(out VideoWindow window))
        {
            window.capLink.CaptureVideo(0, movie, false, true);
            double total = window.capLink.getTotalTime();
            Assert.Equal(frames * 0.04, total, 6);
            window.Image = null;
            window.capLink.play();
            Ui.Pump(() => window.Image != null);
            Bitmap frame = (Bitmap)window.Image;
            Assert.Equal(new Size(18, 8), frame.Size);
            Assert.Equal(Orange.ToArgb(), frame.GetPixel(0, 0).ToArgb());

            Ui.Pump(() => window.capLink.getCurrentTime() >= total);
            Assert.Equal(total, window.capLink.getCurrentTime(), 6);
            window.capLink.pause();
            window.capLink.jumpToPosition(0.04);
            Assert.Equal(0.04, window.capLink.getCurrentTime(), 6);
            window.Image = null;
            window.capLink.play();
            Ui.Pump(() => window.Image != null);
            frame = (Bitmap)window.Image;
            window.CloseInterfaces();
            // The frame shown outlives the graph's buffers, which it stops.
            Assert.Equal(Orange.ToArgb(), frame.GetPixel(0, 0).ToArgb());
        }
    }

    /// <summary>
    /// Marks device n's frames, then tells whether CopyToTarget painted the first pixel myColor;
    /// the preview shows previewColor there exactly when it did.
    /// </summary>
    private static bool Marked(int n, int threshhold, int fluidSelect)
    {
        using (Form form = Host(out VideoWindow window))
        {
            window.SetSimple();
            SimpleCaptureClass simple = window.simpleCapLink;
            simple.threshhold = threshhold;
            simple.fluidSelect = fluidSelect;
            simple.startCaptureVideoWindow(n);
            PictureBox renderer = (PictureBox)window.Controls[0];
            Ui.Pump(() => renderer.Image != null);
            // The renderer shows the bottom-up frame the right way up: its first pixel is bottom left.
            bool previewed = ((Bitmap)renderer.Image).GetPixel(0, 7).ToArgb() == simple.previewColor.ToArgb();
            window.CloseInterfaces();
            // The marks of the last frame outlive the graph's buffers, which it stops.
            Bitmap target = new Bitmap(18, 8);
            simple.CopyToTarget(target);
            bool marked = target.GetPixel(0, 0) == simple.myColor;
            Assert.Equal(marked, previewed);
            return marked;
        }
    }

    [Fact]
    public void ThresholdMarksDarkerOrBrighterPixels()
    {
        // R+G+B: 60 for navy, 350 for orange.
        Devices(Navy, Orange);
        Assert.True(Marked(0, 100, 0));
        Assert.False(Marked(1, 100, 0));
        Assert.True(Marked(1, 300, 1));
        Assert.False(Marked(0, 300, 1));
        Assert.False(Marked(0, 0, 1));
    }

    [Fact]
    public void VideoWindowClosesAndDisposesBothCaptures()
    {
        Devices(Navy);
        using (Form form = Host(out VideoWindow window))
        {
            for (int round = 0; round < 2; round++)
            {
                window.capLink.CaptureVideo(0, null, true, false);
                window.SetSimple();
                window.simpleCapLink.startCaptureVideoWindow(0);
                Assert.Equal(CaptureClass.PlayState.Running, window.capLink.currentState);
                Assert.Equal(SimpleCaptureClass.PlayState.Running, window.simpleCapLink.currentState);
                if (round == 0)
                {
                    window.CloseInterfaces();
                    Assert.Empty(window.Controls);
                }
                else
                {
                    // A stopped preview is released too.
                    window.capLink.ChangePreviewState(false);
                    window.Dispose();
                }
                Assert.Equal(CaptureClass.PlayState.Stopped, window.capLink.currentState);
                Assert.Equal(SimpleCaptureClass.PlayState.Stopped, window.simpleCapLink.currentState);
                Assert.Null(window.capLink.mediaControl);
                Assert.Null(window.simpleCapLink.mediaControl);
            }
        }
    }

    [Fact]
    public void KeyFrameButtonIsASmallRadioButtonHoldingItsPosition()
    {
        using (Form form = new Form())
        {
            KeyFrameButton first = new KeyFrameButton { framePosition = 1 };
            KeyFrameButton second = new KeyFrameButton { framePosition = 2, Left = 20 };
            form.Controls.Add(first);
            form.Controls.Add(second);
            form.Show();
            Assert.Equal(new Size(15, 15), first.Size);
            first.PerformClick();
            second.PerformClick();
            Assert.False(first.Checked);
            Assert.Equal(2, form.Controls.OfType<KeyFrameButton>().Single(button => button.Checked).framePosition);
        }
    }

    private class Marker : draggablePictureBox
    {
        public void Press(bool down)
        {
            MouseEventArgs left = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
            if (down)
            {
                OnMouseDown(left);
            }
            else
            {
                OnMouseUp(left);
            }
        }
    }

    [Fact]
    public void MarkerFollowsTheMouseWhileItsButtonIsHeld()
    {
        using (Form form = new Form())
        {
            Marker marker = new Marker { Location = new Point(20, 20) };
            form.Controls.Add(marker);
            form.Show();
            Assert.Equal(new Size(12, 12), marker.Size);
            Assert.NotNull(marker.Image);

            Cursor.Position = new Point(100, 100);
            Ui.Pump(() => false, 0.3);
            marker.Press(true);
            Cursor.Position = new Point(110, 105);
            Ui.Pump(() => marker.Location != new Point(20, 20));
            Assert.Equal(new Point(30, 25), marker.Location);
            marker.Press(false);
            Cursor.Position = new Point(150, 150);
            Ui.Pump(() => false, 0.3);
            Assert.Equal(new Point(30, 25), marker.Location);
        }
    }
}
