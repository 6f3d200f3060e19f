using CLSCLientLibrary.Interface;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace CLSCLientLibrary
{
    /// <summary>
    /// File logger that is the tail of the logger chain. Each call writes here, then forwards to
    /// Successor if set.
    /// </summary>
    internal class Logger : ICLSLogger
    {
        #region Private Fields

        private readonly string m_logFilePath;
        private readonly object m_lock = new object();
        private ICLSLogger m_successor;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Logger" /> class.
        /// </summary>
        /// <param name="logFilePath">The log file path.</param>
        public Logger(string logFilePath)
        {
            m_logFilePath = logFilePath;
        }

        #endregion

        #region Public APIs

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="type">The message type.</param>
        /// <param name="format">The message.</param>
        /// <param name="args">The arguments.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public void LogMessage(MessageType type, string format, params object[] args)
        {
            if (format == null)
                throw new ArgumentNullException("format");

            // Formatting happens before the write, so a format/argument mismatch throws
            // FormatException and nothing is logged.
            var message = string.Format(format, args);
            LogMessage(message, type);

            if (Successor != null)
            {
                // Passes the unformatted format and args on, so each logger in the chain does its
                // own formatting.
                Successor.LogMessage(type, format, args);
            }
        }

        /// <summary>
        /// Logs the error message.
        /// </summary>
        /// <param name="format">The error message.</param>
        /// <param name="args">The arguments.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public void LogErrorMessage(string format, params object[] args)
        {
            if (format == null)
                throw new ArgumentNullException("format");

            var message = string.Format(format, args);
            LogMessage(message, MessageType.Error);

            if (Successor != null)
            {
                Successor.LogErrorMessage(format, args);
            }
        }

        /// <summary>
        /// Logs the debug message.
        /// Conditionally compiled- will be ignored on Release builds.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="args">The arguments.</param>
        public void LogDebugMessage(string message, params object[] args)
        {
            // The call to LogInDebugMessage is removed by the compiler in non-DEBUG builds, so
            // Release builds skip debug output entirely.
            this.LogInDebugMessage(message, args);
        }        

        /// <summary>
        /// Gets or sets the successor.
        /// </summary>
        /// <value>The successor.</value>
        public ICLSLogger Successor
        {
            get { return m_successor; }
            set { m_successor = value; }
        }

        [Conditional("DEBUG")]
        private void LogInDebugMessage(string message, object[] args)
        {
            this.LogMessage(MessageType.Debug, message, args);
        }

        #endregion

        #region Private APIs

        #region Helpers

        /// <summary>
        /// Formats the message.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="message">The message.</param>
        /// <returns>Formatted log</returns>
        private string FormatMessage(MessageType type, string message)
        {            
            return string.Format("{0}; ProcessId={1}; ThreadId={2}; MessageType={3}; Message={4}.",
                                 DateTime.Now,
                                 Process.GetCurrentProcess().Id,
                                 Thread.CurrentThread.ManagedThreadId,
                                 type,
                                 message);
        }

        /// <summary>
        /// Writes to file.
        /// </summary>
        /// <param name="message">The message.</param>
        private void WriteToFile(string message)
        {
            // The lock serializes writes within this instance only. Other processes appending to
            // the same file are not coordinated, apart from FileShare.Read.
            lock (m_lock)
            {
                // The file is opened and closed per line, so no handle is held between calls and a
                // missing file is created on the next write.
                using (var fileStream = new FileStream(m_logFilePath,
                                                       FileMode.Append,
                                                       FileAccess.Write,
                                                       FileShare.Read))
                using (StreamWriter fileWriter = new StreamWriter(fileStream))
                {
                    fileWriter.WriteLine(message);
                }
            }
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="type">The type.</param>
        private void LogMessage(string message, MessageType type)
        {
            string logMessage = FormatMessage(type, message);
            this.WriteToFile(logMessage);
        }

        #endregion

        #endregion
    }
}
