/*
 * Supplies the headers for posts sent through an API gateway: a form content type plus the one
 * custom header named in the configuration's Client settings.
 */
using System;
using System.Collections.Specialized;

namespace CLSClientLibrary
{
    internal class APIGatewayWebRequest : CLSCLientLibrary.CLSWebRequest
    {
        public APIGatewayWebRequest(CLSCLientLibrary.Configuration configuration) : base(configuration)
        { }

        protected override NameValueCollection GetHeaders()
        {
            var requestHeaders = new NameValueCollection();
            requestHeaders.Add("Content-Type", "application/x-www-form-urlencoded");

            var customHeader = m_configuration.Client.RequestHeader;
            var customHeaderValue = m_configuration.Client.RequestHeaderValue;
            // An empty value means the key was missing or failed to decrypt, so the post stops
            // here and the exception carries the header name.
            if (string.IsNullOrEmpty(customHeaderValue))
            {
                throw new InvalidHeaderValueException(customHeader, string.Format("Invalid header value. Header name:{0}", customHeader));
            }

            requestHeaders.Add(customHeader, customHeaderValue);
            return requestHeaders;
        }
    }
}
