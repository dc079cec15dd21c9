/* Stand-in for the push button's native library ObsalinPushButtonWPLib.dll: it drives no device.
   It lists two units; an open unit's button changes state by itself every 2 seconds and is reported
   through the callback from a thread of its own, and the LED colours it is sent are written with
   OutputDebugStringW. Only the entry points that the two programs call are here.
   Build: x86_64-w64-mingw32-gcc -shared -o ObsalinPushButtonWPLib.dll stubs/ObsalinPushButtonWPLib.c */
#include <windows.h>
#include <wchar.h>

#define EXPORT __declspec(dllexport)
#define DEVICE_COUNT 2

typedef void (__stdcall *ButtonStatusCallback)(BOOL bPressed);

static int vid, pid;
static int openIndex = -1;
static ButtonStatusCallback callback;
static volatile LONG pressed;
/* Each open and close starts a new generation; a toggling thread of an older one ends. */
static volatile LONG generation;
static int releasedColor = -1, pressedColor = -1;

static DWORD WINAPI toggleButton(LPVOID ownGeneration)
{
  ButtonStatusCallback notify = callback;
  for (;;)
  {
    Sleep(2000);
    if (generation != (LONG)(INT_PTR)ownGeneration)
      return 0;
    pressed = !pressed;
    if (notify)
      notify(pressed);
  }
}

static int copyString(wchar_t *buffer, const wchar_t *text)
{
  /* The callers give 255 characters. */
  wcsncpy(buffer, text, 254);
  buffer[254] = L'\0';
  return (int)wcslen(buffer);
}

static int reportColor(const wchar_t *state, int *kept, int color)
{
  wchar_t text[96];
  const wchar_t *names[] = { L"off", L"red", L"?", L"green", L"blue" };
  *kept = color;
  swprintf(text, 96, L"ObsalinPushButtonWPLib stand-in: unit %d %ls colour %ls\n", openIndex, state,
           color >= -1 && color <= 3 ? names[color + 1] : L"?");
  OutputDebugStringW(text);
  return 1;
}

EXPORT int __stdcall ObsalinPushButtonWP_Init(int vID, int pID)
{
  vid = vID;
  pid = pID;
  return 1;
}

EXPORT int __stdcall ObsalinPushButtonWP_GetDeviceCount(void)
{
  return DEVICE_COUNT;
}

EXPORT int __stdcall ObsalinPushButtonWP_OpenDeviceCB(DWORD index, ButtonStatusCallback f)
{
  HANDLE thread;
  if (index >= DEVICE_COUNT)
    return 1;
  openIndex = (int)index;
  callback = f;
  pressed = FALSE;
  thread = CreateThread(NULL, 0, toggleButton, (LPVOID)(INT_PTR)InterlockedIncrement(&generation), 0, NULL);
  if (thread == NULL)
    return 1;
  CloseHandle(thread);
  return 0;
}

EXPORT int __stdcall ObsalinPushButtonWP_CloseDevice(void)
{
  /* Not waiting for the thread: its callback may be blocked on the caller's own UI thread. */
  InterlockedIncrement(&generation);
  openIndex = -1;
  return 1;
}

EXPORT int __stdcall ObsalinPushButtonWP_GetSerialNumber(wchar_t *szSerialNumber)
{
  wchar_t text[32];
  swprintf(text, 32, L"STUB%08d", openIndex + 1);
  return copyString(szSerialNumber, text);
}

EXPORT int __stdcall ObsalinPushButtonWP_GetManufacturerString(wchar_t *szManufacturerString)
{
  return copyString(szManufacturerString, L"Stand-in (no device)");
}

EXPORT int __stdcall ObsalinPushButtonWP_GetProductString(wchar_t *szProductString)
{
  return copyString(szProductString, L"Push button stand-in");
}

EXPORT int __stdcall ObsalinPushButtonWP_GetVidPid(int *vID, int *pID)
{
  *vID = vid;
  *pID = pid;
  return 1;
}

EXPORT int __stdcall ObsalinPushButtonWP_GetButtonStatus(BOOL *bPressed)
{
  *bPressed = pressed;
  return 1;
}

EXPORT int __stdcall ObsalinPushButtonWP_SetReleasedColor(int color)
{
  return reportColor(L"released", &releasedColor, color);
}

EXPORT int __stdcall ObsalinPushButtonWP_SetPressedColor(int color)
{
  return reportColor(L"pressed", &pressedColor, color);
}
