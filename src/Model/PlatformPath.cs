namespace NORSAVEX.Model
{
    /// <summary>
    /// A library with one path for 64-bit and one for 32-bit processes (AssemblyExtension.ToPath
    /// picks one).
    /// </summary>
    public class PlatformPath
    {
        public static readonly PlatformPath Empty = new PlatformPath(string.Empty, string.Empty, string.Empty);

        public PlatformPath(string displayName, string path64, string path86)
        {
            DisplayName = displayName;
            Path64 = path64;
            Path86 = path86;
        }

        public string DisplayName { get; }

        public string Path64 { get; }

        public string Path86 { get; }
    }
}
