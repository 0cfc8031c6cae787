// Stand-in for Microsoft.DirectX.DirectInput, the Windows game controller library, which can't be
// had here. The attached controllers are the lines of the text file named by the environment
// variable DIRECTINPUT_DEVICES (default: devices.txt beside this assembly), one line a device:
// product name, product id, X, Y, Z, Rx, Ry, Rz, then the button bytes, separated by commas.
// Blank lines and lines starting with # are skipped. The file is read at each call, so editing
// it moves the stick of a running program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
    public enum DeviceClass { GameControl = 4 }

    public enum EnumDevicesFlags { AttachedOnly = 1 }

    public static class Manager
    {
        public static DeviceList GetDevices(DeviceClass deviceClass, EnumDevicesFlags flags)
        {
            return new DeviceList(ReadDevices().Select((fields, i) => new DeviceInstance(fields[0], new Guid(i, 0, 0, new byte[8]))).ToList());
        }

        /// <summary>
        /// The fields of the device line that an instance guid names; the guid holds the line's
        /// index among the devices.
        /// </summary>
        internal static string[] ReadDevice(Guid instance)
        {
            return ReadDevices()[BitConverter.ToInt32(instance.ToByteArray(), 0)];
        }

        private static string[][] ReadDevices()
        {
            string file = Environment.GetEnvironmentVariable("DIRECTINPUT_DEVICES")
                ?? Path.Combine(Path.GetDirectoryName(typeof(Manager).Assembly.Location), "devices.txt");
            return File.ReadAllLines(file)
                .Where(line => line.Trim().Length > 0 && !line.StartsWith("#"))
                .Select(line => line.Split(',').Select(field => field.Trim()).ToArray())
                .ToArray();
        }
    }

    public struct DeviceInstance
    {
        public DeviceInstance(string productName, Guid instanceGuid)
        {
            ProductName = productName;
            InstanceGuid = instanceGuid;
        }

        public string ProductName { get; }
        public Guid InstanceGuid { get; }
    }

    public class DeviceList : IEnumerator
    {
        private readonly List<DeviceInstance> devices;
        private int position = -1;

        internal DeviceList(List<DeviceInstance> devices)
        {
            this.devices = devices;
        }

        public int Count => devices.Count;

        public object Current => devices[position];

        public bool MoveNext()
        {
            position = Math.Min(position + 1, devices.Count);
            return position < devices.Count;
        }

        public void Reset()
        {
            position = -1;
        }
    }

    public class DeviceProperties
    {
        public int VendorIdentityProductId { get; internal set; }
    }

    public struct JoystickState
    {
        private readonly string[] fields;

        internal JoystickState(string[] fields)
        {
            this.fields = fields;
        }

        public int X => int.Parse(fields[2]);
        public int Y => int.Parse(fields[3]);
        public int Z => int.Parse(fields[4]);
        public int Rx => int.Parse(fields[5]);
        public int Ry => int.Parse(fields[6]);
        public int Rz => int.Parse(fields[7]);

        /// <summary>128 button bytes, as DirectInput has; those the line doesn't give are 0.</summary>
        public byte[] GetButtons()
        {
            byte[] buttons = new byte[128];
            for (int i = 8; i < fields.Length; i++)
            {
                buttons[i - 8] = byte.Parse(fields[i]);
            }
            return buttons;
        }
    }

    public class Device
    {
        private readonly Guid instance;
        private bool acquired;

        public Device(Guid instance)
        {
            Manager.ReadDevice(instance);
            this.instance = instance;
        }

        public DeviceProperties Properties => new DeviceProperties { VendorIdentityProductId = int.Parse(Manager.ReadDevice(instance)[1]) };

        public DeviceInstance DeviceInformation => new DeviceInstance(Manager.ReadDevice(instance)[0], instance);

        /// <summary>As with a real device, the state can be read only once the device is acquired.</summary>
        public JoystickState CurrentJoystickState
        {
            get
            {
                if (!acquired)
                {
                    throw new InvalidOperationException("The device is not acquired.");
                }
                return new JoystickState(Manager.ReadDevice(instance));
            }
        }

        public void Acquire()
        {
            acquired = true;
        }

        public void Unacquire()
        {
            acquired = false;
        }

        /// <summary>Stands in for the system's game controller panel: shows the device's state.</summary>
        public void RunControlPanel()
        {
            JoystickState state = new JoystickState(Manager.ReadDevice(instance));
            MessageBox.Show(string.Format("X {0}  Y {1}  Z {2}\nRx {3}  Ry {4}  Rz {5}\nButtons: {6}",
                state.X, state.Y, state.Z, state.Rx, state.Ry, state.Rz, string.Join(" ", state.GetButtons().Take(16))),
                DeviceInformation.ProductName);
        }
    }
}
