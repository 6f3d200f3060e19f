using System.Collections.Specialized;

namespace CLSClientLibrary
{
    /// <summary>
    /// TernWebRequest. Sends form url encoded requests.
    /// </summary>
    internal class TernWebRequest : CLSCLientLibrary.CLSWebRequest
    {
        #region Constructors

        public TernWebRequest(CLSCLientLibrary.Configuration configuration) : base(configuration) { }

        #endregion

        /// <summary>
        /// Gets the headers.
        /// </summary>
        /// <returns>Content type name value pair</returns>
        protected override System.Collections.Specialized.NameValueCollection GetHeaders()
        {
            // Bodies built by CloudLoggingService are '&'-joined key=value pairs, matching this
            // content type.
            return new NameValueCollection() { { "Content-Type", "application/x-www-form-urlencoded" } };
        }
    }
}
