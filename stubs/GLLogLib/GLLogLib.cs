// Stand-in for GLLogLib, the maker's logging library, which is not to be had: the members the
// installer calls, handing the logging on to log4net.
using System;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace GLLogLib
{
    public interface IGLogger
    {
        void Error(string message);

        void Error(string message, Exception exception);

        void Debug(string message);
    }

    /// <summary>
    /// A log file, Path/FileName.
    /// </summary>
    public class AppenderPathInfo
    {
        public AppenderPathInfo(string name, string path, string fileName)
        {
            Name = name;
            Path = path;
            FileName = fileName;
        }

        public string Name { get; }

        public string Path { get; }

        public string FileName { get; }

        internal virtual FileAppender CreateAppender()
        {
            return new FileAppender();
        }
    }

    /// <summary>
    /// A log file rolled over each day, keeping the newest Count of the rolled files.
    /// </summary>
    public class TimeAppenderPathInfo : AppenderPathInfo
    {
        public TimeAppenderPathInfo(string name, string path, string fileName, int count)
            : base(name, path, fileName)
        {
            Count = count;
        }

        public int Count { get; }

        internal override FileAppender CreateAppender()
        {
            // log4net's date rolling keeps every rolled file, so the older ones are removed here.
            if (Directory.Exists(Path))
            {
                var rolledFiles = new DirectoryInfo(Path).GetFiles(FileName + "?*").OrderByDescending(p => p.Name);
                foreach (var file in rolledFiles.Skip(Count))
                    file.Delete();
            }
            return new RollingFileAppender { RollingStyle = RollingFileAppender.RollingMode.Date };
        }
    }

    public static class LoggerHelper
    {
        public static IGLogger GetConsoleLogger(string productName)
        {
            return Configure(productName, new ConsoleAppender());
        }

        public static IGLogger GetDefaulLogger(string productName, AppenderPathInfo[] pathInfos)
        {
            return Configure(productName, pathInfos.Select(p =>
            {
                var appender = p.CreateAppender();
                appender.Name = p.Name;
                appender.File = Path.Combine(p.Path, p.FileName);
                return (AppenderSkeleton)appender;
            }).ToArray());
        }

        /// <summary>
        /// One log4net repository per product; configuring it again replaces its appenders.
        /// </summary>
        private static IGLogger Configure(string productName, params AppenderSkeleton[] appenders)
        {
            var repository = LogManager.GetAllRepositories().FirstOrDefault(p => p.Name == productName)
                ?? LogManager.CreateRepository(productName);
            repository.ResetConfiguration();

            var layout = new PatternLayout("%date [%thread] %-5level - %message%newline%exception");
            layout.ActivateOptions();
            foreach (var appender in appenders)
            {
                appender.Layout = layout;
                appender.ActivateOptions();
            }
            BasicConfigurator.Configure(repository, appenders);
            return new Logger(LogManager.GetLogger(productName, productName));
        }

        private class Logger : IGLogger
        {
            private readonly ILog _log;

            public Logger(ILog log)
            {
                _log = log;
            }

            public void Error(string message)
            {
                _log.Error(message);
            }

            public void Error(string message, Exception exception)
            {
                _log.Error(message, exception);
            }

            public void Debug(string message)
            {
                _log.Debug(message);
            }
        }
    }
}
