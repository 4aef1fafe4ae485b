/*
 * Keeps the registry of trackers, tells the platform bridge which tracker is active, and routes
 * the bridge's string messages to the active tracker or to the single running map recorder.
 * Trackers get increasing ids at registration, and bridge calls refer to them by those ids. Only
 * one tracker is active at a time; the ActiveTracker setter keeps both the bridge and each
 * component's enabled flag in step. Messages arrive as '|'-delimited strings that are split and
 * parsed here before events are invoked. Init must run first so that the bridge is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Belledex
{
    [DisallowMultipleComponent]
    public sealed class TrackerManager : MonoBehaviour
    {
        /// <summary>
        /// Pre-incremented on each registration, so ids start at 1, and the default 0 of an
        /// unregistered tracker never names a registry entry.
        /// </summary>
        private long _trackerId;

        private IPlatformBridge _bridge;

        private Dictionary<long, TrackerBehaviour> _registeredTrackers = new Dictionary<long, TrackerBehaviour>();

        private TrackerBehaviour _activeTracker;
        private TrackerBehaviour ActiveTracker
        {
            get
            {
                return _activeTracker;
            }
            set
            {
                // Reassigning the current tracker does nothing.
                if (_activeTracker != value)
                {
                    TrackerBehaviour previousActiveTracker = _activeTracker;

                    if (_activeTracker != null)
                    {
                        // The bridge deactivates the old tracker before it activates the new one.
                        _bridge.DeactivateTracker(_activeTracker.Identifier);
                    }

                    // Assigned before the old component is disabled. The old tracker's OnDisable
                    // calls DeactivateTracker, which then sees a different active tracker and
                    // leaves the new one in place.
                    _activeTracker = value;

                    if (previousActiveTracker != null)
                    {
                        previousActiveTracker.enabled = false;
                    }

                    if (_activeTracker != null)
                    {
                        _bridge.ActivateTracker(_activeTracker.Identifier);
                        // Enabling triggers the tracker's OnEnable, which calls ActivateTracker
                        // with this same tracker and so returns without change.
                        _activeTracker.enabled = true;
                    }
                }
            }
        }

        private TrackingMapRecorder _activeRecorder;

        internal void Init(IPlatformBridge bridge)
        {
            _bridge = bridge;
            name = "TrackerManager";
        }

        internal void InstantiateClientTracker(ClientTracker tracker)
        {
            if (RegisterTrackerBehaviour(tracker))
            {
                // Only a newly registered tracker is created on the bridge, and only an enabled
                // one becomes active.
                _bridge.InstantiateClientTracker(tracker.TargetPath, tracker.GetTargetsForExtendedTracking(), tracker.Use3DTracking, tracker.Identifier);
                if (tracker.enabled)
                {
                    ActiveTracker = tracker;
                }
            }
        }

        internal void InstantiateCloudTracker(CloudTracker tracker)
        {
            if (RegisterTrackerBehaviour(tracker))
            {
                _bridge.InstantiateCloudTracker(tracker.AuthenticationToken, tracker.TargetCollectionId, tracker.GetTargetsForExtendedTracking(), tracker.Identifier);
                if (tracker.enabled)
                {
                    ActiveTracker = tracker;
                }
            }
        }

        private bool RegisterTrackerBehaviour(TrackerBehaviour tracker)
        {
            // ContainsValue scans every entry. A tracker that is already present gets no new id
            // and is not created on the bridge again.
            if (!_registeredTrackers.ContainsValue(tracker))
            {
                long trackerId = ++_trackerId;
                tracker.Identify(trackerId, _bridge);
                _registeredTrackers.Add(trackerId, tracker);
                return true;
            }

            return false;
        }

        internal void DestroyClientTracker(ClientTracker tracker)
        {
            if (RemoveTrackerBehaviour(tracker))
            {
                _bridge.DestroyClientTracker(tracker.Identifier);
            }
        }

        internal void DestroyCloudTracker(CloudTracker tracker)
        {
            if (RemoveTrackerBehaviour(tracker))
            {
                _bridge.DestroyCloudTracker(tracker.Identifier);
            }
        }

        private bool RemoveTrackerBehaviour(TrackerBehaviour tracker)
        {
            // Lookup is by the tracker's id, so a tracker that was never registered (id 0) returns
            // false and the bridge is not called.
            if (_registeredTrackers.ContainsKey(tracker.Identifier))
            {
                _registeredTrackers.Remove(tracker.Identifier);
                return true;
            }

            return false;
        }

        internal void ActivateTracker(TrackerBehaviour tracker)
        {
            ActiveTracker = tracker;
        }

        internal void DeactivateTracker(TrackerBehaviour tracker)
        {
            if (ActiveTracker == tracker)
            {
                ActiveTracker = null;
            }
        }

        internal void UpdateRegisteredTrackableBehaviours(string recognizedTarget, float[] recognizedTargetModelViewMatrix, float[] projectionMatrix)
        {
            // Reports that arrive while no tracker is active are dropped.
            if (ActiveTracker != null)
            {
                _activeTracker.TrackablesChanged(recognizedTarget, recognizedTargetModelViewMatrix, projectionMatrix);
            }
        }

        internal void UpdateExtendedTrackingQualityForTarget(string message)
        {
            int quality;
            string[] components = message.Split('|');
            // Expects exactly "name|number": "box|2" invokes the event with "box" and quality 2. A
            // name containing '|' produces more than two parts and is logged as an error. Any
            // integer is cast to the enum as it is.
            if (components.Length == 2 && int.TryParse(components[1], out quality))
            {
                _activeTracker.OnExtendedTrackingQualityChanged.Invoke(components[0], (ExtendedTrackingQuality)quality);
            }
            else
            {
                Debug.LogError("Failed to parse tracking quality: " + message);
            }
        }

        internal void ErrorLoadingTracker(string errorMessage)
        {
            _activeTracker.OnTrackerLoadingError.Invoke(errorMessage);
        }

        /// <summary>
        /// Assumes the active tracker is a ClientTracker; the cast throws otherwise.
        /// </summary>
        internal void ClientTrackerFinishedLoading(string targetPath)
        {
            ((ClientTracker)_activeTracker).OnTrackerFinishedLoading.Invoke(targetPath);
        }

        /// <summary>
        /// Assumes the active tracker is a CloudTracker; the cast throws otherwise.
        /// </summary>
        internal void CloudTrackerFinishedLoading()
        {
            ((CloudTracker)_activeTracker).OnTrackerFinishedLoading.Invoke();
        }

        private IDictionary<string, string> SplitRecognizedTargetString(string messagePart)
        {
            // Example: "name|foo||id|7" splits on "||" into "name|foo" and "id|7", giving {name:
            // foo, id: 7}. A part with no '|' throws, a repeated key throws from Add, and any text
            // after a second single '|' within a part is dropped.
            string[] parts = messagePart.Split(new string[] { "||" }, System.StringSplitOptions.None);
            IDictionary<string, string> info = new Dictionary<string, string>();
            foreach (var part in parts)
            {
                string[] splits = part.Split('|');
                info.Add(splits[0], splits[1]);
            }
            return info;
        }

        internal void CloudTrackerRecognitionSuccessful(string message)
        {
            bool result;
            IDictionary<string, string> info = null;
            IDictionary<string, string> metadata = null;

            // A bare "true" or "false", in any case, is the whole result, paired with empty info
            // and metadata. Anything else counts as success and is split on "|||": part 0 is
            // skipped, part 1 holds the info and the optional part 2 holds the metadata. So
            // "x|||name|foo|||k|v" gives info {name: foo} and metadata {k: v}.
            if (!bool.TryParse(message, out result))
            {
                result = true;
                string[] parts = message.Split(new string[] { "|||" }, System.StringSplitOptions.None);

                info = SplitRecognizedTargetString(parts[1]);

                if (parts.Length >= 3)
                {
                    metadata = SplitRecognizedTargetString(parts[2]);
                }
                else
                {
                    metadata = new Dictionary<string, string>();
                }
            }
            else
            {
                info = new Dictionary<string, string>();
                metadata = new Dictionary<string, string>();
            }

            var targetInfo = new CloudTargetInfo();
            targetInfo.Info = info;
            targetInfo.Metadata = metadata;

            ((CloudTracker)_activeTracker).OnRecognitionSuccessful.Invoke(result, targetInfo);
        }

        internal void CloudTrackerRecognitionFailed(string errorMessage)
        {
            // Expects "code|text"; a non-numeric code makes int.Parse throw.
            string[] components = errorMessage.Split('|');
            ((CloudTracker)_activeTracker).OnRecognitionFailed.Invoke(int.Parse(components[0]), components[1]);
        }

        /// <summary>
        /// Parsing with the invariant culture makes "1.5" read the same whatever the device locale.
        /// </summary>
        internal void CloudTrackerRecognitionInterruption(string suggestedInterval)
        {
            ((CloudTracker)_activeTracker).OnRecognitionInterruption.Invoke(double.Parse(suggestedInterval, System.Globalization.CultureInfo.InvariantCulture));
        }

        internal void StartTrackingMapRecording(TrackingMapRecorder recorder)
        {
            // Only one recording runs at a time; the recorder stays set until a stop or failure
            // callback clears it.
            if (_activeRecorder == null)
            {
                _activeRecorder = recorder;
                _bridge.StartTrackingMapRecording();
            }
            else
            {
                Debug.LogError("Previous recording not finished.");
            }
        }

        internal void StopTrackingMapRecording(string mapName)
        {
            if (_activeRecorder != null)
            {
                // This only forwards to the bridge; _activeRecorder is cleared later by
                // StopRecordingSuccessful or StopRecordingFailed.
                _bridge.StopTrackingMapRecording(mapName);
            }
            else
            {
                Debug.LogError("No active recorder.");
            }
        }

        private void StartRecordingFailed(string errorMessage)
        {
            // A start failure ends the recording, so a new start is accepted.
            if (_activeRecorder != null)
            {
                _activeRecorder.OnRecordingError.Invoke(errorMessage);
                _activeRecorder.IsRecording = false;
                _activeRecorder = null;
            }
        }

        private void StartRecordingSuccessful(string message)
        {
            if (_activeRecorder != null)
            {
            } 
        }

        private void StopRecordingFailed(string errorMessage)
        {
            if (_activeRecorder != null)
            {
                _activeRecorder.OnRecordingError.Invoke(errorMessage);
                _activeRecorder = null;
            }
        }

        private void StopRecordingSuccessful(string message)
        {
            if (_activeRecorder != null)
            {
                // Passes the bridge's message to the recorder, then frees the slot so a new
                // recording can start.
                _activeRecorder.OnRecordingFinished.Invoke(message);
                _activeRecorder = null;
            }
        }

        private void RecordingQualityChanged(string message)
        {
            if (_activeRecorder != null)
            {
                int quality;
                // A numeric message is cast straight to RecordingQuality; non-numeric text is
                // logged as an error.
                if (int.TryParse(message, out quality))
                {
                    _activeRecorder.OnRecordingQualityChanged.Invoke((RecordingQuality)quality);
                }
                else
                {
                    Debug.LogError("Failed to parse recording quality: " + message);
                }
            }
        }
    }
}
