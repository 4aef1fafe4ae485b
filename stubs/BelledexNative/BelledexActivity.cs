// Stand-in for the native AR SDK's Java side on Android, the class com.belledex.unity.BelledexActivity,
// which cannot be had. It keeps what it is told: getters return what setters set, the tracking getters
// return what a test or the example put in front of the camera, and every call is counted with its last
// arguments. The licence key is kept and never judged valid. It sends no messages to the plug-in.
using System.Collections.Generic;

namespace com.belledex.unity
{
    public class BelledexActivity
    {
        /// <summary>The activity, read by the plug-in through this static field.</summary>
        public static BelledexActivity ctx = new BelledexActivity();

        public readonly Dictionary<string, int> Calls = new Dictionary<string, int>();
        public readonly Dictionary<string, object[]> LastArguments = new Dictionary<string, object[]>();

        /// <summary>What is in front of the camera: a target name and its matrices, or null.</summary>
        public string trackingData;
        public float[] trackingMatrix;
        public float[] projectionMatrix;

        public float captureMaxZoomLevel;
        public string licenseKey;
        private int _captureDevicePosition = 1;
        private int _captureFocusMode;
        private float _captureZoomLevel;
        private int _captureFlashMode;

        private void Keep(string method, params object[] arguments)
        {
            Calls[method] = Calls.GetValueOrDefault(method) + 1;
            LastArguments[method] = arguments;
        }

        public void initActivity(string licenseKey, string trackerManagerName)
        {
            Keep(nameof(initActivity), licenseKey, trackerManagerName);
            this.licenseKey = licenseKey;
        }

        public void destroyBelledexNativeSDK() { Keep(nameof(destroyBelledexNativeSDK)); }
        public void startBelledexNativeSDK(int textureId, int width, int height) { Keep(nameof(startBelledexNativeSDK), textureId, width, height); }
        public void updateAndDraw(int width, int height) { Keep(nameof(updateAndDraw), width, height); }
        public void stopBelledexNativeSDK() { Keep(nameof(stopBelledexNativeSDK)); }

        public void instantiateClientTracker(string wtcPath, string targetsForExtendedTracking, bool is3DTracker, long id)
        {
            Keep(nameof(instantiateClientTracker), wtcPath, targetsForExtendedTracking, is3DTracker, id);
        }

        public void destroyClientTracker(long id) { Keep(nameof(destroyClientTracker), id); }

        public void instantiateCloudTracker(string token, string wtcId, string targetsForExtendedTracking, long id)
        {
            Keep(nameof(instantiateCloudTracker), token, wtcId, targetsForExtendedTracking, id);
        }

        public void destroyCloudTracker(long id) { Keep(nameof(destroyCloudTracker), id); }
        public void activateTracker(long id) { Keep(nameof(activateTracker), id); }
        public void deactivateTracker(long id) { Keep(nameof(deactivateTracker), id); }

        public void cloudTrackerRecognize() { Keep(nameof(cloudTrackerRecognize)); }
        public void cloudTrackerStartContiuousRecognition(double interval) { Keep(nameof(cloudTrackerStartContiuousRecognition), interval); }
        public void cloudTrackerStopContinuousRecognition() { Keep(nameof(cloudTrackerStopContinuousRecognition)); }

        public void startTrackingMapRecording() { Keep(nameof(startTrackingMapRecording)); }
        public void stopTrackingMapRecording(string mapName) { Keep(nameof(stopTrackingMapRecording), mapName); }

        public int getCaptureDevicePosition() { Keep(nameof(getCaptureDevicePosition)); return _captureDevicePosition; }
        public void setCaptureDevicePosition(int position) { Keep(nameof(setCaptureDevicePosition), position); _captureDevicePosition = position; }
        public int getCaptureFocusMode() { Keep(nameof(getCaptureFocusMode)); return _captureFocusMode; }
        public void setCaptureFocusMode(int mode) { Keep(nameof(setCaptureFocusMode), mode); _captureFocusMode = mode; }
        public float getCaptureZoomLevel() { Keep(nameof(getCaptureZoomLevel)); return _captureZoomLevel; }
        public void setCaptureZoomLevel(float level) { Keep(nameof(setCaptureZoomLevel), level); _captureZoomLevel = level; }
        public float getCaptureMaxZoomLevel() { Keep(nameof(getCaptureMaxZoomLevel)); return captureMaxZoomLevel; }
        public int getCaptureFlashMode() { Keep(nameof(getCaptureFlashMode)); return _captureFlashMode; }
        public void setCaptureFlashMode(int mode) { Keep(nameof(setCaptureFlashMode), mode); _captureFlashMode = mode; }

        public string getTrackingData() { Keep(nameof(getTrackingData)); return trackingData; }
        public float[] getTrackingMatrix() { Keep(nameof(getTrackingMatrix)); return trackingMatrix; }
        public float[] getProjectionMatrix() { Keep(nameof(getProjectionMatrix)); return projectionMatrix; }
    }
}
