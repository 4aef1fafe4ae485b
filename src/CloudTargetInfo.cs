using System.Collections.Generic;

namespace Belledex
{
    /// <summary>
    /// Detailed information about a cloud target.
    /// </summary>
    public sealed class CloudTargetInfo
    {
        /// <summary>
        /// All known info for target.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, string> Info { get; internal set; }

        /// <summary>
        /// All known metadata for target.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, string> Metadata { get; internal set; }
    }
}
