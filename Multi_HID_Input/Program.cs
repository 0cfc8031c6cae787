/*
 * Runs a multiHID form, given the command-line arguments, until it closes.
 */
using System;
using System.Windows.Forms;

namespace Multi_HID_Input
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new multiHID(args));
        }
    }
}
