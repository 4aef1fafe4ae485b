/*
 * Tracker component for a target file: on initialization it expands a streaming-assets-relative
 * TargetPath into a platform URL unless UseCustomUrl is set, then registers itself with
 * TrackerManager, and on destroy it unregisters if a manager is present.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Belledex
{
    public sealed class ClientTracker : TrackerBehaviour
    {
        /// <summary>
        /// Serialized but hidden from the default inspector; the public properties below wrap these
        /// fields.
        /// </summary>
        [SerializeField, HideInInspector]
        private string _targetPath;

        [SerializeField, HideInInspector]
        private bool _useCustomUrl;

        [SerializeField, HideInInspector]
        private bool _use3DTracking;

        /// <summary>
        /// Initialized inline so the field holds an event instance from construction.
        /// </summary>
        [SerializeField, HideInInspector]
        public OnTrackerFinishedLoadingEvent OnTrackerFinishedLoading = new OnTrackerFinishedLoadingEvent();

        public string TargetPath
        {
            get { return _targetPath; }
            set { _targetPath = value; }
        }

        public bool UseCustomUrl
        {
            get { return _useCustomUrl; }
            set { _useCustomUrl = value; }
        }

        public bool Use3DTracking
        {
            get { return _use3DTracking; }
            set { _use3DTracking = value;  }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // With a custom URL the path is used exactly as set; otherwise it is replaced in place
            // by the expanded form.
            if (!UseCustomUrl)
            {
                TargetPath = GetFullPathFromStreamingAssetsPath(TargetPath);
            }

            TrackerManager.InstantiateClientTracker(this);
        }

        private void OnDestroy()
        {
            // Only unregisters when a manager is set.
            if (TrackerManager != null)
            {
                TrackerManager.DestroyClientTracker(this);
            }
        }

        /// <summary>
        /// Translates the file path of a file in streaming assets to its platform specific file path.
        /// Example? Android: "/assets/MyTargetPath.wtc", iOS: "/Raw/MyTargetPath.wtc", Windows Editor: "/StreamingAssets/MyTargetPath.wtc"
        /// </summary>
        /// <param name="filePath">Path of the file relative to the streaming assets folder. Example: "TrackerFolder/MyTrackerFile.wtc"</param>
        private static string GetFullPathFromStreamingAssetsPath(string filePath)
        {
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.WindowsEditor:
                    {
                        return Application.dataPath + "/StreamingAssets/" + filePath;
                    }
                case RuntimePlatform.IPhonePlayer:
                    {
                        return "file://" + Application.dataPath + "/Raw/" + filePath;
                    }
                case RuntimePlatform.Android:
                    {
                        return "jar:file://" + Application.dataPath + "!/assets/" + filePath;
                    }
                default:
                    {
                        Debug.Log("Platform not supported!");
                        return string.Empty;
                    }
            }
        }

        /// <summary>
        /// Serializable so Unity can store the event's listeners with the component.
        /// </summary>
        [System.Serializable]
        public class OnTrackerFinishedLoadingEvent : UnityEvent<string> { }
    }
}
