/*
 * Reads the library's XML configuration file into memory: a list of application contexts, a token
 * list and optional API gateway client settings. Load must be called after construction; it takes
 * the file's root element and fills each part in turn, and the properties return what was loaded.
 * Sensitive values are stored as Base64 text of encrypted bytes and are decoded with CryptUtil.
 * Decoding failures are logged as warnings and leave the defaults in place instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using CLSCLientLibrary.Crypto;

namespace CLSCLientLibrary
{
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]

    internal class Configuration
    {
        private const string ContextsConst = "Contexts";
        private const string AppnameConst = "Appname";
        private const string AppcontextConst = "Appcontext";
        private const string LoggingServiceUrlConst = "LoggingServiceUrl";
        private const string TokenListConst = "TokenList";

        private const string APIClientConst = "Client";
        private const string APIClientNameConst = "Name";
        private const string APIKeyConst = "APIKey";
        private const string APIRequestHeaderConst = "RequestHeader";
        private const string APIRequestHeaderValueConst = "RequestHeaderValue";
        private const string APIGatewayUrlConst = "APIGatewayUrl";

        /// <summary>
        /// Tokens are accepted only when shorter than this: 99 characters pass and 100 are
        /// rejected.
        /// </summary>
        private const int MaxTokenLength = 100;

        private List<string> m_tokenList;
        private string m_configurationFilePath;
        private List<ConfigurationContext> m_contexts;
        /// <summary>
        /// Stays null unless a complete Client element is loaded; the factory uses null to choose
        /// the non-gateway request type.
        /// </summary>
        private APIClient m_apiClient = null;

        public Configuration()
        {
            m_contexts = new List<ConfigurationContext>();
            // The list starts from the built-in tokens, and tokens from the file are appended to
            // it. GetTokens returns a new list on each call, so adding here leaves the defaults
            // untouched.
            m_tokenList = DefaultTokenList.GetTokens().ToList();
        }

        public void Load(string configurationFilePath)
        {
            // The path is recorded even if the file turns out not to exist.
            m_configurationFilePath = configurationFilePath;

            if (!System.IO.File.Exists(configurationFilePath))
            {
                throw new System.IO.FileNotFoundException(string.Format("Configuration file - {0} not found", configurationFilePath));
            }

            // Parsing errors from a malformed file are not caught here and reach the caller.
            XDocument configurationDocument = XDocument.Load(configurationFilePath);
            XElement libraryConfigurationElement = configurationDocument.Root;

            LoadContexts(libraryConfigurationElement);
            LoadTokenList(libraryConfigurationElement);
            LoadAPIClient(libraryConfigurationElement);
        }

        private void LoadContexts(XElement libraryConfigurationElement)
        {
            XElement contexts = libraryConfigurationElement.Element(ContextsConst);
            // Without a Contexts element, the empty list from the constructor is kept.
            if (null == contexts)
            {
                return;
            }

            // Add the contexts section from XML.
            IEnumerable<XElement> loggingContexts = contexts.Elements();
            // Each child of Contexts must contain Appname, Appcontext and LoggingServiceUrl; if
            // one is absent, Element returns null and reading Value throws, and this method does
            // not catch it.
            IEnumerable<ConfigurationContext> contextList = loggingContexts.Select(context => new ConfigurationContext(context.Element(AppnameConst).Value, context.Element(AppcontextConst).Value, context.Element(LoggingServiceUrlConst).Value));

            // The lazy Select runs here, so any missing child throws at this line and m_contexts
            // keeps its earlier value.
            m_contexts = new List<ConfigurationContext>(contextList);
        }

        private void LoadAPIClient(XElement libraryConfigurationElement)
        {
            try
            {
                XElement element = libraryConfigurationElement.Element(APIClientConst);
                if (null != element)
                {
                    // If any of the five children is missing, Element returns null and Value
                    // throws; the catch below turns that into a warning and a null client.
                    var clientName = element.Element(APIClientNameConst).Value;
                    var apiKey = element.Element(APIKeyConst).Value;
                    var header = element.Element(APIRequestHeaderConst).Value;
                    var headerValue = element.Element(APIRequestHeaderValueConst).Value;
                    var url = element.Element(APIGatewayUrlConst).Value;

                    // The key is decrypted once, at load time; if that fails, the client is still
                    // created, with an empty key.
                    m_apiClient = new APIClient(clientName,
                                                DecryptKey(apiKey),
                                                header,
                                                headerValue,
                                                url);
                }
            }
            catch(NullReferenceException nullEx)
            {
                var message = string.Format("API Gateway Client node is incomplete: {0}", nullEx);
                CLSLogger.LogMessage(MessageType.Warning, message);
                m_apiClient = null;
            }
        }

        private string DecryptKey(string encryptedKey)
        {
            string returnVal = string.Empty;

            try
            {
                // The stored key is Base64 text of encrypted bytes; it is decrypted and then read
                // as UTF-8.
                byte[] encryptedAPIKey = Convert.FromBase64String(encryptedKey);
                CryptUtil crypto = new CryptUtil();
                byte[] apiKey = crypto.DecryptData(encryptedAPIKey);
                returnVal = System.Text.Encoding.UTF8.GetString(apiKey);
            }
            catch (FormatException e)
            {
                var message = string.Format("Unable to convert the API Key from config file: {0}", e);
                CLSLogger.LogMessage(MessageType.Warning, message);
            }
            catch (System.Security.Cryptography.CryptographicException ce)
            {
                var message = string.Format("Unable to decrypt the API Key from config file: {0}", ce);
                CLSLogger.LogMessage(MessageType.Warning, message);
            }

            // An empty result marks a failure and later makes RequestHeaderValue empty.
            return returnVal;
        }

        private void LoadTokenList(XElement libraryConfigurationElement)
        {
            XElement tokens = libraryConfigurationElement.Element(TokenListConst);
            // A missing or empty TokenList leaves only the default tokens.
            if (null == tokens || string.IsNullOrEmpty(tokens.Value))
            {
                // Nothing to do
                return;
            }

            String encryptedTokenList = tokens.Value;
            var newTokens = DecryptTokenList(encryptedTokenList);
            // DecryptTokenList returns null on a decoding or decryption failure, which also ends
            // loading here.
            if (null == newTokens || newTokens.Count() < 1)
            {
                return;
            }

            foreach (string token in newTokens)
            {
                // Rejected tokens are logged with their length but never their text, and loading
                // continues with the next one.
                if (!ShouldInclude(token))
                {
                    var message = string.Format("Token length should not exceed : {0} or Token already exist in default list", MaxTokenLength);
                    CLSLogger.LogMessage(MessageType.Warning, message);
                    CLSLogger.LogDebugMessage("Token length : {0}", token.Length);
                    continue;
                }

                m_tokenList.Add(token);
            }
        }

        private bool ShouldInclude(string token)
        {
            // Checking against m_tokenList as it grows also drops repeats within the file's own
            // list.
            return (token.Length < MaxTokenLength && !m_tokenList.Contains(token));
        }

        private static string[] DecryptTokenList(string tokenList)
        {
            string[] returnVal = null;
            try
            {
                byte[] encryptedTokenBytes = Convert.FromBase64String(tokenList);
                CryptUtil crypto = new CryptUtil();
                byte[] decryptedTokenBytes = crypto.DecryptData(encryptedTokenBytes);
                string decryptedToken = System.Text.Encoding.UTF8.GetString(decryptedTokenBytes);
                // The decrypted text is a semicolon-separated list, so "a;b" yields two tokens,
                // "a" and "b".
                returnVal = decryptedToken.Split(';');
            }
            catch (FormatException e)
            {
                var message = string.Format("Unable to covert the token list from config file: {0}", e);
                CLSLogger.LogMessage(MessageType.Warning, message);
            }
            catch (System.Security.Cryptography.CryptographicException ce)
            {
                var message = string.Format("Unable to covert the token list from config file: {0}", ce);
                CLSLogger.LogMessage(MessageType.Warning, message);
            }

            return returnVal;
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Context", typeof(ConfigurationContext), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public System.Collections.Generic.ICollection<ConfigurationContext> Contexts
        {
            get
            {
                return m_contexts;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public List<string> TokenList
        {
            get
            {
                return m_tokenList;
            }
        }

        public string FilePath
        {
            get
            {
                return m_configurationFilePath;
            }
        }

        [XmlElement("Client", typeof(APIClient), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public APIClient Client
        {
            get
            {
                return m_apiClient;
            }
        }
    }
}
