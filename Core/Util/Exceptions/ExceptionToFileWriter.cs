using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SIMULTAN.Util.Exceptions
{
    /// <summary>
    /// Writes exceptions into log files, so that users can send them to the developers
    /// </summary>
    public static class ExceptionToFileWriter
    {
        private static readonly object writeLock = new object();

        /// <summary>
        /// Name of the error log a project folder gets when working on the project fails
        /// </summary>
        public const string ErrorLogFileName = "err_log.txt";
        private const string ErrorCodesPrefix = "ErrorCodes:";

        /// <summary>
        /// The folder the log files are written to: "Simultan/Logs" in the user's application data folder
        /// </summary>
        public static DirectoryInfo LogDirectory
        {
            get
            {
                return new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Simultan", "Logs"));
            }
        }

        /// <summary>
        /// Writes an exception (type, message, stack trace and all inner exceptions) together with the time and the
        /// program version into a new log file in <see cref="LogDirectory"/>.
        /// </summary>
        /// <returns>The log file, or null when no file could be written</returns>
        public static FileInfo Write(Exception exception)
        {
            if (exception == null)
                throw new ArgumentNullException(nameof(exception));

            try
            {
                var now = DateTime.Now;
                var text = new StringBuilder();
                text.AppendLine("Time: " + now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                var entry = System.Reflection.Assembly.GetEntryAssembly();
                if (entry != null)
                    text.AppendLine("Application: " + entry.GetName().Name + " " + entry.GetName().Version);
                text.AppendLine("OS: " + Environment.OSVersion);
                text.AppendLine();
                text.AppendLine(exception.ToString());

                lock (writeLock)
                {
                    var directory = LogDirectory;
                    if (!directory.Exists)
                        directory.Create();

                    // The time stamp keeps the files in order, the counter keeps two logs of the same millisecond apart
                    string baseName = "exception_" + now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture);
                    string path = Path.Combine(directory.FullName, baseName + ".log");
                    for (int i = 1; File.Exists(path); i++)
                        path = Path.Combine(directory.FullName, baseName + "_" + i.ToString(CultureInfo.InvariantCulture) + ".log");

                    File.WriteAllText(path, text.ToString(), Encoding.UTF8);
                    return new FileInfo(path);
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }
    
        /// <summary>
        /// Appends an entry to the error log (<see cref="ErrorLogFileName"/>) of a folder, e.g. the folder a project was unpacked
        /// to. The entry holds the error codes (read back by <see cref="ReadErrorLog(string)"/>) and the exception.
        /// </summary>
        /// <param name="errorCodes">The error codes describing what failed</param>
        /// <returns>The log file, or null when it could not be written</returns>
        public static FileInfo WriteErrorLog(string folder, Exception exception, IEnumerable<int> errorCodes)
        {
            if (folder == null)
                throw new ArgumentNullException(nameof(folder));
            if (exception == null)
                throw new ArgumentNullException(nameof(exception));

            var text = new StringBuilder();
            text.AppendLine("Time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            text.AppendLine(ErrorCodesPrefix + " " + string.Join(";", (errorCodes ?? Enumerable.Empty<int>()).Select(x => x.ToString(CultureInfo.InvariantCulture))));
            text.AppendLine(exception.ToString());
            text.AppendLine();

            try
            {
                lock (writeLock)
                {
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);
                    string path = Path.Combine(folder, ErrorLogFileName);
                    File.AppendAllText(path, text.ToString(), Encoding.UTF8);
                    return new FileInfo(path);
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the error codes of all entries in the error log of a folder
        /// </summary>
        /// <returns>The distinct error codes in the order they were written, or null when there is no readable error log</returns>
        public static List<int> ReadErrorLog(string folder)
        {
            if (folder == null)
                throw new ArgumentNullException(nameof(folder));

            string path = Path.Combine(folder, ErrorLogFileName);
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path, Encoding.UTF8);
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }

            var codes = new List<int>();
            foreach (var line in lines.Where(x => x.StartsWith(ErrorCodesPrefix, StringComparison.Ordinal)))
            {
                foreach (var part in line.Substring(ErrorCodesPrefix.Length).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!int.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int code))
                        return null;
                    if (!codes.Contains(code))
                        codes.Add(code);
                }
            }
            return codes;
        }
    }
}
