using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SIMULTAN.Util.Streams
{
    /// <summary>
    /// Reads the values written by a <see cref="DelimiterStreamWriter"/> in the order they were written.
    /// Disposing the reader closes the stream.
    /// </summary>
    public class DelimiterStreamReader : IDisposable
    {
        private readonly StreamReader reader;

        /// <summary>
        /// Creates a reader for a stream
        /// </summary>
        /// <param name="stream">The stream to read from</param>
        /// <param name="encoding">The text encoding</param>
        public DelimiterStreamReader(Stream stream, Encoding encoding)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            this.reader = new StreamReader(stream, encoding);
        }

        /// <summary>
        /// Reads the next value as string
        /// </summary>
        /// <exception cref="EndOfStreamException">When the stream ends before the value is complete</exception>
        public string ReadString()
        {
            var value = new StringBuilder();
            while (true)
            {
                int c = this.reader.Read();
                if (c == -1)
                    throw new EndOfStreamException("The stream ended before the end of the value");

                if (c == DelimiterStreamWriter.Delimiter)
                    return value.ToString();

                if (c == DelimiterStreamWriter.EscapeCharacter)
                {
                    c = this.reader.Read();
                    if (c == -1)
                        throw new EndOfStreamException("The stream ended before the end of the value");
                }
                value.Append((char)c);
            }
        }

        /// <summary>
        /// Reads the next value as number
        /// </summary>
        /// <typeparam name="T">The numeric type, e.g. int, long or double</typeparam>
        /// <exception cref="FormatException">When the value is no number of this type</exception>
        public T ReadNumber<T>() where T : struct, IConvertible
        {
            return (T)Convert.ChangeType(ReadString(), typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the next value as boolean
        /// </summary>
        /// <exception cref="FormatException">When the value is neither True nor False</exception>
        public bool ReadBool()
        {
            return bool.Parse(ReadString());
        }

        /// <summary>
        /// Closes the stream
        /// </summary>
        public void Dispose()
        {
            this.reader.Dispose();
        }
    }
}
