/*
 * Posts log data over HTTP with WebClient, either blocking for the reply or handing the outcome to
 * a caller's callback. Subclasses decide the headers through GetHeaders, which is called anew for
 * every post, so header errors surface before anything is sent. Both paths encode the request as
 * ASCII, decode the reply as UTF-8 and turn it into a status by text matching in GetStatus.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace CLSCLientLibrary
{
    internal abstract class CLSWebRequest : CLSCLientLibrary.Interface.ICLSWebRequest
    {
        private const String Method = "POST";

        protected Configuration m_configuration;

        protected CLSWebRequest(Configuration configuration)
        {
            m_configuration = configuration;
        }

        /// <summary>
        /// The callback travels with its post, so posts in flight at once each report to their own.
        /// </summary>
        public void SendDataAsync(Uri url, String data, Action<Status> responseCallBack)
        {
			SendToCloudLoggingServiceAsync(url, data, responseCallBack);
        }

        public Status SendDataSync(Uri url, String data)
        {
            using (WebClient webClient = new WebClient())
            {
                var headers = GetHeaders();
                AddHeaders(webClient, headers);

                // Post the parameters to the URL.
                byte[] dataToSend = Encoding.ASCII.GetBytes(data);
                // Blocks until the server answers; network or HTTP errors reach the caller as
                // exceptions rather than as Status.Failed.
                byte[] responseData = webClient.UploadData(url, Method, dataToSend);
                
                return GetStatus(Encoding.UTF8.GetString(responseData));
            }
        }

        protected abstract NameValueCollection GetHeaders();

        private void AddHeaders(WebClient webClient, NameValueCollection requestHeaders)
        {
            foreach (string key in requestHeaders.AllKeys)
            {
                webClient.Headers.Add(key, requestHeaders[key]);
            }
        }

        private void SendToCloudLoggingServiceAsync(Uri url, String data, Action<Status> responseCallBack)
        {
            using (WebClient webClient = new WebClient())
            {
                var headers = GetHeaders();
                AddHeaders(webClient, headers);

                // The callback passed below as the user state comes back in the completed event's
                // UserState, which is how UploadDataCallback finds whom to notify.
                webClient.UploadDataCompleted += new UploadDataCompletedEventHandler(UploadDataCallback);

                // Post the parameters to the URL.
                byte[] dataToSend = Encoding.ASCII.GetBytes(data);
                webClient.UploadDataAsync(url, Method, dataToSend, responseCallBack);
            }
        }

		private void UploadDataCallback(Object sender, UploadDataCompletedEventArgs e)
        {
            // A failed upload still reports Status.Failed to the callback, so the caller learns of
            // it.
            if (null != e.Error)
            {
                CLSLogger.LogMessage(MessageType.Error, "Cloud Logging Service post message returned an error: " + e.Error);
                InvokeResponseCallBackFailure((Action<Status>)e.UserState);
                return;
            }

            var responseData = e.Result;
            // This path only writes a log entry and invokes no callback.
            if (null == responseData)
            {
                CLSLogger.LogMessage(MessageType.Error, "Response from Cloud Logging Service is null.");
                return;
            }

            String response = Encoding.UTF8.GetString(responseData);
            var status = GetStatus(response);

            CLSLogger.LogMessage(MessageType.Info, "Response from Cloud Logging Service: {0}", response);
            InvokeResponseCallBack((Action<Status>)e.UserState, status);
        }

        private void InvokeResponseCallBack(Action<Status> responseCallBack, Status status)
        {
            // A null callback is allowed and is simply skipped.
            if (null != responseCallBack)
            {
                responseCallBack(status);
            }
        }

        private void InvokeResponseCallBackFailure(Action<Status> responseCallBack)
        {
            InvokeResponseCallBack(responseCallBack, Status.Failed);
        }

        private Status GetStatus(String response)
        {
            // Case-insensitive search for the success phrase anywhere in the reply: "...Status
            // Tracking Succeeded..." gives Succeeded, and any other text, including an empty
            // reply, gives Failed.
            return response.ToUpperInvariant().Contains("STATUS TRACKING SUCCEEDED") ? Status.Succeeded : Status.Failed;
        }
    }
}
