/*
 * Appends caller-tagged lines to one log file per process under the temp folder, choosing that
 * file on the first successful call and clearing day-old entries at that point. A lock serializes
 * writers within the process. Any I/O error inside is swallowed, so a failed write loses just that
 * entry, and a failed file choice is retried on the next call.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MelteBex.Components.MessagingFramework.v202601.Contracts
{
    public static class FileLogger
    {
        public static void AddLogEntry(string message, [CallerFilePath] string className = "", [CallerMemberName] string methodName = "")
        {
            // Null or empty messages are dropped before the lock is taken.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            lock (_logLock)
            {
                try
                {
                    if (string.IsNullOrEmpty(_logFilePath))
                    {
                        string tempPath = Path.GetTempPath();
                        string logDirectory = Path.Combine(tempPath, "EA_Addin");
                        if (!Directory.Exists(logDirectory))
                        {
                            Directory.CreateDirectory(logDirectory);
                        }

                        // Cleanup runs only while the file is being chosen, which is once per
                        // process unless that choice failed.
                        RemoveOlderLogFiles(logDirectory);

                        // The name holds only the 12-hour clock time; for example, 3:04:05 in the
                        // morning and 3:04:05 in the afternoon both give 030405.log, so runs at
                        // those times within a day append to the same file.
                        _logFilePath = Path.Combine(logDirectory, $"{DateTime.Now:hhmmss}.log");
                    }

                    // Each line reads time|class (the caller's file name without extension)|method: message.
                    File.AppendAllText(_logFilePath, 
                                                $"{DateTime.Now.ToLongTimeString()}" +
                                                $"|{(className != null ? Path.GetFileNameWithoutExtension(className) : string.Empty)}" +
                                                $"|{methodName}: {message}\n");
                }
                catch
                {
                    // ignore
                }
            }
        }

        private static void RemoveOlderLogFiles(string logDirectory)
        {
            var dirInfo = new DirectoryInfo(logDirectory);
            var fileSystemInfos = dirInfo.EnumerateFileSystemInfos();
            var filesToRemove = fileSystemInfos
                .Where(f => f.CreationTime < DateTime.Now.AddDays(-1));

            foreach (var fileSystemInfo in filesToRemove)
            {
                try
                {
                    fileSystemInfo.Delete();
                }
                catch
                {
                }
            }
        }

        static string _logFilePath = string.Empty;
        static Object _logLock = new Object();
    }
}
