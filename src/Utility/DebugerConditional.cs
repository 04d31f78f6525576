/*
 * Keeps one shared instance that reports debug mode and whether "-skipcheck" was passed, and
 * defining DEBUG here keeps this file's own conditional calls.
 */
#define DEBUG

using System;
using System.Linq;
using System.Diagnostics;

namespace NORSAVEX.Utility
{
    /// <summary>
    /// Debug build flags and test switches.
    /// </summary>
    public class DebugerConditional
    {
        /// <summary>
        /// The currently active instance.
        /// </summary>
        public static DebugerConditional Current => Instance;

        private string[] _parameters;

        private DebugerConditional()
        {
            // This call is kept because DEBUG is defined in this file, so IsDebug is always true.
            Init();
        }

        /// <summary>
        /// Initializes the current instance.
        /// </summary>
        [Conditional("DEBUG")]
        public void Init()
        {
            IsDebug = true;
        }

        [Conditional("DEBUG")]
        internal void SetParameter(string[] args = null)
        {
            _parameters = args;
            // Callers compiled without DEBUG drop this call, which leaves IsUnitTest false.
            IsUnitTest = CheckUnitTest();
        }

        private bool CheckUnitTest()
        {
            // The match ignores case, and null args or null entries give false.
            return _parameters?.Any(p => p?.ToLower() == "-skipcheck") == true;
        }

        public bool IsDebug { get; private set; }

        public bool IsUnitTest { get; private set; }

        /// <summary>
        /// The type initializer builds this, so Current returns the same object every time.
        /// </summary>
        private static readonly DebugerConditional Instance = new DebugerConditional();
    }
}
