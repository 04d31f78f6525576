using NORSAVEX.Utility;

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
