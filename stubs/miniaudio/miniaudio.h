/*
 * Stand-in for the native miniaudio library (libminiaudio.so) and the machine's sound devices.
 * The layouts mirror the managed declarations in
 * MIROLOR.Sdk.Net/src/Core/Audio/Interop/ (MiniAudioNative.cs, ma_structs.cs, ma_enums.cs,
 * ma_log_callback.cs): field order and types must stay identical, as the structs cross the
 * boundary by value and through pointers. Only fixed-size types and pointers are used, so the
 * layout is the same on every LP64 target (x86-64, Arm64).
 */
#ifndef MINIAUDIO_STANDIN_H
#define MINIAUDIO_STANDIN_H

#include <stddef.h>
#include <stdint.h>

typedef uint8_t  ma_uint8;
typedef uint32_t ma_uint32;
typedef int32_t  ma_int32;
typedef ma_uint32 ma_bool32;

typedef enum {
    MA_SUCCESS = 0,
    MA_ERROR = -1,
    MA_INVALID_ARGS = -2,
    MA_INVALID_OPERATION = -3,
    MA_OUT_OF_MEMORY = -4,
    MA_DOES_NOT_EXIST = -7,
    MA_FORMAT_NOT_SUPPORTED = -200,
    MA_NO_BACKEND = -203,
    MA_DEVICE_NOT_INITIALIZED = -301,
    MA_FAILED_TO_CREATE_THREAD = -306
} ma_result;

typedef enum {
    ma_backend_wasapi, ma_backend_dsound, ma_backend_winmm, ma_backend_coreaudio, ma_backend_sndio,
    ma_backend_audio4, ma_backend_oss, ma_backend_pulseaudio, ma_backend_alsa, ma_backend_jack,
    ma_backend_aaudio, ma_backend_opensl, ma_backend_webaudio, ma_backend_custom, ma_backend_null
} ma_backend;

typedef enum {
    ma_device_type_playback = 1, ma_device_type_capture = 2,
    ma_device_type_duplex = 3, ma_device_type_loopback = 4
} ma_device_type;

typedef enum { ma_format_unknown = 0, ma_format_u8, ma_format_s16, ma_format_s24, ma_format_s32, ma_format_f32 } ma_format;

typedef enum {
    ma_device_notification_type_started, ma_device_notification_type_stopped,
    ma_device_notification_type_rerouted, ma_device_notification_type_interruption_began,
    ma_device_notification_type_interruption_ended, ma_device_notification_type_unlocked
} ma_device_notification_type;

/* What the wrapper's ma_allocate_type can allocate. */
typedef enum { ma_allocation_type_context, ma_allocation_type_device, ma_allocation_type_log } ma_allocation_type;

#define MA_MAX_LOG_CALLBACKS 4
#define MA_LOG_LEVEL_ERROR   1
#define MA_LOG_LEVEL_WARNING 2
#define MA_LOG_LEVEL_INFO    3
#define MA_LOG_LEVEL_DEBUG   4

typedef void (*ma_log_callback_proc)(void* pUserData, ma_uint32 level, const char* pMessage);

/* ma_log_callback.cs: passed by value. */
typedef struct {
    ma_log_callback_proc onLog;
    void* pUserData;
} ma_log_callback;

typedef struct {
    ma_log_callback callbacks[MA_MAX_LOG_CALLBACKS];
    ma_uint32 callbackCount;
} ma_log;

typedef struct {
    void* pUserData;
    void* onMalloc;
    void* onRealloc;
    void* onFree;
} ma_allocation_callbacks;

/* ma_context_config (ma_structs.cs). */
typedef struct {
    ma_log* pLog;
    ma_int32 threadPriority;
    size_t threadStackSize;
    void* pUserData;
    ma_allocation_callbacks allocationCallbacks;
    void* dsoundHWnd;
    ma_uint32 alsaUseVerboseDeviceEnumeration;
    const char* pulseApplicationName;
    const char* pulseServerName;
    ma_uint32 pulseTryAutoSpawn;
    ma_int32 coreaudioSessionCategory;
    ma_uint32 coreaudioSessionCategoryOptions;
    ma_uint32 coreaudioNoAudioSessionActivate;
    ma_uint32 coreaudioNoAudioSessionDeactivate;
    const char* jackClientName;
    ma_uint32 jackTryStartServer;
} ma_context_config;

/* ma_device_id: a 256-byte union; this backend uses it as a NUL-terminated UTF-8 string. */
typedef union {
    char custom[256];
} ma_device_id;

/* ma_device_info (ma_structs.cs): the name holds 257 bytes there. */
typedef struct {
    ma_device_id id;
    char name[257];
    ma_bool32 isDefault;
    ma_uint32 nativeDataFormatCount;
    struct {
        ma_format format;
        ma_uint32 channels;
        ma_uint32 sampleRate;
        ma_uint32 flags;
    } nativeDataFormats[64];
} ma_device_info;

typedef struct {
    ma_format format;
    ma_uint32 channels;
    ma_uint32 sampleRateIn;
    ma_uint32 sampleRateOut;
    ma_int32 algorithm;
    void* pBackendVTable;
    void* pBackendUserData;
    ma_uint32 linearLpfOrder;
} ma_resampler_config;

typedef struct ma_device ma_device;

/* ma_device_notification: the device pointer at offset 0, the type at offset 8. */
typedef struct {
    ma_device* pDevice;
    ma_device_notification_type type;
    ma_int32 reserved;
} ma_device_notification;

typedef void (*ma_device_data_proc)(ma_device* pDevice, void* pOutput, const void* pInput, ma_uint32 frameCount);
typedef void (*ma_device_notification_proc)(const ma_device_notification* pNotification);

typedef struct {
    const ma_device_id* pDeviceID;
    ma_format format;
    ma_uint32 channels;
    ma_uint8* pChannelMap;
    ma_int32 channelMixMode;
    ma_bool32 calculateLFEFromSpatialChannels;
    ma_int32 shareMode;
} ma_device_stream_config;

/* ma_device_config (MiniAudioNative.cs), returned by value by ma_device_config_init. */
typedef struct {
    ma_device_type deviceType;
    ma_uint32 sampleRate;
    ma_uint32 periodSizeInFrames;
    ma_uint32 periodSizeInMilliseconds;
    ma_uint32 periods;
    ma_int32 performanceProfile;
    ma_uint8 noPreSilencedOutputBuffer;
    ma_uint8 noClip;
    ma_uint8 noDisableDenormals;
    ma_uint8 noFixedSizedCallback;
    ma_device_data_proc dataCallback;
    ma_device_notification_proc notificationCallback;
    void* stopCallback;
    void* pUserData;
    ma_resampler_config resampling;
    ma_device_stream_config playback;
    ma_device_stream_config capture;
    struct {
        ma_int32 usage;
        ma_uint8 noAutoConvertSRC;
        ma_uint8 noDefaultQualitySRC;
        ma_uint8 noAutoStreamRouting;
        ma_uint8 noHardwareOffloading;
        ma_uint32 loopbackProcessID;
        ma_uint8 loopbackProcessExclude;
    } wasapi;
    struct {
        ma_bool32 noMMap;
        ma_bool32 noAutoFormat;
        ma_bool32 noAutoChannels;
        ma_bool32 noAutoResample;
    } alsa;
    struct {
        const char* pStreamNamePlayback;
        const char* pStreamNameCapture;
        ma_int32 channelMap;
    } pulse;
    struct {
        ma_bool32 allowNominalSampleRateChange;
    } coreaudio;
    struct {
        ma_int32 streamType;
        ma_int32 recordingPreset;
        ma_bool32 enableCompatibilityWorkarounds;
    } opensl;
    struct {
        ma_int32 usage;
        ma_int32 contentType;
        ma_int32 inputPreset;
        ma_int32 allowedCapturePolicy;
        ma_bool32 noAutoStartAfterReroute;
        ma_bool32 enableCompatibilityWorkarounds;
        ma_bool32 allowSetBufferCapacity;
    } aaudio;
} ma_device_config;

/* The stand-in's devices: one capture, two playback. */
#define MA_STANDIN_PLAYBACK_COUNT 2
#define MA_STANDIN_CAPTURE_COUNT  1

/* ma_context: the SDK reads the backend at offset 0 (soundeffectplayer.cs). */
typedef struct {
    ma_backend backend;
    ma_bool32 isInitialized;
    ma_log* pLog;
    ma_device_info playbackInfos[MA_STANDIN_PLAYBACK_COUNT];
    ma_device_info captureInfos[MA_STANDIN_CAPTURE_COUNT];
} ma_context;

void* ma_allocate_type(ma_allocation_type type);
void ma_deallocate_type(void* pData);

ma_result ma_log_init(const ma_allocation_callbacks* pAllocationCallbacks, ma_log* pLog);
void ma_log_uninit(ma_log* pLog);
ma_result ma_log_register_callback(ma_log* pLog, ma_log_callback callback);

ma_result ma_get_enabled_backends(ma_backend* pBackends, size_t backendCap, size_t* pBackendCount);
const char* ma_get_backend_name(ma_backend backend);

ma_context_config ma_context_config_init(void);
ma_result ma_context_init(const ma_backend backends[], ma_uint32 backendCount, const ma_context_config* pConfig, ma_context* pContext);
ma_result ma_context_uninit(ma_context* pContext);
ma_result ma_context_get_devices(ma_context* pContext, ma_device_info** ppPlaybackDeviceInfos, ma_uint32* pPlaybackDeviceCount,
                                 ma_device_info** ppCaptureDeviceInfos, ma_uint32* pCaptureDeviceCount);

ma_device_config ma_device_config_init(ma_device_type deviceType);
ma_result ma_device_init(ma_context* pContext, const ma_device_config* pConfig, ma_device* pDevice);
void ma_device_uninit(ma_device* pDevice);
ma_result ma_device_start(ma_device* pDevice);
ma_result ma_device_stop(ma_device* pDevice);

#endif
