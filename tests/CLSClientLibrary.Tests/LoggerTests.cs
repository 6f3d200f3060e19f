/*
 * Verifies that the library's own progress messages reach both a logger supplied by the caller and
 * the library's log file under local application data, with the token masked in the file.
 * RecordingLogger keeps the formatted text of every call and, like the example's console logger,
 * forwards each call to Successor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CLSCLientLibrary;
using CLSCLientLibrary.Interface;
using Xunit;

namespace CLSClientLibrary.Tests
{
    public class LoggerTests : Harness
    {
        private class RecordingLogger : ICLSLogger
        {
            /// <summary>
            /// A ConcurrentQueue lets calls arriving on several threads enqueue without locking.
            /// </summary>
            public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();
            public ICLSLogger Successor { get; set; }

            public void LogMessage(MessageType type, string message, params object[] args)
            {
                Messages.Enqueue(string.Format(message, args));
                Successor?.LogMessage(type, message, args);
            }

            public void LogErrorMessage(string message, params object[] args)
            {
                Messages.Enqueue(string.Format(message, args));
                Successor?.LogErrorMessage(message, args);
            }

            public void LogDebugMessage(string message, params object[] args)
            {
                Messages.Enqueue(string.Format(message, args));
                Successor?.LogDebugMessage(message, args);
            }
        }

        [Fact]
        public async Task CallersLoggerAndLogFile_ReceiveTheLibrarysMessages_TokenMasked()
        {
            await StartStandIn();
            var logger = new RecordingLogger();
            // The GUID makes the message unique, so the log-file lookup finds this run's line and
            // not one left by an earlier run.
            string message = "logged " + Guid.NewGuid();
            var service = Create(ServiceContexts, logger);
            service.LogSync(message, MessageType.Info, new Dictionary<string, string>(), new Dictionary<string, string>());

            Assert.Contains("Started sync- Payload upload", logger.Messages);
            Assert.Contains(logger.Messages, m => m.StartsWith("WebRequestor type"));

            string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Intuit", "CLSLibrary", "CLSClientLogger.log");
            // File.ReadLines throws if the log file is absent, and Last throws if no line holds
            // the message; either one fails the test.
            string line = File.ReadLines(logFile).Last(l => l.Contains(message));
            // In the file, the token's value is replaced by asterisks and never written out.
            Assert.Contains("token=********", line);
            Assert.DoesNotContain(Token, line);
        }
    }
}
