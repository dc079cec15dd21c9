/*
 * Declares the P/Invoke entry points of the native push-button library, all resolved from one DLL
 * by file name with the stdcall convention, together with the LED color codes and the callback
 * type they use. Strings come back through caller-sized StringBuilder buffers marshalled as
 * UTF-16, single values through ref parameters. Each call returns an int status whose meaning
 * differs per call, as the checks in MainWindow show.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using DWORD = System.UInt32;

namespace WpfApplication1
{
    class ObsalinPushButtonWPLib
    {
        /// <summary>
        /// A bare file name, so the DLL is found by the normal Windows search order when the first
        /// call is made; if it cannot be loaded, that call throws DllNotFoundException, which
        /// Window_Loaded catches.
        /// </summary>
        private const string DllPath = @"ObsalinPushButtonWPLib.dll";

        /// <summary>
        /// Codes passed as int to the color setters; 1 is unused, so the combo index-to-color
        /// mapping in MainWindow skips it, and NONE (-1) is the off setting.
        /// </summary>
        public enum LED_LIGHT_COLOR
        {
            LED_LIGHT_NONE = -1,				// Led Light Off
		    LED_LIGHT_RED	= 0,				// Red
		    LED_LIGHT_GREEN = 2,				// Green
		    LED_LIGHT_BLUE	= 3,				// Blue
        };

        /// <summary>
        /// Marshalled to a native function pointer with the platform default (Winapi) convention;
        /// by default the Boolean arrives as a 4-byte Win32 BOOL. MainWindow keeps its instance in
        /// a field so it is not collected.
        /// </summary>
        public delegate void ButtonStatusCallbackDelegate(Boolean bPressed);

        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_GetLibraryVersion", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_GetLibraryVersion(StringBuilder version);

        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_Init", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_Init(int vID, int pID);

        /// <summary>
        /// No CharSet is given; with no string parameters it would have no effect.
        /// </summary>
        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_GetDeviceCount", CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_GetDeviceCount();

        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_OpenDevice", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_OpenDevice(DWORD index);

        /// <summary>
        /// Opens the device at index and registers f for press and release notifications;
        /// MainWindow treats a return of 0 as success.
        /// </summary>
        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_OpenDeviceCB", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_OpenDeviceCB(DWORD index, ButtonStatusCallbackDelegate f);

        /// <summary>
        /// MainWindow calls this only after sending the off color for both states.
        /// </summary>
        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_CloseDevice", CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_CloseDevice();

        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_GetVidPid", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_GetVidPid(ref int VID, ref int PID);

        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_GetProductString", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_GetProductString(StringBuilder szProductString);

        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_GetManufacturerString", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_GetManufacturerString(StringBuilder szManufacturerString);

        /// <summary>
        /// The StringBuilder's capacity tells the marshaller how large a buffer to hand the native
        /// side; MainWindow treats a positive return as success.
        /// </summary>
        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_GetSerialNumber", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_GetSerialNumber(StringBuilder szSerialNumber);

        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_GetGpioValue", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_GetGpioValue(int index, ref int on);

        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_SetGpioValue", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_SetGpioValue(int index, int on);

        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_GetPressedColor", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_GetPressedColor(ref int color);

        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_SetPressedColor", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_SetPressedColor(int color);

        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_GetReleasedColor", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_GetReleasedColor(ref int color);

        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_SetReleasedColor", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_SetReleasedColor(int color);

        /// <summary>
        /// By default ref Boolean is marshalled as a pointer to a 4-byte BOOL, and the result is
        /// copied back into the caller's variable.
        /// </summary>
        [DllImport(DllPath, EntryPoint = "ObsalinPushButtonWP_GetButtonStatus", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ObsalinPushButtonWP_GetButtonStatus(ref Boolean bPressed);
    }
}
