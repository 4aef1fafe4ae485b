using System;
using System.Collections.Generic;
using System.Reflection;
using Belledex;
using UnityEngine;
using Xunit;

// The scene and the platform are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Belledex.Tests
{
    /// <summary>Builds scenes as the engine loads them and empties the scene after each test.</summary>
    public abstract class SceneTest : IDisposable
    {
        protected readonly List<string> Log = new List<string>();

        protected SceneTest(RuntimePlatform platform)
        {
            Application.platform = platform;
        }

        public void Dispose()
        {
            EngineLoop.ClearScene();
            Application.platform = RuntimePlatform.LinuxEditor;
            Input.deviceOrientation = DeviceOrientation.Unknown;
        }

        /// <summary>As a scene file is loaded: built inactive, its serialized fields set, then activated.</summary>
        protected static GameObject Load(string name, Action<GameObject> setup)
        {
            var gameObject = new GameObject(name);
            gameObject.SetActive(false);
            setup(gameObject);
            gameObject.SetActive(true);
            return gameObject;
        }

        protected static BelledexCamera LoadCamera(string licenseKey = "test-key")
        {
            return Load("Main Camera", camera =>
            {
                camera.AddComponent<Camera>();
                camera.AddComponent<BelledexCamera>().BelledexLicenseKey = licenseKey;
            }).GetComponent<BelledexCamera>();
        }

        /// <summary>A tracker; setup sets its fields and may add trackables below it.</summary>
        protected static T LoadTracker<T>(Action<T> setup) where T : TrackerBehaviour
        {
            return Load(typeof(T).Name, tracker => setup(tracker.AddComponent<T>())).GetComponent<T>();
        }

        protected static TrackableBehaviour AddTrackable(Component parent, string pattern)
        {
            var trackable = new GameObject("Trackable " + pattern);
            trackable.transform.parent = parent.transform;
            var behaviour = trackable.AddComponent<TrackableBehaviour>();
            behaviour.TargetPattern = pattern;
            return behaviour;
        }

        /// <summary>Records the trackable's enter and exit events in Log.</summary>
        protected TrackableBehaviour Watch(TrackableBehaviour trackable)
        {
            trackable.OnEnterFieldOfVision.AddListener(target => Log.Add("enter " + target));
            trackable.OnExitFieldOfVision.AddListener(target => Log.Add("exit " + target));
            return trackable;
        }

        /// <summary>Sets a serialized field, as the editor does.</summary>
        protected static void SetField(object target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            throw new ArgumentException(field);
        }

        /// <summary>A message from the native SDK to the plug-in.</summary>
        protected static void SendFromNative(string methodName, string value = null)
        {
            GameObject.Find("TrackerManager").SendMessage(methodName, value);
        }
    }
}
