/*
 * Provides an IPlatformBridge that makes no native calls: every void member does nothing and every
 * getter returns a fixed value, so code above the bridge can run without a native SDK.
 */
using System;

namespace Belledex
{
    public sealed class UnityBridge : IPlatformBridge
    {
        public UnityBridge()
        {
        }

        /// <summary>
        /// Lifecycle calls are no-ops, so start, update and stop may be called in any order here.
        /// </summary>
        void IPlatformBridge.InstantiateBelledexNativeSDK(string licenseKey, string trackerManagerName)
        {
        }
        
        void IPlatformBridge.DestroyBelledexNativeSDK()
        {
        }
        
        void IPlatformBridge.StartBelledexNativeSDK(int offscreenRenderingTextureId)
        {
        }
        
        void IPlatformBridge.UpdateBelledexNativeSDK()
        {
        }
        
        void IPlatformBridge.StopBelledexNativeSDK()
        {
        }

        /// <summary>
        /// No orientation is tracked, so forceResize has no effect.
        /// </summary>
        void IPlatformBridge.UpdateScreenRotation(bool forceResize)
        {
        }
        
        /// <summary>
        /// Tracker ids are accepted and discarded; no tracker state is kept, so activate and
        /// deactivate have no effect.
        /// </summary>
        void IPlatformBridge.InstantiateClientTracker(string wtcPath, string targetsForExtendedTracking, bool is3DTracker, long id)
        {
        }

        void IPlatformBridge.DestroyClientTracker(long id)
        {
        }

        void IPlatformBridge.InstantiateCloudTracker(string token, string wtcId, string targetsForExtendedTracking, long id)
        {
        }

        void IPlatformBridge.DestroyCloudTracker(long id)
        {
        }

        void IPlatformBridge.ActivateTracker(long id)
        {
        }

        void IPlatformBridge.DeactivateTracker(long id)
        {
        }

        void IPlatformBridge.Recognize()
        {
        }

        void IPlatformBridge.StartContinuousRecognition(double interval)
        {
        }

        void IPlatformBridge.StopContinuousRecognition()
        {
        }

        void IPlatformBridge.StartTrackingMapRecording()
        {
        }

        void IPlatformBridge.StopTrackingMapRecording(string mapName)
        {
        }

        /// <summary>
        /// Capture settings are not stored: setters discard their value and getters always return
        /// the same constant, here 0.
        /// </summary>
        int IPlatformBridge.GetCaptureDevicePosition()
        {
            return 0;
        }

        void IPlatformBridge.SetCaptureDevicePosition(int newDevicePosition)
        {
        }

        int IPlatformBridge.GetCaptureFocusMode()
        {
            return 0;
        }

        void IPlatformBridge.SetCaptureFocusMode(int newFocusMode)
        {
        }

        int IPlatformBridge.GetCaptureAutoFocusRestriction()
        {
            return 0;
        }

        void IPlatformBridge.SetCaptureAutoFocusRestriction(int newAutoFocusRestriction)
        {
        }

        /// <summary>
        /// Reports a fixed zoom of 1.0; the maximum below is 2.0.
        /// </summary>
        float IPlatformBridge.GetCaptureZoomLevel()
        {
            return 1.0f;
        }

        void IPlatformBridge.SetCaptureZoomLevel(float newZoomLevel)
        {
        }

        float IPlatformBridge.GetCaptureMaxZoomLevel()
        {
            return 2.0f;
        }

        int IPlatformBridge.GetCaptureFlashMode()
        {
            return 0;
        }

        void IPlatformBridge.SetCaptureFlashMode(int newFlashMode)
        {
        }

        /// <summary>
        /// Returns an empty string, never null, so callers need no null check.
        /// </summary>
        string IPlatformBridge.GetTrackingData()
        {
            return String.Empty;
        }

        /// <summary>
        /// Builds a new 16-element array on each call, so a caller that modifies the result does
        /// not change later results.
        /// </summary>
        float[] IPlatformBridge.GetProjectionMatrix()
        {
            return new float[]
            {
                0.000000f, -2.232391f, 0.000000f, 0.000000f,
                3.348587f, 0.000000f, 0.000000f, 0.000000f,
                0.000000f, 0.000000f, -1.000020f, -1.000000f,
                0.000000f, 0.000000f, -0.100001f, 0.000000f
            };
        }

        /// <summary>
        /// Same as the projection getter: a fresh fixed 16-element array on every call.
        /// </summary>
        float[] IPlatformBridge.GetTrackingMatrix()
        {
            return new float[]{
                0.000000f, 0.003122979f, 0.0001102752f, 0.000000f,
                -0.003028985f, 0.000000f, 0.0007686601f, 0.000000f,
                0.0007683804f, -0.0001122079f, 0.003026983f, 0.000000f,
                0.06845307f, -0.03785374f, -1.304659f, 1.000000f
            };
        }
    }
}
