/*
 * Forwards each IPlatformBridge member to a native function linked into the app, declared with
 * DllImport("__Internal") and an explicit EntryPoint per symbol. Most members are one-line
 * pass-throughs using default marshalling for strings and numbers. UpdateScreenRotation keeps the
 * last seen Input.deviceOrientation and only calls the native setter when it changes or when
 * forced. The two matrix getters use a two-step buffer protocol: a sizing call with no buffer,
 * then a call that fills unmanaged memory, which is copied into a managed float array and freed.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

namespace Belledex
{
    /// <summary>
    /// Sealed and internal; its only instance state is the cached orientation below.
    /// </summary>
    internal sealed class iOSBridge : IPlatformBridge
    {
        /// <summary>
        /// Starts at 0, DeviceOrientation.Unknown, so the first update with any known orientation
        /// calls the native setter; while the device keeps reporting Unknown, only forceResize
        /// triggers it.
        /// </summary>
        private DeviceOrientation _deviceOrientation = 0;

        /// <summary>
        /// "__Internal" resolves against code statically linked into the app binary rather than a
        /// separate library; EntryPoint names the exact native symbol.
        /// </summary>
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_InstantiateBelledexNativeSDK")]
        private static extern void UnityBelledexBridge_InstantiateBelledexNativeSDK(string licenseKey, string trackerManagerName);
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_DestroyBelledexNativeSDK")]
        private static extern void UnityBelledexBridge_DestroyBelledexNativeSDK();
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_StartBelledexNativeSDK")]
        private static extern void UnityBelledexBridge_StartBelledexNativeSDK(int offscreenRenderingTextureId);
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_StopBelledexNativeSDK")]
        private static extern void UnityBelledexBridge_StopBelledexNativeSDK();
        /// <summary>
        /// Unlike the Android bridge, the per-update call passes no resolution.
        /// </summary>
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_Update")]
        private static extern void UnityBelledexBridge_Update();
        /// <summary>
        /// Takes no arguments; the cached orientation is used only for change detection on the
        /// managed side.
        /// </summary>
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_SetOrientation")]
        private static extern void UnityBelledexBridge_SetOrientation();
        
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_InstantiateClientTracker")]
        private static extern void UnityBelledexBridge_InstantiateClientTracker(string wtcPath, string targetsForExtendedTracking, bool is3DTracker, long id);
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_DestroyClientTracker")]
        private static extern void UnityBelledexBridge_DestroyClientTracker(long id);
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_InstantiateCloudTracker")]
        private static extern void UnityBelledexBridge_InstantiateCloudTracker(string token, string wtcId, string targetsForExtendedTracking, long id);
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_DestroyCloudTracker")]
        private static extern void UnityBelledexBridge_DestroyCloudTracker(long id);
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_ActivateTracker")]
        private static extern void UnityBelledexBridge_ActivateTracker(long id);
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_DeactivateTracker")]
        private static extern void UnityBelledexBridge_DeactivateTracker(long id);

        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_StartContinuousRecognition")]
        private static extern void UnityBelledexBridge_StartContinuousRecognition(double interval);
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_StopContinuousRecognition")]
        private static extern void UnityBelledexBridge_StopContinuousRecognition();
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_Recognize")]
        private static extern void UnityBelledexBridge_Recognize();
        
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_StartTrackingMapRecording")]
        private static extern void UnityBelledexBridge_StartTrackingMapRecording();
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_StopTrackingMapRecording")]
        private static extern void UnityBelledexBridge_StopTrackingMapRecording(string trackingMapName);
        
        /// <summary>
        /// Capture settings are passed as plain int and float values with no conversion here.
        /// </summary>
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_GetCaptureDevicePosition")]
        private static extern int UnityBelledexBridge_GetCaptureDevicePosition();
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_SetCaptureDevicePosition")]
        private static extern void UnityBelledexBridge_SetCaptureDevicePosition(int newDevicePosition);
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_GetCaptureFocusMode")]
        private static extern int UnityBelledexBridge_GetCaptureFocusMode();
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_SetCaptureFocusMode")]
        private static extern void UnityBelledexBridge_SetCaptureFocusMode(int newFocusMode);
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_GetCaptureAutoFocusRestriction")]
        private static extern int UnityBelledexBridge_GetCaptureAutoFocusRestriction();
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_SetCaptureAutoFocusRestriction")]
        private static extern void UnityBelledexBridge_SetCaptureAutoFocusRestriction(int newAutoFocusRestriction);
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_GetCaptureZoomLevel")]
        private static extern float UnityBelledexBridge_GetCaptureZoomLevel();
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_SetCaptureZoomLevel")]
        private static extern void UnityBelledexBridge_SetCaptureZoomLevel(float newZoomLevel);
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_GetCaptureMaxZoomLevel")]
        private static extern float UnityBelledexBridge_GetCaptureMaxZoomLevel();
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_GetCaptureFlashMode")]
        private static extern int UnityBelledexBridge_GetCaptureFlashMode();
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_SetCaptureFlashMode")]
        private static extern void UnityBelledexBridge_SetCaptureFlashMode(int newFlashMode);

        /// <summary>
        /// The returned string is marshalled by the runtime into a managed string.
        /// </summary>
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_GetTrackingData")]
        private static extern string UnityBelledexBridge_GetTrackingData();

        /// <summary>
        /// Takes a buffer pointer, its length in bytes and an out count of bytes written; a return
        /// of -1 is treated as failure by the callers below.
        /// </summary>
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_GetProjectionMatrix")]
        private static extern int UnityBelledexBridge_GetProjectionMatrix([In, Out] IntPtr buffer, [In] int length, out int written);
        [DllImport ("__Internal", EntryPoint="UnityBelledexBridge_GetTrackingMatrix")]
        private static extern int UnityBelledexBridge_GetTrackingMatrix([In, Out] IntPtr buffer, [In] int length, out int written);

        void IPlatformBridge.InstantiateBelledexNativeSDK(string licenseKey, string trackerManagerName)
        {
            UnityBelledexBridge_InstantiateBelledexNativeSDK(licenseKey, trackerManagerName);
        }

        void IPlatformBridge.DestroyBelledexNativeSDK()
        {
            UnityBelledexBridge_DestroyBelledexNativeSDK();
        }

        /// <summary>
        /// Only the texture id is passed; the native side gets no resolution here, unlike on
        /// Android.
        /// </summary>
        void IPlatformBridge.StartBelledexNativeSDK(int offscreenRenderingTextureId)
        {
            UnityBelledexBridge_StartBelledexNativeSDK(offscreenRenderingTextureId);
        }

	    void IPlatformBridge.UpdateBelledexNativeSDK()
        {
            UnityBelledexBridge_Update();
        }

        void IPlatformBridge.StopBelledexNativeSDK()
        {
            UnityBelledexBridge_StopBelledexNativeSDK();
        }

        /// <summary>
        /// Example: cached Portrait and input Portrait without forceResize does nothing; input
        /// LandscapeLeft updates the cache and calls the native setter once.
        /// </summary>
        void IPlatformBridge.UpdateScreenRotation(bool forceResize)
        {
            if (_deviceOrientation != Input.deviceOrientation || forceResize)
            {
                _deviceOrientation = Input.deviceOrientation;
                UnityBelledexBridge_SetOrientation();
            }
        }

        /// <summary>
        /// Path forwarded unchanged; unlike on Android, no copy out of streaming assets is made.
        /// </summary>
        void IPlatformBridge.InstantiateClientTracker(string wtcPath, string targetsForExtendedTracking, bool is3DTracker, long id)
        {
            UnityBelledexBridge_InstantiateClientTracker(wtcPath, targetsForExtendedTracking, is3DTracker, id);
        }

        void IPlatformBridge.DestroyClientTracker(long id)
        {
            UnityBelledexBridge_DestroyClientTracker(id);
        }

        void IPlatformBridge.InstantiateCloudTracker(string token, string wtcId, string targetsForExtendedTracking, long id)
        {
            UnityBelledexBridge_InstantiateCloudTracker(token, wtcId, targetsForExtendedTracking, id);
        }

        void IPlatformBridge.DestroyCloudTracker(long id)
        {
            UnityBelledexBridge_DestroyCloudTracker(id);
        }

        void IPlatformBridge.ActivateTracker(long id)
        {
            UnityBelledexBridge_ActivateTracker(id);
        }

        void IPlatformBridge.DeactivateTracker(long id)
        {
            UnityBelledexBridge_DeactivateTracker(id);
        }

        /// <summary>
        /// Single recognition and continuous start and stop are forwarded without any running-state
        /// check; CloudTracker keeps that flag.
        /// </summary>
        void IPlatformBridge.Recognize()
        {
            UnityBelledexBridge_Recognize();
        }

        void IPlatformBridge.StartContinuousRecognition(double interval)
        {
            UnityBelledexBridge_StartContinuousRecognition(interval);
        }

        void IPlatformBridge.StopContinuousRecognition()
        {
            UnityBelledexBridge_StopContinuousRecognition();
        }

        void IPlatformBridge.StartTrackingMapRecording()
        {
            UnityBelledexBridge_StartTrackingMapRecording();
        }

        void IPlatformBridge.StopTrackingMapRecording(string mapName)
        {
            UnityBelledexBridge_StopTrackingMapRecording(mapName);
        }

        int IPlatformBridge.GetCaptureDevicePosition()
        {
            return UnityBelledexBridge_GetCaptureDevicePosition();
        }

        void IPlatformBridge.SetCaptureDevicePosition(int newDevicePosition)
        {
            UnityBelledexBridge_SetCaptureDevicePosition(newDevicePosition);
        }

        int IPlatformBridge.GetCaptureFocusMode()
        {
            return UnityBelledexBridge_GetCaptureFocusMode();
        }

        void IPlatformBridge.SetCaptureFocusMode(int newFocusMode)
        {
            UnityBelledexBridge_SetCaptureFocusMode(newFocusMode);
        }

        /// <summary>
        /// Unlike the Android bridge, which only logs, auto focus restriction reaches native code
        /// here.
        /// </summary>
        int IPlatformBridge.GetCaptureAutoFocusRestriction()
        {
            return UnityBelledexBridge_GetCaptureAutoFocusRestriction();
        }

        void IPlatformBridge.SetCaptureAutoFocusRestriction(int newAutoFocusRestriction)
        {
            UnityBelledexBridge_SetCaptureAutoFocusRestriction(newAutoFocusRestriction);
        }

        float IPlatformBridge.GetCaptureZoomLevel()
        {
            return UnityBelledexBridge_GetCaptureZoomLevel();
        }

        void IPlatformBridge.SetCaptureZoomLevel(float newZoomLevel)
        {
            UnityBelledexBridge_SetCaptureZoomLevel(newZoomLevel);
        }

        float IPlatformBridge.GetCaptureMaxZoomLevel()
        {
            return UnityBelledexBridge_GetCaptureMaxZoomLevel();
        }

        int IPlatformBridge.GetCaptureFlashMode()
        {
            return UnityBelledexBridge_GetCaptureFlashMode();
        }

        void IPlatformBridge.SetCaptureFlashMode(int newFlashMode)
        {
            UnityBelledexBridge_SetCaptureFlashMode(newFlashMode);
        }

        string IPlatformBridge.GetTrackingData()
        {
            return UnityBelledexBridge_GetTrackingData();
        }

        /// <summary>
        /// First call with a zero pointer and zero length only reports the needed size in bytes; a
        /// size of 0 makes the method return null.
        /// </summary>
        float[] IPlatformBridge.GetProjectionMatrix()
        {
            int length = 0;
            UnityBelledexBridge_GetProjectionMatrix(IntPtr.Zero, 0, out length);
            if (length == 0)
                return null;
            // Example: a length of 64 bytes gives 64 / 4 = 16 floats, and 64 bytes of unmanaged
            // memory are allocated.
            int count = length / sizeof(float);
            float[] buffer = new float[count];
            // AllocHGlobal takes the byte length, not the float count.
            IntPtr bufferPtr = Marshal.AllocHGlobal(length);
            int written = 0;
            // Only a result other than -1 copies data; on -1 the zero-filled array is still
            // returned.
            if (UnityBelledexBridge_GetProjectionMatrix(bufferPtr, length, out written) != -1)
            {
                // Copies written / 4 floats, so written must not exceed the length given; a
                // shorter write leaves the tail at zero.
                count = written / sizeof(float);
                Marshal.Copy(bufferPtr, buffer, 0, count);
            }
            // The unmanaged buffer is freed on both paths after the copy.
            Marshal.FreeHGlobal(bufferPtr);
            return buffer;
        }

        /// <summary>
        /// Same sizing-then-fill protocol as GetProjectionMatrix, against the tracking matrix entry
        /// point.
        /// </summary>
        float[] IPlatformBridge.GetTrackingMatrix()
        {
            int length = 0;
            UnityBelledexBridge_GetTrackingMatrix(IntPtr.Zero, 0, out length);
            // Zero reported size returns null rather than an empty array.
            if (length == 0)
                return null;
            int count = length / sizeof(float);
            float[] buffer = new float[count];
            IntPtr bufferPtr = Marshal.AllocHGlobal(length);
            int written = 0;
            if (UnityBelledexBridge_GetTrackingMatrix(bufferPtr, length, out written) != -1)
            {
                // The byte count from the second call decides how many floats are copied; 48
                // written bytes would copy 12 of them.
                count = written / sizeof(float);
                Marshal.Copy(bufferPtr, buffer, 0, count);
            }
            Marshal.FreeHGlobal(bufferPtr);
            return buffer;
        }
    }
}
