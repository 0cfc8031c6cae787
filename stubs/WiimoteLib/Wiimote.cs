// Stand-in for WiimoteLib, whose Wiimote needs Bluetooth and Windows' HID and can't be had here.
// From Connect() on, a background thread raises OnWiimoteChanged every 20 ms with the state read
// from the file named by the environment variable WIIMOTE_STATE (default: wiimote.txt beside this
// assembly): the accelerations X Y Z, the buttons A B One Two (0 or 1), and 1 while an extension
// is in, separated by spaces. OnWiimoteExtensionChanged is raised when that last value changes.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace WiimoteLib
{
    public delegate void WiimoteChangedEventHandler(object sender, WiimoteChangedEventArgs args);

    public delegate void WiimoteExtensionChanged(object sender, WiimoteExtensionChangedEventArgs args);

    public class WiimoteChangedEventArgs : EventArgs
    {
        public WiimoteState WiimoteState;
    }

    public class WiimoteExtensionChangedEventArgs : EventArgs
    {
        public bool Inserted;
    }

    public struct AccelState
    {
        public float X, Y, Z;
    }

    public struct ButtonState
    {
        public bool A, B, One, Two;
    }

    public class WiimoteState
    {
        public AccelState AccelState;
        public ButtonState ButtonState;
    }

    public class Wiimote
    {
        public enum InputReport { IRAccel = 0x33, IRExtensionAccel = 0x37 }

        public event WiimoteChangedEventHandler OnWiimoteChanged;
        public event WiimoteExtensionChanged OnWiimoteExtensionChanged;

        private bool extensionInserted;

        public void Connect()
        {
            Thread reports = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        Report();
                    }
                    catch (Exception e) when (e is IOException || e is FormatException || e is IndexOutOfRangeException)
                    {
                        // A file caught in the middle of an edit skips one report.
                    }
                    Thread.Sleep(20);
                }
            });
            reports.IsBackground = true;
            reports.Start();
        }

        private void Report()
        {
            string file = Environment.GetEnvironmentVariable("WIIMOTE_STATE")
                ?? Path.Combine(Path.GetDirectoryName(typeof(Wiimote).Assembly.Location), "wiimote.txt");
            float[] values = File.ReadAllText(file).Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(value => float.Parse(value, CultureInfo.InvariantCulture)).ToArray();
            WiimoteState state = new WiimoteState();
            state.AccelState = new AccelState { X = values[0], Y = values[1], Z = values[2] };
            state.ButtonState = new ButtonState { A = values[3] != 0, B = values[4] != 0, One = values[5] != 0, Two = values[6] != 0 };
            if ((values[7] != 0) != extensionInserted)
            {
                extensionInserted = values[7] != 0;
                OnWiimoteExtensionChanged?.Invoke(this, new WiimoteExtensionChangedEventArgs { Inserted = extensionInserted });
            }
            OnWiimoteChanged?.Invoke(this, new WiimoteChangedEventArgs { WiimoteState = state });
        }

        /// <summary>The stand-in's reports carry the accelerations whatever type is asked for.</summary>
        public void SetReportType(InputReport type, bool continuous)
        {
        }

        /// <summary>There are no LEDs to light here.</summary>
        public void SetLEDs(bool led1, bool led2, bool led3, bool led4)
        {
        }
    }
}
