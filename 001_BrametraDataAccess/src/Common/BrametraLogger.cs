using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;

namespace Brametra.DataAccess.Common
{
    public class BrametraLogger
    {
        private const int maxDaysStoreLogs = 7;

        public enum LoggingLevel { DEBUG = 0, INFO = 1, WARNING = 2, ERROR = 3, NONE = 4 };
        private int taskID_;
        private string sourceType_;
        private string fileName_ = null;
        private string _logFileDateTime;
        private string logsDir_ = "";
        private bool isRunTime_ = true;
        private object fileLock = new object();
        private static readonly System.Text.Encoding _utf8Encoder = new System.Text.UTF8Encoding(false, false);

        public BrametraLogger(int taskID, string sourceType, string logsDir = "", LoggingLevel level = LoggingLevel.DEBUG, bool isRunTime = true)
        {
            taskID_ = taskID;
            sourceType_ = sourceType;
            Level = level;
            logsDir_ = logsDir;
            isRunTime_ = isRunTime;
            if (string.IsNullOrEmpty(logsDir_))
                logsDir_ = FileUtils.GetBrametraLogDir();
            // Adds a trailing backslash so file names can be appended straight onto the directory.
            // An empty directory from FileUtils would throw here.
            if (logsDir_[logsDir_.Length - 1] != '\\')
                logsDir_ += "\\";

            // Old logs are removed before this run's file name is chosen, so the new file is never
            // a candidate for deletion.
            RemoveOldFiles();
            DetermineFileName();
        }

        /// <summary>
        /// Gets or sets the logging level.
        /// </summary>
        /// <value>The logging level.</value>
        public LoggingLevel Level { get; set; }

        public string FileName { get { return fileName_; } }

        private void DetermineFileName()
        {
            // The timestamp is fixed on the first call, so later renames keep it and only the
            // index changes.
            if(string.IsNullOrEmpty(_logFileDateTime))
                _logFileDateTime = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");

            string fileNameTemplate = "Task-{0}-Email-{1}-{2}-{3}{4}.log";
            int fileIndex = 0;
            string setupStr = isRunTime_ ? "" : "-Setup";
            if (string.IsNullOrEmpty(fileName_))
            {
                fileName_ = logsDir_ + string.Format(fileNameTemplate, taskID_, sourceType_, _logFileDateTime, fileIndex.ToString("D4"), setupStr);
            }


            // The index is raised until a free name is found. For example, ...-0000.log exists, so
            // ...-0001.log is used.
            while (File.Exists(fileName_))
            {
                fileIndex++;
                fileName_ = logsDir_ + string.Format(fileNameTemplate, taskID_, sourceType_, _logFileDateTime, fileIndex.ToString("D4"), setupStr);                
            }
                
        }

        private void RemoveOldFiles()
        {
            // Only files matching "Task-*-Email-*.log" are considered, which is the form of the
            // names built here.
            List<string> files = new List<string>(Directory.EnumerateFiles(logsDir_, "Task-*-Email-*.log"));

            if (files.Count == 0)
                return;

            foreach (string file in files)
            {
                // Files last written more than 7 days ago are deleted. A file written exactly 7
                // days ago is kept.
                if ((DateTime.Now - File.GetLastWriteTime(file)).TotalDays > maxDaysStoreLogs)
                    _DeleteFile(file);
            }
        }

        private void _DeleteFile(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch
            {
                // do nothing
            }
        }

        internal void LogError(Exception ex)
        {
            // Levels are ordered from DEBUG 0 to ERROR 3. A message is written when the configured
            // level is at or below its severity.
            if (Level <= LoggingLevel.ERROR)
                AddStringToLog("[ERROR]", ex.ToString());
        }

        internal void LogWarning(string warning)
        {
            if (Level <= LoggingLevel.WARNING)
                AddStringToLog("[WARNING]", warning);
        }

        internal void LogInfo(string info)
        {
            if (Level <= LoggingLevel.INFO)
                AddStringToLog("[INFO]", info);
        }

        public void LogDebug(string debug)
        {
            if (Level <= LoggingLevel.DEBUG)
                AddStringToLog("[DEBUG]", debug);
        }

        internal void AddTextToLog(string text)
        {
            if (!string.IsNullOrEmpty(fileName_))
            {
                // There are up to three write attempts. After each failure a new unused file name
                // is chosen, so logging can continue in a new file.
                int attempts = 3;

                // The lock stops concurrent writes to the same file and keeps file-name changes
                // consistent. It covers only this logger instance.
                lock (fileLock)
                {

                    while (attempts-- > 0)
                    {
                        try
                        {
                            File.AppendAllText(fileName_, text, _utf8Encoder);
                            break;
                        }
                        catch
                        {
                            DetermineFileName();
                        }
                    }
                }
            }

        }

        private void AddStringToLog(string severity, string str)
        {

            if (!string.IsNullOrEmpty(fileName_))
            {
                StringBuilder sb = new StringBuilder();

                // date and severity
                sb.Append(DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss.ffff"));
                sb.Append(", ");
                sb.Append(severity);
                sb.Append(", ");

                // thread

                if (string.IsNullOrEmpty(Thread.CurrentThread.Name))
                    sb.Append(string.Format("TID={0}", Thread.CurrentThread.ManagedThreadId));
                else
                    sb.Append(Thread.CurrentThread.Name);
                sb.Append(", ");

                // payload
                sb.AppendLine(str);

                AddTextToLog(sb.ToString());

            }

        }
    }

}
