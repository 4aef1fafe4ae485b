/*
 * Base component for a tracker that owns the trackables placed under it and turns recognition
 * results into scene changes. Trackables register through NewTrackableAvailable. TrackerManager
 * assigns an identifier and bridge through Identify and forwards results to TrackablesChanged on
 * whichever tracker is active. For each report, matching trackables get enter events and a pose
 * update, and the rest get exit events. The pose update leaves trackables where they are; instead
 * it moves and rotates the scene camera and sets its field of view so the target lines up with its
 * trackable. The static helpers turn column-major float arrays into Unity matrices and split those
 * into position, rotation and scale.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

namespace Belledex
{
    public class TrackerBehaviour : MonoBehaviour
    {
        [System.Serializable]
        public class OnTrackerLoadingErrorEvent : UnityEvent<string> { }

        [System.Serializable]
        public class OnRecognitionSuccessfulEvent : UnityEvent<bool, CloudTargetInfo> { }

        [System.Serializable]
        public class OnRecognitionFailedEvent : UnityEvent<int, string> { }

        [System.Serializable]
        public class OnRecognitionInterruptionEvent : UnityEvent<double> { }

        [System.Serializable]
        public class OnExtendedTrackingQualityChangedEvent : UnityEvent<string, ExtendedTrackingQuality> { }

        internal long Identifier
        {
            get { return _identifier; }
            private set { _identifier = value; }
        }

        protected TrackerManager TrackerManager
        {
            get { return _trackerManager; }
            private set { _trackerManager = value; }
        }

        internal IPlatformBridge Bridge
        {
            get { return _bridge; }
            private set { _bridge = value; }
        }

        private long _identifier;
        private TrackerManager _trackerManager;
        private IPlatformBridge _bridge;

        /// <summary>
        /// This is a set, so re-registering the same trackable does not duplicate it.
        /// </summary>
        private HashSet<TrackableBehaviour> _registeredTrackables = new HashSet<TrackableBehaviour>();

        private bool _initialized;
        private Camera _sceneCamera;
        private BelledexCamera _belledexCamera;

        /// <summary>
        /// Name of the last target that brought a trackable into view. Exit events report this
        /// name, not the name in the current report.
        /// </summary>
        private string _trackedTargetName;

        [HideInInspector] public OnTrackerLoadingErrorEvent OnTrackerLoadingError = new OnTrackerLoadingErrorEvent();
        [HideInInspector] public OnExtendedTrackingQualityChangedEvent OnExtendedTrackingQualityChanged = new OnExtendedTrackingQualityChangedEvent();
        [SerializeField][HideInInspector] private bool _eventsFoldout = true;

        internal void Identify(long identifier, IPlatformBridge bridge)
        {
            Identifier = identifier;
            Bridge = bridge;
        }

        protected virtual void Awake()
        {
        }

        internal void NewTrackableAvailable(TrackableBehaviour trackable)
        {
            // Only descendants are accepted, which matches the GetComponentInParent search that
            // the trackable uses.
            if (trackable.transform.IsChildOf(transform))
            {
                _registeredTrackables.Add(trackable);
                trackable.IsKnown = false; //initial value such that first update will probably set to true (depends on respective OS)
            }
            else
            {
                Debug.LogError("The available trackable does not belong to this tracker");
            }
        }

        protected virtual void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            // The guard makes OnInitialize run once, even though both Start and OnEnable call
            // Initialize.
            if (!_initialized)
            {
                OnInitialize();
                _initialized = true;
            }
        }

        protected virtual void OnInitialize()
        {
            _belledexCamera = FindObjectOfType<BelledexCamera>();
            // Without the camera, the method returns before looking up the TrackerManager.
            // _trackerManager then stays null, and OnEnable and OnDisable do nothing.
            if(_belledexCamera)
            {
                _sceneCamera = _belledexCamera.GetComponent<Camera>();
            }
            else
            {
                Debug.LogError("Tracker was unable to find the Belledex scene camera.");
                return;
            }

            _trackerManager = FindObjectOfType<TrackerManager>();
        }

        protected virtual void OnEnable()
        {
            // Unity calls the first OnEnable before Start, while _trackerManager is still null, so
            // this only acts on later re-enables. When the manager's ActiveTracker setter enables
            // this tracker, the call back into ActivateTracker finds it already active and changes
            // nothing.
            if (_trackerManager != null)
            {
                Initialize();
                _trackerManager.ActivateTracker(this);
            }
        }

        protected virtual void OnDisable()
        {
            if (_trackerManager != null)
            {
                _trackerManager.DeactivateTracker(this);

                // The tracker doesn't know if one of its Trackables is visible
                // when it becomes deactivated and the trackable does not update
                // its visibility automatically.
                foreach (var registeredTracker in _registeredTrackables)
                {
                    if (registeredTracker.IsKnown)
                    {
                        registeredTracker.IsKnown = false;
                        registeredTracker.OnExitFieldOfVision.Invoke(_trackedTargetName);
                    }
                }
            }
        }

        internal void TrackablesChanged(string targetName, float[] targetModelViewMatrix, float[] projectionMatrix)
        {
            // OrderBy on the bool is stable and puts non-matching trackables first, since false
            // sorts before true. Exit events therefore fire with the previous _trackedTargetName
            // before a matching trackable overwrites it. Example: A was showing "x" and the report
            // is "y", which matches B; A exits with "x", then B enters with "y".
            foreach (TrackableBehaviour registeredTrackable in _registeredTrackables.OrderBy(trackable => trackable.IncludesTargetName(targetName)))
            {
                if (registeredTrackable.IncludesTargetName(targetName))
                {
                    if (!registeredTrackable.IsKnown)
                    {
                        registeredTrackable.IsKnown = true;
                        registeredTrackable.OnEnterFieldOfVision.Invoke(targetName);

                        _trackedTargetName = targetName;
                    }

                    // Runs on every report for a match, not just on entry, so the camera follows
                    // the target continuously. With several matches, the last one processed sets
                    // the final camera pose.
                    UpdateTrackingForTrackable(registeredTrackable, targetModelViewMatrix, projectionMatrix);
                }
                else if (registeredTrackable.IsKnown)
                {
                    registeredTrackable.IsKnown = false;
                    registeredTrackable.OnExitFieldOfVision.Invoke(_trackedTargetName);
                }
            }
        }

        internal string GetTargetsForExtendedTracking()
        {
            // Duplicates across trackables collapse: the sets {a, b} and {b, c} give three names
            // joined with '|', such as "a|b|c", in set enumeration order. With no
            // extended-tracking trackables, the result is an empty string.
            HashSet<string> targetList = new HashSet<string>();
            foreach (var trackable in _registeredTrackables)
            {
                if (trackable.ExtendedTracking)
                {
                    foreach (var target in trackable.TargetsForExtendedTracking)
                    {
                        targetList.Add(target);
                    }
                }
            }
            var stringBuilder = new StringBuilder();
            bool first = true;
            foreach (var target in targetList)
            {
                if (first)
                {
                    stringBuilder.Append(target);
                    first = false;
                }
                else
                {
                    stringBuilder.Append("|");
                    stringBuilder.Append(target);
                }
            }
            return stringBuilder.ToString();
        }

        private void UpdateTrackingForTrackable(TrackableBehaviour trackable, float[] targetModelViewMatrix, float[] projectionMatrix)
        {
            // Adjust the field of view of the camera.
            Matrix4x4 projection = CreateTransposeMatrix(projectionMatrix);
            // MultiplyPoint divides by w, so the points below are clip-space coordinates carried
            // back through the projection.
            Matrix4x4 inverseProjection = Matrix4x4.Inverse(projection);
            Vector3 projectedUp = inverseProjection.MultiplyPoint(new Vector3(0, 1, 0));
            Vector3 projectedUnity = inverseProjection.MultiplyPoint(new Vector3(0, 0, 1));
            Vector3 projectedForward = inverseProjection.MultiplyPoint(new Vector3(0, 0, 0));

            // Up and forward come from differences between unprojected points. The camera rotation
            // set from them is applied before the camera pose is read further down.
            Vector3 cameraUp = (projectedUp - projectedForward).normalized;
            Vector3 cameraForward = (projectedForward - projectedUnity).normalized;

            Vector3 projectedRight = inverseProjection.MultiplyPoint(new Vector3(1, 0, 0));
            Plane projectedPlane = new Plane((projectedRight - projectedForward).normalized, projectedForward);

            Vector3 cameraBottomRight = inverseProjection.MultiplyPoint(new Vector3(-1f, -1f, -1f));
            Vector3 cameraTopLeft = inverseProjection.MultiplyPoint(new Vector3(-1f, -1f, 1f));
            Vector3 cameraPointsTowards = (cameraBottomRight - cameraTopLeft);
            Vector3 cameraPointsTowardsDirection = cameraPointsTowards.normalized;
            Ray endOfViewCameraVector = new Ray(cameraBottomRight, cameraPointsTowardsDirection);
            float distanceOfEndOfViewCameraToProjectedPlane;
            // The bool result is not checked; the point is built from whatever distance Raycast
            // sets.
            projectedPlane.Raycast(endOfViewCameraVector, out distanceOfEndOfViewCameraToProjectedPlane);
            Vector3 pointOnProjection = endOfViewCameraVector.GetPoint(distanceOfEndOfViewCameraToProjectedPlane);

            Vector3 bottomLeftOnProjection = inverseProjection.MultiplyPoint(new Vector3(0, -1, -1));
            Vector3 topLeftOnProjection = inverseProjection.MultiplyPoint(new Vector3(0, 1, -1));
            // The field of view is the angle that these two unprojected points subtend as seen
            // from pointOnProjection.
            float angle = Vector3.Angle(topLeftOnProjection - pointOnProjection, bottomLeftOnProjection - pointOnProjection);
            _sceneCamera.fieldOfView = angle;

            // Adjust the rotation of the camera, but keep the scaling.
            _sceneCamera.transform.rotation = Quaternion.LookRotation(cameraForward, cameraUp);

            Matrix4x4 targetPose = CreateTransposeMatrix(targetModelViewMatrix);

            Vector3 relativePosition;
            Quaternion relativeRotation;
            Vector3 relativeScale;
            DecomposeMatrix(ref targetPose, out relativePosition, out relativeRotation, out relativeScale);

            Matrix4x4 cameraPose = _sceneCamera.transform.localToWorldMatrix;
            Vector3 cameraPosition;
            Quaternion cameraQuaternion;
            Vector3 cameraScale;
            DecomposeMatrix(ref cameraPose, out cameraPosition, out cameraQuaternion, out cameraScale);
            // Rebuilt without rotation, so only the camera's position and scale feed the composed
            // transform.
            cameraPose = Matrix4x4.TRS(cameraPosition, Quaternion.identity, cameraScale);

            float near = 0.1f;
            // flipZ on both sides of translate mirrors the target pose along z, and rot90 adds a
            // fixed rotation; relativePosition is scaled by near before use.
            Matrix4x4 flipZ = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1));
            Matrix4x4 rot90 = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(new Vector3(90, 180, 0)), Vector3.one);
            Matrix4x4 translate = Matrix4x4.TRS(relativePosition * near, relativeRotation, Vector3.one);
            Matrix4x4 transform = cameraPose * flipZ * translate * flipZ * rot90;

            Vector3 validatePosition;
            Quaternion validateQuaternion;
            Vector3 validateScale;
            DecomposeMatrix(ref transform, out validatePosition, out validateQuaternion, out validateScale);

            // Direction and length from the camera to where the composed target transform would
            // sit.
            Vector3 relativeTranslation = validatePosition - _sceneCamera.transform.position;

            // With near at 0.1, near / 10 is 0.01. If relativeTranslation has length 0.05,
            // targetDistance is 0.2, and a trackable with localScale.x 2 gives virtualDistance 10,
            // so the camera is placed 10 units from the trackable along that direction. Larger
            // trackables push the camera back; closer targets bring it nearer.
            float targetDistance = near / 10.0f;
            targetDistance = targetDistance / relativeTranslation.magnitude;

            float virtualDistance = trackable.transform.localScale.x / targetDistance;

            _sceneCamera.transform.position = trackable.transform.position - relativeTranslation.normalized * virtualDistance;

            Vector3 rotationAxis;
            float rotationAngle;
            (trackable.transform.rotation * Quaternion.Inverse(validateQuaternion)).ToAngleAxis(out rotationAngle, out rotationAxis);
            // The rotation difference between the trackable and the composed target orientation is
            // applied by orbiting the camera about the trackable's position, which keeps the
            // distance just computed.
            _sceneCamera.transform.RotateAround(trackable.transform.position, rotationAxis, rotationAngle);
        }

        /// <summary>
        /// Reads a column-major array of at least 16 elements: element i lands in row i % 4, column
        /// i / 4. Elements 12, 13 and 14 therefore become the translation column m03, m13, m23;
        /// shorter arrays throw.
        /// </summary>
        internal static Matrix4x4 CreateTransposeMatrix(float[] matrixElements)
        {
            Matrix4x4 pose = new Matrix4x4
            {
                m00 = matrixElements[0],
                m01 = matrixElements[4],
                m02 = matrixElements[8],
                m03 = matrixElements[12],

                m10 = matrixElements[1],
                m11 = matrixElements[5],
                m12 = matrixElements[9],
                m13 = matrixElements[13],

                m20 = matrixElements[2],
                m21 = matrixElements[6],
                m22 = matrixElements[10],
                m23 = matrixElements[14],

                m30 = matrixElements[3],
                m31 = matrixElements[7],
                m32 = matrixElements[11],
                m33 = matrixElements[15]
            };
            return pose;
        }

        internal static Quaternion QuaternionFromMatrix(Matrix4x4 m)
        {
            Quaternion q = new Quaternion();
            // The magnitudes of w, x, y and z come from the diagonal, clamped at zero before the
            // square root, and the signs of x, y and z come from off-diagonal differences. The
            // identity gives w = sqrt(4) / 2 = 1 and x = y = z = 0. Mathf.Sign returns 1 for zero,
            // so zero terms keep their sign.
            q.w = Mathf.Sqrt(Mathf.Max(0, 1 + m[0, 0] + m[1, 1] + m[2, 2])) / 2;
            q.x = Mathf.Sqrt(Mathf.Max(0, 1 + m[0, 0] - m[1, 1] - m[2, 2])) / 2;
            q.y = Mathf.Sqrt(Mathf.Max(0, 1 - m[0, 0] + m[1, 1] - m[2, 2])) / 2;
            q.z = Mathf.Sqrt(Mathf.Max(0, 1 - m[0, 0] - m[1, 1] + m[2, 2])) / 2;
            q.x *= Mathf.Sign(q.x * (m[2, 1] - m[1, 2]));
            q.y *= Mathf.Sign(q.y * (m[0, 2] - m[2, 0]));
            q.z *= Mathf.Sign(q.z * (m[1, 0] - m[0, 1]));
            return q;
        }

        internal static Vector3 ExtractTranslationFromMatrix(ref Matrix4x4 matrix)
        {
            Vector3 translate;
            translate.x = matrix.m03;
            translate.y = matrix.m13;
            translate.z = matrix.m23;
            return translate;
        }

        internal static Quaternion ExtractRotationFromMatrix(ref Matrix4x4 matrix)
        {
            Vector3 forward;
            forward.x = matrix.m02;
            forward.y = matrix.m12;
            forward.z = matrix.m22;

            Vector3 upwards;
            upwards.x = matrix.m01;
            upwards.y = matrix.m11;
            upwards.z = matrix.m21;

            // Uses column 2 as forward and column 1 as up. LookRotation then yields a rotation
            // even when those columns are scaled or not exactly perpendicular.
            return Quaternion.LookRotation(forward, upwards);
        }

        internal static Vector3 ExtractScaleFromMatrix(ref Matrix4x4 matrix)
        {
            Vector3 scale;
            // Each axis scale is the length of one full column, row 3 included. For a TRS matrix
            // with scale (2, 3, 4) and bottom row (0, 0, 0, 1), this returns (2, 3, 4).
            scale.x = new Vector4(matrix.m00, matrix.m10, matrix.m20, matrix.m30).magnitude;
            scale.y = new Vector4(matrix.m01, matrix.m11, matrix.m21, matrix.m31).magnitude;
            scale.z = new Vector4(matrix.m02, matrix.m12, matrix.m22, matrix.m32).magnitude;
            return scale;
        }

        internal static void DecomposeMatrix(ref Matrix4x4 matrix, out Vector3 localPosition, out Quaternion localRotation, out Vector3 localScale)
        {
            localPosition = ExtractTranslationFromMatrix(ref matrix);
            localRotation = ExtractRotationFromMatrix(ref matrix);
            localScale = ExtractScaleFromMatrix(ref matrix);
        }

        internal static void SetTransformFromMatrix(Transform transform, ref Matrix4x4 matrix)
        {
            // Writes local values, so the matrix must be relative to the transform's parent.
            transform.localPosition = ExtractTranslationFromMatrix(ref matrix);
            transform.localRotation = ExtractRotationFromMatrix(ref matrix);
            transform.localScale = ExtractScaleFromMatrix(ref matrix);
        }
    }
}
