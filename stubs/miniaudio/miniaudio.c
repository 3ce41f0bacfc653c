/*
 * Stand-in for the native miniaudio library (libminiaudio.so) and the machine's sound devices.
 * It exports what MIROLOR.Sdk.Net/src/Core/Audio/Interop/MiniAudioNative.cs imports and offers
 * one backend (PulseAudio) with one capture and two playback devices. A started device runs its
 * own thread that calls the data callback once per period (960 frames = 20 ms at 48 kHz):
 *   MINIAUDIO_CAPTURE_FILE  raw float32 samples (interleaved, native endianness) that capture
 *                           devices hand to the callback, from the start and in a loop;
 *                           silence when unset or unreadable.
 *   MINIAUDIO_PLAYBACK_DIR  folder where each playback device appends what the callback writes,
 *                           as raw float32, to <device id>.f32; discarded when unset.
 * Both are read when a device starts.
 * Build: gcc -O2 -shared -fPIC -o libminiaudio.so miniaudio.c -lpthread
 */
#define _GNU_SOURCE
#include "miniaudio.h"

#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdatomic.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

struct ma_device {
    ma_context* pContext;
    ma_device_type type;
    ma_bool32 isInitialized;
    ma_device_data_proc onData;
    ma_device_notification_proc onNotification;
    ma_uint32 sampleRate;
    ma_uint32 channels;
    ma_uint32 periodSizeInFrames;
    char id[256];
    char name[257];
    pthread_t thread;
    atomic_int running;
    FILE* pFile;
    float* pBuffer;
};

static const struct {
    ma_device_type type;
    const char* id;
    const char* name;
    ma_uint32 channels;
} g_devices[] = {
    { ma_device_type_playback, "standin-headset", "Stand-in Headset", 2 },
    { ma_device_type_playback, "standin-speakers", "Stand-in Speakers", 2 },
    { ma_device_type_capture, "standin-microphone", "Stand-in Microphone", 1 },
};
#define DEVICE_COUNT (sizeof(g_devices) / sizeof(g_devices[0]))

static const char* g_backendNames[] = {
    "WASAPI", "DirectSound", "WinMM", "Core Audio", "sndio", "audio(4)", "OSS", "PulseAudio",
    "ALSA", "JACK", "AAudio", "OpenSL|ES", "Web Audio", "Custom", "Null"
};

static void ma_log_postf(ma_log* pLog, ma_uint32 level, const char* format, ...)
{
    char message[512];
    va_list args;
    ma_uint32 i;

    /* A log that was never initialised is zeroed memory and has no callbacks. */
    if (pLog == NULL || pLog->callbackCount > MA_MAX_LOG_CALLBACKS) {
        return;
    }
    va_start(args, format);
    vsnprintf(message, sizeof(message) - 1, format, args);
    va_end(args);
    strcat(message, "\n");
    for (i = 0; i < pLog->callbackCount; i++) {
        if (pLog->callbacks[i].onLog != NULL) {
            pLog->callbacks[i].onLog(pLog->callbacks[i].pUserData, level, message);
        }
    }
}

void* ma_allocate_type(ma_allocation_type type)
{
    switch (type) {
        case ma_allocation_type_context: return calloc(1, sizeof(ma_context));
        case ma_allocation_type_device:  return calloc(1, sizeof(ma_device));
        case ma_allocation_type_log:     return calloc(1, sizeof(ma_log));
        default: return NULL;
    }
}

void ma_deallocate_type(void* pData)
{
    free(pData);
}

ma_result ma_log_init(const ma_allocation_callbacks* pAllocationCallbacks, ma_log* pLog)
{
    (void)pAllocationCallbacks;
    if (pLog == NULL) {
        return MA_INVALID_ARGS;
    }
    memset(pLog, 0, sizeof(*pLog));
    return MA_SUCCESS;
}

void ma_log_uninit(ma_log* pLog)
{
    if (pLog != NULL) {
        pLog->callbackCount = 0;
    }
}

ma_result ma_log_register_callback(ma_log* pLog, ma_log_callback callback)
{
    if (pLog == NULL || callback.onLog == NULL) {
        return MA_INVALID_ARGS;
    }
    if (pLog->callbackCount >= MA_MAX_LOG_CALLBACKS) {
        return MA_OUT_OF_MEMORY;
    }
    pLog->callbacks[pLog->callbackCount++] = callback;
    return MA_SUCCESS;
}

ma_result ma_get_enabled_backends(ma_backend* pBackends, size_t backendCap, size_t* pBackendCount)
{
    if (pBackendCount == NULL) {
        return MA_INVALID_ARGS;
    }
    *pBackendCount = 0;
    if (pBackends == NULL || backendCap < 1) {
        return MA_INVALID_ARGS;
    }
    pBackends[0] = ma_backend_pulseaudio;
    *pBackendCount = 1;
    return MA_SUCCESS;
}

const char* ma_get_backend_name(ma_backend backend)
{
    if ((unsigned)backend >= sizeof(g_backendNames) / sizeof(g_backendNames[0])) {
        return "Unknown";
    }
    return g_backendNames[backend];
}

ma_context_config ma_context_config_init(void)
{
    ma_context_config config;
    memset(&config, 0, sizeof(config));
    return config;
}

static void fill_device_infos(ma_context* pContext)
{
    ma_uint32 playback = 0, capture = 0;
    size_t i;

    memset(pContext->playbackInfos, 0, sizeof(pContext->playbackInfos));
    memset(pContext->captureInfos, 0, sizeof(pContext->captureInfos));
    for (i = 0; i < DEVICE_COUNT; i++) {
        ma_device_info* pInfo = g_devices[i].type == ma_device_type_playback
            ? &pContext->playbackInfos[playback++]
            : &pContext->captureInfos[capture++];
        snprintf(pInfo->id.custom, sizeof(pInfo->id.custom), "%s", g_devices[i].id);
        snprintf(pInfo->name, sizeof(pInfo->name), "%s", g_devices[i].name);
        /* The first device of each kind is the default. */
        pInfo->isDefault = (g_devices[i].type == ma_device_type_playback ? playback : capture) == 1;
        pInfo->nativeDataFormatCount = 1;
        pInfo->nativeDataFormats[0].format = ma_format_f32;
        pInfo->nativeDataFormats[0].channels = g_devices[i].channels;
        pInfo->nativeDataFormats[0].sampleRate = 48000;
    }
}

ma_result ma_context_init(const ma_backend backends[], ma_uint32 backendCount, const ma_context_config* pConfig, ma_context* pContext)
{
    ma_log* pLog;
    ma_uint32 i;

    if (pContext == NULL) {
        return MA_INVALID_ARGS;
    }
    pLog = pConfig != NULL ? pConfig->pLog : NULL;
    memset(pContext, 0, sizeof(*pContext));
    pContext->pLog = pLog;

    /* No list means the default order, in which the one backend here comes first. */
    for (i = 0; backends != NULL && i < backendCount; i++) {
        if (backends[i] == ma_backend_pulseaudio) {
            break;
        }
        ma_log_postf(pLog, MA_LOG_LEVEL_WARNING, "Backend %s is not available", ma_get_backend_name(backends[i]));
    }
    if (backends != NULL && backendCount > 0 && i == backendCount) {
        ma_log_postf(pLog, MA_LOG_LEVEL_ERROR, "Failed to initialize a backend");
        return MA_NO_BACKEND;
    }

    pContext->backend = ma_backend_pulseaudio;
    fill_device_infos(pContext);
    pContext->isInitialized = 1;
    ma_log_postf(pLog, MA_LOG_LEVEL_INFO, "Context initialized with backend %s", ma_get_backend_name(pContext->backend));
    return MA_SUCCESS;
}

ma_result ma_context_uninit(ma_context* pContext)
{
    if (pContext == NULL) {
        return MA_INVALID_ARGS;
    }
    pContext->isInitialized = 0;
    return MA_SUCCESS;
}

ma_result ma_context_get_devices(ma_context* pContext, ma_device_info** ppPlaybackDeviceInfos, ma_uint32* pPlaybackDeviceCount,
                                 ma_device_info** ppCaptureDeviceInfos, ma_uint32* pCaptureDeviceCount)
{
    if (pContext == NULL || !pContext->isInitialized) {
        return MA_INVALID_OPERATION;
    }
    /* The arrays belong to the context and are rewritten on each enumeration. */
    fill_device_infos(pContext);
    if (ppPlaybackDeviceInfos != NULL) *ppPlaybackDeviceInfos = pContext->playbackInfos;
    if (pPlaybackDeviceCount != NULL)  *pPlaybackDeviceCount = MA_STANDIN_PLAYBACK_COUNT;
    if (ppCaptureDeviceInfos != NULL)  *ppCaptureDeviceInfos = pContext->captureInfos;
    if (pCaptureDeviceCount != NULL)   *pCaptureDeviceCount = MA_STANDIN_CAPTURE_COUNT;
    return MA_SUCCESS;
}

ma_device_config ma_device_config_init(ma_device_type deviceType)
{
    ma_device_config config;
    memset(&config, 0, sizeof(config));
    config.deviceType = deviceType;
    return config;
}

ma_result ma_device_init(ma_context* pContext, const ma_device_config* pConfig, ma_device* pDevice)
{
    const ma_device_stream_config* pStream;
    size_t i;

    if (pContext == NULL || pConfig == NULL || pDevice == NULL) {
        return MA_INVALID_ARGS;
    }
    if (!pContext->isInitialized) {
        return MA_INVALID_OPERATION;
    }
    if (pConfig->deviceType != ma_device_type_playback && pConfig->deviceType != ma_device_type_capture) {
        ma_log_postf(pContext->pLog, MA_LOG_LEVEL_ERROR, "Device type %d is not supported", (int)pConfig->deviceType);
        return MA_INVALID_ARGS;
    }
    pStream = pConfig->deviceType == ma_device_type_playback ? &pConfig->playback : &pConfig->capture;
    if (pStream->format != ma_format_unknown && pStream->format != ma_format_f32) {
        return MA_FORMAT_NOT_SUPPORTED;
    }

    /* No id selects the default device of that kind: the first one listed. */
    for (i = 0; i < DEVICE_COUNT; i++) {
        if (g_devices[i].type == pConfig->deviceType
            && (pStream->pDeviceID == NULL || strncmp(pStream->pDeviceID->custom, g_devices[i].id, sizeof(ma_device_id)) == 0)) {
            break;
        }
    }
    if (i == DEVICE_COUNT) {
        ma_log_postf(pContext->pLog, MA_LOG_LEVEL_ERROR, "No such device: %.255s", pStream->pDeviceID->custom);
        return MA_DOES_NOT_EXIST;
    }

    memset(pDevice, 0, sizeof(*pDevice));
    pDevice->pContext = pContext;
    pDevice->type = pConfig->deviceType;
    pDevice->onData = pConfig->dataCallback;
    pDevice->onNotification = pConfig->notificationCallback;
    pDevice->sampleRate = pConfig->sampleRate != 0 ? pConfig->sampleRate : 48000;
    pDevice->channels = pStream->channels != 0 ? pStream->channels : g_devices[i].channels;
    pDevice->periodSizeInFrames = pConfig->periodSizeInFrames != 0 ? pConfig->periodSizeInFrames
        : pDevice->sampleRate * (pConfig->periodSizeInMilliseconds != 0 ? pConfig->periodSizeInMilliseconds : 10) / 1000;
    snprintf(pDevice->id, sizeof(pDevice->id), "%s", g_devices[i].id);
    snprintf(pDevice->name, sizeof(pDevice->name), "%s", g_devices[i].name);
    pDevice->pBuffer = calloc((size_t)pDevice->periodSizeInFrames * pDevice->channels, sizeof(float));
    if (pDevice->pBuffer == NULL) {
        return MA_OUT_OF_MEMORY;
    }
    pDevice->isInitialized = 1;
    ma_log_postf(pContext->pLog, MA_LOG_LEVEL_INFO, "Device \"%s\" initialized: %u Hz, %u channel(s), %u frames per period",
        pDevice->name, pDevice->sampleRate, pDevice->channels, pDevice->periodSizeInFrames);
    return MA_SUCCESS;
}

static void notify(ma_device* pDevice, ma_device_notification_type type)
{
    ma_device_notification notification;
    if (pDevice->onNotification != NULL) {
        memset(&notification, 0, sizeof(notification));
        notification.pDevice = pDevice;
        notification.type = type;
        pDevice->onNotification(&notification);
    }
}

/* Fills one capture period from the file, starting over at its end. */
static void read_capture(ma_device* pDevice, size_t count)
{
    size_t done = 0, got;
    int rewound = 0;

    memset(pDevice->pBuffer, 0, count * sizeof(float));
    while (pDevice->pFile != NULL && done < count) {
        got = fread(pDevice->pBuffer + done, sizeof(float), count - done, pDevice->pFile);
        done += got;
        if (done < count) {
            if (got == 0 && rewound) {
                break; /* empty file: silence */
            }
            rewind(pDevice->pFile);
            rewound = 1;
        }
    }
}

static void* device_thread(void* pUserData)
{
    ma_device* pDevice = (ma_device*)pUserData;
    size_t count = (size_t)pDevice->periodSizeInFrames * pDevice->channels;
    long long periodNs = (long long)pDevice->periodSizeInFrames * 1000000000LL / pDevice->sampleRate;
    struct timespec next;

    notify(pDevice, ma_device_notification_type_started);
    clock_gettime(CLOCK_MONOTONIC, &next);
    while (atomic_load(&pDevice->running)) {
        if (pDevice->type == ma_device_type_capture) {
            read_capture(pDevice, count);
            if (pDevice->onData != NULL) {
                pDevice->onData(pDevice, NULL, pDevice->pBuffer, pDevice->periodSizeInFrames);
            }
        } else {
            memset(pDevice->pBuffer, 0, count * sizeof(float));
            if (pDevice->onData != NULL) {
                pDevice->onData(pDevice, pDevice->pBuffer, NULL, pDevice->periodSizeInFrames);
            }
            if (pDevice->pFile != NULL) {
                fwrite(pDevice->pBuffer, sizeof(float), count, pDevice->pFile);
                fflush(pDevice->pFile);
            }
        }

        next.tv_nsec += periodNs;
        while (next.tv_nsec >= 1000000000L) {
            next.tv_nsec -= 1000000000L;
            next.tv_sec++;
        }
        while (clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &next, NULL) == EINTR) {
        }
    }
    return NULL;
}

ma_result ma_device_start(ma_device* pDevice)
{
    const char* path;
    char filePath[4096];

    if (pDevice == NULL || !pDevice->isInitialized) {
        return MA_DEVICE_NOT_INITIALIZED;
    }
    if (atomic_load(&pDevice->running)) {
        return MA_SUCCESS;
    }

    if (pDevice->type == ma_device_type_capture) {
        path = getenv("MINIAUDIO_CAPTURE_FILE");
        if (path != NULL && path[0] != '\0') {
            snprintf(filePath, sizeof(filePath), "%s", path);
            pDevice->pFile = fopen(filePath, "rb");
        }
    } else {
        path = getenv("MINIAUDIO_PLAYBACK_DIR");
        if (path != NULL && path[0] != '\0') {
            snprintf(filePath, sizeof(filePath), "%s/%s.f32", path, pDevice->id);
            pDevice->pFile = fopen(filePath, "ab");
        }
    }
    if (path != NULL && path[0] != '\0' && pDevice->pFile == NULL) {
        ma_log_postf(pDevice->pContext->pLog, MA_LOG_LEVEL_WARNING, "Device \"%s\": cannot open %s: %s",
            pDevice->name, filePath, strerror(errno));
    }

    atomic_store(&pDevice->running, 1);
    if (pthread_create(&pDevice->thread, NULL, device_thread, pDevice) != 0) {
        atomic_store(&pDevice->running, 0);
        if (pDevice->pFile != NULL) {
            fclose(pDevice->pFile);
            pDevice->pFile = NULL;
        }
        return MA_FAILED_TO_CREATE_THREAD;
    }
    ma_log_postf(pDevice->pContext->pLog, MA_LOG_LEVEL_INFO, "Device \"%s\" started", pDevice->name);
    return MA_SUCCESS;
}

ma_result ma_device_stop(ma_device* pDevice)
{
    if (pDevice == NULL || !pDevice->isInitialized) {
        return MA_DEVICE_NOT_INITIALIZED;
    }
    if (!atomic_exchange(&pDevice->running, 0)) {
        return MA_SUCCESS;
    }
    pthread_join(pDevice->thread, NULL);
    if (pDevice->pFile != NULL) {
        fclose(pDevice->pFile);
        pDevice->pFile = NULL;
    }
    notify(pDevice, ma_device_notification_type_stopped);
    ma_log_postf(pDevice->pContext->pLog, MA_LOG_LEVEL_INFO, "Device \"%s\" stopped", pDevice->name);
    return MA_SUCCESS;
}

void ma_device_uninit(ma_device* pDevice)
{
    if (pDevice == NULL || !pDevice->isInitialized) {
        return;
    }
    ma_device_stop(pDevice);
    free(pDevice->pBuffer);
    pDevice->pBuffer = NULL;
    pDevice->isInitialized = 0;
}
