using UnityEngine;

namespace Belledex
{
    /// <summary>
    /// The extended tracking quality.
    /// </summary>
    public enum ExtendedTrackingQuality
    {
        /// <summary>
        /// The target cannot be extended.
        /// </summary>
        Bad = -1,
        /// <summary>
        /// The target can be extended, but quality is not great.
        /// </summary>
        Average = 0, 
        /// <summary>
        /// Extended tracking is likely to return very good results for this target.
        /// </summary>
        Good = 1,
    }

    /// <summary>
    /// The tracking quality of target recordings.
    /// </summary>
    public enum RecordingQuality
    {
        /// <summary>
        /// The quality of the map is not enough for targeted localization. You need more detail in the areas of interest and adjust the recording process accordingly.
        /// </summary>
        Bad = -1,
        /// <summary>
        /// The map can be localized against, but achieving good tracking quality may not be possible, depending on your project. You should consider adding more details to your map or to increase the recording quality slightly and re-record it.
        /// </summary>
        Average = 0, 
        /// <summary>
        /// The map quality is sufficient and you are likely to achieve good tracking quality.
        /// </summary>
        Good = 1,
    }

    /// <summary>
    /// A <see cref="ScriptableObject"/> for describing a target by its associated image. This does not include tracking data.
    /// </summary>
    [System.Serializable]
    [UnityEngine.SerializeField]
    public class BelledexTarget : UnityEngine.ScriptableObject
    {
        /// <summary>
        /// The image attached to the target in Unity. This texture is not part of the native SDK.
        /// </summary>
        public Texture2D texture;
        /// <summary>
        /// The width in centimeters this target represents in the real world.
        /// </summary>
        public int width;
        /// <summary>
        /// The height in centimeters this target represents in the real world.
        /// </summary>
        public int height;

        /// <summary>
        /// The name of the target.
        /// </summary>
        public string name;

        /// <summary>
        /// Determines whether this <see cref="Belledex.BelledexTarget"/> is active.
        /// </summary>
        public bool active;

        /// <summary>
        /// Determines whether this <see cref="Belledex.BelledexTarget"/> is extended.
        /// </summary>
        public bool extended;
    }
}
