// The MovieSandbox library's one short example: a host form for a VideoWindow.
//   Example.exe play FILE                  plays a movie file
//   Example.exe preview N                  shows video input device N live
//   Example.exe record N FILE              records device N to FILE until the window closes
//   Example.exe mark N THRESHOLD [0|1]     marks device N's pixels darker (0) or brighter (1)
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MovieSandbox;

namespace MovieSandboxExample
{
    public class ExampleForm : Form
    {
        private readonly VideoWindow videoWindow = new VideoWindow { Location = new Point(8, 8), Size = new Size(320, 240) };
        private readonly PictureBox marks = new PictureBox { Location = new Point(336, 8), Size = new Size(320, 240) };
        private readonly Label timeLabel = new Label { Location = new Point(88, 256), AutoSize = true };
        /// <summary>
        /// Ticks every 200 ms, five times a second, but only once Start runs; which handler it
        /// calls depends on the mode, and in preview or record mode it has none.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 200 };
        private readonly string[] args;

        public ExampleForm(string[] args)
        {
            this.args = args;
            Text = "MovieSandbox example";
            ClientSize = new Size(664, 280);
            Controls.Add(new draggablePictureBox { Location = new Point(160, 120) });
            Controls.Add(videoWindow);
            // Three keyframe buttons, for positions 0, 1 and 2, sit 24 pixels apart at x = 8, 32
            // and 56; each click reads framePosition from the clicked sender and jumps capLink
            // there.
            for (int second = 0; second < 3; second++)
            {
                KeyFrameButton keyFrame = new KeyFrameButton { framePosition = second, Location = new Point(8 + second * 24, 256) };
                keyFrame.Click += (sender, e) => videoWindow.capLink.jumpToPosition(((KeyFrameButton)sender).framePosition);
                Controls.Add(keyFrame);
            }
            Controls.Add(timeLabel);
            Controls.Add(marks);
            // The VideoWindow makes its capLink when the load completes, before this handler runs.
            videoWindow.LoadCompleted += (sender, e) => Start();
            // The poster image is looked up in the program's own folder, not the working
            // directory, and Start waits for this load to finish.
            videoWindow.LoadAsync(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "poster.png"));
            FormClosing += (sender, e) => videoWindow.CloseInterfaces();
        }

        private void Start()
        {
            CaptureClass capLink = videoWindow.capLink;
            // With no arguments the empty string matches no case, so the timer starts with no
            // handler; a missing second or third argument throws instead.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "play":
                    capLink.CaptureVideo(0, args[1], false, true);
                    capLink.play();
                    // For 1.5 s into a 10 s file, the label reads 1.50 / 10.00 s.
                    timer.Tick += (sender, e) => timeLabel.Text = string.Format("{0:0.00} / {1:0.00} s", capLink.getCurrentTime(), capLink.getTotalTime());
                    break;
                case "preview":
                    capLink.CaptureVideo(int.Parse(args[1]), null, true, false);
                    break;
                case "record":
                    capLink.CaptureVideo(int.Parse(args[1]), args[2], false, false);
                    capLink.play();
                    break;
                case "mark":
                    videoWindow.SetSimple();
                    // The threshold and fluidSelect are set before capture starts on device
                    // args[1]; without a fourth argument, fluidSelect is 0.
                    videoWindow.simpleCapLink.threshhold = int.Parse(args[2]);
                    videoWindow.simpleCapLink.fluidSelect = args.Length > 3 ? int.Parse(args[3]) : 0;
                    videoWindow.simpleCapLink.startCaptureVideoWindow(int.Parse(args[1]));
                    timer.Tick += (sender, e) => CopyMarks();
                    break;
            }
            timer.Start();
        }

        /// <summary>Copies the marks of the latest frame onto a white picture.</summary>
        private void CopyMarks()
        {
            SimpleCaptureClass simple = videoWindow.simpleCapLink;
            // No frame has arrived yet, so this tick draws nothing.
            if (simple.source == null)
            {
                return;
            }
            Bitmap target = new Bitmap(simple.videoWidth, simple.videoHeight);
            using (Graphics graphics = Graphics.FromImage(target))
            {
                // The white fill is the background that CopyToTarget draws the marks over.
                graphics.Clear(Color.White);
            }
            simple.CopyToTarget(target);
            // The new picture is shown before the old one is disposed, so the PictureBox never
            // paints a disposed image; a fresh bitmap each tick keeps the two apart.
            Image shown = marks.Image;
            marks.Image = target;
            shown?.Dispose();
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(new ExampleForm(args));
        }
    }
}
