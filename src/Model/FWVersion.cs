using System;

namespace NORSAVEX.Model
{
    /// <summary>
    /// A firmware version: four numbers and an optional fifth.
    /// </summary>
    public class FWVersion
    {
        private readonly int _optional;

        public FWVersion(Version version, int optional = 0)
        {
            Version = version;
            _optional = optional;
        }

        public Version Version { get; }

        /// <summary>
        /// The same value as Version.
        /// </summary>
        public Version VersionValue => Version;

        /// <summary>
        /// A missing version or 0.0.0.0 is not a firmware version.
        /// </summary>
        public bool IsVaild => Version != null && Version > new Version(0, 0, 0, 0);

        public int CompareTo(FWVersion other)
        {
            int result = Version.CompareTo(other.Version);
            return result != 0 ? result : _optional.CompareTo(other._optional);
        }

        public override string ToString()
        {
            return _optional == 0 ? Version.ToString() : $"{Version}.{_optional}";
        }
    }
}
