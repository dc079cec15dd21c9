/*
 * Runs a borderless WPF window that talks to a USB push button through the native wrapper in
 * ObsalinPushButtonWPLib. On load, the library is initialised with the VID/PID fields and the
 * attached devices are listed by index. Choosing a device closes any open one, reloads the saved
 * LED colours, opens the new device with a status callback, and shows its strings, IDs and button
 * state. The colour combo boxes send colours to the device only while IsDeviceOpened is true.
 * Closing saves the colours to the exe config, switches the LEDs off, and then closes the device.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Threading;
using SelmeRel.Properties;

namespace SelmeRel
{
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Passed to the library's Init on load, filled by GetVidPid after a device opens, and reset to
    /// 0 by cleanUpDeviceProperty.
    /// </summary>
    private Int32 VID = 0x04E7;
    private Int32 PID = 0xA116;

    /// <summary>
    /// Prefix for messages written through Debugger.Log.
    /// </summary>
    private static string DebuggerCategory = "SelmeRel: ";

    // Compiled regular expressions for better performance.
    static readonly Regex _patternVid = new Regex("VID_[0-9A-Z]{4}", RegexOptions.Compiled);
    /// <summary>
    /// Each pattern takes the prefix plus four digits or uppercase letters, so
    /// "USB\VID_04E7&amp;PID_A116" yields "VID_04E7" and "PID_A116".
    /// </summary>
    static readonly Regex _patternPid = new Regex("PID_[0-9A-Z]{4}", RegexOptions.Compiled);

    /// <summary>
    /// Colour codes for the two button states: loaded by readSettings, changed by the colour combo
    /// boxes, and saved by writeSettings.
    /// </summary>
    private ObsalinPushButtonWPLib.LED_LIGHT_COLOR ledColorReleased;
    private ObsalinPushButtonWPLib.LED_LIGHT_COLOR ledColorPressed;
    /// <summary>
    /// True from a successful OpenDeviceCB until cleanUpDeviceProperty. It guards the close call
    /// and both colour setters.
    /// </summary>
    private Boolean IsDeviceOpened = false;
    private bool IsPressed = false;

    /// <summary>
    /// Held in a field so the delegate stays referenced while native code keeps the function
    /// pointer, because a delegate with no managed reference can be garbage collected.
    /// </summary>
    private ObsalinPushButtonWPLib.ButtonStatusCallbackDelegate buttonStatusCallbackDelegate;

    public MainWindow()
    {
      InitializeComponent();
      
      // Put assembly version number in the form
      textBlockVersion.Text = "v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + "        ";

      buttonStatusCallbackDelegate = new ObsalinPushButtonWPLib.ButtonStatusCallbackDelegate(ButtonStatusCallBack);
    }

    /// <summary>
    /// Called by the native library when the button changes state, possibly on a non-UI thread, so
    /// the field and text update are marshalled through the Dispatcher.
    /// </summary>
    public void ButtonStatusCallBack(Boolean bPressed)
    {
      System.Diagnostics.Debugger.Log(0, null, DebuggerCategory + "ButtonStatusCallBack");

      // Output should be on UI thread.
      Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
      {
        IsPressed = bPressed;
        if (IsPressed) textBlockButtonStatus.Text = "Pressed";
        else textBlockButtonStatus.Text = "Released";
      }));
    }

    /// <summary>
    /// Saves and switches off the LEDs and closes the device if one is open, then always clears the
    /// displayed device details.
    /// </summary>
    private void cleanUpDeviceProperty()
    {
      if (IsDeviceOpened == true)
      {
        // Must run before the colours are set to NONE below; otherwise the saved settings would
        // record the LEDs as off.
        writeSettings();

        // Turn off LEDs
        ledColorReleased = ObsalinPushButtonWPLib.LED_LIGHT_COLOR.LED_LIGHT_NONE;
        ledColorPressed = ObsalinPushButtonWPLib.LED_LIGHT_COLOR.LED_LIGHT_NONE;
        ObsalinPushButtonWPLib.ObsalinPushButtonWP_SetReleasedColor((int)ledColorReleased);
        ObsalinPushButtonWPLib.ObsalinPushButtonWP_SetPressedColor((int)ledColorPressed);

        ObsalinPushButtonWPLib.ObsalinPushButtonWP_CloseDevice();
      }

      IsDeviceOpened = false;

      // The Text is on UI thread. 
      textBlockVID.Text = "";
      textBlockPID.Text = "";
      textBlockProduct.Text = "";
      textBlockManufacturer.Text = "";
      textBlockSerialNumber.Text = "";
      textBlockButtonStatus.Text = "";
      VID = PID = 0;
      // Setting -1 raises the colour SelectionChanged handlers, which return early on a negative
      // index, so nothing is sent to the closed device.
      comboBoxReleasedColor.SelectedIndex = -1;
      comboBoxPressedColor.SelectedIndex = -1;
    }
    
    /// <summary>
    /// A missing key gives null, which Convert.ToInt32 turns into 0, so that state defaults to
    /// LED_LIGHT_RED.
    /// </summary>
    private void readSettings()
    {
      try
      {
        ledColorReleased = (ObsalinPushButtonWPLib.LED_LIGHT_COLOR)System.Convert.ToInt32(ConfigurationManager.AppSettings["ReleasedColor"]);
        ledColorPressed = (ObsalinPushButtonWPLib.LED_LIGHT_COLOR)System.Convert.ToInt32(ConfigurationManager.AppSettings["PressedColor"]);
      }
      catch (ConfigurationErrorsException)
      {
        MessageBox.Show("Error reading app settings", "SelmeRel");
      }
    }

    /// <summary>
    /// Adds each key if absent or updates it in place, storing the enum's integer value.
    /// </summary>
    private void writeSettings()
    {
      try
      {
        var configFile = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        var settings = configFile.AppSettings.Settings;

        string key = "ReleasedColor";
        string value = ((Int32)ledColorReleased).ToString();
        if (settings[key] == null)
        {
          settings.Add(key, value);
        }
        else
        {
          settings[key].Value = value;
        }

        key = "PressedColor";
        value = ((Int32)ledColorPressed).ToString();
        if (settings[key] == null)
        {
          settings.Add(key, value);
        }
        else
        {
          settings[key].Value = value;
        }

        configFile.Save(ConfigurationSaveMode.Modified);
        // Without the refresh, ConfigurationManager.AppSettings would keep returning the cached
        // values, and the next readSettings would miss this save.
        ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
      }
      catch (ConfigurationErrorsException)
      {
        MessageBox.Show("Error writing app settings", "SelmeRel");
      }
    }

    /// <summary>
    /// Fills the device combo with indices 0..count-1. Selecting index 0 raises SelectionChanged,
    /// which opens the first device. A count of zero or less leaves the list empty.
    /// </summary>
    private void enumDevices()
    {
      comboBoxSelectDevice.Items.Clear();

      int nCount = ObsalinPushButtonWPLib.ObsalinPushButtonWP_GetDeviceCount();

      if (nCount <= 0)
        return;

      for (int n = 0; n < nCount; n++)
        comboBoxSelectDevice.Items.Add(n);

      comboBoxSelectDevice.SelectedIndex = 0;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      comboBoxReleasedColor.Items.Add("Red");
      comboBoxReleasedColor.Items.Add("Green");
      comboBoxReleasedColor.Items.Add("Blue");
      comboBoxPressedColor.Items.Add("Red");
      comboBoxPressedColor.Items.Add("Green");
      comboBoxPressedColor.Items.Add("Blue");

      try
      {
        // A return of 0 means Init failed. Only a message is shown, and enumeration still runs.
        if (ObsalinPushButtonWPLib.ObsalinPushButtonWP_Init(VID, PID) == 0)
        {
          MessageBox.Show("DLL initialization failed!", "Error!");
        }

        enumDevices();
      }
      catch (Exception ex)
      {
        // Any exception here, such as DllNotFoundException when the DLL cannot be loaded, shows
        // its message and closes the window.
        MessageBox.Show(ex.Message, "Error!");
        Close();
      }
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      cleanUpDeviceProperty();
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Position is relative to the window, so only clicks in the top 40 pixels start a drag.
      Point p = e.GetPosition(this);

      // Allow drag only if header is clicked
      if (p.Y < 40.0 && p.Y > 0.0)
        DragMove();
    }
    
    private void textBlockWindowCaption_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
      textBlockVersion.Visibility = System.Windows.Visibility.Visible;
    }

    private void textBlockWindowCaption_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
      textBlockVersion.Visibility = System.Windows.Visibility.Hidden;
    }

    private void ellipseDeviceOff_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Switches to the chosen device: close the old one, reload colours, open by index, then read
    /// its details.
    /// </summary>
    private void comboBoxSelectDevice_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      if (comboBoxSelectDevice.SelectedIndex < 0 ||
          comboBoxSelectDevice.SelectedIndex >= comboBoxSelectDevice.Items.Count)
        return;

      int index = comboBoxSelectDevice.SelectedIndex;

      cleanUpDeviceProperty();

      readSettings();

      // A nonzero return means the open failed; IsDeviceOpened stays false, so the colour setters
      // will not call into the device.
      if (ObsalinPushButtonWPLib.ObsalinPushButtonWP_OpenDeviceCB((UInt32)index, buttonStatusCallbackDelegate) != 0)
      {
        MessageBox.Show("Failed to open connection");
        return;
      }

      IsDeviceOpened = true;

      // One 255-character buffer is reused for all three strings, and each is shown only when its
      // getter returns a positive value.
      StringBuilder buff = new StringBuilder(255);

      if (ObsalinPushButtonWPLib.ObsalinPushButtonWP_GetSerialNumber(buff) > 0)
        textBlockSerialNumber.Text = buff.ToString();

      if (ObsalinPushButtonWPLib.ObsalinPushButtonWP_GetManufacturerString(buff) > 0)
        textBlockManufacturer.Text = buff.ToString();

      if (ObsalinPushButtonWPLib.ObsalinPushButtonWP_GetProductString(buff) > 0)
        textBlockProduct.Text = buff.ToString();
      
      if (ObsalinPushButtonWPLib.ObsalinPushButtonWP_GetVidPid(ref VID, ref PID) > 0)
      {
        // X4 pads to four uppercase hex digits, for example 0x04E7 becomes "0x04E7".
        textBlockVID.Text = "0x" + String.Format("{0:X4}" , VID);
        textBlockPID.Text = "0x" + String.Format("{0:X4}" , PID);
      }

      // Each field shows only if its getter returns a positive value.
      if (ObsalinPushButtonWPLib.ObsalinPushButtonWP_GetButtonStatus(ref IsPressed) > 0)
      {
        if (IsPressed == false) textBlockButtonStatus.Text = "Released";
        else textBlockButtonStatus.Text = "Pressed";
      }

      // Try to select the color combo boxes 
      Int32 n = (Int32)ledColorReleased;
      // Maps codes back to combo indices: RED 0→0, GREEN 2→1, BLUE 3→2, NONE -1→0. Because cleanup
      // left the index at -1, this always raises the colour handler, which sends the loaded colour
      // to the now-open device.
      comboBoxReleasedColor.SelectedIndex = n > 0 ? n - 1 : 0;
      n = (Int32)ledColorPressed;
      comboBoxPressedColor.SelectedIndex = n > 0 ? n - 1 : 0;
    }

    /// <summary>
    /// Gives the display name of a colour code, with NONE and any unlisted value returning "None".
    /// </summary>
    private string ledColorString(ObsalinPushButtonWPLib.LED_LIGHT_COLOR color)
    {
      switch (color)
      {
        case ObsalinPushButtonWPLib.LED_LIGHT_COLOR.LED_LIGHT_RED: return ("Red");
        case ObsalinPushButtonWPLib.LED_LIGHT_COLOR.LED_LIGHT_GREEN: return ("Green");
        case ObsalinPushButtonWPLib.LED_LIGHT_COLOR.LED_LIGHT_BLUE: return ("Blue");
        default: return ("None");
      }
    }

    private void buttonRefresh_Click(object sender, RoutedEventArgs e)
    {
      enumDevices();
    }

    /// <summary>
    /// Returns the first VID match in the source, or an empty string when there is none.
    /// </summary>
    private static string GetVid(string source)
    {
      // Make a search for the Vendor Id in the source string.
      Match m = _patternVid.Match(source);
      if (!m.Success)
        return string.Empty;
      return m.Value;
    }

    /// <summary>
    /// Returns the first PID match in the source, or an empty string when there is none.
    /// </summary>
    private static string GetPid(string source)
    {
      // Make a search for the Product Id in the source string.
      Match m = _patternPid.Match(source);
      if (!m.Success)
        return string.Empty;
      return m.Value;
    }

    private void comboBoxReleasedColor_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      if (comboBoxReleasedColor.SelectedIndex < 0 ||
          comboBoxReleasedColor.SelectedIndex >= comboBoxReleasedColor.Items.Count)
        return;

      if (IsDeviceOpened == true)
      {
        // Index to code: 0→0 (RED), 1→2 (GREEN), 2→3 (BLUE), matching the enum, which has no value
        // 1.
        Int32 color = comboBoxReleasedColor.SelectedIndex > 0 ? (comboBoxReleasedColor.SelectedIndex + 1) : 0;
        ledColorReleased = (ObsalinPushButtonWPLib.LED_LIGHT_COLOR)color;
        ObsalinPushButtonWPLib.ObsalinPushButtonWP_SetReleasedColor((Int32)ledColorReleased);
      }
    }

    private void comboBoxPressedColor_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      if (comboBoxPressedColor.SelectedIndex < 0 ||
          comboBoxPressedColor.SelectedIndex >= comboBoxPressedColor.Items.Count)
        return;
      if (IsDeviceOpened == true)
      {
        // Same index-to-code mapping as the released colour: 0→0, 1→2, 2→3.
        Int32 color = comboBoxPressedColor.SelectedIndex > 0 ? (comboBoxPressedColor.SelectedIndex + 1) : 0;
        ledColorPressed = (ObsalinPushButtonWPLib.LED_LIGHT_COLOR)color;
        ObsalinPushButtonWPLib.ObsalinPushButtonWP_SetPressedColor((Int32)ledColorPressed);
      }
    }
  }
}
