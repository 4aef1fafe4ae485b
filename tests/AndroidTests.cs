using System.IO;
using System.IO.Compression;
using com.belledex.unity;
using UnityEngine;
using Xunit;

namespace Belledex.Tests
{
    /// <summary>On Android, where AndroidBridge reaches the SDK's Java side (its stand-in) through JNI.</summary>
    public class AndroidTests : SceneTest
    {
        private readonly BelledexActivity _activity = BelledexActivity.ctx = new BelledexActivity();

        public AndroidTests() : base(RuntimePlatform.Android)
        {
        }

        [Fact]
        public void CameraStartsTheSdkUpdatesItEveryFrameAndStopsItOnDestroy()
        {
            var camera = LoadCamera("android-key");
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            Object.Destroy(camera.gameObject);

            Assert.Equal(new object[] { "android-key", "TrackerManager" }, _activity.LastArguments["initActivity"]);
            Assert.Equal(camera.CameraTexture.GetNativeTexturePtr().ToInt32(), _activity.LastArguments["startBelledexNativeSDK"][0]);
            Assert.Equal(2, _activity.Calls["updateAndDraw"]);
            Assert.Equal(1, _activity.Calls["stopBelledexNativeSDK"]);
            Assert.Equal(1, _activity.Calls["destroyBelledexNativeSDK"]);
        }

        [Fact]
        public void CameraSettingsReadBackExceptTheUnsupportedAutoFocusRestriction()
        {
            var camera = LoadCamera();

            camera.DevicePosition = CaptureDevicePosition.Front;
            Assert.Equal(CaptureDevicePosition.Front, camera.DevicePosition);
            camera.DevicePosition = CaptureDevicePosition.Back;
            Assert.Equal(CaptureDevicePosition.Back, camera.DevicePosition);
            camera.FocusMode = CaptureFocusMode.ContinuousAutoFocus;
            Assert.Equal(CaptureFocusMode.ContinuousAutoFocus, camera.FocusMode);
            camera.ZoomLevel = 1.5f;
            Assert.Equal(1.5f, camera.ZoomLevel);
            camera.FlashMode = CaptureFlashMode.On;
            Assert.Equal(CaptureFlashMode.On, camera.FlashMode);
            camera.AutoFocusRestriction = CaptureAutoFocusRestriction.Near;
            Assert.Equal(CaptureAutoFocusRestriction.None, camera.AutoFocusRestriction);
        }

        [Fact]
        public void ClientTrackerCopiesItsCollectionOutOfTheApkAndReportsLoading()
        {
            var content = new byte[] { 1, 2, 3, 4 };
            Directory.CreateDirectory(Path.GetDirectoryName(Application.dataPath));
            File.Delete(Application.dataPath);
            using (var apk = ZipFile.Open(Application.dataPath, ZipArchiveMode.Create))
            using (var entry = apk.CreateEntry("assets/collections/targets.wtc").Open())
                entry.Write(content);
            LoadCamera();
            var tracker = LoadTracker<ClientTracker>(t => t.TargetPath = "collections/targets.wtc");
            tracker.OnTrackerFinishedLoading.AddListener(path => Log.Add("loaded " + path));
            tracker.OnTrackerLoadingError.AddListener(error => Log.Add("error " + error));

            EngineLoop.RunFrame();
            SendFromNative("ClientTrackerFinishedLoading", "collections/targets.wtc");
            SendFromNative("ErrorLoadingTracker", "corrupt");
            Object.Destroy(tracker.gameObject);

            var copy = Application.persistentDataPath + "/collections/targets.wtc";
            Assert.Equal("file://" + copy, _activity.LastArguments["instantiateClientTracker"][0]);
            Assert.Equal(content, File.ReadAllBytes(copy));
            Assert.Equal(new[] { "loaded collections/targets.wtc", "error corrupt" }, Log);
            Assert.Equal(_activity.LastArguments["instantiateClientTracker"][3], _activity.LastArguments["destroyClientTracker"][0]);
        }

        [Fact]
        public void TargetInFrontOfTheCameraMakesTheTrackableEnterAndItsRemovalExit()
        {
            LoadCamera();
            LoadTracker<ClientTracker>(tracker =>
            {
                tracker.UseCustomUrl = true;
                tracker.TargetPath = "file:///targets.wtc";
                Watch(AddTrackable(tracker, "logo*"));
            });
            _activity.trackingData = "logo_red";
            _activity.trackingMatrix = new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, -2, 1 };
            _activity.projectionMatrix = new float[] { 2, 0, 0, 0, 0, 2, 0, 0, 0, 0, -1.002f, -1, 0, 0, -0.2002f, 0 };

            EngineLoop.RunFrame();
            _activity.trackingData = null;
            _activity.trackingMatrix = _activity.projectionMatrix = null;
            EngineLoop.RunFrame();

            Assert.Equal(new[] { "enter logo_red", "exit logo_red" }, Log);
        }
    }
}
