/*
 * Declares the stdcall P/Invoke entry points of the native push-button DLL, together with the LED
 * colour codes and the callback signature they use. MainWindow calls Init with a VID/PID, then
 * GetDeviceCount, then OpenDeviceCB with an index below that count. The per-device getters and
 * colour setters follow, and CloseDevice comes last. Strings come back by filling a
 * caller-supplied StringBuilder, whose capacity sets the buffer size passed to the native side.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace SelmeRel
{
  class ObsalinPushButtonWPLib
  {
    private const string DllPath = "ObsalinPushButtonWPLib.dll";

    /// <summary>
    /// Sent to the library as raw Int32 values. Value 1 is unused, so UI indices must be shifted,
    /// and NONE (-1) is what cleanup sends to turn the LEDs off.
    /// </summary>
    public enum LED_LIGHT_COLOR
    {
      LED_LIGHT_NONE = -1,
      LED_LIGHT_RED = 0,    // Light Red
      LED_LIGHT_GREEN = 2,  // Light Green
      LED_LIGHT_BLUE = 3,   // Light Blue 
    };

    /// <summary>
    /// CharSet.Unicode marshals StringBuilder arguments as UTF-16 buffers the native side writes
    /// into.
    /// </summary>
    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern Int32 ObsalinPushButtonWP_GetLibraryVersion(StringBuilder version);

    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern Int32 ObsalinPushButtonWP_Init(Int32 vID, Int32 pID);

    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
    public static extern Int32 ObsalinPushButtonWP_GetDeviceCount();

    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern Int32 ObsalinPushButtonWP_OpenDevice(UInt32 index);

    /// <summary>
    /// Marshalled to an unmanaged function pointer; the caller must keep the delegate instance
    /// referenced for as long as the device may call it.
    /// </summary>
    public delegate void ButtonStatusCallbackDelegate(Boolean bPressed);

    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern Int32 ObsalinPushButtonWP_OpenDeviceCB(UInt32 index, ButtonStatusCallbackDelegate f);

    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
    public static extern Int32 ObsalinPushButtonWP_CloseDevice();

    /// <summary>
    /// Both ints are passed by pointer and overwritten in place.
    /// </summary>
    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern Int32 ObsalinPushButtonWP_GetVidPid(ref Int32 VID, ref Int32 PID);

    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern Int32 ObsalinPushButtonWP_GetProductString(StringBuilder szProductString);

    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern Int32 ObsalinPushButtonWP_GetManufacturerString(StringBuilder szManufacturerString);

    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern Int32 ObsalinPushButtonWP_GetSerialNumber(StringBuilder szSerialNumber);

    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern Int32 ObsalinPushButtonWP_GetGpioValue(Int32 index, ref Int32 on);

    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern Int32 ObsalinPushButtonWP_SetGpioValue(Int32 index, Int32 on);

    /// <summary>
    /// Colour getters and setters exchange a LED_LIGHT_COLOR value as a plain Int32 for the pressed
    /// and released states.
    /// </summary>
    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern Int32 ObsalinPushButtonWP_GetPressedColor(ref Int32 color);

    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern Int32 ObsalinPushButtonWP_SetPressedColor(Int32 color);

    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern Int32 ObsalinPushButtonWP_GetReleasedColor(ref Int32 color);

    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern Int32 ObsalinPushButtonWP_SetReleasedColor(Int32 color);

    /// <summary>
    /// A ref bool is marshalled by default as a pointer to a 4-byte Win32 BOOL.
    /// </summary>
    [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern Int32 ObsalinPushButtonWP_GetButtonStatus(ref bool bPressed);
  };
};
