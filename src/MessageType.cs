namespace CLSCLientLibrary
{
    /// <summary>
    /// Message type.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Debug type
        /// </summary>
        Debug,

        /// <summary>
        /// Information type
        /// </summary>
        Info,

        /// <summary>
        /// Warning type
        /// </summary>
        Warning,

        /// <summary>
        /// Error type
        /// </summary>
        Error,
    }
}
