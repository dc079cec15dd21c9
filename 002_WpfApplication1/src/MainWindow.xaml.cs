/*
 * Drives one push-button device through the native wrapper. Window_Loaded fills the two color
 * lists, initialises the library with the fixed VID/PID and calls enumDevices. enumDevices opens
 * the first device with a status callback, shows its serial number and button state, and sets
 * default LED colors. While IsDeviceOpened is true, the callback updates the status text and the
 * two SelectionChanged handlers send colors to the device. cleanUpDeviceProperty turns both LEDs
 * off and closes the device, both before each reopen on Refresh and when the window closes.
 */
using System;
using System.Windows;
using DWORD = System.UInt32;

namespace WpfApplication1
{
   public partial class MainWindow : Window
    {
      

        /// <summary>
        /// Last colors sent to the device; LED_LIGHT_NONE while no device is open.
        /// </summary>
        private ObsalinPushButtonWPLib.LED_LIGHT_COLOR ledColorReleased;
        private ObsalinPushButtonWPLib.LED_LIGHT_COLOR ledColorPressed;
        /// <summary>
        /// Passed to ObsalinPushButtonWP_Init in Window_Loaded to select which devices the library
        /// looks for.
        /// </summary>
        private int VID = 0x4E7;
        private int PID = 0xA106;
        /// <summary>
        /// Guards every color and close call; set only after OpenDeviceCB returns 0 and cleared by
        /// cleanUpDeviceProperty.
        /// </summary>
        private Boolean IsDeviceOpened;
        private bool IsPressed;
        /// <summary>
        /// Kept in a field so the delegate stays reachable while native code holds a pointer to it;
        /// a delegate created inline in the open call could be garbage-collected while the device
        /// still calls back.
        /// </summary>
        private ObsalinPushButtonWPLib.ButtonStatusCallbackDelegate buttonStatusCallbackDelegate;

        public MainWindow()
        {
            InitializeComponent();
            buttonStatusCallbackDelegate = new ObsalinPushButtonWPLib.ButtonStatusCallbackDelegate(ButtonStatusCallBack);
        }

        public void ButtonStatusCallBack(bool bPressed)
        {
            // The native library may call this from a thread other than the UI thread, and WPF
            // controls may only be touched on their dispatcher thread; Invoke blocks the caller
            // until the text is updated.
            this.Dispatcher.Invoke( System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                IsPressed = bPressed;
                if(IsPressed)
                    textBlockButtonStatus.Text = "Pressed";
                else
                    textBlockButtonStatus.Text = "Released";
            }));
           
        }

        private void cleanUpDeviceProperty()
        {
           ledColorReleased = ObsalinPushButtonWPLib.LED_LIGHT_COLOR.LED_LIGHT_NONE;
           ledColorPressed = ObsalinPushButtonWPLib.LED_LIGHT_COLOR.LED_LIGHT_NONE;
           // The off colors are sent before CloseDevice, while the device is still open.
           if (IsDeviceOpened)
            {
                ObsalinPushButtonWPLib.ObsalinPushButtonWP_SetReleasedColor((int)ledColorReleased);
                ObsalinPushButtonWPLib.ObsalinPushButtonWP_SetPressedColor((int)ledColorPressed);
                ObsalinPushButtonWPLib.ObsalinPushButtonWP_CloseDevice();
            }
            IsDeviceOpened = false;
            textBlockSerialNumber.Text = "";
            textBlockButtonStatus.Text = "";
          
        }

        private void enumDevices()
        {
            // Closes any device opened by an earlier call, so Refresh starts from a closed state.
            cleanUpDeviceProperty();
         
            int nCount = ObsalinPushButtonWPLib.ObsalinPushButtonWP_GetDeviceCount();
            if (nCount > 0)
            {
                // Only the first device (index 0) is used; here a nonzero return means failure,
                // while for the getters below a positive return means success.
                if (ObsalinPushButtonWPLib.ObsalinPushButtonWP_OpenDeviceCB(0, buttonStatusCallbackDelegate) != 0)
                {
                    MessageBox.Show("Failed to open connection");
                    return;
                }
                IsDeviceOpened = true;

                // Buffer of 255 characters that the native call writes the serial number into.
                System.Text.StringBuilder strSerialNumber = new System.Text.StringBuilder(255);
                if (ObsalinPushButtonWPLib.ObsalinPushButtonWP_GetSerialNumber(strSerialNumber) > 0)
                {
                    textBlockSerialNumber.Text = strSerialNumber.ToString();
                }

                // Writes the current state straight into the IsPressed field shared with the
                // callback.
                if (ObsalinPushButtonWPLib.ObsalinPushButtonWP_GetButtonStatus(ref IsPressed) > 0)
                {
                    if (!IsPressed)
                        textBlockButtonStatus.Text = "Released";
                    else
                        textBlockButtonStatus.Text = "Pressed";
                }
             
                ledColorReleased = ObsalinPushButtonWPLib.LED_LIGHT_COLOR.LED_LIGHT_GREEN;
                ledColorPressed = ObsalinPushButtonWPLib.LED_LIGHT_COLOR.LED_LIGHT_RED;
                ObsalinPushButtonWPLib.ObsalinPushButtonWP_SetReleasedColor((int)ledColorReleased);
                ObsalinPushButtonWPLib.ObsalinPushButtonWP_SetPressedColor((int)ledColorPressed);
                // Index 0 is Red and 1 is Green, matching the colors just sent; if the lists held
                // other choices, this raises SelectionChanged, which resends the same colors
                // because IsDeviceOpened is already true.
                comboBoxPressedColor.SelectedIndex = 0;
                comboBoxReleasedColor.SelectedIndex = 1;
          
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            comboBoxReleasedColor.Items.Add("Red");
            comboBoxReleasedColor.Items.Add("Green");
            comboBoxReleasedColor.Items.Add("Blue");
            comboBoxReleasedColor.SelectedIndex = 1;

            comboBoxPressedColor.Items.Add("Red");
            comboBoxPressedColor.Items.Add("Green");
            comboBoxPressedColor.Items.Add("Blue");
            comboBoxPressedColor.SelectedIndex = 0;

            try
            {
                // A zero return is reported, and enumDevices still runs; exceptions, such as the
                // DLL failing to load, land in the catch and close the window.
                if (ObsalinPushButtonWPLib.ObsalinPushButtonWP_Init(VID, PID) == 0)
                {
                    MessageBox.Show("DLL initialization failed!", "Error!");
                }
                enumDevices();
            }
            catch (Exception ex)
            {
                // Error gracefully.
                MessageBox.Show(ex.Message, "Error!");
                Close();
            }

          
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            cleanUpDeviceProperty();
        }

        private void buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            enumDevices();
        }

        private void comboBoxReleasedColor_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (IsDeviceOpened)
            {
                // Maps list position to LED_LIGHT_COLOR, which has no value 1: Red 0 → 0, Green 1
                // → 2, Blue 2 → 3. A SelectedIndex of -1 also maps to 0.
                int color = comboBoxReleasedColor.SelectedIndex > 0 ? comboBoxReleasedColor.SelectedIndex + 1 : 0;
                ledColorReleased = (ObsalinPushButtonWPLib.LED_LIGHT_COLOR)color;
                ObsalinPushButtonWPLib.ObsalinPushButtonWP_SetReleasedColor((int)ledColorReleased);
            }
        }

        private void comboBoxPressedColor_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (IsDeviceOpened)
            {
                int color = comboBoxPressedColor.SelectedIndex > 0 ? comboBoxPressedColor.SelectedIndex + 1 : 0;
                ledColorPressed = (ObsalinPushButtonWPLib.LED_LIGHT_COLOR)color;
                ObsalinPushButtonWPLib.ObsalinPushButtonWP_SetPressedColor((int)ledColorPressed);
            }
        }

    }
}
