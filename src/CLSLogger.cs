/*
 * Writes the library's own diagnostic log through a chain of ICLSLogger objects whose head is kept
 * in one static field. The static constructor puts the log file under the local application data
 * folder, creates its folder and makes a Logger for that file the first head. AddLogger then puts
 * each new logger in front of the chain. Each public Log method calls only the head, tries up to
 * three times, and drops the message if all three tries fail with access or I/O errors.
 */
using CLSCLientLibrary.Interface;
using System;
using System.IO;
using System.Threading;

namespace CLSCLientLibrary
{
    internal class CLSLogger
    {
        public const string CLSLoggerLogFileName = "CLSClientLogger.log";
        /// <summary>
        /// Head of the chain. It starts as the file Logger and is replaced on each AddLogger call,
        /// so it is always the logger added last.
        /// </summary>
        private static ICLSLogger m_headLogger;

        /// <summary>
        /// Folder part of the log path, kept so the folder can be recreated before every write.
        /// </summary>
        private static readonly string LogFileDirectoryName;

        /// <summary>
        /// Initializes the <see cref="CLSLogger" /> class.
        /// </summary>
        static CLSLogger()
        {
            string applicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var logFilePath = Path.Combine(applicationDataPath, "Intuit", "CLSLibrary", CLSLoggerLogFileName);
            LogFileDirectoryName = Path.GetDirectoryName(logFilePath);
            EnsureDirectoryExists();
            m_headLogger = new Logger(logFilePath);
        }    

        /// <summary>
        /// Ensures the directory exists.
        /// </summary>
        private static void EnsureDirectoryExists()
        {
            // Directory.CreateDirectory also builds missing parent folders, so one call covers
            // both the Intuit and CLSLibrary levels.
            if (!Directory.Exists(LogFileDirectoryName))
            {
                Directory.CreateDirectory(LogFileDirectoryName);
            }
        }

        /// <summary>
        /// Adds the logger.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <exception cref="System.ArgumentNullException">logger</exception>
        public static void AddLogger(ICLSLogger logger)
        {
            if (logger == null)
                throw new ArgumentNullException("logger");
            // The new logger is linked before the head is replaced so earlier loggers stay
            // reachable: after adding A and then B, the order is B, A, file Logger. A call reaches
            // later loggers only if each one passes it to its Successor, as Logger does.
            logger.Successor = m_headLogger;
            m_headLogger = logger;
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="type">The message type.</param>
        /// <param name="message">The message.</param>
        /// <param name="args">The arguments.</param>
        public static void LogMessage(MessageType type, string message, params object[] args)
        {
            bool loggingDone = false;
            // Each retry calls the chain from the head again, so loggers that wrote before the
            // failure write the message again.
            for (int i = 0; i < 3 && !loggingDone; ++i)
            {
                try
                {
                    // The folder is checked on every try, so a folder removed while the process
                    // runs is recreated before the write.
                    EnsureDirectoryExists();
                    m_headLogger.LogMessage(type, message, args);
                    loggingDone = true;
                }
                catch (UnauthorizedAccessException)
                {

                }
                catch (System.IO.IOException)
                {
                    // I/O errors, such as a sharing conflict on the file, wait one second before
                    // the next try, while access errors retry at once. Any other exception leaves
                    // the method.
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Logs the error message.
        /// </summary>
        /// <param name="format">The message format.</param>
        /// <param name="args">The arguments.</param>
        public static void LogErrorMessage(string format, params object[] args)
        {
            bool loggingDone = false;
            for (int i = 0; i < 3 && !loggingDone; ++i)
            {
                try
                {
                    EnsureDirectoryExists();
                    m_headLogger.LogErrorMessage(format, args);
                    loggingDone = true;
                }
                catch (UnauthorizedAccessException)
                {

                }
                catch (System.IO.IOException)
                {
                    Thread.Sleep(1000);
                }
            }
        }       

        /// <summary>
        /// Logs the debug message.
        /// </summary>
        /// <param name="format">The message.</param>
        /// <param name="args">The arguments.</param>
        public static void LogDebugMessage(string format, params object[] args)
        {
            bool loggingDone = false;
            for (int i = 0; i < 3 && !loggingDone; ++i)
            {
                try
                {
                    EnsureDirectoryExists();
                    // In a non-DEBUG build the file Logger writes nothing here and does not pass
                    // the message on to its Successor.
                    m_headLogger.LogDebugMessage(format, args);
                    loggingDone = true;
                }
                catch (UnauthorizedAccessException)
                {

                }
                catch (System.IO.IOException)
                {
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
