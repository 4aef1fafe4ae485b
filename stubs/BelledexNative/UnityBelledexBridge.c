/*
 * Stand-in for the native AR SDK's iOS side, which cannot be had: every UnityBelledexBridge_* function
 * that iOSBridge imports with DllImport("__Internal"), built as lib__Internal.so, the name this runtime
 * loads for "__Internal". It keeps what it is told: getters return what setters set, and the tracking
 * getters return what UnityBelledexBridge_SetTarget put in front of the camera. It counts every call
 * (UnityBelledexBridge_CallCount), keeps the licence key and never judges it valid, and sends no messages.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define MAX_FUNCTIONS 64

static const char *called[MAX_FUNCTIONS];
static int call_counts[MAX_FUNCTIONS];

static char *license_key;
static int device_position = 1;
static int focus_mode;
static int auto_focus_restriction;
static float zoom_level;
static float max_zoom_level;
static int flash_mode;

static char *target_name;
static float tracking_matrix[16];
static float projection_matrix[16];

static void count(const char *function)
{
    int i = 0;
    while (i < MAX_FUNCTIONS && called[i] != NULL && strcmp(called[i], function) != 0)
        i++;
    if (i < MAX_FUNCTIONS) {
        called[i] = function;
        call_counts[i]++;
    }
}

#define COUNTED count(__func__)

/* How often the function of that name was called. */
int UnityBelledexBridge_CallCount(const char *function)
{
    for (int i = 0; i < MAX_FUNCTIONS && called[i] != NULL; i++)
        if (strcmp(called[i], function) == 0)
            return call_counts[i];
    return 0;
}

/* Puts a target with its two column-major 4x4 matrices in front of the camera; a NULL name clears it. */
void UnityBelledexBridge_SetTarget(const char *name, const float *trackingMatrix, const float *projectionMatrix)
{
    free(target_name);
    target_name = name != NULL ? strdup(name) : NULL;
    if (name != NULL) {
        memcpy(tracking_matrix, trackingMatrix, sizeof tracking_matrix);
        memcpy(projection_matrix, projectionMatrix, sizeof projection_matrix);
    }
}

void UnityBelledexBridge_InstantiateBelledexNativeSDK(const char *licenseKey, const char *trackerManagerName)
{
    COUNTED;
    free(license_key);
    license_key = licenseKey != NULL ? strdup(licenseKey) : NULL;
}

void UnityBelledexBridge_DestroyBelledexNativeSDK(void) { COUNTED; }
void UnityBelledexBridge_StartBelledexNativeSDK(int offscreenRenderingTextureId) { COUNTED; }
void UnityBelledexBridge_StopBelledexNativeSDK(void) { COUNTED; }
void UnityBelledexBridge_Update(void) { COUNTED; }
void UnityBelledexBridge_SetOrientation(void) { COUNTED; }

/* is3DTracker is marshalled as a 4-byte boolean. */
void UnityBelledexBridge_InstantiateClientTracker(const char *wtcPath, const char *targetsForExtendedTracking, int is3DTracker, int64_t id) { COUNTED; }
void UnityBelledexBridge_DestroyClientTracker(int64_t id) { COUNTED; }
void UnityBelledexBridge_InstantiateCloudTracker(const char *token, const char *wtcId, const char *targetsForExtendedTracking, int64_t id) { COUNTED; }
void UnityBelledexBridge_DestroyCloudTracker(int64_t id) { COUNTED; }
void UnityBelledexBridge_ActivateTracker(int64_t id) { COUNTED; }
void UnityBelledexBridge_DeactivateTracker(int64_t id) { COUNTED; }

void UnityBelledexBridge_StartContinuousRecognition(double interval) { COUNTED; }
void UnityBelledexBridge_StopContinuousRecognition(void) { COUNTED; }
void UnityBelledexBridge_Recognize(void) { COUNTED; }

void UnityBelledexBridge_StartTrackingMapRecording(void) { COUNTED; }
void UnityBelledexBridge_StopTrackingMapRecording(const char *trackingMapName) { COUNTED; }

int UnityBelledexBridge_GetCaptureDevicePosition(void) { COUNTED; return device_position; }
void UnityBelledexBridge_SetCaptureDevicePosition(int newDevicePosition) { COUNTED; device_position = newDevicePosition; }
int UnityBelledexBridge_GetCaptureFocusMode(void) { COUNTED; return focus_mode; }
void UnityBelledexBridge_SetCaptureFocusMode(int newFocusMode) { COUNTED; focus_mode = newFocusMode; }
int UnityBelledexBridge_GetCaptureAutoFocusRestriction(void) { COUNTED; return auto_focus_restriction; }
void UnityBelledexBridge_SetCaptureAutoFocusRestriction(int newAutoFocusRestriction) { COUNTED; auto_focus_restriction = newAutoFocusRestriction; }
float UnityBelledexBridge_GetCaptureZoomLevel(void) { COUNTED; return zoom_level; }
void UnityBelledexBridge_SetCaptureZoomLevel(float newZoomLevel) { COUNTED; zoom_level = newZoomLevel; }
float UnityBelledexBridge_GetCaptureMaxZoomLevel(void) { COUNTED; return max_zoom_level; }
int UnityBelledexBridge_GetCaptureFlashMode(void) { COUNTED; return flash_mode; }
void UnityBelledexBridge_SetCaptureFlashMode(int newFlashMode) { COUNTED; flash_mode = newFlashMode; }

/* A malloc'd copy of the target's name, which the marshaller frees; NULL when nothing is in front of the camera. */
char *UnityBelledexBridge_GetTrackingData(void)
{
    COUNTED;
    return target_name != NULL ? strdup(target_name) : NULL;
}

/*
 * With a NULL buffer and length 0: writes the byte count to written (0 when nothing is in front of the
 * camera). Otherwise copies the matrix, writes and returns the bytes written; -1 when the buffer is too small.
 */
static int copy_matrix(const float *matrix, void *buffer, int length, int *written)
{
    int size = target_name != NULL ? (int)(16 * sizeof(float)) : 0;
    if (buffer == NULL && length == 0) {
        *written = size;
        return 0;
    }
    if (length < size) {
        *written = 0;
        return -1;
    }
    memcpy(buffer, matrix, size);
    *written = size;
    return size;
}

int UnityBelledexBridge_GetProjectionMatrix(void *buffer, int length, int *written)
{
    COUNTED;
    return copy_matrix(projection_matrix, buffer, length, written);
}

int UnityBelledexBridge_GetTrackingMatrix(void *buffer, int length, int *written)
{
    COUNTED;
    return copy_matrix(tracking_matrix, buffer, length, written);
}
