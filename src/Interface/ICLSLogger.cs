namespace CLSCLientLibrary.Interface
{
    /// <summary>
    /// Logger Interface
    /// </summary>
    public interface ICLSLogger
    {
        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="message">The message.</param>
        /// <param name="args">The arguments.</param>
        void LogMessage(MessageType type, string message, params object[] args);

        /// <summary>
        /// Logs the error message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="args">The arguments.</param>
        void LogErrorMessage(string message, params object[] args);

        /// <summary>
        /// Logs the debug message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="args">The arguments.</param>
        void LogDebugMessage(string message, params object[] args);

        /// <summary>
        /// Gets or sets the successor.
        /// </summary>
        /// <value>The successor.</value>
        ICLSLogger Successor { get; set; }
    }
}
