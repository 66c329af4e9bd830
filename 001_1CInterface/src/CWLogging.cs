using System;
using System.IO;

namespace SyvoFen
{
    /// <summary>
    /// Log file of the interface callers: one dated line per entry, appended to the file
    /// </summary>
    public class CWLogging
    {
        StreamWriter writer;

        /// <summary>
        /// Opens (appends to) the log file; when it cannot be opened the log stays inactive
        /// </summary>
        public CWLogging()
        {
            try
            {
                FileStream fs = new FileStream(Path.Combine(Path.GetTempPath(), "CWLogging.log"),
                                               FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                writer = new StreamWriter(fs);
                writer.AutoFlush = true;
            }
            catch (IOException)
            {
                writer = null;
            }
            catch (UnauthorizedAccessException)
            {
                writer = null;
            }
        }

        /// <summary>
        /// True while the log file is open
        /// </summary>
        public bool LogActive
        {
            get { return writer != null; }
        }

        /// <summary>
        /// Writes one dated line with the source, the level and the message
        /// </summary>
        public void WriteLog(string source, int level, string message)
        {
            if (writer != null)
            {
                writer.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}: {3}", DateTime.Now, source, level, message));
            }
        }

        /// <summary>
        /// Ends the log and releases the file
        /// </summary>
        public void FinalWrite()
        {
            if (writer != null)
            {
                writer.Close();
                writer = null;
            }
        }
    }
}
