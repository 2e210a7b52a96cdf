/*
 * Tests the exception log writers. Write puts one exception, with its inner exception and stack
 * trace, into a new file on every call. WriteErrorLog adds entries with error codes to a log file
 * with a fixed name inside a folder, and ReadErrorLog reads back the codes of all entries.
 */
using System.IO;
using SIMULTAN.Util.Exceptions;
using Xunit;

namespace Tests.Util
{
    public class ExceptionToFileWriterTests
    {
        [Fact]
        public void Write_WritesTheExceptionIntoANewLogFile()
        {
            System.Exception thrown;
            // Throwing and catching gives the exception a stack trace, which a merely constructed
            // exception lacks.
            try
            {
                throw new InvalidDataException("outer failure", new System.ArgumentException("inner cause"));
            }
            catch (System.Exception e)
            {
                thrown = e;
            }

            var first = ExceptionToFileWriter.Write(thrown);
            var second = ExceptionToFileWriter.Write(thrown);
            try
            {
                Assert.True(first.Exists);
                // Two writes of the same exception go to different files.
                Assert.NotEqual(first.FullName, second.FullName);
                string text = File.ReadAllText(first.FullName);
                Assert.Contains("System.IO.InvalidDataException: outer failure", text);
                Assert.Contains("inner cause", text);
                Assert.Contains(nameof(Write_WritesTheExceptionIntoANewLogFile), text); // the stack trace
            }
            finally
            {
                first.Delete();
                second.Delete();
            }
        }

        [Fact]
        public void ErrorLog_CollectsTheCodesOfAllEntries()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "errlog_" + Path.GetRandomFileName()));
            try
            {
                // A folder without a log gives null, not an empty list.
                Assert.Null(ExceptionToFileWriter.ReadErrorLog(folder.FullName));

                var log = ExceptionToFileWriter.WriteErrorLog(folder.FullName, new IOException("locked"), new[] { 3, 5 });
                ExceptionToFileWriter.WriteErrorLog(folder.FullName, new IOException("again"), new[] { 5, 7 });

                Assert.Equal(Path.Combine(folder.FullName, ExceptionToFileWriter.ErrorLogFileName), log.FullName);
                // Codes of both entries are merged without duplicates: {3, 5} and {5, 7} give 3,
                // 5, 7.
                Assert.Equal(new[] { 3, 5, 7 }, ExceptionToFileWriter.ReadErrorLog(folder.FullName));
                // The second write goes into the same file as the first.
                Assert.Contains("again", File.ReadAllText(log.FullName));
            }
            finally
            {
                folder.Delete(true);
            }
        }
    }
}
