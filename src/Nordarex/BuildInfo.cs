using UnityEngine;

namespace Nordarex
{
    /// <summary>
    /// Game build info. Stored by GameDataManager on the first run.
    /// </summary>
    public static class BuildInfo
    {
        /// <summary>
        /// A float, so 1.1 and 1.10 are the same value. It is written only on the first run.
        /// </summary>
        public static float BundleVersion = 1.0f;
    }
}
