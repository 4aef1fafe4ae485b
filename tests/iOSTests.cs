/*
 * Exercises the iOS code paths through a SceneTest scene created for the iPhone player platform.
 * Tests change camera settings, feed target poses through a native setter, step frames with
 * EngineLoop, and send pause events. They then check the Unity camera, the enter/exit Log, and the
 * native per-function call counters. The counters are read first as a baseline, so each assertion
 * checks the change rather than an absolute count.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

namespace Belledex.Tests
{
    /// <summary>On iOS, where iOSBridge calls the SDK's native side (its stand-in, lib__Internal.so).</summary>
    public class iOSTests : SceneTest
    {
        /// <summary>
        /// Takes a target name and two 16-float matrices; the tests pass all nulls to remove the
        /// current target.
        /// </summary>
        [DllImport("__Internal")]
        private static extern void UnityBelledexBridge_SetTarget(string name, float[] trackingMatrix, float[] projectionMatrix);

        /// <summary>
        /// Returns how many times the named native function has been called so far.
        /// </summary>
        [DllImport("__Internal")]
        private static extern int UnityBelledexBridge_CallCount(string function);

        public iOSTests() : base(RuntimePlatform.IPhonePlayer)
        {
        }

        [Fact]
        public void EveryCameraSettingReadsBack()
        {
            var camera = LoadCamera();

            // Each setting gets a non-default-looking value so that reading it back shows the
            // property took effect.
            camera.DevicePosition = CaptureDevicePosition.Front;
            camera.FocusMode = CaptureFocusMode.Locked;
            camera.AutoFocusRestriction = CaptureAutoFocusRestriction.Far;
            camera.ZoomLevel = 2.5f;
            camera.FlashMode = CaptureFlashMode.Auto;

            Assert.Equal(CaptureDevicePosition.Front, camera.DevicePosition);
            Assert.Equal(CaptureFocusMode.Locked, camera.FocusMode);
            Assert.Equal(CaptureAutoFocusRestriction.Far, camera.AutoFocusRestriction);
            Assert.Equal(2.5f, camera.ZoomLevel);
            Assert.Equal(CaptureFlashMode.Auto, camera.FlashMode);
        }

        [Fact]
        public void TargetInFrontOfTheCameraSetsTheFieldOfViewAndItsRemovalExits()
        {
            var camera = LoadCamera();
            LoadTracker<ClientTracker>(tracker => Watch(AddTrackable(tracker, "poster")));
            float[] projection = { 0, 1.5f, 0, 0, 4, 0, 0, 0, 0, 0, -1.002f, -1, 0, 0, -0.2002f, 0 };
            UnityBelledexBridge_SetTarget("poster", new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, -2, 1 }, projection);

            // One frame lets the tracker consume the pose, and the field of view is read before
            // the target is cleared.
            EngineLoop.RunFrame();
            // With a y scale of 1.5, the expected vertical field of view is 2·atan(1/1.5) ≈
            // 2·33.69 = 67.38 degrees, checked to two decimals.
            float fieldOfView = camera.GetComponent<Camera>().fieldOfView;
            UnityBelledexBridge_SetTarget(null, null, null);
            EngineLoop.RunFrame();

            // The y scale of this projection is 1.5.
            Assert.Equal(2 * Math.Atan(1 / 1.5) * 180 / Math.PI, fieldOfView, 2);
            // Watch records events in order, so the sequence must be exactly enter then exit.
            Assert.Equal(new[] { "enter poster", "exit poster" }, Log);
        }

        [Fact]
        public void OrientationIsSentOnceAndAgainOnlyWhenItChanges()
        {
            // The baseline is read before the camera loads, so the first orientation send is
            // counted.
            int before = UnityBelledexBridge_CallCount("UnityBelledexBridge_SetOrientation");
            Input.deviceOrientation = DeviceOrientation.Portrait;
            LoadCamera();

            for (int frame = 0; frame < 3; frame++)
                EngineLoop.RunFrame();
            // Three frames with an unchanged Portrait orientation must add only one call.
            Assert.Equal(before + 1, UnityBelledexBridge_CallCount("UnityBelledexBridge_SetOrientation"));

            Input.deviceOrientation = DeviceOrientation.LandscapeLeft;
            for (int frame = 0; frame < 3; frame++)
                EngineLoop.RunFrame();
            Assert.Equal(before + 2, UnityBelledexBridge_CallCount("UnityBelledexBridge_SetOrientation"));
        }

        [Fact]
        public void PauseStopsTheSdkAndResumeStartsItAgain()
        {
            LoadCamera();
            int stops = UnityBelledexBridge_CallCount("UnityBelledexBridge_StopBelledexNativeSDK");
            int starts = UnityBelledexBridge_CallCount("UnityBelledexBridge_StartBelledexNativeSDK");

            // The stop is asserted immediately, without running a frame, so it must happen inside
            // the pause event.
            EngineLoop.SendApplicationPause(true);
            Assert.Equal(stops + 1, UnityBelledexBridge_CallCount("UnityBelledexBridge_StopBelledexNativeSDK"));
            EngineLoop.SendApplicationPause(false);
            Assert.Equal(starts + 1, UnityBelledexBridge_CallCount("UnityBelledexBridge_StartBelledexNativeSDK"));
        }
    }
}
