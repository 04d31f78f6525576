using NORSAVEX.Utility;
using Xunit;

// The logger, like the program's other singletons, is one for the process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NORSAVEX.Tests
{
    /// <summary>
    /// The program starts its logger before anything logs; so do the tests.
    /// </summary>
    internal static class TestLog
    {
        internal static void Start()
        {
            if (!LoggerHost.Current.IsReady)
                LoggerHost.Current.InitConsole();
        }
    }
}
