/*
 * Reads one attached game controller and forwards its state as a fixed 32-byte UDP packet.
 * Scanning lists DirectInput game controllers, and connecting opens the selected one, either
 * through DirectInput or, for one product id, through WiimoteLib. Connecting also opens a socket
 * to the receiver address and channel port, then starts an 80 ms timer. On each tick, one of three
 * packers fills the shared hidData buffer from myJoy or from the latest Wiimote state in ws, and
 * the whole buffer is sent. Scanning must run before connecting, and form load does both in that
 * order when command-line arguments request it.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.DirectX.DirectInput;
using System.Net.Sockets;
using System.Net;
using WiimoteLib;

namespace Multi_HID_Input
{
    public class multiHID : System.Windows.Forms.Form
    {

        private System.ComponentModel.IContainer components;

  #region Private members

  #region Fields
	private System.Windows.Forms.Timer udpSender;
	
  private System.Windows.Forms.Button connectButton;
	private System.Windows.Forms.Button scanButton;
	private System.Windows.Forms.ListBox devicesListBox;
	private System.Windows.Forms.Label debugLabel;
	private System.Windows.Forms.Label dataLabelX;
	private System.Windows.Forms.Label dataLabelY;
  private System.Windows.Forms.Button settingsButton;
  private System.Windows.Forms.Label dataLabelRZ;
  private System.Windows.Forms.Label dataLabelZ;

  /// <summary>
  /// All three packers write into this one buffer and all 32 bytes are sent, so bytes a layout does
  /// not write keep whatever an earlier tick or layout left there.
  /// </summary>
  public byte[] hidData = new byte[32];


  public Device myJoy;
	public DeviceList myList;

  private Socket myUdp;
  private IPEndPoint ep;
  private System.Windows.Forms.GroupBox leftStickGroup;
  private System.Windows.Forms.GroupBox rightStickGroup;
  private GroupBox buttonGroup;
  private Label channelLabel;
  private NumericUpDown channelSelect;
  private bool bWii;
  private Wiimote wm;
  public WiimoteState ws;
  private TextBox ipTextBox;
  private Label ipLabel;
  private Panel panel1;
  private Label label1;

  /// <summary>
  /// These are kept as ushort so Gametrak_Tick can split each into a high and low byte; the casts
  /// from int keep only the low 16 bits.
  /// </summary>
  public ushort xRot, yRot, zLength, uRot, vRot, wLength;


 #endregion
  #endregion

  /// <summary>
  /// The value 99 marks that no argument was given.
  /// </summary>
  public int directDevice = 99;
  public int directChannel = 99;
  
  public multiHID()
	{
	InitializeComponent();
	}

    public multiHID(string[] args)
    {
        // The first argument is a device list index and the second a channel. 99 means no value
        // was given.
        if (args.Length > 1)
        {
            // Convert.ToInt16 throws on text that is not a number or is out of range. With only
            // one argument, both values stay at 99.
            directDevice = Convert.ToInt16(args[0]);
            directChannel = Convert.ToInt16(args[1]);
        }
        InitializeComponent();
    }



  #region Button events
	private void connectButton_Click(object sender, System.EventArgs e)
	{
		int index = devicesListBox.SelectedIndex;
        // Resetting and then advancing index+1 times leaves Current on the selected entry. With no
        // selection (-1), the first device is used.
        myList.Reset();
        myList.MoveNext();
        for (int i = 0; i < index; i++)
        {
            myList.MoveNext();
        }
        DeviceInstance di = (DeviceInstance)myList.Current;
        Guid deviceGuid = di.InstanceGuid;
        // The previous device is released before it is replaced, so only the newly selected one
        // stays acquired.
        if (myJoy != null) myJoy.Unacquire();
        myJoy = new Device(deviceGuid);
        // The flag is cleared first, so a device chosen after a Wiimote is not sent to
        // Wiimote_Tick.
        bWii = false;
        // Only this product id is handled as a Wiimote; every other device is acquired through
        // DirectInput.
        if (myJoy.Properties.VendorIdentityProductId == 50726270)
        {
            // myJoy still holds the DirectInput device here, and udpSender_Tick reads its product
            // name on every tick.
            ConnectWii();
            bWii = true;
        }
        else myJoy.Acquire();

        settingsButton.Enabled = true;
        // The socket is rebuilt on each connect, so changes to the address or channel take effect.
        // The timer starts only after myJoy and ep are set, because the tick uses both.
        InitUdp();
        udpSender.Start();
	}

	private void scanButton_Click(object sender, System.EventArgs e)
	{
      devicesListBox.Items.Clear();
        // Only attached controllers are listed, and their order is the order in which
        // connectButton_Click steps through the enumerator.
        myList = Manager.GetDevices(DeviceClass.GameControl,EnumDevicesFlags.AttachedOnly);

        // Scanning leaves the enumerator at its end, which is why connecting resets it first.
        for (int i = 0; i < myList.Count; i++)
        {
            myList.MoveNext();
            devicesListBox.Items.Add(((DeviceInstance)myList.Current).ProductName);
        }
	}

  private void settingsButton_Click(object sender, System.EventArgs e)
  {
    if (myJoy != null)
    {
		// The settings button stays disabled until a connect has happened.
		myJoy.RunControlPanel();
	}
  }

  #endregion

  #region Tick methods
  /// <summary>
  /// Gets and display the state.
  /// </summary>
  private void Gametrak_Tick()
  {
      if (myJoy != null)
      {

          // The raw axis values go into the packet unscaled, unlike in the joystick layout.
          xRot = (ushort)myJoy.CurrentJoystickState.X;
          yRot = (ushort)myJoy.CurrentJoystickState.Y;
          zLength = (ushort)myJoy.CurrentJoystickState.Z;

          uRot = (ushort)myJoy.CurrentJoystickState.Rx;
          vRot = (ushort)myJoy.CurrentJoystickState.Ry;
          wLength = (ushort)myJoy.CurrentJoystickState.Rz;


          dataLabelX.Text = Convert.ToString(xRot);
          dataLabelY.Text = Convert.ToString(yRot);

          // The right-hand labels show uRot and vRot, and the two lengths appear in the debug
          // label.
          dataLabelZ.Text = Convert.ToString(uRot);
          dataLabelRZ.Text = Convert.ToString(vRot);

          debugLabel.Text = Convert.ToString(zLength) + "  " + Convert.ToString(wLength);



          // Gametrak packets put six 16-bit values in bytes 0 to 11, high byte first. For example,
          // xRot 1000 becomes bytes 3 and 232.
          hidData[0] = (byte)(xRot >> 8);
          hidData[1] = (byte)xRot;
          hidData[2] = (byte)(yRot >> 8);
          hidData[3] = (byte)yRot;
          hidData[4] = (byte)(zLength >> 8);
          hidData[5] = (byte)zLength;
          hidData[6] = (byte)(uRot >> 8);
          hidData[7] = (byte)uRot;
          hidData[8] = (byte)(vRot >> 8);
          hidData[9] = (byte)vRot;
          hidData[10] = (byte)(wLength >> 8);
          hidData[11] = (byte)wLength;

      }

  }
  private void Joystick_Tick()
  {
      int buttoncount = 0;
      if (myJoy != null)
      {
          // Labels show the same high-byte values that are sent, so a centred axis reads 128.
          dataLabelX.Text = Convert.ToString(myJoy.CurrentJoystickState.X / 256);
          dataLabelY.Text = Convert.ToString(myJoy.CurrentJoystickState.Y / 256);
          dataLabelZ.Text = Convert.ToString(myJoy.CurrentJoystickState.Z / 256);
          dataLabelRZ.Text = Convert.ToString(myJoy.CurrentJoystickState.Rz / 256);

          // Dividing by 256 keeps only the high byte of each axis, so a value of 32768 is sent as
          // 128.
          hidData[0] = (byte)(myJoy.CurrentJoystickState.X / 256);
          hidData[1] = (byte)(myJoy.CurrentJoystickState.Y / 256);
          hidData[2] = (byte)(myJoy.CurrentJoystickState.Z / 256);
          hidData[3] = (byte)(myJoy.CurrentJoystickState.Rz / 256);

          byte[] buttons = myJoy.CurrentJoystickState.GetButtons();
          // Button states go into bytes 4 to 30. Any byte not written on this tick keeps its last
          // value, because hidData is never cleared.
          for (int i = 0; i < 27; i++)
          {
              hidData[i + 4] = buttons[i];
              // The count of nonzero button bytes is shown under "Buttons pressed".
              if (buttons[i] != 0) buttoncount++;
          }
          debugLabel.Text = buttoncount.ToString();
      }
  }

  private void Wiimote_Tick()
  {
      // Displayed values are not clamped, so an acceleration of 1.5 shows as 320 even though 255
      // is sent.
      dataLabelX.Text = Convert.ToString((int)(128 + ws.AccelState.X * 128));
      dataLabelY.Text = Convert.ToString((int)(128 + ws.AccelState.Y * 128));
      dataLabelZ.Text = Convert.ToString((int)(128 + ws.AccelState.Z * 128));
      debugLabel.Text = "A:" + Convert.ToString(Convert.ToInt16(ws.ButtonState.A)) + " B:" + Convert.ToString(Convert.ToInt16(ws.ButtonState.B)) + " 1:" + Convert.ToString(Convert.ToInt16(ws.ButtonState.One)) + " 2:" + Convert.ToString(Convert.ToInt16(ws.ButtonState.Two));

      // This maps acceleration onto a byte centred at 128. For example, 0 becomes 128, -1.0
      // becomes 0, and 1.0 would reach 256, so it is clamped to 255; below -1.0 it is held at 0.
      if ((128 + ws.AccelState.X * 128) < 256)
      {
          // Math.Max runs before the cast, so negative values become 0 instead of wrapping. The
          // cast drops the fraction, so 0.5 becomes 192.
          hidData[0] = (byte)Math.Max(0, 128 + ws.AccelState.X * 128);
      }
      else
      {
          hidData[0] = 255;
      }

      if ((128 + ws.AccelState.Y * 128) < 256)
      {
          hidData[1] = (byte)Math.Max(0, 128 + ws.AccelState.Y * 128);
      }
      else
      {
          hidData[1] = 255;
      }

      if ((128 + ws.AccelState.Z * 128) < 256)
      {
          hidData[2] = (byte)Math.Max(0, 128 + ws.AccelState.Z * 128);
      }
      else
      {
          hidData[2] = 255;
      }

      // Buttons A, B, One and Two are sent as 0 or 1 in bytes 3 to 6.
      hidData[3] = Convert.ToByte(ws.ButtonState.A);
      hidData[4] = Convert.ToByte(ws.ButtonState.B);
      hidData[5] = Convert.ToByte(ws.ButtonState.One);
      hidData[6] = Convert.ToByte(ws.ButtonState.Two);
  }
  #endregion


    /// <summary>
    /// Each tick overwrites part of hidData from the current device and then sends the whole buffer
    /// from the UI thread.
    /// </summary>
    private void udpSender_Tick(object sender, EventArgs e)
    {
        // Game-Trak is recognised by its product name, and that check comes before the Wiimote
        // flag.
        if (myJoy.DeviceInformation.ProductName == "Game-Trak V1.3")
        {
            Gametrak_Tick();
        }
        else if (bWii)
        {
            Wiimote_Tick();
        }
        else
        {
            Joystick_Tick();
        }
        // All 32 bytes are sent on every tick, which fires every 80 ms.
        myUdp.SendTo(hidData, ep);

    }

    private void InitUdp()
    {
        // Closing the previous socket keeps a reconnect from holding two sockets open.
        if (myUdp != null) myUdp.Close();
        myUdp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        // IPAddress.Parse throws on text that is not an address. That happens after the device has
        // already been acquired.
        IPAddress send_to_address = IPAddress.Parse(ipTextBox.Text);
        // Each channel gets its own port, so channels 1 to 9 send to ports 31841 to 31849.
        int port = 31840 + (int)channelSelect.Value;
        ep = new IPEndPoint(send_to_address, port);
    }

    private void ConnectWii()
    {
        wm = new Wiimote();
        // The handlers are attached before Connect, so reports raised once the connection is up
        // reach ws.
        wm.OnWiimoteChanged += new WiimoteChangedEventHandler(wm_OnWiimoteChanged);
        wm.OnWiimoteExtensionChanged += new WiimoteExtensionChanged(wm_OnWiimoteExtensionChanged);
        wm.Connect();
        // Accelerometer and IR reports are requested continuously. The extension handler switches
        // the report type whenever an extension is inserted or removed.
        wm.SetReportType(Wiimote.InputReport.IRAccel, true);
        // Only the first LED is lit.
        wm.SetLEDs(true, false, false, false);
    }

    private void wm_OnWiimoteExtensionChanged(object sender, WiimoteExtensionChangedEventArgs args)
    {
        if (args.Inserted)
        {
            wm.SetReportType(Wiimote.InputReport.IRExtensionAccel, true);
        }
        else
        {
            wm.SetReportType(Wiimote.InputReport.IRAccel, true);
        }
    }

    private void wm_OnWiimoteChanged(object sender, WiimoteChangedEventArgs args)
    {
        // Only the latest state is kept. Wiimote_Tick reads it once per tick, so reports that
        // arrive between ticks are replaced and never sent.
        ws = args.WiimoteState;
    }


    #region code not generated with form designer
    /// <summary>
    /// Runs once when the form loads and lists the devices even when no arguments were given.
    /// </summary>
    private void multiHID_Load(object sender, EventArgs e)
    {
        // The device list has to be filled before SelectedIndex is set.
        scanButton_Click(this, null);
        // Auto-connect only happens when both arguments were given and are below 99.
        if (directDevice < 99 && directChannel < 99)
        {
            channelSelect.Value = directChannel;
            devicesListBox.SelectedIndex = directDevice;
            connectButton_Click(this,null);
        }

    }
    #endregion

    /// <summary>
    /// The timer was created inside components, so disposing components also disposes it. The
    /// socket and device are released here as well.
    /// </summary>
    protected override void Dispose(Boolean disposing)
    {
  if (disposing)
  {
   if(components != null)
   {
    components.Dispose();
    }
   if (myUdp != null) myUdp.Close();
   if (myJoy != null) myJoy.Unacquire();
  }
  base.Dispose(disposing);
 } // end dispose
        #region Windows Form Designer generated code

       
 
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.udpSender = new System.Windows.Forms.Timer(this.components);
            this.connectButton = new System.Windows.Forms.Button();
            this.scanButton = new System.Windows.Forms.Button();
            this.devicesListBox = new System.Windows.Forms.ListBox();
            this.debugLabel = new System.Windows.Forms.Label();
            this.dataLabelX = new System.Windows.Forms.Label();
            this.dataLabelY = new System.Windows.Forms.Label();
            this.settingsButton = new System.Windows.Forms.Button();
            this.dataLabelRZ = new System.Windows.Forms.Label();
            this.dataLabelZ = new System.Windows.Forms.Label();
            this.leftStickGroup = new System.Windows.Forms.GroupBox();
            this.rightStickGroup = new System.Windows.Forms.GroupBox();
            this.buttonGroup = new System.Windows.Forms.GroupBox();
            this.channelLabel = new System.Windows.Forms.Label();
            this.channelSelect = new System.Windows.Forms.NumericUpDown();
            this.ipTextBox = new System.Windows.Forms.TextBox();
            this.ipLabel = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.leftStickGroup.SuspendLayout();
            this.rightStickGroup.SuspendLayout();
            this.buttonGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.channelSelect)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // udpSender
            // 
            this.udpSender.Interval = 80;
            this.udpSender.Tick += new System.EventHandler(this.udpSender_Tick);
            // 
            // connectButton
            // 
            this.connectButton.Location = new System.Drawing.Point(4, 72);
            this.connectButton.Name = "connectButton";
            this.connectButton.Size = new System.Drawing.Size(92, 21);
            this.connectButton.TabIndex = 0;
            this.connectButton.Text = "connect";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // 
            // scanButton
            // 
            this.scanButton.Location = new System.Drawing.Point(4, 12);
            this.scanButton.Name = "scanButton";
            this.scanButton.Size = new System.Drawing.Size(92, 20);
            this.scanButton.TabIndex = 2;
            this.scanButton.Text = "scan";
            this.scanButton.UseVisualStyleBackColor = true;
            this.scanButton.Click += new System.EventHandler(this.scanButton_Click);
            // 
            // devicesListBox
            // 
            this.devicesListBox.FormattingEnabled = true;
            this.devicesListBox.Location = new System.Drawing.Point(102, 12);
            this.devicesListBox.Name = "devicesListBox";
            this.devicesListBox.Size = new System.Drawing.Size(163, 108);
            this.devicesListBox.TabIndex = 3;
            // 
            // debugLabel
            // 
            this.debugLabel.AutoSize = true;
            this.debugLabel.Location = new System.Drawing.Point(4, 16);
            this.debugLabel.Name = "debugLabel";
            this.debugLabel.Size = new System.Drawing.Size(60, 13);
            this.debugLabel.TabIndex = 4;
            this.debugLabel.Text = "debug stuff";
            // 
            // dataLabelX
            // 
            this.dataLabelX.AutoSize = true;
            this.dataLabelX.Location = new System.Drawing.Point(4, 16);
            this.dataLabelX.Name = "dataLabelX";
            this.dataLabelX.Size = new System.Drawing.Size(35, 13);
            this.dataLabelX.TabIndex = 5;
            this.dataLabelX.Text = "label1";
            // 
            // dataLabelY
            // 
            this.dataLabelY.AutoSize = true;
            this.dataLabelY.Location = new System.Drawing.Point(4, 43);
            this.dataLabelY.Name = "dataLabelY";
            this.dataLabelY.Size = new System.Drawing.Size(35, 13);
            this.dataLabelY.TabIndex = 6;
            this.dataLabelY.Text = "label2";
            // 
            // settingsButton
            // 
            this.settingsButton.Enabled = false;
            this.settingsButton.Location = new System.Drawing.Point(4, 99);
            this.settingsButton.Name = "settingsButton";
            this.settingsButton.Size = new System.Drawing.Size(92, 21);
            this.settingsButton.TabIndex = 7;
            this.settingsButton.Text = "settings";
            this.settingsButton.UseVisualStyleBackColor = true;
            this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
            // 
            // dataLabelRZ
            // 
            this.dataLabelRZ.AutoSize = true;
            this.dataLabelRZ.Location = new System.Drawing.Point(6, 43);
            this.dataLabelRZ.Name = "dataLabelRZ";
            this.dataLabelRZ.Size = new System.Drawing.Size(35, 13);
            this.dataLabelRZ.TabIndex = 9;
            this.dataLabelRZ.Text = "label2";
            // 
            // dataLabelZ
            // 
            this.dataLabelZ.AutoSize = true;
            this.dataLabelZ.Location = new System.Drawing.Point(6, 16);
            this.dataLabelZ.Name = "dataLabelZ";
            this.dataLabelZ.Size = new System.Drawing.Size(35, 13);
            this.dataLabelZ.TabIndex = 8;
            this.dataLabelZ.Text = "label1";
            // 
            // leftStickGroup
            // 
            this.leftStickGroup.Controls.Add(this.dataLabelY);
            this.leftStickGroup.Controls.Add(this.dataLabelX);
            this.leftStickGroup.Location = new System.Drawing.Point(270, 12);
            this.leftStickGroup.Name = "leftStickGroup";
            this.leftStickGroup.Size = new System.Drawing.Size(49, 66);
            this.leftStickGroup.TabIndex = 10;
            this.leftStickGroup.TabStop = false;
            this.leftStickGroup.Text = "left";
            // 
            // rightStickGroup
            // 
            this.rightStickGroup.Controls.Add(this.dataLabelZ);
            this.rightStickGroup.Controls.Add(this.dataLabelRZ);
            this.rightStickGroup.Location = new System.Drawing.Point(324, 12);
            this.rightStickGroup.Name = "rightStickGroup";
            this.rightStickGroup.Size = new System.Drawing.Size(49, 66);
            this.rightStickGroup.TabIndex = 11;
            this.rightStickGroup.TabStop = false;
            this.rightStickGroup.Text = "right";
            // 
            // buttonGroup
            // 
            this.buttonGroup.Controls.Add(this.debugLabel);
            this.buttonGroup.Location = new System.Drawing.Point(271, 84);
            this.buttonGroup.Name = "buttonGroup";
            this.buttonGroup.Size = new System.Drawing.Size(103, 36);
            this.buttonGroup.TabIndex = 12;
            this.buttonGroup.TabStop = false;
            this.buttonGroup.Text = "Buttons pressed";
            // 
            // channelLabel
            // 
            this.channelLabel.AutoSize = true;
            this.channelLabel.Location = new System.Drawing.Point(168, 11);
            this.channelLabel.Name = "channelLabel";
            this.channelLabel.Size = new System.Drawing.Size(48, 13);
            this.channelLabel.TabIndex = 13;
            this.channelLabel.Text = "channel:";
            // 
            // channelSelect
            // 
            this.channelSelect.Location = new System.Drawing.Point(214, 8);
            this.channelSelect.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.channelSelect.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.channelSelect.Name = "channelSelect";
            this.channelSelect.Size = new System.Drawing.Size(33, 20);
            this.channelSelect.TabIndex = 14;
            this.channelSelect.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // ipTextBox
            // 
            this.ipTextBox.Location = new System.Drawing.Point(59, 8);
            this.ipTextBox.Name = "ipTextBox";
            this.ipTextBox.Size = new System.Drawing.Size(103, 20);
            this.ipTextBox.TabIndex = 16;
            this.ipTextBox.Text = "127.0.0.1";
            // 
            // ipLabel
            // 
            this.ipLabel.AutoSize = true;
            this.ipLabel.Location = new System.Drawing.Point(3, 11);
            this.ipLabel.Name = "ipLabel";
            this.ipLabel.Size = new System.Drawing.Size(53, 13);
            this.ipLabel.TabIndex = 17;
            this.ipLabel.Text = "Receiver:";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.channelSelect);
            this.panel1.Controls.Add(this.channelLabel);
            this.panel1.Controls.Add(this.ipLabel);
            this.panel1.Controls.Add(this.ipTextBox);
            this.panel1.Location = new System.Drawing.Point(7, 139);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(257, 36);
            this.panel1.TabIndex = 18;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(276, 150);
            this.label1.Name = "label1";
            this.label1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.label1.Size = new System.Drawing.Size(100, 33);
            this.label1.TabIndex = 19;
            this.label1.Text = "Moviesandbox multi Input V1.0";
            // 
            // multiHID
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(380, 184);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.leftStickGroup);
            this.Controls.Add(this.settingsButton);
            this.Controls.Add(this.devicesListBox);
            this.Controls.Add(this.scanButton);
            this.Controls.Add(this.connectButton);
            this.Controls.Add(this.rightStickGroup);
            this.Controls.Add(this.buttonGroup);
            this.Controls.Add(this.panel1);
            this.Name = "multiHID";
            this.Text = "Multi Input for MSB";
            this.Load += new System.EventHandler(this.multiHID_Load);
            this.leftStickGroup.ResumeLayout(false);
            this.leftStickGroup.PerformLayout();
            this.rightStickGroup.ResumeLayout(false);
            this.rightStickGroup.PerformLayout();
            this.buttonGroup.ResumeLayout(false);
            this.buttonGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.channelSelect)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

		 }
} // end namespace
