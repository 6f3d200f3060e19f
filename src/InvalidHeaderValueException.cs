/*
 * Exception raised when a request header has no usable value; it carries the header's name and
 * keeps it across serialization.
 */
using System;
using System.Runtime.Serialization;

namespace CLSClientLibrary
{
    internal class InvalidHeaderValueException : Exception
    {
        private const String HeaderNameString = "HeaderName";
        private String headerName;

        /// <summary>
        /// The parameterless form leaves the header name null.
        /// </summary>
        public InvalidHeaderValueException() { }

        public InvalidHeaderValueException(string headerName, string message) : base(message)
        {
            this.headerName = headerName;
        }

        public InvalidHeaderValueException(string headerName, string message, Exception innerException) : base(message, innerException)
        {
            this.headerName = headerName;
        }

        protected InvalidHeaderValueException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the name back under the same key that GetObjectData writes, so a serialized
            // exception is restored with its header name.
            headerName = info.GetString(HeaderNameString);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(HeaderNameString, headerName);
            base.GetObjectData(info, context);
        }

        public String HeaderName { get { return headerName; } }
    }
}
