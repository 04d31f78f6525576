/*
 * Checks that LoggerHost.Current.Init writes each message both to the given log file and to
 * log/Log.txt in the program folder. The given folder does not exist beforehand, so it is made
 * when the log file is opened.
 */
using System;
using System.IO;
using NORSAVEX.Utility;
using Xunit;

namespace NORSAVEX.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void InitWritesTheGivenLogFileAndTheDailyLog()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string logPath = Path.Combine(folder, "installer.log");
            // A unique message keeps a match from coming from an earlier run, since Log.txt is
            // shared between runs.
            string message = "logger test " + Guid.NewGuid();

            Assert.True(LoggerHost.Current.Init(logPath));
            LoggerHost.Current.Logger.Error(message);

            Assert.Contains(message, ReadShared(logPath));
            Assert.Contains(message, ReadShared(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log", "Log.txt")));
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// FileShare.ReadWrite lets this read open a file the appenders still hold open for
        /// writing.
        /// </summary>
        private static string ReadShared(string path)
        {
            // The logger keeps its files open.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
