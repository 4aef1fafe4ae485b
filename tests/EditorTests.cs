using System;
using System.Linq;
using Belledex;
using UnityEngine;
using Xunit;

namespace Belledex.Tests
{
    /// <summary>On the editor platform, where BelledexBridge picks UnityBridge.</summary>
    public class EditorTests : SceneTest
    {
        public EditorTests() : base(RuntimePlatform.LinuxEditor)
        {
        }

        [Fact]
        public void CameraStartsOnADepthOnlyPerspectiveCameraWithAWhiteTexture()
        {
            Camera unityCamera = null;
            var camera = Load("Main Camera", gameObject =>
            {
                unityCamera = gameObject.AddComponent<Camera>();
                unityCamera.clearFlags = CameraClearFlags.Skybox;
                unityCamera.orthographic = true;
                gameObject.AddComponent<BelledexCamera>().BelledexLicenseKey = "test-key";
            }).GetComponent<BelledexCamera>();

            Assert.NotNull(GameObject.Find("TrackerManager"));
            Assert.Equal(CameraClearFlags.Depth, unityCamera.clearFlags);
            Assert.False(unityCamera.orthographic);
            Assert.Equal((640, 480), (camera.CameraTexture.width, camera.CameraTexture.height));
            Assert.All(camera.CameraTexture.GetPixels32(), pixel => Assert.Equal(new Color32(255, 255, 255, 255), pixel));
        }

        [Fact]
        public void CameraWithoutACameraComponentDisablesItself()
        {
            var camera = Load("No Camera", gameObject => gameObject.AddComponent<BelledexCamera>()).GetComponent<BelledexCamera>();

            Assert.False(camera.enabled);
        }

        [Fact]
        public void TrackableUnderTheTrackerEntersAndMovesTheSceneCamera()
        {
            var camera = LoadCamera();
            TrackableBehaviour trackable = null;
            LoadTracker<ClientTracker>(tracker =>
            {
                tracker.UseCustomUrl = true;
                trackable = Watch(AddTrackable(tracker, "*"));
            });
            var outside = Load("Outside", gameObject => gameObject.AddComponent<TrackableBehaviour>().TargetPattern = "*").GetComponent<TrackableBehaviour>();
            outside.OnEnterFieldOfVision.AddListener(target => Log.Add("outside entered"));

            EngineLoop.RunFrame();

            Assert.True(trackable.gameObject.activeSelf);
            Assert.Equal(new[] { "enter " }, Log);
            // The vertical field of view: twice the angle whose tangent is one over the y scale (row 1).
            float[] projection = ((IPlatformBridge)new UnityBridge()).GetProjectionMatrix();
            double yScale = Math.Sqrt(projection[1] * projection[1] + projection[5] * projection[5]);
            double expected = 2 * Math.Atan(1 / yScale) * 180 / Math.PI;
            Assert.Equal(expected, camera.GetComponent<Camera>().fieldOfView, 2);
        }
    }
}
