using System;
using System.Collections.Generic;

namespace CLSCLientLibrary.Interface
{
    /// <summary>
    /// CloudLoggingService client library to send milestone logs to Milestone Logging service.
    /// Provides different overloads to send log synchronously/asynchronously.
    /// It optionally allows user to provide a custom scenario name. 
    /// Scenario name shall group all related sub-operations in a single big operation.
    /// e.g: Entier Onboarding flows for Simplestart/GoProsOrPremier/CompanyOrganizePaySystem
    /// </summary>
    public interface ICloudLoggingService
    {
        /// <summary>
        /// Returns the current cloud logging service URL.Returns the current cloud logging service URL.
        /// Consumer can use this to detect which URL the payload is sent.
        /// </summary>
        /// <value>The current cloud logging service URL.</value>
        Uri CurrentCloudLoggingServiceUrl { get; }

        /// <summary>
        /// Gets the configuration filepath.
        /// </summary>
        /// <value>The configuration filepath.</value>
        string ConfigurationFilepath { get; }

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
        void LogAsync(string scenario, string message, MessageType type, IDictionary<string, string> basicLogData, IDictionary<string, string> additionalLogData, Action<CLSResponse> callBack = null);

        /// <summary>
        /// Logs message asynchronously.
        /// </summary>
        /// <param name="message">A message associated with the log</param>
        /// <param name="type">Log  Type: Critical, Error, Warn, Info, Debug. In Intuit style</param>
        /// <param name="basicLogData">APP PERF Attributes</param>
        /// <param name="additionalLogData">Additional Log data- Scenario Attributes and UsagePreference Attributes</param>
        /// <param name="callBack">callBack to notify the final status and payload.</param>
        void LogAsync(string message, MessageType type, IDictionary<string, string> basicLogData, IDictionary<string, string> additionalLogData, Action<CLSResponse> callBack = null);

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
        CLSResponse LogSync(string scenario, string message, MessageType type, IDictionary<string, string> basicLogData, IDictionary<string, string> additionalLogData);

        /// <summary>
        /// Logs message synchronously.
        /// </summary>
        /// <param name="message">A message associated with the log</param>
        /// <param name="type">Log  Type: Critical, Error, Warn, Info, Debug. In Intuit style</param>
        /// <param name="basicLogData">APP PERF Attributes</param>
        /// <param name="additionalLogData">Additional Log data- Scenario Attributes and UsagePreference Attributes</param>
        CLSResponse LogSync(string message, MessageType type, IDictionary<string, string> basicLogData, IDictionary<string, string> additionalLogData);
    }
}
