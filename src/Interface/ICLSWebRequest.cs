using System;

namespace CLSCLientLibrary.Interface
{
    /// <summary>
    /// Cloud Logging Service Web Request Interface
    /// </summary>
    internal interface ICLSWebRequest
    {
        /// <summary>
        /// Sends the data asynchronously.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="data">The data.</param>
        /// <param name="callBack">The call back.</param>
        void SendDataAsync(Uri url, string data, Action<Status> callBack);

        /// <summary>
        /// Sends the data synchronously.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        Status SendDataSync(Uri url, string data);
    }
}
