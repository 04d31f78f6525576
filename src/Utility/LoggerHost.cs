/*
 * Holds the single logger the application writes to, which stays unset until one of the Init
 * methods succeeds. Init builds two file appenders: a time-based one writing Log.txt in a log
 * folder under the base directory, and one whose directory and file name come from the given path.
 * InitConsole builds a console logger instead. Both set IsReady only after a non-null logger is
 * obtained, and they report their failures through a trace message rather than through the logger.
 */
using System;
using System.IO;

using GLLogLib;

namespace NORSAVEX.Utility
{
    /// <summary>
    /// 提供日誌服務
    /// </summary>
    public class LoggerHost
    {
        private static readonly LoggerHost Instance = new LoggerHost();

        public static LoggerHost Current
        {
            get { return Instance; }
        }

        public bool IsReady { get; private set; }
        public IGLogger Logger { get; private set; }

        private LoggerHost()
        {
        }

        private AppenderPathInfo[] MakeAppenderPathInfos(string rootPath)
        {
            string path;
            string fileNameRule = @"HPFirmwareInstaller.log";
            var pathExtension = Path.GetExtension(rootPath);

            // A path with an extension is taken as a full file path, so "logs\run.txt" gives the
            // directory logs and the file run.txt; a path without an extension is treated as a
            // directory that receives HPFirmwareInstaller.log.
            if(pathExtension != string.Empty)
            {
                path = Path.GetDirectoryName(rootPath);
                fileNameRule = Path.GetFileName(rootPath);
            }
            else
            {
                path = rootPath;
            }

            var timeAppenderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");

            return new AppenderPathInfo[]
            {
                new TimeAppenderPathInfo("Default", timeAppenderPath, "Log.txt", 10),
                new AppenderPathInfo("HPFirmwareInstaller",path,fileNameRule)
           };
        }

        public bool InitConsole()
        {
            try
            {
                Logger = LoggerHelper.GetConsoleLogger(Properties.Settings.Default.ProudctName);
                if(Logger is null)
                    return false;
                IsReady = true;
                return true;
            }
            catch(Exception ex)
            {
                // The logger may not exist at this point, so the failure goes to a trace message
                // instead.
                LogExtension.TraceMessage("Fail to Init,ex:" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 初始化日誌紀錄器
        /// </summary>
        /// <returns>初始化是否成功</returns>
        public bool Init(string rootPath)
        {
            try
            {
                AppenderPathInfo[] pathInfos = MakeAppenderPathInfos(rootPath);

                Logger = LoggerHelper.GetDefaulLogger(Properties.Settings.Default.ProudctName, pathInfos);
                if(Logger is null)
                    return false;
                IsReady = true;
                return true;
            }
            catch(Exception ex)
            {
                LogExtension.TraceMessage("Fail to Init,ex:" + ex.Message);
                return false;
            }
        }
        public bool Init()
        {
            // Without a path, the named log goes to HPFirmwareInstaller.log in the application
            // base directory, since that directory path normally has no extension.
            return Init(AppDomain.CurrentDomain.BaseDirectory);
        }

    }

}
