/*
 * A small 15 by 15 radio button that carries a public frame position number; its designer setup,
 * which also creates an enabled timer, runs from the constructor.
 */
using System;
using System.Windows.Forms;

namespace MovieSandbox
{
    //This class acts as a custom keyframe button
    public class KeyFrameButton : RadioButton
    {
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components;
        public int framePosition;
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            // 
            // KeyFrameButton
            // 
            this.Size = new System.Drawing.Size(15, 15);
            this.TabStop = true;
            this.ResumeLayout(false);

        }

        public void KeyFrameButton_Click(object sender, EventArgs e)
        {
        }

        public KeyFrameButton()
        {
            InitializeComponent();
        }
    }
}
