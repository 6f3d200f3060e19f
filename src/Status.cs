namespace CLSCLientLibrary
{
    /// <summary>
    /// Status.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// The failed
        /// </summary>
        Failed,

        /// <summary>
        /// The succeeded
        /// </summary>
        Succeeded
    }
}
