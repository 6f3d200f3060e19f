/*
 * Base library exception with the usual constructors, including the protected one that rebuilds
 * the exception from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace CLSClientLibrary
{
    public class CLSClientLibraryException : Exception
    {
        public CLSClientLibraryException() { }

        public CLSClientLibraryException(string message) : base(message) { }

        public CLSClientLibraryException(string message, Exception innerException) : base(message, innerException) { }

        protected CLSClientLibraryException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
