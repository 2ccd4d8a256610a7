/*
 * Stands in for MixerCtl.dll, the native library that wraps the system's audio device, which is
 * not here. One device for each data flow (render 0, capture 1) keeps a volume level (0 to 100,
 * starting at 50) and a mute flag; each change made through SetVolume or SetMute calls every
 * callback registered with RegistEndpointVolumeChanged. Nothing here changes the default device.
 *
 * The functions declared with PreserveSig = false return an HRESULT and take one more trailing
 * int* for the managed return value. BOOL arguments are 4 bytes.
 */
#include <stddef.h>

#ifdef _WIN32
#define MIXERCTL_API __declspec(dllexport)
#else
#define MIXERCTL_API
#endif

#define S_OK 0
#define E_INVALIDARG ((int)0x80070057)
#define FLOW_COUNT 2
#define CALLBACK_COUNT 16

typedef void (*FunctionNotify)(void);

typedef struct
{
    FunctionNotify items[CALLBACK_COUNT];
} CallbackList;

static int g_Volume[FLOW_COUNT] = { 50, 50 };
static int g_Mute[FLOW_COUNT];
static CallbackList g_VolumeCallbacks;
static CallbackList g_DeviceCallbacks;

/* Keeps the callback in the first free slot; a full list keeps no more. */
static void Add(CallbackList *list, FunctionNotify callback)
{
    for (int i = 0; i < CALLBACK_COUNT; i++)
    {
        if (list->items[i] == NULL)
        {
            list->items[i] = callback;
            return;
        }
    }
}

static void Remove(CallbackList *list, FunctionNotify callback)
{
    for (int i = 0; i < CALLBACK_COUNT; i++)
    {
        if (list->items[i] == callback)
        {
            list->items[i] = NULL;
            return;
        }
    }
}

static void NotifyVolumeChanged(void)
{
    for (int i = 0; i < CALLBACK_COUNT; i++)
    {
        if (g_VolumeCallbacks.items[i] != NULL)
        {
            g_VolumeCallbacks.items[i]();
        }
    }
}

/* Sets the managed return value to 0 and gives the HRESULT, which the caller turns into an
 * exception where it is not S_OK. */
static int Result(int hr, int *ret)
{
    *ret = 0;
    return hr;
}

static int ValidFlow(int flow)
{
    return flow >= 0 && flow < FLOW_COUNT;
}

MIXERCTL_API int Active(int flow, int *ret)
{
    return Result(ValidFlow(flow) ? S_OK : E_INVALIDARG, ret);
}

MIXERCTL_API int GetVolume(int flow, int *pVolume, int *ret)
{
    if (!ValidFlow(flow))
    {
        return Result(E_INVALIDARG, ret);
    }
    *pVolume = g_Volume[flow];
    return Result(S_OK, ret);
}

MIXERCTL_API int SetVolume(int flow, int volume, int *ret)
{
    if (!ValidFlow(flow) || volume < 0 || volume > 100)
    {
        return Result(E_INVALIDARG, ret);
    }
    g_Volume[flow] = volume;
    NotifyVolumeChanged();
    return Result(S_OK, ret);
}

MIXERCTL_API int GetMute(int flow, int *pbMute, int *ret)
{
    if (!ValidFlow(flow))
    {
        return Result(E_INVALIDARG, ret);
    }
    *pbMute = g_Mute[flow];
    return Result(S_OK, ret);
}

MIXERCTL_API int SetMute(int flow, int bMute, int *ret)
{
    if (!ValidFlow(flow))
    {
        return Result(E_INVALIDARG, ret);
    }
    g_Mute[flow] = bMute != 0;
    NotifyVolumeChanged();
    return Result(S_OK, ret);
}

MIXERCTL_API void RegistEndpointVolumeChanged(FunctionNotify callback)
{
    Add(&g_VolumeCallbacks, callback);
}

MIXERCTL_API void UnregistEndpointVolumeChanged(FunctionNotify callback)
{
    Remove(&g_VolumeCallbacks, callback);
}

MIXERCTL_API void RegistDefaultDeviceChanged(FunctionNotify callback)
{
    Add(&g_DeviceCallbacks, callback);
}

MIXERCTL_API void UnregistDefaultDeviceChanged(FunctionNotify callback)
{
    Remove(&g_DeviceCallbacks, callback);
}
