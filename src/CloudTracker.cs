using System;
using UnityEngine;
using UnityEngine.Events;

namespace Belledex
{
    /// <summary>
    /// Belledex tracker using the target stored in the Belledex Cloud.
    /// </summary>
    public sealed class CloudTracker : TrackerBehaviour
    {
        /// <summary>
        /// Emitted  when the internal WTC file was fetched fully.
        /// </summary>
        [HideInInspector]
        public OnTrackerFinishedLoadingEvent OnTrackerFinishedLoading = new OnTrackerFinishedLoadingEvent();
        
        /// <summary>
        /// Emitted when a trackable is successfully recognized in a camera frame.
        /// </summary>
        [HideInInspector]
        public OnRecognitionSuccessfulEvent OnRecognitionSuccessful = new OnRecognitionSuccessfulEvent();

        /// <summary>
        /// Emitted when a trackable could not be recognized in a camera frame.
        /// </summary>
        [HideInInspector]
        public OnRecognitionFailedEvent OnRecognitionFailed = new OnRecognitionFailedEvent();

        /// <summary>
        /// Emitted when the recognition process was interrupted.
        /// </summary>
        [HideInInspector]
        public OnRecognitionInterruptionEvent OnRecognitionInterruption = new OnRecognitionInterruptionEvent();

        [SerializeField, HideInInspector]
        private string _authenticationToken;

        [SerializeField, HideInInspector]
        private string _targetCollectionId;
        
        /// <summary>
        /// Guards against starting twice or stopping when not running; only this tracker's calls
        /// update it.
        /// </summary>
        private bool _isContinuousRecognitionRunning = false;


        /// <summary>
        /// The authentication token required to use the Belledex Cloud Recognition service.
        /// </summary>
        public String AuthenticationToken
        {
            get { return _authenticationToken; }
            set { _authenticationToken = value; }
        }

        /// <summary>
        /// The identifier of the target collection.
        /// </summary>
        public String TargetCollectionId
        {
            get { return _targetCollectionId; }
            set { _targetCollectionId = value; }
        }

        /// <summary>
        /// Continuously recognizes targets.
        /// </summary>
        public void StartContinuousRecognition(double interval)
        {
            // A second start is ignored, so a new interval takes effect only after
            // StopContinuousRecognition.
            if (!_isContinuousRecognitionRunning) {
                _isContinuousRecognitionRunning = true;
                Bridge.StartContinuousRecognition(interval);
            }
        }

        /// <summary>
        /// Stops continuous recognition.
        /// </summary>
        public void StopContinuousRecognition()
        {
            if (_isContinuousRecognitionRunning) {
                _isContinuousRecognitionRunning = false;
                Bridge.StopContinuousRecognition();
            }
        }

        /// <summary>
        /// Places one recognition request.
        /// </summary>
        public void Recognize()
        {
            // Not guarded by the continuous flag; single requests may be made while continuous
            // recognition runs.
            Bridge.Recognize();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            TrackerManager.InstantiateCloudTracker(this);
        }

        protected override void OnDisable()
        {
            // Stops recognition before the base disable so no further requests are placed for an
            // inactive tracker.
            StopContinuousRecognition();
            base.OnDisable();
        }

        private void OnDestroy()
        {
            if (TrackerManager != null)
            {
                // Stopped before destruction so native code is not left recognizing for a tracker
                // that no longer exists.
                StopContinuousRecognition();
                TrackerManager.DestroyCloudTracker(this);
            }
        }

        /// <summary>
        /// Emitted when the WTC file has loaded completely.
        /// </summary>
        [Serializable]
        public class OnTrackerFinishedLoadingEvent : UnityEvent { }
    }
}
