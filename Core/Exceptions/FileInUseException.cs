using System;
using System.IO;

namespace SIMULTAN.Exceptions
{
    /// <summary>
    /// Thrown when a file cannot be opened because another program (or another part of this program) has it open
    /// </summary>
    public class FileInUseException : IOException
    {
        /// <summary>
        /// The file that is in use
        /// </summary>
        public FileInfo File { get; }

        /// <summary>
        /// Creates a new exception
        /// </summary>
        /// <param name="file">The file that is in use</param>
        /// <param name="innerException">The exception the attempt to open the file gave</param>
        public FileInUseException(FileInfo file, Exception innerException)
            : base(string.Format("The file {0} is in use by another process", file?.FullName), innerException)
        {
            this.File = file;
        }
    }
}
