/*
 * Holds the settings of an API gateway client, read from the configuration's Client element and
 * exposed through read-only properties. Configuration builds it with an already decrypted key. The
 * gateway request reads RequestHeader and RequestHeaderValue to add one header to each post.
 */
using System;
using System.Xml.Serialization;

using CLSCLientLibrary.Crypto;

namespace CLSCLientLibrary
{
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    internal class APIClient
    {
        /// <summary>
        /// Placeholder text inside the configured header value that RequestHeaderValue replaces
        /// with the decrypted key.
        /// </summary>
        private const string ApiKeyConst = "{APIKey}";

        private string name;
        private string apiKey;
        private string requestHeader;
        private string requestHeaderValue;
        private string apiGatewayUrl;

        public APIClient(string clientName, string clientKey, string header, string headerValue, string url)
        {
            name = clientName;
            apiKey = clientKey;
            requestHeader = header;
            requestHeaderValue = headerValue;
            apiGatewayUrl = url;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Name
        {
            get
            {
                return name;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ApiKey
        {
            get
            {
                return apiKey;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RequestHeader
        {
            get
            {
                return requestHeader;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RequestHeaderValue
        {
            get
            {
                // An empty key yields an empty value, and the gateway request then refuses to
                // send; DecryptKey returns an empty key when decoding or decryption fails.
                // Otherwise every "{APIKey}" is replaced, so a value "Key {APIKey}" with key "k1"
                // gives "Key k1".
                return string.IsNullOrEmpty(apiKey) ? string.Empty : requestHeaderValue.Replace(ApiKeyConst, apiKey);
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ApiGatewayUrl
        {
            get
            {
                return apiGatewayUrl;
            }
        }
    }   
}
