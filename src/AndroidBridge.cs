using System;
using System.IO;
using System.Reflection;

using UnityEngine;

namespace Belledex
{
    internal class AndroidBridge : IPlatformBridge
    {
        //AndroidJavaClass
        private object androidClass;

        //AndroidJNI
        private Type androidJNIType;

        /// <summary>
        /// Java object read from the static "ctx" field; every Call invocation in this class
        /// targets it.
        /// </summary>
        private object androidActivity;

        /// <summary>
        /// Non-generic Call(string, object[]), used for Java methods whose result is ignored.
        /// </summary>
        private MethodInfo _callMethod;
        /// <summary>
        /// Call&lt;T&gt; closed over string; the four closed forms are assigned together in the
        /// constructor's method scan.
        /// </summary>
        private MethodInfo _callStringMethod;
        private MethodInfo _callFloatArrayMethod;
        private MethodInfo _callIntMethod;
        private MethodInfo _callFloatMethod;

        public AndroidBridge()
        {
            try
            {
                // If this lookup throws, the error is logged and thrown on.
                androidJNIType = Type.GetType("UnityEngine.AndroidJNI,UnityEngine.dll", true);
            }
            catch(Exception e)
            {
                Debug.Log(e.Message);
                throw;
            }

            // AttachCurrentThread is static and parameterless, so it is invoked with a null target
            // and no arguments; it runs before any Java object is created.
            MethodInfo mi = androidJNIType.GetMethod("AttachCurrentThread",
                BindingFlags.Public | BindingFlags.Static);

            mi.Invoke(null, null);

            Type t = Type.GetType("UnityEngine.AndroidJavaClass,UnityEngine.dll");
            androidClass = Activator.CreateInstance(t, "com.belledex.unity.BelledexActivity");

            // Looked up by name only; if it is missing the constructor logs and returns early,
            // leaving androidActivity and all cached Call methods unset.
            MethodInfo getStaticMethod = t.GetMethod("GetStatic");

            if (getStaticMethod == null)
            {
                Debug.LogError("Unable to fing GetStatic method from android class type");
                return;
            }

            // Closes GetStatic<T> over AndroidJavaObject so the static field comes back as a Java
            // object wrapper rather than as a primitive.
            MethodInfo getStaticMethodWithGeneric = getStaticMethod.MakeGenericMethod(Type.GetType("UnityEngine.AndroidJavaObject,UnityEngine.dll"));

            androidActivity = getStaticMethodWithGeneric.Invoke(androidClass, new object[] { "ctx" });

            Type activityType = androidActivity.GetType();

            //Actually {void Call(System.String,object[])};
            _callMethod = activityType.GetMethod("Call", new[] { typeof(string), typeof(object[]) });

            // Picks the generic overload Call<T>(string, object[]) by its shape, one type
            // parameter and two parameters; if several methods match, each later match overwrites
            // the four closed forms.
            var methods = activityType.GetMethods();
            foreach (var method in methods)
            {
                if (method.Name.Equals("Call") && method.GetGenericArguments().Length == 1 && method.GetParameters().Length == 2)
                {
                    _callStringMethod = method.MakeGenericMethod(typeof(string));
                    _callFloatArrayMethod = method.MakeGenericMethod(typeof(float[]));
                    _callIntMethod = method.MakeGenericMethod(typeof(int));
                    _callFloatMethod = method.MakeGenericMethod(typeof(float));
                }
            }

            if (androidActivity == null)
            {
                Debug.LogError("android activity not set - android bridge not working.");
            }
        }

        /// <summary>
        /// The params array is wrapped as the second element of the reflection argument array, so
        /// it reaches Call's object[] parameter as one argument instead of being spread into
        /// separate ones.
        /// </summary>
        private void CallAndroid(string methodName, params object[] parameters)
        {
            _callMethod.Invoke(androidActivity, new object[] { methodName, parameters });
        }

        private int CallIntAndroid(string methodName, params object[] parameters)
        {
            return (int)_callIntMethod.Invoke(androidActivity, new object[] { methodName, parameters });
        }

        private float CallFloatAndroid(string methodName, params object[] parameters)
        {
            return (float)_callFloatMethod.Invoke(androidActivity, new object[] { methodName, parameters });
        }

        void IPlatformBridge.InstantiateBelledexNativeSDK(string licenseKey, string trackerManagerName)
        {
            CallAndroid("initActivity", licenseKey, trackerManagerName);
        }

        void IPlatformBridge.DestroyBelledexNativeSDK()
        {
            CallAndroid("destroyBelledexNativeSDK");
        }

        /// <summary>
        /// Sends the texture id together with the current screen resolution width and height, in
        /// that order.
        /// </summary>
        void IPlatformBridge.StartBelledexNativeSDK(int offscreenRenderingTextureId)
        {
            CallAndroid("startBelledexNativeSDK", offscreenRenderingTextureId, Screen.currentResolution.width, Screen.currentResolution.height);
        }

        void IPlatformBridge.UpdateBelledexNativeSDK()
        {
            // Resolution is re-sent on each update call, so a change in screen size reaches the
            // Java side without a separate call.
            CallAndroid("updateAndDraw", Screen.currentResolution.width, Screen.currentResolution.height);
            GL.InvalidateState(); // Unity may have changed the OpenGL state, so we need to invalidate it within the plugin                
        }

        void IPlatformBridge.StopBelledexNativeSDK()
        {
            CallAndroid("stopBelledexNativeSDK");
        }

        void IPlatformBridge.DestroyClientTracker(long id)
        {
            CallAndroid("destroyClientTracker", id);
        }

        void IPlatformBridge.InstantiateCloudTracker(string token, string wtcId, string targetsForExtendedTracking, long id)
        {
            CallAndroid("instantiateCloudTracker", token, wtcId, targetsForExtendedTracking, id);
        }

        void IPlatformBridge.DestroyCloudTracker(long id)
        {
            CallAndroid("destroyCloudTracker", id);
        }

        void IPlatformBridge.ActivateTracker(long id)
        {
            CallAndroid("activateTracker", id);
        }

        void IPlatformBridge.DeactivateTracker(long id)
        {
            CallAndroid("deactivateTracker", id);
        }

        void IPlatformBridge.StartTrackingMapRecording()
        {
            CallAndroid("startTrackingMapRecording");
        }

        void IPlatformBridge.StopTrackingMapRecording(string mapName)
        {
            CallAndroid("stopTrackingMapRecording", mapName);
        }

        int IPlatformBridge.GetCaptureDevicePosition()
        {
            return CallIntAndroid("getCaptureDevicePosition");
        }

        void IPlatformBridge.SetCaptureDevicePosition(int newDevicePosition)
        {
            CallAndroid("setCaptureDevicePosition", newDevicePosition);
        }

        int IPlatformBridge.GetCaptureFocusMode()
        {
            return CallIntAndroid("getCaptureFocusMode");
        }

        void IPlatformBridge.SetCaptureFocusMode(int newFocusMode)
        {
            CallAndroid("setCaptureFocusMode", newFocusMode);
        }

        /// <summary>
        /// Handled locally: logs and returns 0 without any Java call; the setter below likewise
        /// only logs.
        /// </summary>
        int IPlatformBridge.GetCaptureAutoFocusRestriction()
        {
            Debug.Log("Auto Focus Restriction not supported on Android!");
            return 0;
        }

        void IPlatformBridge.SetCaptureAutoFocusRestriction(int newAutoFocusRestriction)
        {
            Debug.Log("Auto Focus Restriction not supported on Android!");
        }

        float IPlatformBridge.GetCaptureZoomLevel()
        {
            return CallFloatAndroid("getCaptureZoomLevel");
        }

        void IPlatformBridge.SetCaptureZoomLevel(float newZoomLevel)
        {
            CallAndroid("setCaptureZoomLevel", newZoomLevel);
        }

        float IPlatformBridge.GetCaptureMaxZoomLevel()
        {
            return CallFloatAndroid("getCaptureMaxZoomLevel");
        }

        int IPlatformBridge.GetCaptureFlashMode()
        {
            return CallIntAndroid("getCaptureFlashMode");
        }

        void IPlatformBridge.SetCaptureFlashMode(int newFlashMode)
        {
            CallAndroid("setCaptureFlashMode", newFlashMode);
        }

        string IPlatformBridge.GetTrackingData()
        {
            // Uses Call<string> with an empty argument array; the as-cast yields null when the
            // result is not a string.
            return _callStringMethod.Invoke(androidActivity, new object[] { "getTrackingData", new object[] { } }) as string;
        }

        float[] IPlatformBridge.GetProjectionMatrix()
        {
            return _callFloatArrayMethod.Invoke(androidActivity, new object[] { "getProjectionMatrix", new object[] { } }) as float[];
        }

        float[] IPlatformBridge.GetTrackingMatrix()
        {
            return _callFloatArrayMethod.Invoke(androidActivity, new object[] { "getTrackingMatrix", new object[] { } }) as float[];
        }

        /// <summary>
        /// Left empty: on this platform screen rotation is not forwarded to Java.
        /// </summary>
        void IPlatformBridge.UpdateScreenRotation(bool forceResize)
        {
        }

        void IPlatformBridge.Recognize()
        {
            CallAndroid("cloudTrackerRecognize");
        }

        void IPlatformBridge.StartContinuousRecognition(double interval)
        {
            CallAndroid("cloudTrackerStartContiuousRecognition", interval);
        }

        void IPlatformBridge.StopContinuousRecognition()
        {
            CallAndroid("cloudTrackerStopContinuousRecognition");
        }

        void IPlatformBridge.InstantiateClientTracker(string wtcPath, string targetsForExtendedTracking, bool is3DTracker, long id)
        {
            if (wtcPath.StartsWith(Application.streamingAssetsPath))
            {
                var relativeFilePath = wtcPath.Substring(Application.streamingAssetsPath.Length + 1);
                var newFilePath = Application.persistentDataPath + "/" + relativeFilePath;
                // Creates any missing parent folders of the copy, since WriteAllBytes does not.
                Directory.CreateDirectory(Path.GetDirectoryName(newFilePath));
                using WWW localArchiveLoader = new WWW(wtcPath);
                // Spins until the load is done, blocking the calling thread for the whole read.
                do { } while (!localArchiveLoader.isDone);
                if (!string.IsNullOrEmpty(localArchiveLoader.error))
                {
                    // Nothing is copied, and the path is handed on as it is.
                    Debug.LogError("Unable to copy " + wtcPath + ": " + localArchiveLoader.error);
                }
                else
                {
                    File.WriteAllBytes(newFilePath, localArchiveLoader.bytes);
                    wtcPath = "file://" + newFilePath;
                }
            }
 
            CallAndroid("instantiateClientTracker", wtcPath, targetsForExtendedTracking, is3DTracker, id);
        }
    }
}
