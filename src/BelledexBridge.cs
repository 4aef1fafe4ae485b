using UnityEngine;

namespace Belledex
{
    internal class BelledexBridge
    {
        private IPlatformBridge _bridge;
        private TrackerManager _trackerManager;
        private GameObject _trackerManagerGameObject;

        internal IPlatformBridge Platform
        {
            get
            {
                // Returns null after logging, so callers that dereference Platform get a
                // NullReferenceException when Setup has not run.
                if (_bridge == null)
                {
                    Debug.LogError("Currently unsupported platfrom called.");
                }
                return _bridge;
            }
        }

        /// <summary>
        /// Every branch assigns a bridge and sets success, so this always returns true, even on
        /// platforms reported as unsupported.
        /// </summary>
        internal bool Setup()
        {
            var setupSuccess = false;

            // check which platform the plugin is running on and instanciate the corresponding bridge
            // (iOSBridge for iOS, AndroidBridge for Android, UnityBridge otherwise)
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                _bridge = new iOSBridge();
                setupSuccess = true;
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                _bridge = new AndroidBridge();
                setupSuccess = true;
            }
            else
            {
                // Editor and desktop players fall back to UnityBridge so the scene still runs
                // without a native tracker.
                _bridge = new UnityBridge();
                setupSuccess = true;

                Debug.Log("The current platfrom (" + Application.platform + ") is not supported by the GalroRen");
            }

            // Setup TrackerManager
            _trackerManagerGameObject = new GameObject("TrackerManager");
            // The TrackerManager lives on its own new GameObject, and that object's name is later
            // passed to the native SDK by BelledexCamera.
            _trackerManager = _trackerManagerGameObject.AddComponent<TrackerManager>();
            _trackerManager.Init(_bridge);

            return setupSuccess;
        }

        /// <summary>
        /// Must run after Setup; before it both _trackerManager and _bridge are null.
        /// </summary>
        internal void InternalUpdate()
        {
            // In the Unity Player, we need to update our TrackerManager ourselves. On iOS and Android this is done
            // automatically when an update is triggered on the native callstack. Therefore we need to add the following
            // lines to be able to use TrackerManager.ClientTrackerLoaded on iOS and Android
            _trackerManager.UpdateRegisteredTrackableBehaviours(_bridge.GetTrackingData(), _bridge.GetTrackingMatrix(), _bridge.GetProjectionMatrix());
        }

        internal TrackerManager getTrackerManager()
        {
            return _trackerManager;
        }
    }
}
