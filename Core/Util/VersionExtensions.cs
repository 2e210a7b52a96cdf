using System;

namespace SIMULTAN.Util
{
    /// <summary>
    /// Helper methods for <see cref="Version"/>
    /// </summary>
    public static class VersionExtensions
    {
        /// <summary>
        /// Returns a version that only holds the first components of a version, e.g. 2.3.1 for 2.3.1.4 and a field count of 3.
        /// Components the version does not define are taken as 0.
        /// </summary>
        /// <param name="fieldCount">Number of components to keep (2 to 4)</param>
        public static Version GetVersion(this Version version, int fieldCount)
        {
            if (version == null)
                throw new ArgumentNullException(nameof(version));

            int build = Math.Max(version.Build, 0);
            int revision = Math.Max(version.Revision, 0);
            switch (fieldCount)
            {
                case 2: return new Version(version.Major, version.Minor);
                case 3: return new Version(version.Major, version.Minor, build);
                case 4: return new Version(version.Major, version.Minor, build, revision);
                default: throw new ArgumentOutOfRangeException(nameof(fieldCount), "Only 2, 3 or 4 components can be kept");
            }
        }
    }
}
