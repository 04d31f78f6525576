/*
 * Turns the command line into four flags, fixed at construction. The order of the arguments does
 * not matter, and a switch given more than once counts the same as once.
 */
using System.Linq;

namespace NORSAVEX.Model
{
    /// <summary>
    /// The command-line switches, in any letter case.
    /// </summary>
    public class ParameterInfo
    {
        public ParameterInfo(string[] args)
        {
            IsSilentMode = HasSwitch(args, "-silent");
            IsFoceAll = HasSwitch(args, "-force");
            IsAutoInstall = HasSwitch(args, "-auto");
            IsCheckVersion = HasSwitch(args, "-check");
        }

        public bool IsSilentMode { get; }

        public bool IsFoceAll { get; }

        public bool IsAutoInstall { get; }

        public bool IsCheckVersion { get; }

        private static bool HasSwitch(string[] args, string name)
        {
            // A null argument never matches. "-Silent" matches, but "-silent:1" does not, because
            // the whole lowered argument must equal the switch.
            return args.Any(p => p?.ToLower() == name);
        }
    }
}
