using UnityEngine;

namespace Belledex
{
    using System;
    using UnityEngine.Events;

    /// <summary>
    /// TrackingMaps can be recorded using the <see cref="TrackingMapRecorder"/>. This Unity script can be attached to any
    /// GameObject in the Scene to record and save Worldtracking 3D Maps and Slam Maps.
    /// </summary>
    public sealed class TrackingMapRecorder : MonoBehaviour
    {
        /// <summary>
        /// Event when the TrackingMapRecorder finished recording successfully
        /// </summary>
        [Serializable]
        public class OnRecordingFinishedEvent : UnityEvent<string> {}

        /// <summary>
        /// Event when the TrackingMapRecorder ran into an error while recording
        /// </summary>
        [Serializable]
        public class OnRecordingErrorEvent : UnityEvent<string> {}

        /// <summary>
        /// Event when the TrackingMapRecorder quality of the recorded map changed
        /// </summary>
        [Serializable]
        public class OnRecordingQualityChangedEvent : UnityEvent<RecordingQuality> { }

        private const string ErrorMessage =
            "Tracker manager not initialized. Please make sure that this function is called after the start method and that there is a Belledex camera in the scene.";

        [SerializeField, HideInInspector]
        private string _trackingMapName;

        private TrackerManager _trackerManager;

        /// <summary>
        /// This event is called when the recording finished
        /// </summary>
        public OnRecordingFinishedEvent OnRecordingFinished = new OnRecordingFinishedEvent();

        /// <summary>
        /// This event is called when there was an error during the recording
        /// </summary>
        public OnRecordingErrorEvent OnRecordingError = new OnRecordingErrorEvent();

        /// <summary>
        /// This event is called when the quality of the created map changed.
        /// </summary>
        public OnRecordingQualityChangedEvent OnRecordingQualityChanged = new OnRecordingQualityChangedEvent();

        /// <summary>
        /// This variable indicates whether map recording is currently ongoing or not. Returns whether the recorder is currently recording or not
        /// </summary>
        public bool IsRecording { get; internal set; }

        /// <summary>
        /// Name of a tracking map, which can also be used to load a tracking map through <see cref="ClientTracker" />. Name of the recorded TrackingMap.
        /// </summary>
        public string TrackingMapName { get { return _trackingMapName; } set { _trackingMapName = value; } }

        private void Start()
        {
            // The lookup runs once, so a TrackerManager created after this Start leaves the field
            // null and every later StartRecording or StopRecording call logs ErrorMessage and
            // returns false.
            _trackerManager = GameObject.FindObjectOfType<TrackerManager>();
        }

        /// <summary>
        /// This function starts recording a tracking map. TrackingMapName needs to be set. Returns whether recording started or not
        /// </summary>
        public bool StartRecording()
        {
            // A second start while recording is refused, so the tracker manager never sees two
            // overlapping recordings from this recorder.
            if (IsRecording)
            {
                Debug.LogError("Recorder is already recording.");
                return false;
            }

            if (_trackerManager == null)
            {
                Debug.LogError(ErrorMessage);
                return false;
            }

            // Only null is rejected; an empty name passes this check and is handed on when
            // recording stops.
            if (TrackingMapName == null)
            {
                Debug.LogError("TrackingMapName variable needs to be set before start gets called.");
                return false;
            }

            // IsRecording is set only after the manager call, so if that call throws, the recorder
            // stays in the not-recording state.
            _trackerManager.StartTrackingMapRecording(this);
            IsRecording = true;

            return true;
        }

        /// <summary>
        /// This function stops recording a tracking map. Reports success
        /// </summary>
        public bool StopRecording()
        {
            // Stopping without a matching start is refused, so StopTrackingMapRecording is only
            // reached after a successful StartRecording.
            if (!IsRecording)
            {
                Debug.LogError("Recorder is not currently recording.");
                return false;
            }

            if (_trackerManager == null)
            {
                Debug.LogError(ErrorMessage);
                return false;
            }

            // The name is read at stop time, so changing TrackingMapName during a recording
            // changes the name the map is saved under.
            _trackerManager.StopTrackingMapRecording(TrackingMapName);
            // The flag is cleared only when the manager is still present; with a null manager the
            // recorder stays marked as recording.
            IsRecording = false;

            return true;
        }
    }
}
