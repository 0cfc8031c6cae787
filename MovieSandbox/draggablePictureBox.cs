/*
 * Lets the user drag a 12 by 12 picture box with the mouse. A press sets a flag and a release
 * clears it. An always-enabled timer moves the box on each tick, while the flag is set, by how far
 * the cursor moved on screen since the previous tick.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace MovieSandbox
{
    public class draggablePictureBox : PictureBox
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer checkDragged;

        bool bDragged = false;
        double deltaMousePositionX;
        double oldMousePositionX;
        double deltaMousePositionY;
        double oldMousePositionY;

        draggablePictureBox _ParentBone;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.checkDragged = new System.Windows.Forms.Timer(this.components);
            ((ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // checkDragged
            // 
            this.checkDragged.Enabled = true;
            this.checkDragged.Tick += new System.EventHandler(this.checkDragged_Tick);
            // 
            // draggablePictureBox
            // 
            this.Image = global::MovieSandbox.Properties.Resources.folder;
            this.Size = new System.Drawing.Size(12, 12);
            this.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.Text = "draggablePictureBox";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.draggablePictureBox_MouseDown);
            this.MouseCaptureChanged += new System.EventHandler(this.draggablePictureBox_MouseCaptureChanged);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.draggablePictureBox_MouseUp);
            ((ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }

        public draggablePictureBox ParentBone
        {
            get { return _ParentBone; }

            set { _ParentBone = value; }
        }

        public draggablePictureBox()
        {
            InitializeComponent();
        }
        private void draggablePictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            bDragged = true;
        }
        private void draggablePictureBox_MouseUp(object sender, MouseEventArgs e)
        {
            bDragged = false;
        }
        private void draggablePictureBox_MouseCaptureChanged(object sender, EventArgs e)
        {
            
        }
        private void checkDragged_Tick(object sender, EventArgs e)
        {
            // The cursor is read in screen coordinates, so the box moves by the same offset in its
            // parent and stays the same distance from the cursor.
            deltaMousePositionX = Control.MousePosition.X - oldMousePositionX;
            deltaMousePositionY = Control.MousePosition.Y - oldMousePositionY;
            if(bDragged == true)
            {
                Left += (int)deltaMousePositionX;
                Top += (int)deltaMousePositionY;
            }
            // The position is sampled on every tick, dragging or not, so a press never jumps by
            // motion made before it; cursor X going 300 then 310 moves Left by 10.
            oldMousePositionX = Control.MousePosition.X;
            oldMousePositionY = Control.MousePosition.Y;
        }
    }
}
