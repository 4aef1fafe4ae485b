using System.Linq;
using com.belledex.unity;
using UnityEngine;
using Xunit;

namespace Belledex.Tests
{
    /// <summary>The trackers, extended tracking and recording on Android, whose SDK stand-in shows what reached it.</summary>
    public class TrackerTests : SceneTest
    {
        private static readonly float[] Pose = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, -2, 1 };
        private static readonly float[] Projection = { 2, 0, 0, 0, 0, 2, 0, 0, 0, 0, -1.002f, -1, 0, 0, -0.2002f, 0 };

        private readonly BelledexActivity _activity = BelledexActivity.ctx = new BelledexActivity();

        public TrackerTests() : base(RuntimePlatform.Android)
        {
            LoadCamera();
        }

        private void ShowTarget(string name)
        {
            _activity.trackingData = name;
            _activity.trackingMatrix = Pose;
            _activity.projectionMatrix = Projection;
        }

        [Fact]
        public void CloudTrackerRecognisesAndReportsWhatTheSdkSends()
        {
            var tracker = LoadTracker<CloudTracker>(t =>
            {
                t.AuthenticationToken = "token";
                t.TargetCollectionId = "collection";
            });
            tracker.OnTrackerFinishedLoading.AddListener(() => Log.Add("loaded"));
            tracker.OnRecognitionSuccessful.AddListener((found, target) => Log.Add(found + " " + string.Join(",", target.Info.Concat(target.Metadata))));
            tracker.OnRecognitionFailed.AddListener((code, message) => Log.Add("failed " + code + " " + message));
            tracker.OnRecognitionInterruption.AddListener(interval => Log.Add("interrupted " + interval));
            EngineLoop.RunFrame();

            tracker.Recognize();
            tracker.StartContinuousRecognition(2);
            tracker.StartContinuousRecognition(3);
            tracker.StopContinuousRecognition();
            tracker.StopContinuousRecognition();
            SendFromNative("CloudTrackerFinishedLoading");
            SendFromNative("CloudTrackerRecognitionSuccessful", "target|||name|poster||id|42|||color|red");
            SendFromNative("CloudTrackerRecognitionSuccessful", "false");
            SendFromNative("CloudTrackerRecognitionFailed", "404|not found");
            SendFromNative("CloudTrackerRecognitionInterruption", "2.5");

            Assert.Equal(new object[] { "token", "collection" }, _activity.LastArguments["instantiateCloudTracker"].Take(2));
            Assert.Equal(1, _activity.Calls["cloudTrackerRecognize"]);
            Assert.Equal(1, _activity.Calls["cloudTrackerStartContiuousRecognition"]);
            Assert.Equal(2.0, _activity.LastArguments["cloudTrackerStartContiuousRecognition"][0]);
            Assert.Equal(1, _activity.Calls["cloudTrackerStopContinuousRecognition"]);
            Assert.Equal(new[]
            {
                "loaded",
                "True [name, poster],[id, 42],[color, red]",
                "False ",
                "failed 404 not found",
                "interrupted 2.5",
            }, Log);
        }

        [Fact]
        public void EnablingAnotherTrackerSwitchesTheFirstOffAndItsTrackableExits()
        {
            var first = LoadTracker<ClientTracker>(t =>
            {
                t.TargetPath = "targets.wtc";
                Watch(AddTrackable(t, "logo"));
            });
            var second = LoadTracker<ClientTracker>(t =>
            {
                t.TargetPath = "other.wtc";
                t.enabled = false;
            });
            ShowTarget("logo");
            EngineLoop.RunFrame();
            var firstId = _activity.LastArguments["instantiateClientTracker"][3];
            var firstPath = first.TargetPath;

            second.enabled = true;
            EngineLoop.RunFrame();

            Assert.Equal(new[] { firstId }, _activity.LastArguments["deactivateTracker"]);
            Assert.False(first.enabled);
            Assert.Equal(new[] { "enter logo", "exit logo" }, Log);

            first.enabled = true;

            Assert.False(second.enabled);
            Assert.Equal(firstId, _activity.LastArguments["activateTracker"][0]);
            Assert.Equal(firstPath, first.TargetPath);
        }

        [Fact]
        public void ExtendedTrackingTargetsReachTheSdkAndQualityMessagesAreParsed()
        {
            var tracker = LoadTracker<ClientTracker>(t =>
            {
                t.UseCustomUrl = true;
                t.TargetPath = "file:///targets.wtc";
                foreach (var targets in new[] { new[] { "a", "b" }, new[] { "b", "c" } })
                {
                    var trackable = AddTrackable(t, "*");
                    SetField(trackable, "_extendedTracking", true);
                    trackable.TargetsForExtendedTracking = targets;
                }
            });
            tracker.OnExtendedTrackingQualityChanged.AddListener((target, quality) => Log.Add(target + " " + quality));
            EngineLoop.RunFrame();

            SendFromNative("UpdateExtendedTrackingQualityForTarget", "logo|1");
            SendFromNative("UpdateExtendedTrackingQualityForTarget", "logo");

            Assert.Equal("a|b|c", _activity.LastArguments["instantiateClientTracker"][1]);
            Assert.Equal(new[] { "logo Good" }, Log);
        }

        [Fact]
        public void RecorderStartsAndStopsOnceAndReportsWhatTheSdkSends()
        {
            var recorder = Load("Recorder", gameObject => gameObject.AddComponent<TrackingMapRecorder>()).GetComponent<TrackingMapRecorder>();
            recorder.OnRecordingFinished.AddListener(name => Log.Add("finished " + name));
            recorder.OnRecordingError.AddListener(error => Log.Add("error " + error));
            recorder.OnRecordingQualityChanged.AddListener(quality => Log.Add("quality " + quality));
            EngineLoop.RunFrame();

            Assert.False(recorder.StartRecording());
            recorder.TrackingMapName = "office";
            Assert.True(recorder.StartRecording());
            Assert.False(recorder.StartRecording());
            SendFromNative("RecordingQualityChanged", "1");
            Assert.True(recorder.StopRecording());
            SendFromNative("StopRecordingFailed", "disk full");
            Assert.True(recorder.StartRecording());
            Assert.True(recorder.StopRecording());
            SendFromNative("StopRecordingSuccessful", "office");
            Assert.False(recorder.StopRecording());
            Assert.True(recorder.StartRecording());
            SendFromNative("StartRecordingFailed", "no camera");
            Assert.True(recorder.StartRecording());

            Assert.Equal(4, _activity.Calls["startTrackingMapRecording"]);
            Assert.Equal("office", _activity.LastArguments["stopTrackingMapRecording"][0]);
            Assert.Equal(new[] { "quality Good", "error disk full", "finished office", "error no camera" }, Log);
        }

        [Fact]
        public void ExitsComeBeforeEntersAndReportTheTargetThatWasTracked()
        {
            var tracker = LoadTracker<ClientTracker>(t =>
            {
                t.UseCustomUrl = true;
                t.TargetPath = "file:///targets.wtc";
                Watch(AddTrackable(t, "cup"));
                Watch(AddTrackable(t, "menu?"));
                Watch(AddTrackable(t, "c*"));
            });
            ShowTarget("menu2");
            EngineLoop.RunFrame();

            ShowTarget("cup");
            EngineLoop.RunFrame();
            tracker.enabled = false;

            Assert.Equal(new[] { "enter menu2", "exit menu2", "enter cup", "enter cup", "exit cup", "exit cup" }, Log);
        }

        [Fact]
        public void ChangingThePatternOfARunningTrackableChangesWhatItMatches()
        {
            TrackableBehaviour trackable = null;
            LoadTracker<ClientTracker>(t =>
            {
                t.UseCustomUrl = true;
                t.TargetPath = "file:///targets.wtc";
                trackable = Watch(AddTrackable(t, "logo"));
            });
            ShowTarget("poster");
            EngineLoop.RunFrame();

            trackable.TargetPattern = "post?r";
            EngineLoop.RunFrame();

            Assert.Equal(new[] { "enter poster" }, Log);
        }
    }
}
