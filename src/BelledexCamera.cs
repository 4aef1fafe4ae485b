using System;
using UnityEngine;

namespace Belledex
{
    /// <summary>
    /// The Belledex camera focus mode.
    /// </summary>
    public enum CaptureFocusMode
    {
        /// <summary>
        /// In Locked focus mode the auto focus of the camera is turned off, the focus is locked at its current focal
        /// distance.
        /// </summary>
        Locked,

        /// <summary>
        /// Set the focus to autofocus.
        /// </summary>
        AutoFocus,

        /// <summary>
        /// Set the focus to continuous autofocus.
        /// </summary>
        ContinuousAutoFocus,
    }

    /// <summary>
    /// The Belledex camera auto focus restriction.
    /// </summary>
    public enum CaptureAutoFocusRestriction
    {
        /// <summary>
        /// The focus will search for a new focal distance over the whole distance range.
        /// </summary>
        None,

        /// <summary>
        /// The focus will search for a new focal distance only in near position (0.01m..0.12m).
        /// </summary>
        Near,

        /// <summary>
        /// The focus will search for a new focal distance only in far position (0.12m..infinity).
        /// </summary>
        Far,
    }

    /// <summary>
    /// The Belledex camera device position.
    /// </summary>
    public enum CaptureDevicePosition
    {
        /// <summary>
        /// Set back camera.
        /// </summary>
        Back,

        /// <summary>
        ///  Set front camera.
        /// </summary>
        Front,
    }

    /// <summary>
    /// The Belledex camera flash mode.
    /// </summary>
    public enum CaptureFlashMode
    {
        /// <summary>
        /// Off mode for manual usage.
        /// </summary>
        Off,

        /// <summary>
        /// On mode for manual usage.
        /// </summary>
        On,

        /// <summary>
        /// Auto mode, the flash light will always be turned off.
        /// </summary>
        Auto,
    }

    /// <summary>
    /// The Belledex camera component for placing in your Unity Scene.
    /// </summary>
    /// <remarks>
    /// The Belledex camera exposes all available camera options to developers. Focus, device position or flash mode can be configured directly in the Unity Editor or through scripting.
    /// </remarks>
    public sealed class BelledexCamera : MonoBehaviour
    {
        [SerializeField]
        private string _BelledexLicenseKey;

        private Texture2D _cameraTexture;
        private BelledexBridge _bridge = new BelledexBridge();

        /// <summary>
        /// The Belledex license key.
        /// </summary>
        /// <value>The Belledex license key.</value>
        public string BelledexLicenseKey { get { return _BelledexLicenseKey; } set { _BelledexLicenseKey = value; } }

        /// <summary>
        /// The Belledex camera texture, the camera will store the captured camera frame in that texture.
        /// </summary>
        /// <value>The camera texture.</value>
        public Texture2D CameraTexture { get { return _cameraTexture; } }

        /// <summary>
        /// ToInt32 keeps only 32 bits of the native pointer; the native start call takes an int
        /// texture id.
        /// </summary>
        private int CameraTexturePointer { get { return _cameraTexture.GetNativeTexturePtr().ToInt32(); } }

        /// <summary>
        /// The type of device the camera is running on.
        /// </summary>
        /// <value>Providing information whether the camera is running on a Back (rear) camera or a Front (selfie) camera.</value>
        public CaptureDevicePosition DevicePosition
        {
            get
            {
                // The native side reports 1 for back and 2 for front; any other value is treated
                // as back.
                var position_id = _bridge.Platform.GetCaptureDevicePosition();
                switch (position_id)
                {
                    case 1:
                        return CaptureDevicePosition.Back;
                    case 2:
                        return CaptureDevicePosition.Front;
                    default:
                        return CaptureDevicePosition.Back;
                }
            }

            set
            {
                // Defaults to 1, so an enum value outside Back and Front selects the back camera.
                var pos = 1;
                switch (value)
                {
                    case CaptureDevicePosition.Back:
                        pos = 1;
                        break;

                    case CaptureDevicePosition.Front:
                        pos = 2;
                        break;
                }
                _bridge.Platform.SetCaptureDevicePosition(pos);
            }
        }

        /// <summary>
        /// The camera focus mode.
        /// </summary>
        public CaptureFocusMode FocusMode
        {
            // The cast relies on the native int matching the enum order: Locked 0, AutoFocus 1,
            // ContinuousAutoFocus 2.
            get { return (CaptureFocusMode)_bridge.Platform.GetCaptureFocusMode(); }
            set { _bridge.Platform.SetCaptureFocusMode((int)value); }
        }

        /// <summary>
        /// The auto focus restriction setting for cameras auto focus.
        /// </summary>
        public CaptureAutoFocusRestriction AutoFocusRestriction
        {
            get { return (CaptureAutoFocusRestriction)_bridge.Platform.GetCaptureAutoFocusRestriction(); }
            set { _bridge.Platform.SetCaptureAutoFocusRestriction((int)value); }
        } 

        /// <summary>
        /// The current camera zoom level, can range from 0 to the value returned by the <see cref="MaxZoomLevel"/>
        /// property.
        /// </summary>
        public float ZoomLevel
        {
            get
            {
                return _bridge.Platform.GetCaptureZoomLevel();
            }

            set
            {
                // The value is passed through unclamped; the documented range 0 to MaxZoomLevel is
                // not enforced here.
                _bridge.Platform.SetCaptureZoomLevel(value);
            }
        }

        /// <summary>
        /// Get the currently allowed maximal zoom level.
        /// </summary>
        public float MaxZoomLevel
        {
            get
            {
                return _bridge.Platform.GetCaptureMaxZoomLevel();
            }
        }

        /// <summary>
        /// The camera flash mode. This allows to turn on the flash light on the back camera. The front camera has no flash light.
        /// </summary>
        public CaptureFlashMode FlashMode
        {
            // The casts assume the native ints follow the enum order: Off 0, On 1, Auto 2.
            get { return (CaptureFlashMode)_bridge.Platform.GetCaptureFlashMode(); }
            set { _bridge.Platform.SetCaptureFlashMode((int)value); }
        }

        private void Awake()
        {
            // Setup also creates the TrackerManager, so it runs before any Platform call in this
            // component.
            enabled = _bridge.Setup();

            var cameraComponent = GetComponent<Camera>();
            if (cameraComponent == null)
            {
                Debug.LogError("BelledexCamera script is not attached to a camera!");
                enabled = false;
            }

            if (enabled)
            {
                // Setup texture to which the camera frame will be applied.
                // We use this texture in OnPreRender() to render it to the screen, ignoring visual changes already
                // applied in the current camera.
                _cameraTexture = new Texture2D(640, 480, TextureFormat.RGBA32, false);
                // A 640x480 RGBA32 frame is 307200 pixels; they are filled white so the background
                // shows white until the first camera frame arrives.
                var pixelCount = 640 * 480;
                var pixels = new Color32[pixelCount];
                for (var i = 0; i < pixelCount; i++)
                {
                    pixels[i] = Color.white;
                }
                _cameraTexture.SetPixels32(pixels);
                _cameraTexture.Apply();

                // The camera must clear only depth, because OnPreRender draws the feed as the
                // background and a colour clear would hide it.
                if (cameraComponent.clearFlags != CameraClearFlags.Depth)
                {
                    Debug.LogWarning("BelledexCamera Clear Flags need to be set to DepthOnly in order to work correctly. Automatically switching to DepthOnly.");
                    cameraComponent.clearFlags = CameraClearFlags.Depth;
                }

                if (cameraComponent.orthographic)
                {
                    Debug.LogWarning("BelledexCamera needs to be set to perspective in order to work correctly. Automatically switching to perspective.");
                    cameraComponent.orthographic = false;
                }

                // The native SDK gets the TrackerManager GameObject name, so it must be created
                // before this call.
                var trackerManagerName = _bridge.getTrackerManager().name;
                // Call function in the platform specific bridge to start the BelledexSDK on native side
                _bridge.Platform.InstantiateBelledexNativeSDK(_BelledexLicenseKey, trackerManagerName);
                // Start is called after Instantiate, passing the texture the native side writes
                // camera frames into.
                _bridge.Platform.StartBelledexNativeSDK(CameraTexturePointer);
            }
        }

        /// <summary>
        /// Called even when Awake disabled the component, since Unity still runs Start on the first
        /// frame.
        /// </summary>
        private void Start()
        {
            // Inform bridge to update texture size.
            _bridge.Platform.UpdateScreenRotation();
        }

        private void OnDestroy()
        {
            // Skips native teardown when Awake failed, so stop and destroy are only called after
            // the SDK was started.
            if (enabled)
            {
                _bridge.Platform.StopBelledexNativeSDK();
                _bridge.Platform.DestroyBelledexNativeSDK();
            }
        }

        private void OnPreRender()
        {
            // We need to change the viewport to include the whole screen, else the camera frame won't fill the full screen
            GL.Viewport(new Rect(0, 0, Screen.width, Screen.height));
            GL.PushMatrix();
            // Pixel space runs from 0 to 1 with y flipped, so the unit rect below covers the whole
            // viewport.
            GL.LoadPixelMatrix(0, 1, 1, 0);
            // Draw a Unity quad with our previously created camera texture attached at full amount to it
            Graphics.DrawTexture(new Rect(0, 0, 1, 1), _cameraTexture);
            // Restores the matrix pushed above so the scene renders with the camera's own
            // projection.
            GL.PopMatrix();
        }

        /// <summary>
        /// Order matters: rotation and frame update come before InternalUpdate, so trackables use
        /// this frame's tracking data.
        /// </summary>
        private void Update()
        {
            // Notify Belledex SDK to check for Screen Size or Rotation changes
            _bridge.Platform.UpdateScreenRotation();
            // Notify Belledex SDK that a new Update cycle of the Application takes place (will trigger Belledex SDK to check for new camera frame)
            _bridge.Platform.UpdateBelledexNativeSDK();
            // Update trackers.
            _bridge.InternalUpdate();
        }

        private void OnApplicationPause(bool paused)
        {
            // Only iOS stops and restarts the SDK around a pause; other platforms keep running.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (paused)
                {
                    _bridge.Platform.StopBelledexNativeSDK();
                }
                else
                {
                    _bridge.Platform.StartBelledexNativeSDK(CameraTexturePointer);
                }
            }
        }
    }
}
