using CLSCLientLibrary.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.Web;
using System.Net;

namespace CLSCLientLibrary
{
    /// <summary>
    /// CloudLoggingService client library to send milestone logs to Milestone Logging service.
    /// Provides different overloads to send log synchronously/asynchronously.
    /// It optionally allows user to provide a custom scenario name. 
    /// Scenario name shall group all related sub-operations in a single big operation.
    /// e.g: Entier Onboarding flows for Simplestart/GoProsOrPremier/CompanyOrganizePaySystem
    /// </summary>
    internal class CloudLoggingService : ICloudLoggingService
    {
        #region Private Fields
        /// <summary>
        /// Each pair ends with '&amp;', so a joined payload ends in '&amp;' and callers trim it
        /// before joining pieces.
        /// </summary>
        private const string KeyValueFormat = "{0}={1}&";
        private const string DoubleQuote = "\"";
        private const string AppName = "appname";
        private const string AppContext = "appcontext";
        private const string DefaultName = "default";
        /// <summary>
        /// Limit measured in characters of the encoded string, not bytes. It applies to the basic
        /// payload plus one chunk of additional data, since both are sent together in one request.
        /// </summary>
        private const int MaxHttpLimitInBytes = 4096;
        private const string DefaultDotComDomainName = ".intuit.com";
        private const string DefaultDotNetDomainName = ".intuit.net";
        /// <summary>
        /// Stands in for the token when payloads are written to the local log.
        /// </summary>
        private const string MaskedToken = "********";

        private readonly string m_appcontext;
        private readonly string m_appname;
        private readonly string m_configurationFilepath;
        private readonly Uri m_defaultCloudLoggingServiceUrl;
        private readonly string m_token;
        private readonly ICLSWebRequest m_webRequester;
        private Configuration m_configuration;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        ///  Initializes a new instance of the <see cref="CLSCLientLibrary.CloudLoggingService" /> class.
        /// </summary>
        /// <param name="appname">The appname.</param>
        /// <param name="appcontext">The appcontext.</param>
        /// <param name="token">The token.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="webRequester">The web requester.</param>
        public CloudLoggingService(string appname, string appcontext, string token, Configuration configuration, ICLSWebRequest webRequester)
        {
            m_appname = appname;
            m_appcontext = appcontext;
            m_token = token;
            m_configuration = configuration;
            m_configurationFilepath = configuration.FilePath;
            m_webRequester = webRequester;
            // Fallback URL, used when the configuration file is missing or no context matches.
            m_defaultCloudLoggingServiceUrl = new Uri("https://support.qbdt.intuit.com/Supportability/MilestoneLoggerServlet");

            // The order matters. Init may set the fallback URL first. The token is checked before
            // any URL is chosen, so a bad token throws without touching the network settings. The
            // domain check runs last because it must see the final URL, whichever branch picked
            // it.
            Init();
            ValidateToken();
            SetCurrentCloudLoggingServiceUrl();
            ValidateIntuitDomain();
        }

        #endregion Constructors

        #region Init

        private void Init()
        {
            //If the configuration file is not present use the default URL.
            if (!File.Exists(m_configurationFilepath))
            {
                // SetCurrentCloudLoggingServiceUrl runs later and can still replace this with a
                // configured URL.
                SetDefaultCloudLoggingServiceUrl();
            }
        }

        #endregion Init

        #region Public Properties

        /// <summary>
        /// Returns the current cloud logging service URL.Returns the current cloud logging service URL.
        /// Consumer can use this to detect which URL the payload is sent.
        /// </summary>
        /// <value>The current cloud logging service URL.</value>
        public Uri CurrentCloudLoggingServiceUrl { get; private set; }

        /// <summary>
        /// Gets the configuration filepath.
        /// </summary>
        /// <value>The configuration filepath.</value>
        public string ConfigurationFilepath
        {
            get
            {
                return m_configurationFilepath;
            }
        }

        #endregion Public Properties

        #region Public APIs

        /// <summary>
        /// Logs message synchronously.
        /// </summary>
        /// <param name="scenario">Any specific scenario of the App/component that is being logged At Intuit.
        /// Example: "CompanyOrganizePay/ImportFlow". If user does not provide this, the value will default to the
        /// App Context</param>
        /// <param name="message">A message associated with the log</param>
        /// <param name="type">Log  Type: Critical, Error, Warn, Info, Debug. In Intuit style</param>
        /// <param name="basicLogData">APP PERF Attributes</param>
        /// <param name="additionalLogData">Additional Log data- Scenario Attributes and UsagePreference Attributes</param>
        public CLSResponse LogSync(string scenario, string message, MessageType type, IDictionary<string, string> basicLogData, IDictionary<string, string> additionalLogData)
        {
            string basicPayload;
            var incrementalPayloadList = new List<string>();

            try
            {
                // basicPayload goes into every request. allPayLoads holds only the extra chunks;
                // with no additional data it holds one empty chunk, so the basic fields go alone.
                var allPayLoads = GetPayloads(scenario, message, type, basicLogData, additionalLogData, out basicPayload);

                Status summaryStatus = Status.Succeeded;
                StringBuilder fullPayloadBuilder = new StringBuilder();
                // fullPayloadBuilder rebuilds one logical payload (basic part once, then every
                // chunk) for the response. The per-request payloads repeat the basic part.
                fullPayloadBuilder.Append(basicPayload.Trim('&'));
                // The token is masked before writing to the local log. The incremental chunks
                // carry no token, so they are logged unmasked.
                CLSLogger.LogDebugMessage("Basic Payload :{0}", GetUrlDecodedMessage(GetMaskedMessage(fullPayloadBuilder.ToString())));

                CLSLogger.LogMessage(MessageType.Info, "Started sync- Payload upload");
                foreach (var incrementalPayload in allPayLoads)
                {                    
                    CLSLogger.LogDebugMessage("Incremental Payload to be sent: {0}", GetUrlDecodedMessage(incrementalPayload));
                    // Each request is self-contained: basic fields plus one chunk, joined with a
                    // single '&'.
                    string payload = (basicPayload + incrementalPayload).Trim('&');
                    incrementalPayloadList.Add(payload);
                    fullPayloadBuilder.Append(('&' + incrementalPayload).TrimEnd('&'));                    

                    // Send errors are caught per chunk, so one failed chunk does not stop the
                    // later ones. The summary becomes Failed if any chunk fails.
                    try
                    {                        
                        Status status = m_webRequester.SendDataSync(CurrentCloudLoggingServiceUrl, payload);
                        if (status != Status.Succeeded)
                        {
                            summaryStatus = Status.Failed;
                        }

                        CLSLogger.LogMessage(MessageType.Info, "Completed sync- Payload upload. Status : {0}. Payload Count : {1}", summaryStatus, allPayLoads.Count);                        
                    }
                    catch (WebException we)
                    {
                        string error = string.Format("Error sync- Payload upload. Details: {0}.", we);
                        CLSLogger.LogErrorMessage(error);
                        summaryStatus = Status.Failed;                                          
                    }
                    catch (CLSClientLibrary.InvalidHeaderValueException ihe)
                    {
                        string error = string.Format("Request not sent. Details: {0}", ihe);
                        CLSLogger.LogErrorMessage(error);
                        summaryStatus = Status.Failed;
                    }
                }

                // Payload is URL-decoded and still contains the unmasked token.
                CLSResponse response = new CLSResponse
                {
                    CLSStatus = summaryStatus,
                    Payload = GetUrlDecodedMessage(fullPayloadBuilder.ToString())
                };

                return response;
            }
            catch(Exception ex)
            {
                var error = string.Format("Error sync- Payload upload. Details: {0}", ex);
                CLSLogger.LogErrorMessage(error);
                // Anything not caught per chunk, such as a failure while building payloads, is
                // logged and rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// Logs message synchronously.
        /// </summary>
        /// <param name="message">A message associated with the log</param>
        /// <param name="type">Log  Type: Critical, Error, Warn, Info, Debug. In Intuit style</param>
        /// <param name="basicLogData">APP PERF Attributes</param>
        /// <param name="additionalLogData">Additional Log data- Scenario Attributes and UsagePreference Attributes</param>
        public CLSResponse LogSync(string message, MessageType type, IDictionary<string, string> basicLogData, IDictionary<string, string> additionalLogData)
        {
            return LogSync(string.Empty, message, type, basicLogData, additionalLogData);
        }

        /// <summary>
        /// Logs message asynchronously.
        /// </summary>
        /// <param name="message">A message associated with the log</param>
        /// <param name="type">Log  Type: Critical, Error, Warn, Info, Debug. In Intuit style</param>
        /// <param name="basicLogData">APP PERF Attributes</param>
        /// <param name="additionalLogData">Additional Log data- Scenario Attributes and UsagePreference Attributes</param>
        /// <param name="callBack">callBack to notify the final status and payload.</param>
        public void LogAsync(string message, MessageType type, IDictionary<string, string> basicLogData, IDictionary<string, string> additionalLogData,Action<CLSResponse> callBack=null)
        {
            LogAsync(string.Empty, message, type, basicLogData, additionalLogData, callBack);
        }

        /// <summary>
        /// Logs message asynchronously.
        /// </summary>
        /// <param name="scenario">Any specific scenario of the App/component that is being logged At Intuit.
        /// Example: "CompanyOrganizePay/ImportFlow". If user does not provide this, the value will default to the
        /// App Context</param>
        /// <param name="message">A message associated with the log</param>
        /// <param name="type">Log  Type: Critical, Error, Warn, Info, Debug. In Intuit style</param>
        /// <param name="basicLogData">APP PERF Attributes</param>
        /// <param name="additionalLogData">Additional Log data- Scenario Attributes and UsagePreference Attributes</param>
        /// <param name="callBack">callBack to notify the final status and payload.</param>
        public void LogAsync(string scenario, string message, MessageType type, IDictionary<string, string> basicLogData, IDictionary<string, string> additionalLogData, Action<CLSResponse> callBack = null)
        {            
            try
            {
                // One callback instance is shared by all chunks. It is created lazily on the first
                // send and then reused, so every chunk decrements the same counter.
                Action<Status> internalCallBack = null;
                List<string> incrementalPayloadList = new List<string>();
                string payload;
                string basicPayload;
                var allPayLoads = GetPayloads(scenario, message, type, basicLogData, additionalLogData, out basicPayload);
                Status summaryStatus = Status.Succeeded;
                // Counts outstanding chunks. The callback fires only when this reaches zero.
                int pendingPayloadCount = allPayLoads.Count;
                // Guards against reporting the result more than once from the completion callback.
                int resultReported = 0;
                StringBuilder fullPayloadBuilder = new StringBuilder();
                fullPayloadBuilder.Append(basicPayload.Trim('&'));

                CLSLogger.LogDebugMessage("Basic Payload :{0}", GetUrlDecodedMessage(GetMaskedMessage(fullPayloadBuilder.ToString())));

                CLSLogger.LogMessage(MessageType.Info, "Started Async- Payload upload");

                foreach (var incrementalPayload in allPayLoads)
                {                    
                    CLSLogger.LogDebugMessage("Incremental Payload to be sent: {0}", GetUrlDecodedMessage(incrementalPayload));
                    payload = (basicPayload + incrementalPayload).Trim('&');
                    incrementalPayloadList.Add(payload);
                    fullPayloadBuilder.Append(('&' + incrementalPayload).TrimEnd('&'));

                    try
                    {                        
                        // Completions may arrive on other threads, possibly before the loop
                        // finishes. The builder and counters are captured by reference.
                        m_webRequester.SendDataAsync(CurrentCloudLoggingServiceUrl, payload, internalCallBack ?? (internalCallBack = (status) =>
                        {                            
                            // summaryStatus is only ever set to Failed, so concurrent writes from
                            // several completions cannot turn a failure back into success.
                            if (status != Status.Succeeded)
                            {
                                summaryStatus = Status.Failed;
                            }

                            // The last chunk to finish, in any order, reports the combined result.
                            if (Interlocked.Decrement(ref pendingPayloadCount) == 0)
                            {
                                if (Interlocked.Exchange(ref resultReported, 1) == 0)
                                {
                                    var finalPayload = GetUrlDecodedMessage(fullPayloadBuilder.ToString());                                    
                                    InvokeCallBack(summaryStatus, finalPayload, callBack);
                                    CLSLogger.LogMessage(MessageType.Info, "Completed Async - Payload upload. Status : {0}. Payload Count : {1}", summaryStatus, allPayLoads.Count);
                                }
                            }
                        }));
                    }
                    catch (WebException we)
                    {
                        var error = string.Format("Error Async- Payload upload. Details: {0}.", we);
                        CLSLogger.LogMessage(MessageType.Error, error);
                        // A chunk that throws before sending still counts as finished and makes
                        // the summary Failed, whichever chunk finishes last.
                        summaryStatus = Status.Failed;
                        if (Interlocked.Decrement(ref pendingPayloadCount) == 0)
                        {
                            var finalPayload = GetUrlDecodedMessage(fullPayloadBuilder.ToString());
                            InvokeCallBack(Status.Failed, finalPayload, callBack);
                        }                        
                    }
                    catch (CLSClientLibrary.InvalidHeaderValueException ihe)
                    {
                        var error = string.Format("Request not sent. Details: {0}", ihe);
                        CLSLogger.LogMessage(MessageType.Error, error);
                        summaryStatus = Status.Failed;
                        if (Interlocked.Decrement(ref pendingPayloadCount) == 0)
                        {
                            var finalPayload = GetUrlDecodedMessage(fullPayloadBuilder.ToString());
                            InvokeCallBack(Status.Failed, finalPayload, callBack);
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                var error = string.Format("Error Async- Payload upload. Details: {0}", ex);
                CLSLogger.LogErrorMessage(error);
                throw;
            }
        }
        

        #endregion Public APIs

        #region Helpers        

        /// <summary>
        /// Invokes the call back.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="payload">The payload.</param>
        /// <param name="callBack">The call back.</param>
        private void InvokeCallBack(Status status, string payload, Action<CLSResponse> callBack)
        {
            // callBack is optional. With null, the status is only written to the local log.
            if (callBack != null)
            {
                CLSResponse response = new CLSResponse
                {
                    CLSStatus = status,
                    Payload = payload
                };
                callBack(response);
            }
        }

        /// <summary>
        /// Sets the current cloud logging service URL as detected by appname and app context.
        /// </summary>
        private void SetCurrentCloudLoggingServiceUrl()
        {
            // A configured client gateway takes precedence over all per-app contexts.
            if (m_configuration.Client != null)
            {
                CurrentCloudLoggingServiceUrl = new Uri(m_configuration.Client.ApiGatewayUrl);
            }
            else
            {
                var contexts = m_configuration.Contexts;
                if (contexts.Count > 0)
                {
                    // An exact appname/appcontext match wins over the "default"/"default" entry.
                    // Both comparisons ignore case.
                    ConfigurationContext defaultContext = null, actualContext = null;
                    foreach (ConfigurationContext context in contexts)
                    {
                        // Stops scanning once both kinds are found. Otherwise, a later duplicate
                        // match replaces an earlier one.
                        if (defaultContext != null && actualContext != null)
                        {
                            break;
                        }
                        if (string.Equals(context.Appname, m_appname, StringComparison.OrdinalIgnoreCase) && string.Equals(context.Appcontext, m_appcontext, StringComparison.OrdinalIgnoreCase))
                        {
                            actualContext = context;
                        }
                        else
                        if (string.Equals(context.Appname, DefaultName, StringComparison.OrdinalIgnoreCase) && string.Equals(context.Appcontext, DefaultName, StringComparison.OrdinalIgnoreCase))
                        {
                            defaultContext = context;
                        }
                    }

                    if (actualContext != null)
                    {
                        CurrentCloudLoggingServiceUrl = new Uri(actualContext.LoggingServiceUrl);
                    }
                    else
                    {
                        if (defaultContext != null)
                        {
                            CurrentCloudLoggingServiceUrl = new Uri(defaultContext.LoggingServiceUrl);
                        }
                        else
                        {
                            SetDefaultCloudLoggingServiceUrl();
                        }
                    }
                }
                else
                {
                    SetDefaultCloudLoggingServiceUrl();
                }
            }
        }

        /// <summary>
        /// Validates the token.
        /// </summary>
        private void ValidateToken()
        {
            var tokenList = m_configuration.TokenList;
            // Token comparison is ordinal (case-sensitive). A token missing from TokenList makes
            // construction throw.
            var result = tokenList.FirstOrDefault(token => string.Equals(m_token, token, StringComparison.Ordinal));
            if (null == result)
            {
                throw new InvalidTokenException(string.Format("Invalid token - {0}", m_token));
            }
        }

        /// <summary>
        /// Validates the Intuit domain.
        /// </summary>
        /// <exception cref="CLSClientLibrary.CLSClientLibraryException"></exception>
        private void ValidateIntuitDomain()
        {
            // A null URL skips the check.
            if (CurrentCloudLoggingServiceUrl != null)
            {
                string host = CurrentCloudLoggingServiceUrl.Host;
                // Accepted hosts must end in ".intuit.com" or ".intuit.net", compared
                // case-insensitively. Any other host clears the URL and throws, so the instance is
                // never constructed.
                if (!(host.EndsWith(DefaultDotComDomainName, StringComparison.OrdinalIgnoreCase) || (host.EndsWith(DefaultDotNetDomainName, StringComparison.OrdinalIgnoreCase))))
                {
                    CurrentCloudLoggingServiceUrl = null;
                    var strError = string.Format("Ignoring Cloud Logging Server URL. Incorrect URL: {0}", host);
                    CLSLogger.LogMessage(MessageType.Warning, strError);
                    throw new CLSClientLibrary.CLSClientLibraryException(strError);
                }
            }
        }

        /// <summary>
        /// Sets the default cloud logging service URL.
        /// </summary>
        private void SetDefaultCloudLoggingServiceUrl()
        {
            CurrentCloudLoggingServiceUrl = m_defaultCloudLoggingServiceUrl;
        }

        /// <summary>
        /// Gets the list of payloads by chunking it.
        /// </summary>
        /// <param name="scenario">The scenario.</param>
        /// <param name="message">The message.</param>
        /// <param name="type">The type.</param>
        /// <param name="basicLogData">The basic log data.</param>
        /// <param name="additionalLogData">The additional log data.</param>
        /// <param name="basicPayload">The basic payload.</param>
        /// <returns>Incremental payload to be sent.</returns>
        private IList<string> GetPayloads(string scenario, string message, MessageType type, IDictionary<string, string> basicLogData, IDictionary<string, string> additionalLogData, out string basicPayload)
        {
            // Packs additional entries into chunks so that basic payload + chunk stays within
            // MaxHttpLimitInBytes. For example, with basic 1000 chars, a pending chunk of 3000 and
            // a new item of 200: 4200 > 4096, so the pending chunk is emitted and the item starts
            // a new one.
            var result = new List<string>();
            IDictionary<string, string> overflowBasicPayload;
            basicPayload = GetBasicPayload(scenario, message, type, basicLogData, out overflowBasicPayload);

            #region overflow basis payload to additional log data

            // Basic entries that did not fit are moved here so they are still sent. This mutates
            // the caller's additionalLogData dictionary.
            AddOverFlowBasicPayLoadToAdditionalLogData(overflowBasicPayload, additionalLogData);

            #endregion

            int basicPayloadLength = basicPayload.Length;
            StringBuilder factDataBuilder = new StringBuilder();            
            
            foreach (KeyValuePair<string, string> additionalLog in additionalLogData)
            {
                StringBuilder itemDataBuilder = new StringBuilder();
                string key = additionalLog.Key;
                // Values are quoted and then URL-encoded. Keys are inserted as given, without
                // encoding.
                string value = GetUrlEncodedMessage(DoubleQuote + additionalLog.Value + DoubleQuote);
                itemDataBuilder.AppendFormat(KeyValueFormat, key, value);

                var factDataLength = factDataBuilder.Length;
                var itemLength = itemDataBuilder.Length;

                if ((basicPayloadLength + factDataLength + itemLength) > MaxHttpLimitInBytes)
                {
                    // An item too large even when alone with the basic part is cut down. Any
                    // pending chunk is emitted first so the cut item stands as its own chunk.
                    if (basicPayloadLength + itemLength > MaxHttpLimitInBytes)
                    {                        
                        if (factDataLength > 0)
                        {
                            result.Add(factDataBuilder.ToString());
                            ClearStringBuilder(factDataBuilder);
                        }                        
                        var truncatedItemDataBuilder = GetTruncatedPayload(itemDataBuilder, basicPayloadLength);                        
                        factDataBuilder.Append(truncatedItemDataBuilder);
                        ClearStringBuilder(itemDataBuilder);
                    }
                    // Emits either the pending chunk (the item then starts the next chunk below)
                    // or the truncated item, after which the cleared item builder appends nothing.
                    result.Add(factDataBuilder.ToString());                    
                    ClearStringBuilder(factDataBuilder);
                }

                factDataBuilder.Append(itemDataBuilder);                
            }
            
            // Flushes the last partial chunk. Empty additional data yields one empty chunk, so the
            // basic payload is still sent once on its own.
            if(factDataBuilder.Length > 0 || result.Count == 0)
            {
                result.Add(factDataBuilder.ToString());
            }

            return result;
        }

        /// <summary>
        /// Gets the truncated payload.
        /// </summary>
        /// <param name="factDataBuilder">The fact data builder.</param>
        /// <param name="basicPayloadLength">Length of the basic payload.</param>
        /// <returns>Truncated incremental payload</returns>
        private string GetTruncatedPayload(StringBuilder factDataBuilder, int basicPayloadLength)
        {            
            var payload = factDataBuilder.ToString();
            // Keeps the first (4096 - basic length - 5) characters. For example, with basic 1000,
            // 3091 characters are kept, followed by "..." and an encoded closing quote. The cut
            // can split a percent-encoded sequence. A basic part longer than 4091 keeps none.
            var finalDataLength = Math.Max(0, MaxHttpLimitInBytes - basicPayloadLength - 5);
            var truncatedPayload = string.Format("{0}...{1}&", payload.Substring(0, finalDataLength), GetUrlEncodedMessage(DoubleQuote));
            return truncatedPayload;
        }

        /// <summary>
        /// Adds the over flow basic pay load to additional log data.
        /// </summary>
        /// <param name="overFlowBasicPayload">The over flow basic payload.</param>
        /// <param name="additionalLogData">The additional log data.</param>
        private void AddOverFlowBasicPayLoadToAdditionalLogData(IDictionary<string, string> overFlowBasicPayload, IDictionary<string, string> additionalLogData)
        {
            foreach (var item in overFlowBasicPayload)
            {
                // On a key collision, the caller's additional value is kept and the overflowed
                // basic value is dropped.
                if (!additionalLogData.ContainsKey(item.Key))
                {
                    additionalLogData.Add(item.Key, item.Value);
                }
                else
                {
                    CLSLogger.LogMessage(MessageType.Info, "additionalLogData already has data with key : {0}", item.Key);
                }
            }
        }

        /// <summary>
        /// Clear the string builder.
        /// </summary>
        /// <param name="builder">The builder.</param>
        void ClearStringBuilder(StringBuilder builder)
        {
            builder.Length = 0;
        }

        /// <summary>
        /// Gets the basic log data
        /// </summary>
        /// <param name="scenario">The scenario.</param>
        /// <param name="message">The message.</param>
        /// <param name="type">The type.</param>
        /// <param name="basicLogData">The basic log data.</param>
        /// <param name="overflowBasicPayload">The overflow basic payload.</param>
        /// <returns>basic payload</returns>
        private string GetBasicPayload(string scenario, string message, MessageType type, IDictionary<string, string> basicLogData, out IDictionary<string, string> overflowBasicPayload)
        {
            // Fixed fields come first, and the token and tid are not URL-encoded. Extra basic
            // entries are added only while the running length stays strictly below the limit.
            overflowBasicPayload = new Dictionary<string, string>();
            StringBuilder basicPayload = new StringBuilder();            
            basicPayload.AppendFormat(KeyValueFormat, AppName, DoubleQuote + m_appname + DoubleQuote);
            basicPayload.AppendFormat(KeyValueFormat, AppContext, DoubleQuote + m_appcontext + DoubleQuote);
            basicPayload.AppendFormat(KeyValueFormat, "scenario", GetUrlEncodedMessage(DoubleQuote + scenario + DoubleQuote));
            basicPayload.AppendFormat(KeyValueFormat, "message", GetUrlEncodedMessage(DoubleQuote + message + DoubleQuote));
            basicPayload.AppendFormat(KeyValueFormat, "messagetype", DoubleQuote + type + DoubleQuote);
            basicPayload.AppendFormat(KeyValueFormat, "token", m_token);          
            basicPayload.AppendFormat(KeyValueFormat, "tid", DoubleQuote + GetTransactionId() + DoubleQuote);
            
            var valueLength = basicPayload.Length;
            
            foreach (KeyValuePair<string, string> item in basicLogData)
            {
                var value = GetUrlEncodedMessage(DoubleQuote + item.Value + DoubleQuote);
                var data = string.Format(KeyValueFormat, item.Key, value);
                // Entries are tested in dictionary order. A large entry overflows while smaller
                // later ones may still fit.
                if (valueLength + data.Length < MaxHttpLimitInBytes)
                {
                    basicPayload.Append(data);
                    valueLength = basicPayload.Length;
                }
                else
                {
                    // The raw value is stored. It is quoted and encoded again when added as
                    // additional data.
                    overflowBasicPayload.Add(item.Key, item.Value);
                }
            }
            
            return basicPayload.ToString();
        }

        /// <summary>
        /// Gets the transaction id.
        /// </summary>
        /// <returns>Transaction id</returns>
        private string GetTransactionId()
        {
            // A new id per call, shared by all chunks of that call so the service can relate them.
            return Guid.NewGuid().ToString("D", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the URL encoded message.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>encoded message</returns>
        private string GetUrlEncodedMessage(string input)
        {
            return HttpUtility.UrlEncode(input);
        }

        /// <summary>
        /// Gets the URL decoded message.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>decoded message</returns>
        private string GetUrlDecodedMessage(string input)
        {
            return HttpUtility.UrlDecode(input);
        }

        /// <summary>
        /// Hides the token in a message that is written to the log.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>message without the token</returns>
        private string GetMaskedMessage(string input)
        {
            // Null or empty input, or an empty token, is returned unchanged. Replace would throw
            // on an empty search string.
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(m_token))
            {
                return input;
            }
            return input.Replace(m_token, MaskedToken);
        }
        #endregion Helpers
    }
}
