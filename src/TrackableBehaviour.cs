/*
 * Marks a scene object as something a parent tracker can follow, matches reported target names
 * against a wildcard pattern, and draws an optional preview texture in the editor. It registers
 * itself with the nearest TrackerBehaviour up the hierarchy in Awake and again in Start. That
 * tracker then drives IsKnown and the enter and exit events as targets are reported. IsKnown can
 * switch the object's active state, so with auto toggle on, the object starts hidden and appears
 * only while its target is recognized. The pattern regex must be built, by Awake or the
 * TargetPattern setter, before IncludesTargetName is called.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;

namespace Belledex
{
    public sealed class TrackableBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Wildcard pattern in which '*' matches any run of characters and '?' matches at most one;
        /// GetRegexFromTargetPattern turns it into a regex.
        /// </summary>
        [SerializeField][HideInInspector] private string _targetPattern;

        [HideInInspector] public OnEnterFieldOfVisionEvent OnEnterFieldOfVision = new OnEnterFieldOfVisionEvent();
        [HideInInspector] public OnExitFieldOfVisionEvent OnExitFieldOfVision = new OnExitFieldOfVisionEvent();
        [SerializeField][HideInInspector] private bool _eventsFoldout = true;

        public string TargetPattern
        {
            get { return _targetPattern; }
            set
            { 
                // Rebuilding the regex here keeps it in step with the pattern, and Awake then
                // skips its own rebuild.
                _targetPattern = value;
                _targetPatternRegex = GetRegexFromTargetPattern(value);
            }
        }

        private Regex _targetPatternRegex;
        private bool _isKnown;
        internal bool IsKnown
        {
            get { return _isKnown; }
            set 
            {
                // Only a real change has any effect, so repeated reports of the same state do not
                // toggle the object again.
                if (_isKnown != value)
                {
                    _isKnown = value;

                    if (_autoToggleVisibility)
                    {
                        gameObject.SetActive(_isKnown);
                    }
                }
            }
        }

        [SerializeField][HideInInspector] private bool _extendedTracking;
        /// <summary>
        /// The tracker collects these only while ExtendedTracking is true and merges them with
        /// other trackables' names into one '|'-separated string.
        /// </summary>
        [SerializeField] private string[] _targetsForExtendedTracking;
        public bool ExtendedTracking
        {
            get { return _extendedTracking; }
        }

        public string[] TargetsForExtendedTracking
        {
            get { return _targetsForExtendedTracking; }
            set { _targetsForExtendedTracking = value; }
        }

        private bool _registeredToTracker;
        private Texture2D _preview;
        private Material _previewMaterial;
        private Mesh _previewMesh;

        [SerializeField][HideInInspector] private bool _autoToggleVisibility = true;
        public bool AutoToggleVisibility
        {
            get { return _autoToggleVisibility; }
            set { _autoToggleVisibility = value; }
        }

        internal bool IncludesTargetName(string targetName)
        {
            // A null name never matches. The regex ends with a lookahead rather than an end
            // anchor, so a name that continues after whitespace still matches: the pattern "img"
            // accepts "img 2" but not "img2".
            return targetName != null && _targetPatternRegex.Match(targetName).Success;
        }

        private void Awake()
        {
            if (_targetPatternRegex == null)
            {
                // Built from the serialized pattern, unless TargetPattern has already been set.
                _targetPatternRegex = GetRegexFromTargetPattern(_targetPattern);
            }

            // Show warnings about scale.
            var scale = transform.localScale;
            // Each pair of axes is compared with Mathf.Approximately, so tiny floating-point
            // differences do not trigger the warning.
            if (!Mathf.Approximately(scale.x, scale.y) || !Mathf.Approximately(scale.x, scale.z) || !Mathf.Approximately(scale.y, scale.z))
            {
                Debug.LogWarning("Tracking might not be accurate when the trackable is using a non-uniform scale!");
            }

            // Registering early lets the tracker know this trackable as soon as possible; Start
            // retries and logs an error if this attempt found no tracker.
            RegisterToTracker();
        }

        private void Start()
        {
            if (!RegisterToTracker())
            {
                Debug.LogError("Unable to register this (Trackable) to it's tracker.");
            }

            // _isKnown starts false, and NewTrackableAvailable sets it to false again, which is no
            // change. The IsKnown setter therefore never hides the object at startup, so this call
            // does it.
            if (_autoToggleVisibility)
            {
                gameObject.SetActive(false);
            }
        }

        private bool RegisterToTracker()
        {
            // The flag makes later calls return true without registering twice; the search covers
            // this object and all of its ancestors.
            if (!_registeredToTracker)
            {
                TrackerBehaviour tracker = GetComponentInParent<TrackerBehaviour>();
                if (tracker != null)
                {
                    tracker.NewTrackableAvailable(this);
                    _registeredToTracker = true;
                    return true;
                }
                return false;
            }
            return true;
        }

        internal static Regex GetRegexFromTargetPattern(string pattern)
        {
            // '*' becomes "(.*)" and '?' becomes "(.?)", then "^" is prepended and "(?!\S)"
            // appended. Example: "a?" becomes "^a(.?)(?!\S)", which matches "ab" but not "abc",
            // because a non-space character still follows whichever single character is taken.
            // Other characters pass through unchanged and keep their regex meaning.
            string filterAnyPattern = pattern.Replace("*", "(.*)");
            string filterSingleLetterPattern = filterAnyPattern.Replace("?", "(.?)");
            pattern = filterSingleLetterPattern;
            pattern = "^"+pattern+"(?!\\S)";
                
            return new Regex(pattern);
        }

        internal Texture2D Preview
        {
            get { return _preview; }
            set { _preview = value; }
        }

        private Material PreviewMaterial
        {
            get
            {
                // The material is created once and reused; the texture is reassigned on every read
                // so that a changed Preview shows up.
                if (_previewMaterial == null)
                {
                    _previewMaterial = new Material(Shader.Find("Unlit/Texture"));
                }
                _previewMaterial.mainTexture =_preview;
                return _previewMaterial;
            }
        }

        private Mesh PreviewMesh
        {
            get
            {
                if (_previewMesh == null)
                {
                    // Borrows the built-in quad's shared mesh and destroys the temporary object
                    // right away, so no extra object remains in the scene.
                    GameObject primitive = GameObject.CreatePrimitive(PrimitiveType.Quad);
                    _previewMesh = primitive.GetComponent<MeshFilter>().sharedMesh;
                    DestroyImmediate(primitive);
                }
                return _previewMesh;
            }
        }

        private void OnDrawGizmos()
        {
            if (_preview != null)
            {
                PreviewMaterial.SetPass(0);

                Vector3 scale = transform.lossyScale;
                float width = _preview.width;
                float height = _preview.height;

                // Keeps the texture's aspect ratio on the quad. Example: a 200x100 preview halves
                // the y scale.
                if (width > height)
                {
                    scale.y = (height / width) * scale.y;
                }
                else
                {
                    // Portrait and square previews narrow x instead: a 100x200 preview halves the
                    // x scale, and a square keeps both axes.
                    scale.x = (width / height) * scale.x;
                }

                // Drawn at the object's world position and rotation with lossyScale, which is its
                // world scale.
                Graphics.DrawMeshNow(PreviewMesh, Matrix4x4.TRS(transform.position, transform.rotation, scale));
            }
        }

        [System.Serializable]
        public class OnEnterFieldOfVisionEvent : UnityEvent<string> { }

        [System.Serializable]
        public class OnExitFieldOfVisionEvent : UnityEvent<string> { }
    }
}
