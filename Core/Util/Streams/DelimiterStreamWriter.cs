using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SIMULTAN.Util.Streams
{
    /// <summary>
    /// Writes values as text, each one followed by <see cref="Delimiter"/>. Delimiters and
    /// <see cref="EscapeCharacter"/>s inside strings are escaped, so that <see cref="DelimiterStreamReader"/> reads
    /// every value back unchanged. Numbers are written in the invariant culture.
    /// Disposing the writer closes the stream.
    /// </summary>
    public class DelimiterStreamWriter : IDisposable
    {
        /// <summary>
        /// The character that ends each value
        /// </summary>
        public const char Delimiter = ';';
        /// <summary>
        /// The character that marks the next character of a string as part of the value
        /// </summary>
        public const char EscapeCharacter = '\\';

        private readonly StreamWriter writer;

        /// <summary>
        /// Creates a writer for a stream
        /// </summary>
        /// <param name="stream">The stream to write to</param>
        /// <param name="encoding">The text encoding</param>
        public DelimiterStreamWriter(Stream stream, Encoding encoding)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            this.writer = new StreamWriter(stream, encoding);
        }

        /// <summary>
        /// Writes a string (null is written as an empty string)
        /// </summary>
        public void Write(string value)
        {
            if (value != null)
            {
                foreach (var c in value)
                {
                    if (c == Delimiter || c == EscapeCharacter)
                        this.writer.Write(EscapeCharacter);
                    this.writer.Write(c);
                }
            }
            this.writer.Write(Delimiter);
        }

        /// <summary>
        /// Writes an integer
        /// </summary>
        public void Write(int value)
        {
            Write(value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes a long integer
        /// </summary>
        public void Write(long value)
        {
            Write(value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes a boolean
        /// </summary>
        public void Write(bool value)
        {
            Write(value ? "True" : "False");
        }

        /// <summary>
        /// Flushes the text and closes the stream
        /// </summary>
        public void Dispose()
        {
            this.writer.Dispose();
        }
    }
}
